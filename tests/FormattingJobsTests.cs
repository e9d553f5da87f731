/*
 * Runs the formatting commands of the add-in end to end. Each test builds a Word object from a
 * fixed decision or plan text, moves the selection, fires a ribbon click or a role callback, then
 * reads back paragraph text, Word formatting properties and the messages shown. Indexes into the
 * sample text and into Paras are zero-based, while Word's collections are one-based, so Para
 * converts between them. The table tests share Plan and AddTable, which build a page break
 * followed by tables in a fixed order; the width, jump and header-row tests count on that order.
 */
using System;
using System.Linq;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>
    /// The formatting group (J25–J33): quick roles, bullets, rules under a line, capitals, case and the
    /// table tools, driven through Connect's callbacks on the Word stand-in.
    /// </summary>
    public class FormattingJobsTests
    {
        private static readonly string[] Decision =
        {
            "ỦY BAN NHÂN DÂN TỈNH BẮC NINH",
            "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
            "Độc lập - Tự do - Hạnh phúc",
            "Số: 125/QĐ-UBND",
            "Bắc Ninh, ngày 15 tháng 3 năm 2024",
            "quyết định",
            "Về việc ban hành Kế hoạch chuyển đổi số năm 2024",
            "Điều 1. Ban hành kèm theo Quyết định này Kế hoạch chuyển đổi số năm 2024.",
            "",
            "I. MỤC TIÊU",
            "nâng cao chất lượng phục vụ người dân và doanh nghiệp;",
            "+ bảo đảm an toàn thông tin mạng;",
            "  - đẩy mạnh số hóa hồ sơ, kết quả giải quyết thủ tục hành chính.",
        };

        /// <summary>
        /// Converts a zero-based index into the sample to Word's one-based Paragraphs.Item, so
        /// Para(w, 0) is the first line of the document.
        /// </summary>
        private static dynamic Para(Word w, int i) => w.Doc.Paragraphs.Item(i + 1);

        /// <summary>
        /// Selects from the start of the first paragraph to one character before the end of the
        /// last, which leaves the last paragraph mark out of the selection. For paragraphs 9 to 12
        /// this covers the heading through the indented dash line.
        /// </summary>
        private static void SelectParas(Word w, int first, int last) => w.Select((int)Para(w, first).Range.Start, (int)Para(w, last).Range.End - 1);

        // J25 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("ten_loai", 5, "QUYẾT ĐỊNH", 14f, -1, 1, 12f)]
        [InlineData("dieu", 7, "Điều 1. Ban hành kèm theo Quyết định này Kế hoạch chuyển đổi số năm 2024.", 14f, -1, 3, 6f)]
        [InlineData("so_ky_hieu", 3, "Số: 125/QĐ-UBND", 13f, 0, 1, 0f)]
        public void QuickRole_FormatsTheCursorParagraph(string role, int para, string text, float size, int bold, int align, float before)
        {
            // The sample becomes one paragraph per array entry, which is why the para argument
            // indexes both Decision and w.Paras.
            using (var w = new Word(Decision))
            {
                // Selects three characters from inside the target paragraph, starting at its third
                // character. The role must therefore act on the whole paragraph around a partial
                // selection.
                w.Select(Decision[para].Substring(2, 3));
                // The control id carries the cT__ prefix used by the text context menu entries,
                // and the role comes with it. ten_loai turns "quyết định" into "QUYẾT ĐỊNH", while
                // dieu and so_ky_hieu leave the text as it is.
                w.Addin.OnRole(new Ctl("cT__Role1", role));
                dynamic p = Para(w, para);
                Assert.Equal(text, w.Paras[para]);
                Assert.Equal("Times New Roman", (string)p.Range.Font.Name);
                Assert.Equal(size, (float)p.Range.Font.Size);
                // Bold uses Word's -1 for true and 0 for false; alignment 1 is centred and 3 is
                // justified. The three rows therefore expect a bold centred type line with 12 pt
                // before, a bold justified article line, and a plain left-aligned number line with
                // nothing before.
                Assert.Equal(bold, (int)p.Range.Font.Bold);
                Assert.Equal(align, (int)p.Alignment);
                Assert.Equal(before, (float)p.SpaceBefore);
                // A successful role change must not show any message.
                Assert.Empty(w.Shown);
            }
        }

        [Fact]
        public void QuickRole_OnEmptyParagraph_AsksForTheCursor()
        {
            using (var w = new Word(Decision))
            {
                // Puts a collapsed cursor at the start of paragraph 8, the empty line, so the role
                // has no text to format and has to ask instead.
                int at = (int)Para(w, 8).Range.Start;
                w.Select(at, at);
                w.Addin.OnRole(new Ctl("cT__Role1", "noi_dung"));
                Assert.Contains("Hãy đặt con trỏ vào đoạn văn (hoặc bôi đen các đoạn) cần định dạng rồi chọn lại.", w.LastShown);
            }
        }

        // J26 ---------------------------------------------------------------------------------------

        [Fact]
        public void Bullets_AddReplaceSkipHeadings_ThenRemove()
        {
            using (var w = new Word(Decision))
            {
                SelectParas(w, 9, 12);
                w.Click("btnBulletDash");
                // The numbered heading is skipped. The plain line gains "- ", the "+" is replaced
                // by "-", and the indented "-" loses its leading spaces.
                Assert.Equal("I. MỤC TIÊU", w.Paras[9]);
                Assert.Equal("- nâng cao chất lượng phục vụ người dân và doanh nghiệp;", w.Paras[10]);
                Assert.Equal("- bảo đảm an toàn thông tin mạng;", w.Paras[11]);
                Assert.Equal("- đẩy mạnh số hóa hồ sơ, kết quả giải quyết thủ tục hành chính.", w.Paras[12]);
                Assert.Equal(36f, (float)Para(w, 10).FirstLineIndent, 1);
                // The count is 2 although three lines now start with a dash, because paragraph 12
                // already had one; the skipped heading is reported separately. The 36 pt
                // first-line indent is compared to one decimal place.
                Assert.Contains("Đã thêm dấu \"-\" cho 2 đoạn. Bỏ qua 1 đề mục", w.LastShown);

                // The same four paragraphs are selected again, because adding the markers changed
                // the length of the text.
                SelectParas(w, 9, 12);
                w.Click("btnBulletOff");
                // Removal strips the markers from all three list lines and leaves the heading as
                // it was. Assert.Single then shows that removal adds no message of its own: the
                // only entry is the earlier one from adding.
                Assert.Equal(new[] { "I. MỤC TIÊU", "nâng cao chất lượng phục vụ người dân và doanh nghiệp;", "bảo đảm an toàn thông tin mạng;",
                    "đẩy mạnh số hóa hồ sơ, kết quả giải quyết thủ tục hành chính." }, w.Paras.Skip(9).Take(4).ToArray());
                Assert.Single(w.Shown);
            }
        }

        [Theory]
        [InlineData("btnBulletPlus", "+ bảo đảm an toàn thông tin mạng;", "Các đoạn đang chọn đã có dấu \"+\".")]
        [InlineData("btnBulletOff", "nâng cao chất lượng phục vụ người dân và doanh nghiệp;", "Các đoạn đang chọn không có gạch đầu dòng.")]
        public void Bullets_NothingToChange_SaysSo(string id, string line, string message)
        {
            using (var w = new Word(Decision))
            {
                // Selecting the line's own text puts the cursor in that one paragraph. The first
                // row's line already has "+", and the second row's line has no marker, so neither
                // click has anything to change.
                w.Select(line);
                w.Click(id);
                // The line must still be in the document unchanged.
                Assert.Contains(line, w.Paras);
                Assert.Contains(message, w.LastShown);
            }
        }

        // J27 ---------------------------------------------------------------------------------------

        [Fact]
        public void Rules_FullAndShortUnderLines_RedrawReplaces_ThenRemove()
        {
            using (var w = new Word(Decision))
            {
                // The first full rule goes under paragraph 0. Clicking again on the same line must
                // replace that rule rather than add a second one.
                w.Select("NHÂN DÂN");
                w.Click("btnRuleFull");
                w.Click("btnRuleFull");
                // After the full rule is inserted, "Độc lập" has moved from index 2 to 3, so the
                // short rule becomes the new paragraph 4.
                w.Select("Độc lập");
                w.Click("btnRuleShort");
                // Only two rule paragraphs exist in total, because the repeated full rule counts
                // once.
                Assert.Equal(Decision.Length + 2, w.Paras.Length);
                Assert.Equal("", w.Paras[1]);
                Assert.Equal("", w.Paras[4]);
                dynamic full = Para(w, 1), shortRule = Para(w, 4);
                foreach (dynamic rule in new[] { full, shortRule })
                {
                    // Each rule is an empty 2 pt paragraph with a single bottom border: -3 is
                    // Word's bottom border and LineStyle 1 is a single line. The line above it
                    // keeps with next (-1), so a page break cannot separate the line from its
                    // rule.
                    Assert.Equal(1, (int)rule.Borders.Item(-3).LineStyle);
                    Assert.Equal(2f, (float)rule.Range.Font.Size);
                    Assert.Equal(-1, (int)rule.Previous().KeepWithNext);
                }
                // A page width of 595.3 pt minus two 72 pt margins leaves 451.3 pt. Each rule's
                // drawn width is that box less its own left and right indents.
                float box = 595.3f - 72f - 72f;
                float fullWidth = box - (float)full.LeftIndent - (float)full.RightIndent;
                float shortWidth = box - (float)shortRule.LeftIndent - (float)shortRule.RightIndent;
                // The short rule must be at least 36 pt and at most half the full rule. A full
                // rule with no indents is 451.3 pt, which caps the short rule at about 225.7 pt.
                Assert.InRange(shortWidth, 36f, fullWidth * 0.5f);
                Assert.Empty(w.Shown);

                // Removal looks at the selected line and the one right after it, so selecting the
                // text above the full rule finds it.
                w.Select("NHÂN DÂN");
                w.Click("btnRuleRemove");
                Assert.Contains("Đã xóa 1 đường kẻ.", w.LastShown);
                // Only the short rule remains, one paragraph over the original count. The line
                // that had the full rule no longer keeps with next.
                Assert.Equal(Decision.Length + 1, w.Paras.Length);
                Assert.Equal(Decision[1], w.Paras[1]);
                Assert.Equal(0, (int)Para(w, 0).KeepWithNext);
            }
        }

        [Fact]
        public void Rules_RedrawThenRemove_KeepsTheLinesSpaceAfter()
        {
            using (var w = new Word(Decision))
            {
                // The line above the short rule is given 6 pt after. This value must come back
                // after drawing the rule twice and then removing it.
                Para(w, 2).SpaceAfter = 6f;
                w.Select("Độc lập");
                w.Click("btnRuleShort");
                w.Click("btnRuleShort");
                w.Click("btnRuleRemove");
                Assert.Equal(6f, (float)Para(w, 2).SpaceAfter);
            }
        }

        [Theory]
        [InlineData("btnRuleFull", "Hãy đặt con trỏ vào dòng chữ cần kẻ đường bên dưới.")]
        [InlineData("btnRuleRemove", "Không thấy đường kẻ nào ở các dòng đang chọn (và dòng ngay sau).")]
        public void Rules_NothingToDo_SaysSo(string id, string message)
        {
            using (var w = new Word(Decision))
            {
                // The collapsed cursor sits on the empty paragraph 8, which has no text to draw
                // under and no rule nearby. The paragraph count must therefore stay as it was.
                int at = (int)Para(w, 8).Range.Start;
                w.Select(at, at);
                w.Click(id);
                Assert.Equal(Decision.Length, w.Paras.Length);
                Assert.Contains(message, w.LastShown);
            }
        }

        // J28 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("btnCapStarts", 3)]
        [InlineData("btnCapStartsSel", 1)]
        public void CapStarts_CapitalisesLeftAlignedParagraphs(string id, int n)
        {
            using (var w = new Word(Decision))
            {
                // Centring paragraph 5 excludes it, because only left-aligned paragraphs are
                // capitalised; "quyết định" stays lower case.
                Para(w, 5).Alignment = 1;
                w.Select("bảo đảm");
                // btnCapStarts covers the whole document and changes paragraphs 10, 11 and 12,
                // while btnCapStartsSel touches only the selected paragraph 11. In both cases the
                // letter raised is the first one after a "+ " or "  - " marker.
                w.Click(id);
                Assert.Equal("quyết định", w.Paras[5]);
                Assert.Equal("+ Bảo đảm an toàn thông tin mạng;", w.Paras[11]);
                // When only the selection is handled, paragraphs outside it keep their lower-case
                // start.
                Assert.Equal(n == 3 ? "Nâng cao" : "nâng cao", w.Paras[10].Substring(0, 8));
                Assert.Equal(n == 3 ? "  - Đẩy" : "  - đẩy", w.Paras[12].Substring(0, 7));
                Assert.Contains(string.Format("Đã viết hoa chữ cái đầu của {0} đoạn", n), w.LastShown);
            }
        }

        [Fact]
        public void CapStarts_AllCapitalised_SaysSo()
        {
            // The first letters of these three lines are already capitals, after any "- " marker,
            // so there is nothing to change; no selection is set.
            using (var w = new Word("Điều 2. Quyết định này có hiệu lực kể từ ngày ký.", "- Như Điều 3;", "- Lưu: VT."))
            {
                w.Click("btnCapStarts");
                Assert.Equal("- Như Điều 3;", w.Paras[1]);
                Assert.Contains("Các đoạn đều đã viết hoa chữ cái đầu.", w.LastShown);
            }
        }

        // J29 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("btnCaseUpper", "VỀ VIỆC BAN HÀNH KẾ HOẠCH")]
        [InlineData("btnCaseLower", "về việc ban hành kế hoạch")]
        [InlineData("btnCaseSentence", "Về việc ban hành kế hoạch")]
        [InlineData("btnCaseTitle", "Về Việc Ban Hành Kế Hoạch")]
        public void ChangeCase_ChangesTheSelection(string id, string expected)
        {
            using (var w = new Word(Decision))
            {
                // The selected words include the capital K of "Kế", which sentence case lowers and
                // title case keeps. The rest of paragraph 6 outside the selection must not change.
                w.Select("Về việc ban hành Kế hoạch");
                w.Click(id);
                Assert.Equal(expected + " chuyển đổi số năm 2024", w.Paras[6]);
                Assert.Empty(w.Shown);
            }
        }

        [Fact]
        public void ChangeCase_EmptySelection_AsksToSelect()
        {
            using (var w = new Word(Decision))
            {
                // A collapsed cursor at the document start selects no text. The case change must
                // ask for a selection and leave paragraph 5 as it was.
                w.Select(0, 0);
                w.Click("btnCaseUpper");
                Assert.Equal(Decision[5], w.Paras[5]);
                Assert.Contains("Hãy bôi đen đoạn chữ cần đổi kiểu chữ.", w.LastShown);
            }
        }

        // J30–J33 -----------------------------------------------------------------------------------

        /// <summary>A plan with a page break, an assignment table (with grid) and a second table.</summary>
        private static Word Plan(bool grid = true, bool second = false)
        {
            // The paragraphs are a title, a purpose line, a "\f" page-break paragraph, an empty
            // paragraph where the first table goes, and then the recipients. The "\f" is the page
            // break that TableJump must remove.
            var w = new Word("KẾ HOẠCH", "Phân công thực hiện nhiệm vụ chuyển đổi số", "\f", "", "Nơi nhận:", "", "- Như trên;");
            // The 3×3 assignment table goes at paragraph 3, just after the page break. Its
            // second-row content has two leading spaces and two trailing paragraph marks for
            // TableFit to trim.
            AddTable(w, 3, grid, new[,] { { "STT", "Nội dung", "Đơn vị thực hiện" }, { "1", "  Rà soát thủ tục hành chính\r\r", "Văn phòng UBND" }, { "2", "Số hóa hồ sơ", "Sở Nội vụ" } });
            // The paragraph count is read again before each add, because the first table's cells
            // have already added paragraphs. The width test expects the tables in document order
            // to be gridded, plain, then gridded.
            if (second) AddTable(w, (int)w.Doc.Paragraphs.Count - 2, false, new[,] { { "Ghi chú" } });
            if (second) AddTable(w, (int)w.Doc.Paragraphs.Count - 1, true, new[,] { { "Kinh phí", "500 triệu đồng" } });
            return w;
        }

        private static dynamic AddTable(Word w, int para, bool grid, string[,] cells)
        {
            // Builds a collapsed range at the start of the chosen paragraph. Tables.Add inserts
            // the table there, with rows and columns taken from the array's two dimensions.
            int at = (int)Para(w, para).Range.Start;
            dynamic t = w.Doc.Tables.Add(w.Doc.Range(at, at), cells.GetLength(0), cells.GetLength(1));
            for (int r = 0; r < cells.GetLength(0); r++)
                for (int c = 0; c < cells.GetLength(1); c++)
                    t.Cell(r + 1, c + 1).Range.Text = cells[r, c];
            // Enabling the borders gives the grid that the table tools look for when they act on
            // the whole document.
            if (grid) t.Borders.Enable = 1;
            return t;
        }

        /// <summary>
        /// "Số hóa hồ sơ" appears only in row 3 of the first table, so this selection places the
        /// cursor inside that table.
        /// </summary>
        private static void InTable(Word w) => w.Select("Số hóa hồ sơ");

        [Fact]
        public void TableFit_CursorTable_TrimsCellsAndCentres()
        {
            using (var w = Plan())
            {
                InTable(w);
                w.Click("btnTableFit");
                dynamic t = w.Doc.Tables.Item(1);
                // Fitting trims the leading spaces and the extra empty paragraphs, leaving one
                // paragraph before Word's "\r\a" end-of-cell mark. Cell paragraphs get 1 pt
                // before, and Rows.Alignment 1 centres the table.
                Assert.Equal("Rà soát thủ tục hành chính\r\a", (string)t.Cell(2, 2).Range.Text);
                Assert.Equal(1f, (float)t.Cell(2, 2).Range.Paragraphs.Item(1).SpaceBefore);
                Assert.Equal(1, (int)t.Rows.Alignment);
                Assert.Single(w.Shown);
                Assert.Contains("Đã căn 1 bảng khít nội dung", w.LastShown);
            }
        }

        [Fact]
        public void TableFit_ColumnsAsWideAsTheirText()
        {
            using (var w = Plan())
            {
                InTable(w);
                w.Click("btnTableFit");
                dynamic c = w.Doc.Tables.Item(1).Columns, ps = w.Doc.Sections.Item(1).PageSetup;
                float a = (float)c.Item(1).Width, b = (float)c.Item(2).Width, d = (float)c.Item(3).Width;
                // Column widths follow their text: the number column is narrowest and the long
                // content column is widest. Together the three fill the page width less both
                // margins, compared to one decimal place.
                Assert.True(a < d && d < b, a + " " + b + " " + d);
                Assert.Equal((float)ps.PageWidth - (float)ps.LeftMargin - (float)ps.RightMargin, a + b + d, 1);
            }
        }

        [Fact]
        public void TableWidth_OutsideTables_ConfirmsAndFitsAllGridTables()
        {
            using (var w = Plan(second: true))
            {
                // A cursor at the document start is outside every table, so the tool asks first.
                // Press queues the "Đồng ý" answer before the click that raises the question.
                w.Select(0, 0);
                w.Press("MessageForm", "Đồng ý");
                w.Click("btnTableWidth");
                // The question counts only the two gridded tables, not the plain one.
                Assert.Contains("Áp dụng cho tất cả 2 bảng có kẻ ô trong văn bản?", w.Shown[0]);
                Assert.Contains("Đã co 2 bảng vừa lề trái, phải của trang (căn giữa).", w.LastShown);
                foreach (int i in new[] { 1, 3 })
                {
                    // PreferredWidthType 2 is a percentage, so the gridded tables become 100%
                    // wide. The plain second table keeps type 1, automatic width.
                    Assert.Equal(2, (int)w.Doc.Tables.Item(i).PreferredWidthType);
                    Assert.Equal(100f, (float)w.Doc.Tables.Item(i).PreferredWidth);
                }
                Assert.Equal(1, (int)w.Doc.Tables.Item(2).PreferredWidthType);
            }
        }

        [Fact]
        public void TableTools_OutsideTables_Declined_ChangesNothing()
        {
            using (var w = Plan())
            {
                // No answer is queued, so the confirmation is not accepted. The question is the
                // only dialog shown, and the page break stays in place.
                w.Select(0, 0);
                w.Click("btnTableJump");
                Assert.Contains("Con trỏ không nằm trong bảng. Áp dụng cho tất cả 1 bảng", Assert.Single(w.Shown));
                Assert.Contains("\f", w.Text);
            }
        }

        [Fact]
        public void TableTools_NoGridTable_SaysSo()
        {
            using (var w = Plan(grid: false))
            {
                // With the grid off, the only table does not count, so the tool reports that there
                // is none instead of asking.
                w.Select(0, 0);
                w.Click("btnTableFit");
                Assert.Contains("Văn bản không có bảng kẻ ô nào. Đặt con trỏ trong bảng rồi bấm lại.", w.LastShown);
            }
        }

        [Fact]
        public void TableJump_RemovesPageBreakBeforeAndLetsRowsBreak()
        {
            using (var w = Plan())
            {
                dynamic t = w.Doc.Tables.Item(1);
                // Rows that may not break across pages and paragraphs kept with next are the
                // settings the jump tool must undo.
                t.Rows.AllowBreakAcrossPages = 0;
                t.Range.ParagraphFormat.KeepWithNext = -1;
                InTable(w);
                w.Click("btnTableJump");
                // The page break before the table must be gone, and both settings reversed: -1
                // lets rows break and 0 ends keep-with-next.
                Assert.DoesNotContain("\f", w.Text);
                Assert.Equal(-1, (int)t.Rows.AllowBreakAcrossPages);
                Assert.Equal(0, (int)t.Range.ParagraphFormat.KeepWithNext);
                Assert.Contains("Đã xử lý 1 bảng", w.LastShown);
            }
        }

        [Fact]
        public void TableRepeat_MarksRowsUpToTheCursorAsHeaders()
        {
            using (var w = Plan())
            {
                // The cursor in row 2 makes rows 1 and 2 the repeating heading rows; row 3 stays a
                // normal row.
                w.Select("Rà soát");
                w.Click("btnTableRepeat");
                dynamic rows = w.Doc.Tables.Item(1).Rows;
                Assert.Equal(new[] { -1, -1, 0 }, new[] { (int)rows.Item(1).HeadingFormat, (int)rows.Item(2).HeadingFormat, (int)rows.Item(3).HeadingFormat });
                // A heading row is also kept from breaking across pages.
                Assert.Equal(0, (int)rows.Item(2).AllowBreakAcrossPages);
                Assert.Contains("Đã đặt 2 hàng đầu làm hàng tiêu đề", w.LastShown);
            }
        }

        [Fact]
        public void TableRepeat_OutsideTable_AsksForHeaderRow()
        {
            using (var w = Plan())
            {
                // The title paragraph lies outside any table, so there is no header row to mark.
                w.Select("KẾ HOẠCH");
                w.Click("btnTableRepeat");
                Assert.Contains("Hãy đặt con trỏ (hoặc bôi đen) ở hàng tiêu đề của bảng rồi bấm lại.", w.LastShown);
            }
        }

        // No document ------------------------------------------------------------------------------

        [Theory]
        [InlineData("role")]
        [InlineData("btnBulletDash")]
        [InlineData("btnRuleFull")]
        [InlineData("btnRuleRemove")]
        [InlineData("btnCapStarts")]
        public void NoDocument_Says(string id)
        {
            // No document is open, so every command must stop with the same message.
            using (var w = new Word(null))
            {
                // Roles arrive through OnRole with a cT__ control, and buttons arrive through
                // Click.
                if (id == "role") w.Addin.OnRole(new Ctl("cT__Role1", "ten_loai"));
                else w.Click(id);
                Assert.Contains("Chưa có văn bản nào đang mở.", w.LastShown);
            }
        }
    }
}
