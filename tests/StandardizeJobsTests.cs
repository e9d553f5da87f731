/*
 * Runs each standardize command on a `Word` harness built from fixed paragraphs, by clicking its
 * ribbon id, and then checks two things: the dialog text recorded in `Shown`/`LastShown`, and the
 * document's paragraphs, fonts, alignment and page setup. A dialog's answer is queued with `Press`
 * before the `Click` that opens it. `Decision` and `Body` supply the text. `Para` finds a
 * paragraph by its opening words, `AddTable` and `LaidOut` build the table layouts, and `Cm`/`Mm`
 * turn expected lengths into points. Each test disposes its harness in a `using` block.
 */
using System;
using System.Linq;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>The standardize group (J1–J13): each job through Connect's callbacks on the Word stand-in.</summary>
    public class StandardizeJobsTests
    {
        /// <summary>A decision of a provincial people's committee, typed as plain paragraphs.</summary>
        private static readonly string[] Decision =
        {
            "ỦY BAN NHÂN DÂN TỈNH BẮC NINH",
            "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
            "Độc lập - Tự do - Hạnh phúc",
            "Số: 125/QĐ-UBND",
            "Bắc Ninh, ngày 15 tháng 3 năm 2024",
            "quyết định",
            "Về việc thành lập Tổ công tác cải cách hành chính tỉnh",
            "Căn cứ Luật Tổ chức chính quyền địa phương ngày 19 tháng 6 năm 2015;",
            "Xét đề nghị của Giám đốc Sở Nội vụ.",
            "Điều 1. Thành lập Tổ công tác cải cách hành chính tỉnh gồm các thành viên có tên tại danh sách kèm theo.",
            "Tổ công tác có nhiệm vụ giúp Chủ tịch Ủy ban nhân dân tỉnh chỉ đạo, đôn đốc việc thực hiện cải cách hành chính.",
            "Điều 2. Quyết định này có hiệu lực kể từ ngày ký.",
            "Nơi nhận:",
            "- Như Điều 2;",
            "- Lưu: VT.",
            "KT. CHỦ TỊCH",
            "PHÓ CHỦ TỊCH",
            "Nguyễn Văn An",
        };

        /// <summary>The body of a report without header, title or signature.</summary>
        private static readonly string[] Body =
        {
            "Thực hiện Kế hoạch số 12/KH-UBND ngày 10 tháng 01 năm 2024 của Ủy ban nhân dân tỉnh, Sở Nội vụ báo cáo như sau:",
            "Trong quý I, Sở đã tổ chức rà soát thủ tục hành chính thuộc thẩm quyền giải quyết.",
            "Các đơn vị tiếp tục thực hiện nghiêm kỷ luật, kỷ cương hành chính.",
        };

        /// <summary>
        /// Returns the first paragraph whose text begins with `start`, compared ordinally so
        /// accented Vietnamese must match exactly. It throws when nothing matches, so a missing
        /// line fails the test at once instead of yielding null.
        /// </summary>
        private static dynamic Para(Word w, string start)
        {
            int n = (int)w.Doc.Paragraphs.Count;
            // Word paragraph collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= n; i++)
            {
                dynamic p = w.Doc.Paragraphs.Item(i);
                if (((string)p.Range.Text).StartsWith(start, StringComparison.Ordinal)) return p;
            }
            throw new InvalidOperationException("no paragraph: " + start);
        }

        /// <summary>A table of 2 columns before the paragraph at the position (the end: -1), with borders or without.</summary>
        private static void AddTable(Word w, int at, bool grid, params string[] cells)
        {
            // -1 means the end. `Content.End - 1` is the position just before the final paragraph
            // mark, so the table goes before the last paragraph and not past the document's end.
            if (at < 0) at = w.Doc.Content.End - 1;
            // The row count is `cells.Length / 2`, so 6 cells give 3 rows of 2. The range is
            // collapsed at `at`, so no text is replaced.
            dynamic t = w.Doc.Tables.Add(w.Doc.Range(at, at), cells.Length / 2, 2);
            // Enable 1 draws all borders and 0 removes them; the table jobs below tell bordered
            // tables from borderless ones by this.
            t.Borders.Enable = grid ? 1 : 0;
            // Cells fill row by row: i = 0 goes to (1,1), 1 to (1,2), 2 to (2,1). A `\r` inside a
            // cell's text makes separate paragraphs within that cell.
            for (int i = 0; i < cells.Length; i++) t.Cell(i / 2 + 1, i % 2 + 1).Range.Text = cells[i];
        }

        /// <summary>The decision as agencies lay it out: the header and the signature in borderless tables.</summary>
        private static Word LaidOut(Func<string, string> typing)
        {
            // Skip(5).Take(7) keeps Decision[5..11], from the lowercase title through Điều 2, and
            // an empty last paragraph is added to give the signature table a place. Only these
            // lines pass through `typing`, so the table text is never altered.
            var w = new Word(Decision.Skip(5).Take(7).Concat(new[] { "" }).Select(typing).ToArray());
            // Position 0 puts the header table before the first paragraph. The left cell holds the
            // agency and number; the right holds the motto lines and the place and date.
            AddTable(w, 0, false, "ỦY BAN NHÂN DÂN TỈNH BẮC NINH\rSố: 125/QĐ-UBND", "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM\rĐộc lập - Tự do - Hạnh phúc\rBắc Ninh, ngày 15 tháng 3 năm 2024");
            // The three empty paragraphs in the right cell keep space between the signing titles
            // and the name.
            AddTable(w, -1, false, "Nơi nhận:\r- Như Điều 2;\r- Lưu: VT.", "KT. CHỦ TỊCH\rPHÓ CHỦ TỊCH\r\r\r\rNguyễn Văn An");
            return w;
        }

        /// <summary>
        /// Converts centimetres to points at 72 per inch and 2.54 cm per inch, so Cm(1.27) = 36 pt.
        /// </summary>
        private static float Cm(double cm) => (float)(cm * 72.0 / 2.54);
        /// <summary>
        /// Converts millimetres to points, so Mm(210) ≈ 595.3 pt and Mm(30) ≈ 85.0 pt.
        /// </summary>
        private static float Mm(double mm) => (float)(mm * 72.0 / 25.4);

        [Fact]
        public void AutoStandardizeLaysOutTheWholeDecision()
        {
            // 11 lines up to Decision[10], then 40 more copies of Decision[10], then the last 7
            // lines make a document of 58 paragraphs.
            var longer = Decision.Take(11).Concat(Enumerable.Repeat(Decision[10], 40)).Concat(Decision.Skip(11)).ToArray();
            using (var w = new Word(longer))
            {
                // The Arial paragraph is the single font change the result reports. The .VnTime
                // paragraph uses a TCVN3 font, so it is left for Unicode conversion and not
                // renamed.
                Para(w, "Xét đề nghị").Range.Font.Name = "Arial";
                Para(w, "Căn cứ").Range.Font.Name = ".VnTime";
                // Choosing the two-sided layout before Auto turns on mirrored margins (-1, Word's
                // true) and the 'in 2 mặt đối xứng' wording.
                w.Addin.OnLayoutChanged(new Ctl("ddLayout"), "twoSide", 1);
                w.Click("btnAuto");
                Assert.StartsWith("ResultForm: ", w.LastShown);
                Assert.Contains("Đã chuẩn hóa theo Nghị định 30/2020/NĐ-CP", w.LastShown);
                Assert.Contains("Khổ A4, lề trên 20, dưới 20, trái 30, phải 15 mm, in 2 mặt đối xứng", w.LastShown);
                Assert.Contains("căn đều hai lề cho 58 đoạn nội dung", w.LastShown);
                Assert.Contains("Nhận diện và định dạng 58 đoạn thể thức", w.LastShown);
                Assert.Contains("Đổi phông 1 chỗ sang Times New Roman", w.LastShown);
                Assert.Contains("Còn 1 đoạn phông TCVN3: bấm Chuyển mã Unicode rồi chuẩn hóa lại.", w.LastShown);
                Assert.Contains("Đã đánh số trang ở giữa phía trên, trang đầu không hiện số.", w.LastShown);
                dynamic ps = w.Doc.Sections.Item(1).PageSetup;
                Assert.Equal(Mm(210), (float)ps.PageWidth, 1);
                Assert.Equal(Mm(30), (float)ps.LeftMargin, 1);
                Assert.Equal(-1, (int)ps.MirrorMargins);
                // Styles.Item(-1) is Word's Normal style.
                Assert.Equal("Times New Roman", (string)w.Doc.Styles.Item(-1).Font.Name);
                // Headers.Item(1) is the primary header, and field type 33 is a PAGE field.
                Assert.Equal(33, (int)w.Doc.Sections.Item(1).Headers.Item(1).Range.Fields.Item(1).Type);
                dynamic national = Para(w, "CỘNG HÒA");
                Assert.Equal(-1, (int)national.Range.Font.Bold);
                Assert.Equal(1, (int)national.Alignment);
                // Decision[5] was typed in lowercase; Auto writes the document type name in
                // capitals.
                Assert.Equal("QUYẾT ĐỊNH", w.Paras[5]);
                dynamic body = Para(w, "Tổ công tác có");
                // Alignment 3 is justified (1, above, is centred), and the expected first-line
                // indent of 1.27 cm equals 36 pt.
                Assert.Equal(3, (int)body.Alignment);
                Assert.Equal(14f, (float)body.Range.Font.Size);
                Assert.Equal(Cm(1.27), (float)body.FirstLineIndent, 1);
                Assert.Equal(-1, (int)Para(w, "Điều 2.").Range.Font.Bold);
                Assert.Equal(-1, (int)Para(w, "Nguyễn Văn An").Range.Font.Bold);
            }
        }

        [Fact]
        public void AutoLeavesTcvn3ForConversion_ThenAutoAgainGivesThePackFont()
        {
            // A TCVN3-encoded line is inserted after Decision[10]. The first Auto leaves it alone,
            // Tcvn converts it, and only the second Auto then puts Times New Roman on the whole
            // content.
            using (var w = new Word(Decision.Take(11).Concat(new[] { "Céng hoµ x· héi chñ nghÜa ViÖt Nam." }).Concat(Decision.Skip(11)).ToArray()))
            {
                Para(w, "Céng").Range.Font.Name = ".VnTime";
                w.Click("btnAuto");
                w.Click("btnTcvn");
                w.Click("btnAuto");
                Assert.Equal("Cộng hoà xã hội chủ nghĩa Việt Nam.", w.Paras[11]);
                Assert.Equal("Times New Roman", (string)w.Doc.Content.Font.Name);
            }
        }

        [Fact]
        public void ResultFormUndoPutsTheDocumentBack()
        {
            using (var w = new Word(Decision))
            {
                // The undo answer is queued before the click because ResultForm opens during Auto.
                // 72 pt is one inch (25.4 mm), the left margin the audit reports for an
                // unstandardized document.
                w.Press("ResultForm", "Hoàn tác");
                w.Click("btnAuto");
                Assert.Equal(Decision, w.Paras);
                Assert.Equal(0, (int)Para(w, "CỘNG HÒA").Alignment);
                Assert.Equal(72f, (float)w.Doc.Sections.Item(1).PageSetup.LeftMargin);
            }
        }

        [Fact]
        public void UndoRevertsTheLastCommand()
        {
            // Body[0], three empty paragraphs and Body[1] make 5 paragraphs; the empty run shrinks
            // to one, leaving 3.
            using (var w = new Word(Body[0], "", "", "", Body[1]))
            {
                w.Click("btnEmpty");
                Assert.Equal(3, w.Paras.Length);
                int shown = w.Shown.Count;
                w.Click("btnUndo");
                Assert.Equal(5, w.Paras.Length);
                // Undo adds no dialog of its own, so the count taken after the empty-line message
                // stays the same.
                Assert.Equal(shown, w.Shown.Count);
            }
        }

        [Fact]
        public void UndoWithNothingLeftSaysSo()
        {
            using (var w = new Word(Body))
            {
                // No command has run before this click.
                w.Click("btnUndo");
                Assert.Equal("MessageForm: Không còn thao tác nào để hoàn tác.", w.LastShown);
            }
        }

        [Theory]
        [InlineData("Áp dụng cấu hình này", 1)]
        [InlineData("Đóng", 0)]
        public void DetectShowsTheFactsAndAdoptsThePartyPack(string button, int pack)
        {
            // Party-style header lines make detection cite the 05-HD/VPTW guidance and fill
            // agency, number and type name from them.
            using (var w = new Word("ĐẢNG BỘ TỈNH BẮC NINH", "HUYỆN ỦY TIÊN DU", "ĐẢNG CỘNG SẢN VIỆT NAM", "Số 45-TB/HU",
                "Tiên Du, ngày 10 tháng 4 năm 2024", "THÔNG BÁO", "Kết luận của Ban Thường vụ Huyện ủy về công tác cán bộ", Body[1]))
            {
                // Pack index 0 is selected at the start. The DetectForm button decides whether
                // detection switches it to 1 ('Áp dụng cấu hình này') or leaves it at 0 ('Đóng').
                Assert.Equal(0, w.Addin.GetPackIndex(new Ctl("ddPack")));
                w.Press("DetectForm", button);
                w.Click("btnDetect");
                Assert.StartsWith("DetectForm: ", w.LastShown);
                Assert.Contains("Hướng dẫn 05-HD/VPTW", w.LastShown);
                Assert.Contains("Cơ quan ban hành: | HUYỆN ỦY TIÊN DU", w.LastShown);
                Assert.Contains("Số ký hiệu: | Số 45-TB/HU", w.LastShown);
                Assert.Contains("Tên loại văn bản: | THÔNG BÁO", w.LastShown);
                Assert.Equal(pack, w.Addin.GetPackIndex(new Ctl("ddPack")));
                // Detection only reports, so the body paragraph at index 7 is unchanged.
                Assert.Equal(Body[1], w.Paras[7]);
            }
        }

        [Theory]
        [InlineData(false, "Tổng cộng 9 nhóm vấn đề.", "✗ 6 từ gõ Telex/VNI chưa thành chữ Việt (vd. coong → công)")]
        [InlineData(true, "✓ Không phát hiện vấn đề nào.", "(5 đoạn nội dung, 1 trang)")]
        public void AuditReportsTheFormatWithoutChangingIt(bool standardized, string verdict, string line)
        {
            // In the unstandardized case, each of the three 'cải cách' in the laid-out lines
            // becomes 'cari cachs', which is two Telex-typed words each, hence '6 từ'. The table
            // text is not passed through `typing`.
            using (var w = LaidOut(t => standardized ? t : t.Replace("cải cách", "cari cachs")))
            {
                if (standardized) w.Click("btnAuto");
                string before = w.Text;
                w.Click("btnAudit");
                Assert.StartsWith("ReportForm: ", w.LastShown);
                Assert.Contains("theo Nghị định 30/2020/NĐ-CP", w.LastShown);
                Assert.Contains(verdict, w.LastShown);
                Assert.Contains(line, w.LastShown);
                // The document's 72 pt left margin reads as 25.4 mm, checked against the 30 mm
                // rule.
                if (!standardized) Assert.Contains("✗ Lề trái: 25.4 mm (quy chuẩn 30 mm)", w.LastShown);
                // The audit must not edit anything, so the whole text is compared before and
                // after.
                Assert.Equal(before, w.Text);
            }
        }

        [Theory]
        [InlineData("btnPartHeader", "Đã chuẩn hóa 5 dòng của phần tiêu đề đầu trang", "CỘNG HÒA", 13f, "quyết định")]
        [InlineData("btnPartTitle", "Đã căn giữa, định dạng 2 dòng tên loại, trích yếu, kính gửi.", "QUYẾT ĐỊNH", 14f, "CỘNG HÒA")]
        [InlineData("btnPartBody", "định dạng 5 đoạn đề mục, điều, căn cứ.", "Điều 1.", 14f, "KT. CHỦ TỊCH")]
        [InlineData("btnPartSign", "Đã chuẩn hóa 6 dòng của khối nơi nhận và chữ ký.", "KT. CHỦ TỊCH", 14f, "Điều 1.")]
        public void PartsStandardizeOnlyTheirLines(string id, string message, string line, float size, string untouched)
        {
            using (var w = new Word(Decision))
            {
                // Each part button touches only its own lines. The checked line gets Times New
                // Roman at the given size (13 pt for the header, 14 elsewhere), while a line from
                // another part keeps Bold 0.
                w.Click(id);
                Assert.StartsWith("MessageForm: ", w.LastShown);
                Assert.Contains(message, w.LastShown);
                dynamic p = Para(w, line);
                Assert.Equal(size, (float)p.Range.Font.Size);
                Assert.Equal("Times New Roman", (string)p.Range.Font.Name);
                Assert.Equal(0, (int)Para(w, untouched).Range.Font.Bold);
            }
        }

        [Fact]
        public void PartHeaderOffersTheDefaultHeader()
        {
            using (var w = new Word(Body))
            {
                // Agreeing to the prompt inserts the default commune-level header above the body,
                // and the body's last line stays last.
                w.Press("MessageForm", "Đồng ý");
                w.Click("btnPartHeader");
                Assert.Contains("Không thấy phần quốc hiệu", w.Shown[0]);
                Assert.Contains("(UBND xã/phường)", w.Shown[0]);
                Assert.Contains("CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM", w.Text);
                Assert.Contains("ỦY BAN NHÂN DÂN XÃ ...", w.Text);
                Assert.EndsWith(Body[2], w.Paras.Last());
            }
        }

        [Fact]
        public void PartTitleWithoutTitleSaysSo()
        {
            using (var w = new Word(Body))
            {
                // With no recognizable title the job only shows a message, and the paragraphs stay
                // unchanged.
                w.Click("btnPartTitle");
                Assert.Equal("MessageForm: Không nhận diện được tên loại, trích yếu. Dùng Chèn → Tên loại trích yếu để chèn.", w.LastShown);
                Assert.Equal(Body, w.Paras);
            }
        }

        [Fact]
        public void PartSignOffersTheDefaultSigner()
        {
            using (var w = new Word(Body))
            {
                // The default signer block is inserted after the body: 'TM. ỦY BAN NHÂN DÂN' must
                // appear past Body[2], while the text still starts with Body[0].
                w.Press("MessageForm", "Đồng ý");
                w.Click("btnPartSign");
                Assert.Contains("Không thấy khối nơi nhận, chữ ký. Chèn khối của người ký mặc định (Chủ tịch (TM.))", w.Shown[0]);
                Assert.StartsWith(Body[0], w.Text);
                int at = w.Text.IndexOf(Body[2], StringComparison.Ordinal);
                Assert.True(w.Text.IndexOf("TM. ỦY BAN NHÂN DÂN", StringComparison.Ordinal) > at);
                Assert.Contains("Nguyễn Văn A", w.Text);
                Assert.Contains("Nơi nhận", w.Text);
            }
        }

        [Theory]
        [InlineData("btnTables")]
        [InlineData("btnTableStd")]
        public void TablesStandardizesOnlyBorderedTables(string id)
        {
            using (var w = new Word(Body))
            {
                // A borderless header table comes first and a bordered 3-row grid goes at the end;
                // only the grid is counted ('1 bảng').
                AddTable(w, 0, false, "SỞ NỘI VỤ", "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM");
                AddTable(w, -1, true, "STT", "Đơn vị", "1", "Văn phòng Sở", "2", "Phòng Cải cách hành chính");
                w.Click(id);
                Assert.Equal("MessageForm: Đã chuẩn hóa 1 bảng: vừa lề trang, căn giữa, lặp dòng tiêu đề, không tách dòng khi sang trang.", w.LastShown);
                // Tables are numbered by position, so the grid added at the end is Item(2).
                dynamic grid = w.Doc.Tables.Item(2), plain = w.Doc.Tables.Item(1);
                // Rows.Alignment 1 centres the table, HeadingFormat -1 repeats row 1 on each page,
                // AllowBreakAcrossPages 0 keeps each row on one page, and the left padding is 4
                // pt.
                Assert.Equal(1, (int)grid.Rows.Alignment);
                Assert.Equal(-1, (int)grid.Rows.Item(1).HeadingFormat);
                Assert.Equal(-1, (int)grid.Rows.Item(1).Range.Font.Bold);
                Assert.Equal(0, (int)grid.Rows.AllowBreakAcrossPages);
                Assert.Equal(4f, (float)grid.LeftPadding);
                Assert.Equal("Times New Roman", (string)grid.Cell(3, 2).Range.Font.Name);
                // The borderless table keeps left alignment and Calibri.
                Assert.Equal(0, (int)plain.Rows.Alignment);
                Assert.Equal("Calibri", (string)plain.Range.Font.Name);
            }
        }

        [Fact]
        public void TablesWithoutBorderedTableSaysSo()
        {
            using (var w = new Word(Body))
            {
                AddTable(w, 0, false, "SỞ NỘI VỤ", "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM");
                w.Click("btnTables");
                Assert.Equal("MessageForm: Không có bảng kẻ ô nào (bảng phần đầu, chữ ký không kẻ ô được giữ nguyên).", w.LastShown);
            }
        }

        [Theory]
        [InlineData("btnStdSel")]
        [InlineData("cT__btnStdSel")]
        public void SelectionStandardizesOnlyTheSelectedParagraphs(string id)
        {
            using (var w = new Word(Body))
            {
                // Both ids must appear in the ribbon XML for Word documents, so each one is a
                // reachable button.
                Assert.Contains("\"" + id + "\"", w.Addin.GetCustomUI("Microsoft.Word.Document"));
                // The selection runs from the start of Body[1] to five characters into Body[2]. A
                // partly selected paragraph counts as whole, giving '2 đoạn'.
                w.Select(w.Text.IndexOf("Trong quý", StringComparison.Ordinal), w.Text.IndexOf("Các đơn vị", StringComparison.Ordinal) + 5);
                w.Click(id);
                Assert.Equal("MessageForm: Đã chuẩn hóa 2 đoạn trong vùng chọn.", w.LastShown);
                foreach (string t in Body.Skip(1))
                {
                    dynamic p = Para(w, t);
                    Assert.Equal(3, (int)p.Alignment);
                    Assert.Equal("Times New Roman", (string)p.Range.Font.Name);
                    Assert.Equal(14f, (float)p.Range.Font.Size);
                }
                // Body[0] lies outside the selection, so it keeps alignment 0 and 11 pt.
                Assert.Equal(0, (int)Para(w, Body[0]).Alignment);
                Assert.Equal(11f, (float)Para(w, Body[0]).Range.Font.Size);
            }
        }

        [Fact]
        public void EmptyLinesKeepOneOfEachRun()
        {
            // Runs of 3 and 2 empty paragraphs each keep one, so 2 + 1 = 3 are removed.
            using (var w = new Word(Body[0], "", "", "", Body[1], "", "", Body[2]))
            {
                w.Click("btnEmpty");
                Assert.Equal("MessageForm: Đã xóa 3 dòng trống thừa.", w.LastShown);
                Assert.Equal(new[] { Body[0], "", Body[1], "", Body[2] }, w.Paras);
            }
        }

        [Theory]
        [InlineData(false, new[] { "1.\tPhòng Tổ chức cán bộ;", "2.\tPhòng Cải cách hành chính;", "3.\tVăn phòng Sở." })]
        [InlineData(true, new[] { "1.\tPhòng Tổ chức cán bộ;", "2.\tPhòng Cải cách hành chính;", "Văn phòng Sở." })]
        public void ListNumbersBecomeText(bool selection, string[] expected)
        {
            using (var w = new Word(Body[0], "Phòng Tổ chức cán bộ;", "Phòng Cải cách hành chính;", "Văn phòng Sở."))
            {
                // Automatic numbering is applied from the first 'Phòng' to the end, covering the
                // three list paragraphs.
                w.Doc.Range(w.Text.IndexOf("Phòng", StringComparison.Ordinal), w.Doc.Content.End).ListFormat.ApplyNumberDefault();
                // The selection covers parts of the first two list paragraphs, so only those get a
                // typed '1.\t' and '2.\t'. The third keeps list type 3 (simple numbering) and has
                // no typed number.
                if (selection) w.Select("Tổ chức cán bộ;\rPhòng Cải");
                w.Click("btnListToText");
                Assert.Equal("MessageForm: Đã chuyển số thứ tự tự động thành chữ (không còn tự nhảy số).", w.LastShown);
                Assert.Equal(expected, w.Paras.Skip(1).ToArray());
                Assert.Equal(0, (int)Para(w, "1.").Range.ListFormat.ListType);
                Assert.Equal(selection ? 3 : 0, (int)w.Doc.Paragraphs.Last.Range.ListFormat.ListType);
            }
        }

        [Theory]
        [InlineData("Đồng ý", 0, "MessageForm: Đã xóa 2 nhận xét. Có thể Ctrl+Z để hoàn tác.")]
        [InlineData("Không", 2, "MessageForm: Xóa tất cả nhận xét trong văn bản, kể cả nhận xét của người dùng?")]
        public void DeleteAllCommentsAsksFirst(string answer, int left, string last)
        {
            using (var w = new Word(Body))
            {
                // Two comments are added, on paragraphs 1 and 3. The answer decides whether both
                // go (0 left) or both stay, in which case the question is the last dialog.
                w.Doc.Comments.Add(w.Doc.Paragraphs.Item(1).Range, "Bổ sung số liệu quý I.");
                w.Doc.Comments.Add(w.Doc.Paragraphs.Item(3).Range, "Nêu rõ đơn vị vi phạm.");
                w.Press("MessageForm", answer);
                w.Click("btnDelAllComments");
                Assert.Equal(last, w.LastShown);
                Assert.Equal(left, (int)w.Doc.Comments.Count);
                // The paragraph text is unchanged whichever answer is given.
                Assert.Equal(Body, w.Paras);
            }
        }

        [Theory]
        [InlineData("btnAuto")]
        [InlineData("btnUndo")]
        [InlineData("btnDetect")]
        [InlineData("btnAudit")]
        [InlineData("btnPartHeader")]
        [InlineData("btnPartTitle")]
        [InlineData("btnPartBody")]
        [InlineData("btnPartSign")]
        [InlineData("btnTables")]
        [InlineData("btnStdSel")]
        [InlineData("btnEmpty")]
        [InlineData("btnListToText")]
        [InlineData("btnDelAllComments")]
        public void NoDocumentOpenSaysSo(string id)
        {
            // Word(null) leaves no active document, and every listed command must stop with the
            // same message.
            using (var w = new Word(null))
            {
                // Delete-all may ask first, so its answer is queued; the expected last dialog is
                // still the no-document message.
                if (id == "btnDelAllComments") w.Press("MessageForm", "Đồng ý");
                w.Click(id);
                Assert.Equal("MessageForm: Chưa có văn bản nào đang mở.", w.LastShown);
            }
        }
    }
}
