/*
 * Tests the commands that create a document or insert blocks into one, checking each by reading
 * the resulting document back. Each test opens a Word object that is either empty or seeded with
 * paragraphs. It queues answers for any dialog with Answer or Press, then fires one command
 * through Click or an add-in callback given a Ctl that carries an id and a tag. It then inspects
 * text, tables, fonts, borders, the selection and the messages shown. Answers are always queued
 * before the command, since the dialogs open during that call. The helpers split the story into
 * lines, turn a text offset into a range for format checks, and find input boxes by their labels.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>
    /// Create and insert group (J14–J24): each job through Connect's callbacks on the Word
    /// stand-in, with its dialogs answered, and the result read back from the document.
    /// </summary>
    public class CreateInsertJobsTests
    {
        /// <summary>
        /// Every insert command is expected to show this message when no document is open; the
        /// theory below checks it for nine commands.
        /// </summary>
        private const string NoDoc = "Chưa có văn bản nào đang mở.";
        /// <summary>
        /// Expected whenever an insert-at-cursor command runs with the cursor inside a table; the
        /// document must then stay unchanged.
        /// </summary>
        private const string OutOfTable = "Hãy đặt con trỏ ra ngoài bảng rồi thử lại.";
        private const string National = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM";
        /// <summary>
        /// Read once when the class loads, it is compared against the year that the header, motto
        /// and appendix lines print.
        /// </summary>
        private static readonly string Year = DateTime.Now.Year.ToString();

        /// <summary>A district letter with no header, title or signature yet.</summary>
        private static readonly string[] Letter =
        {
            "Thực hiện Kế hoạch số 45/KH-UBND ngày 10/3/2025 của Ủy ban nhân dân tỉnh về chuyển đổi số, Ủy ban nhân dân huyện đề nghị các xã, thị trấn triển khai các nội dung sau:",
            "1. Rà soát hạ tầng công nghệ thông tin tại bộ phận một cửa.",
            "2. Báo cáo kết quả thực hiện trước ngày 30/6/2025.",
        };

        // J14 ---------------------------------------------------------------------------------------

        [Fact]
        public void CreateType_BuildsDecisionWithHeaderBodySignatureAndSelectsFirstBlank()
        {
            // A null argument opens Word with no document, so the document count below is 1 only
            // if the create command made one.
            using (var w = new Word(null))
            {
                // The answer is registered before the command because the dialog opens inside
                // OnCreateType; the lambda fills three labelled boxes and presses the create
                // button.
                w.Answer("CreateDocForm", f =>
                {
                    Fill(f, "Tên cơ quan ban hành", "Sở Nội vụ");
                    Fill(f, "Địa danh", "Hà Giang");
                    Fill(f, "Trích yếu nội dung", "Về việc thành lập Tổ công tác cải cách hành chính");
                    Word.PressIn(f, "Tạo văn bản");
                });
                // The tag carries two parts split by a pipe; the id imitates a ribbon control so
                // the callback can be called directly.
                w.Addin.OnCreateType(new Ctl("cr0_1", "ND30|Quyết định"));

                Assert.Equal(1, (int)w.App.Documents.Count);
                // A decision with header and signature yields exactly two tables, and Lines splits
                // their cell marks so cell texts appear as plain lines.
                Assert.Equal(2, (int)w.Doc.Tables.Count);
                var p = Lines(w.Text);
                // The first two lines come from the header table's first cell: a fixed
                // superior-agency line with a blank, then the typed agency upper-cased.
                Assert.Equal(new[] { "ỦY BAN NHÂN DÂN TỈNH ...", "SỞ NỘI VỤ" }, p.Take(2));
                Assert.Contains(National, p);
                Assert.Contains("Độc lập - Tự do - Hạnh phúc", p);
                Assert.Contains(p, x => x.StartsWith("Hà Giang, ngày"));
                Assert.Contains("QUYẾT ĐỊNH", p);
                Assert.Contains("Về việc thành lập Tổ công tác cải cách hành chính", p);
                Assert.Contains("QUYẾT ĐỊNH:", p);
                Assert.Contains(p, x => x.StartsWith("Điều 1."));
                // Word reports true font flags as -1, so this checks that the article label is
                // bold.
                Assert.Equal(-1, (int)Find(w, "Điều 1.").Font.Bold);
                Assert.Contains("- Như Điều 3;", p);
                Assert.Contains("CHỦ TỊCH", p);
                Assert.Contains("Nguyễn Văn A", p);
                // After building, the selection must sit on the first "..." blank, ready for
                // typing.
                Assert.Equal("...", (string)w.App.Selection.Text);
                Assert.StartsWith("CALSATRO: đã tạo quyết định theo", (string)w.App.StatusBar);
                // No MessageForm may appear; the status bar alone reports success.
                Assert.DoesNotContain(w.Shown, s => s.StartsWith("MessageForm"));
            }
        }

        /// <summary>
        /// Pressing the create button untouched accepts the dialog's defaults, and the library
        /// callback then picks a pack by tag and builds minutes with a two-party signature.
        /// </summary>
        [Fact]
        public void CreateFromLibrary_PartyMinutesSwitchesPackAndSignsTwoParties()
        {
            using (var w = new Word(null))
            {
                w.Press("CreateDocForm", "Tạo văn bản");
                w.Addin.OnQuickType(new Ctl("lib1_14", "HD36|Biên bản"));

                var p = Lines(w.Text);
                Assert.Contains("ĐẢNG CỘNG SẢN VIỆT NAM", p);
                Assert.Contains("*", p);
                Assert.Contains("BIÊN BẢN", p);
                Assert.Contains("NGƯỜI GHI BIÊN BẢN", p);
                Assert.Contains("CHỦ TRÌ", p);
                // The recipients heading must be followed directly by a single archive line, found
                // by skipping to the heading's index.
                Assert.Equal(new[] { "Nơi nhận:", "- Lưu Văn phòng ..." }, p.Skip(Array.IndexOf(p, "Nơi nhận:")).Take(2));
                // Underline 1 is single underline; the recipients heading in this pack is
                // underlined, not italic as in the default one.
                Assert.Equal(1, (int)Find(w, "Nơi nhận:").Font.Underline);
                Assert.Equal(12f, (float)Find(w, "- Lưu Văn phòng ...").Font.Size);
                // Creating from this library entry also moves the pack dropdown to index 1.
                Assert.Equal(1, w.Addin.GetPackIndex(new Ctl("ddPack")));
            }
        }

        /// <summary>
        /// Leaving the agency empty triggers a confirmation; accepting builds one document with
        /// blanks, declining builds none.
        /// </summary>
        [Theory]
        [InlineData("Đồng ý", 1)]
        [InlineData("Không", 0)]
        public void Create_WithoutAgencyName_AsksBeforeLeavingBlanks(string answer, int documents)
        {
            using (var w = new Word(null))
            {
                w.Answer("CreateDocForm", f =>
                {
                    Fill(f, "Tên cơ quan ban hành", "");
                    // The reply is queued inside the dialog callback, before the create button is
                    // pressed, because the question is asked while that press is handled.
                    w.Press("MessageForm", answer);
                    // Pressed from the form's own message loop, so the nested question gets answered.
                    f.BeginInvoke((Action)(() =>
                    {
                        Word.PressIn(f, "Tạo văn bản");
                        // Declining leaves the create dialog open, so the refused case must also
                        // press its cancel button or the test would not return.
                        if (answer == "Không") Word.PressIn(f, "Hủy");
                    }));
                });
                // btnCreate opens CreateDocForm, whose queued answer drives the rest.
                w.Click("btnCreate");

                Assert.Contains(w.Shown, s => s.StartsWith("MessageForm") && s.Contains("Chưa điền tên cơ quan ban hành. Vẫn tạo văn bản (để dấu ... điền sau)?"));
                Assert.Equal(documents, (int)w.App.Documents.Count);
                // In the declined case there is no document, so nothing further can be read.
                if (documents == 0) return;
                var p = Lines(w.Text);
                // With no agency typed, the second header line keeps the "..." blank.
                Assert.Equal("...", p[1]);
                Assert.Contains("V/v ...", p);
                Assert.Contains("Kính gửi: ...", p);
                // The cursor ends up on the recipient line; TrimEnd drops the paragraph mark Word
                // keeps at the end of a paragraph's text.
                Assert.Equal("Kính gửi: ...", (string)w.App.Selection.Paragraphs.Item(1).Range.Text.TrimEnd('\r'));
            }
        }

        // J15 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("btnHeaderAuto", null, "ỦY BAN NHÂN DÂN XÃ ...", National, "Số:        /UBND-...")]
        [InlineData("btnHdrHD36", null, "ĐẢNG ỦY ...", "ĐẢNG CỘNG SẢN VIỆT NAM", "Số      -CV/ĐU")]
        [InlineData("ag1", "1", "SỞ NỘI VỤ", National, "Số:        /SNV-...")]
        public void Header_InsertedAsTableAtTop(string id, string tag, string agency, string national, string number)
        {
            using (var w = new Word(Letter))
            {
                // A null tag means a plain ribbon click; otherwise the agency callback is called
                // with the tag.
                if (tag == null) w.Click(id); else w.Addin.OnAgency(new Ctl(id, tag));

                var p = Lines(w.Text);
                // The header table must start at offset 0, that is, at the very top, before the
                // seeded letter text.
                Assert.Equal(0, (int)w.Doc.Tables.Item(1).Range.Start);
                Assert.Equal(agency, p[1]);
                Assert.Equal(-1, (int)Find(w, agency).Font.Bold);
                Assert.Contains(number, p);
                Assert.Contains(national, p);
                Assert.Contains("..., ngày      tháng      năm " + Year, p);
                Assert.Contains(Letter[0], p);
                // Header insertion is silent: no dialog or message of any kind.
                Assert.Empty(w.Shown);
            }
        }

        /// <summary>
        /// When the document already begins with the national heading, the command asks first;
        /// "Không" leaves zero tables and "Đồng ý" adds the header table.
        /// </summary>
        [Theory]
        [InlineData("Không", 0)]
        [InlineData("Đồng ý", 1)]
        public void Header_WhenNationalHeadingPresent_AsksFirst(string answer, int tables)
        {
            using (var w = new Word(new[] { National, "Độc lập - Tự do - Hạnh phúc" }.Concat(Letter).ToArray()))
            {
                // The reply is queued before the click because the question is asked during it.
                w.Press("MessageForm", answer);
                w.Click("btnHdrND30");

                Assert.Contains("Văn bản đã có \"" + National + "\" ở phần đầu. Vẫn chèn thêm tiêu đề cơ quan ở đầu văn bản?", w.LastShown);
                Assert.Equal(tables, (int)w.Doc.Tables.Count);
            }
        }

        /// <summary>
        /// Each id is a command that needs an open document; the theory checks that every one stops
        /// with the same message.
        /// </summary>
        [Theory]
        [InlineData("btnHeaderAuto")]
        [InlineData("btnPersonalMotto")]
        [InlineData("btnSignAuto")]
        [InlineData("btnInsertAll")]
        [InlineData("btnAppendix")]
        [InlineData("btnCopy0")]
        [InlineData("btnFooterInfo")]
        [InlineData("tt0")]
        [InlineData("urgKhan")]
        public void Insert_WithNoDocument_SaysSo(string id)
        {
            using (var w = new Word(null))
            {
                // The footer command is given contact details first, so only the missing document
                // is left for it to report.
                if (id == "btnFooterInfo") SetAgencyContact(w);
                // An answer is queued for the appendix's AskForm, so any dialog it opens is closed
                // and the test depends only on the missing document.
                if (id == "btnAppendix") w.Press("AskForm", "Đồng ý");
                // Title type and urgency have no button path here and go through their callbacks
                // with tags.
                if (id == "tt0") w.Addin.OnTitleType(new Ctl(id, "Quyết định"));
                else if (id == "urgKhan") w.Addin.OnUrgency(new Ctl(id, "KHẨN"));
                else w.Click(id);
                Assert.Contains(NoDoc, w.LastShown);
            }
        }

        // J16 ---------------------------------------------------------------------------------------

        [Fact]
        public void PersonalMotto_InsertedAtTopWithItalicDateOnTheRight()
        {
            // Three seeded paragraphs; the cursor is placed in the third to show the motto still
            // goes to the top.
            using (var w = new Word("ĐƠN XIN XÁC NHẬN CƯ TRÚ", "Kính gửi: Công an xã Tân Thành.", "Tôi tên là: Nguyễn Thị Hoa, sinh năm 1990."))
            {
                w.Select("Tôi tên");
                w.Click("btnPersonalMotto");

                var p = w.Paras;
                // The first five paragraphs must be the national heading, motto, an empty
                // paragraph, the date line and then the original first paragraph.
                Assert.Equal(new[] { National, "Độc lập - Tự do - Hạnh phúc", "", "..., ngày      tháng      năm " + Year, "ĐƠN XIN XÁC NHẬN CƯ TRÚ" }, p.Take(5));
                dynamic date = w.Doc.Paragraphs.Item(4);
                // Alignment 2 is right-aligned, and the date range must be italic (-1).
                Assert.Equal(2, (int)date.Alignment);
                Assert.Equal(-1, (int)date.Range.Font.Italic);
                // Border index -1 is the top border; line style 1 is a single line on the empty
                // paragraph under the motto.
                Assert.Equal(1, (int)w.Doc.Paragraphs.Item(3).Borders.Item(-1).LineStyle);
            }
        }

        // J17 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("Kế hoạch", new[] { "KẾ HOẠCH", "...", "" })]
        [InlineData("Công văn", new[] { "Kính gửi: ..." })]
        public void TitleType_InsertedAfterCursorParagraph(string type, string[] expected)
        {
            // A title block goes right after the paragraph holding the cursor, pushing the rest
            // down.
            using (var w = new Word(Letter))
            {
                // Selecting the first nine characters puts the cursor in the first paragraph.
                w.Select(Letter[0].Substring(0, 9));
                w.Addin.OnTitleType(new Ctl("tt1", type));

                var p = w.Paras;
                Assert.Equal(Letter[0], p[0]);
                Assert.Equal(expected, p.Skip(1).Take(expected.Length));
                // The next letter paragraph shifts by the inserted count; for "Kế hoạch" three
                // paragraphs are added, so Letter[1] moves to index 4.
                Assert.Equal(Letter[1], p[1 + expected.Length]);
            }
        }

        /// <summary>
        /// With the cursor inside a signature table, title, signature and appendix commands must
        /// refuse and leave the text untouched.
        /// </summary>
        [Theory]
        [InlineData("title")]
        [InlineData("btnSignAuto")]
        [InlineData("btnAppendix")]
        public void InsertAtCursor_InsideTable_AsksToMoveOut(string id)
        {
            using (var w = new Word(Letter))
            {
                w.Select(0, 0);
                // The cursor at offset 0 gets a signature inserted, which makes a table to stand
                // in.
                w.Click("btnSignAuto");
                // Selecting the default signer's name puts the cursor inside a cell of that
                // signature table.
                w.Select("Nguyễn Văn A");
                // The full text is captured after the setup so that any later change by the
                // refused command shows up.
                string before = w.Text;
                if (id == "btnAppendix") w.Press("AskForm", "Đồng ý");
                if (id == "title") w.Addin.OnTitleType(new Ctl("tt0", "Quyết định")); else w.Click(id);

                Assert.Contains(OutOfTable, w.LastShown);
                Assert.Equal(before, w.Text);
            }
        }

        // J18 ---------------------------------------------------------------------------------------

        [Fact]
        public void InsertAll_PutsHeaderOnTopTitleAtCursorAndSignatureAtEnd()
        {
            // A leading empty paragraph gives the cursor a spot above the letter, where the title
            // must go.
            using (var w = new Word(new[] { "" }.Concat(Letter).ToArray()))
            {
                w.Select(0, 0);
                w.Answer("InsertForm", f =>
                {
                    // The document type is the form's first combo box.
                    var type = Word.All(f).OfType<ComboBox>().First();
                    // The entry is picked by display text; FindIndex returns -1 if the text is
                    // absent, which leaves nothing selected.
                    type.SelectedIndex = type.Items.Cast<object>().ToList().FindIndex(x => x.ToString() == "Báo cáo");
                    Fill(f, "Trích yếu nội dung", "Kết quả chuyển đổi số quý II năm 2025");
                    Word.PressIn(f, "Chèn");
                });
                w.Click("btnInsertAll");

                var p = Lines(w.Text);
                Assert.Equal(2, (int)w.Doc.Tables.Count);
                Assert.Equal(0, (int)w.Doc.Tables.Item(1).Range.Start);
                // A report's number pattern carries its own type abbreviation before the agency's.
                Assert.Contains("Số:        /BC-UBND", p);
                int title = Array.IndexOf(p, "BÁO CÁO");
                Assert.Equal("Kết quả chuyển đổi số quý II năm 2025", p[title + 1]);
                // The title sits at the cursor, before the letter, while the signature block goes
                // after the last paragraph.
                Assert.True(title < Array.IndexOf(p, Letter[0]));
                Assert.True(Array.IndexOf(p, Letter[2]) < Array.IndexOf(p, "Nơi nhận:"));
                Assert.Contains("TM. ỦY BAN NHÂN DÂN", p);
                Assert.DoesNotContain(w.Shown, s => s.StartsWith("MessageForm"));
            }
        }

        /// <summary>
        /// The title and signature buttons each open the insert dialog but insert only their own
        /// block; the other block and any header stay absent.
        /// </summary>
        [Theory]
        [InlineData("btnSign", "Nơi nhận:", "QUYẾT ĐỊNH")]
        [InlineData("btnTitle", "QUYẾT ĐỊNH", "Nơi nhận:")]
        public void InsertDialog_OnlyTheChosenBlockAtCursor(string id, string present, string absent)
        {
            using (var w = new Word(Letter))
            {
                // The cursor is in the last letter paragraph, so the inserted block must follow
                // it.
                w.Select(Letter[2].Substring(0, 5));
                w.Answer("InsertForm", f =>
                {
                    var type = Word.All(f).OfType<ComboBox>().First();
                    // Index 1 is the second type in the list; the title case expects that type's
                    // heading, "QUYẾT ĐỊNH".
                    type.SelectedIndex = 1;
                    Word.PressIn(f, "Chèn");
                });
                w.Click(id);

                var p = Lines(w.Text);
                Assert.True(Array.IndexOf(p, Letter[2]) < Array.IndexOf(p, present));
                Assert.DoesNotContain(absent, p);
                // The national heading's absence shows no header was inserted.
                Assert.DoesNotContain(National, p);
            }
        }

        // J19 ---------------------------------------------------------------------------------------

        [Fact]
        public void SignAuto_UsesDefaultSignerAndSavedRecipients()
        {
            // Recipients saved through the personalize form must reappear in an automatic
            // signature.
            using (var w = new Word(Letter))
            {
                w.Answer("PersonalizeForm", f =>
                {
                    // The label text must match exactly for Fill to find the box; the two
                    // recipients are separated by CRLF so each becomes its own line.
                    Fill(f, "Nơi nhận: mỗi nơi một dòng, dòng cuối thường là \"- Lưu: VT, ...\"", "- UBND các xã, thị trấn;\r\n- Lưu: VT, VP.");
                    Word.PressIn(f, "Lưu");
                });
                // sgEdit opens PersonalizeForm, whose queued answer saves the list.
                w.Click("sgEdit");
                w.Select(Letter[2].Substring(0, 5));
                w.Click("btnSignAuto");

                var p = Lines(w.Text);
                int at = Array.IndexOf(p, "Nơi nhận:");
                Assert.True(Array.IndexOf(p, Letter[2]) < at);
                // The saved recipients must follow the heading directly, one per line.
                Assert.Equal(new[] { "- UBND các xã, thị trấn;", "- Lưu: VT, VP." }, p.Skip(at + 1).Take(2));
                // Skipping four lines from the heading passes the two recipients and one more
                // line; then come authority, title, four empty lines of signing space and the
                // default signer's name.
                Assert.Equal(new[] { "TM. ỦY BAN NHÂN DÂN", "CHỦ TỊCH", "", "", "", "", "Nguyễn Văn A" }, p.Skip(at + 4).Take(7));
                // The default recipients heading is italic, unlike the underlined one of the party
                // signature.
                Assert.Equal(-1, (int)Find(w, "Nơi nhận:").Font.Italic);
            }
        }

        /// <summary>
        /// Choosing a saved signer by index tag or a template tag split by a pipe into authority
        /// and title inserts that signature; only the party template underlines the recipients
        /// heading.
        /// </summary>
        [Theory]
        [InlineData("sg1", "OnSigner", "1", "KT. GIÁM ĐỐC", "Trần Thị B", 0)]
        [InlineData("sigTpl4", "OnSigTemplate", "T/M ĐẢNG ỦY|BÍ THƯ", "T/M ĐẢNG ỦY", "Nguyễn Văn A", 1)]
        public void SignerChoice_InsertsThatSignature(string id, string callback, string tag, string authority, string name, int underline)
        {
            using (var w = new Word(Letter))
            {
                w.Select(Letter[2].Substring(0, 5));
                if (callback == "OnSigner") w.Addin.OnSigner(new Ctl(id, tag)); else w.Addin.OnSigTemplate(new Ctl(id, tag));

                var p = Lines(w.Text);
                Assert.Contains(authority, p);
                Assert.Contains(name, p);
                Assert.Equal(underline, (int)Find(w, "Nơi nhận:").Font.Underline);
            }
        }

        // J20 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData(0, "SAO Y", "SY")]
        [InlineData(1, "SAO LỤC", "SL")]
        [InlineData(2, "TRÍCH SAO", "TS")]
        public void CopyBlock_AppendedAtEnd(int k, string title, string abbr)
        {
            // k selects btnCopy0 to btnCopy2, each with its heading and number abbreviation.
            using (var w = new Word(Letter))
            {
                w.Select(0, 0);
                w.Click("btnCopy" + k);

                var p = Lines(w.Text);
                // The copy block alone adds two tables, since the seeded letter has none.
                Assert.Equal(2, (int)w.Doc.Tables.Count);
                Assert.True(Array.IndexOf(p, Letter[2]) < Array.IndexOf(p, title));
                Assert.Contains("Số:      /" + abbr + "-UBND", p);
                Assert.Contains("Nguyễn Văn A", p);
                // The command reports where the block went and that agency and signer come from
                // the saved defaults.
                Assert.Contains("Đã chèn khối " + title + " ở cuối văn bản (cơ quan và người ký mặc định trong Cá nhân hóa).", w.LastShown);
            }
        }

        // J21 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("btnAppendix")]
        [InlineData("btnAppendix2")]
        public void Appendix_OnNewPageWithNumberAndTitle(string id)
        {
            // The appendix goes after the cursor paragraph, behind a page break, with number,
            // upper-cased title and a line tying it to the letter.
            using (var w = new Word(Letter))
            {
                w.Select(Letter[2].Substring(0, 5));
                w.Answer("AskForm", f =>
                {
                    Fill(f, "Số phụ lục", "II");
                    Fill(f, "Tên phụ lục", "Danh mục thiết bị cần trang bị");
                    Word.PressIn(f, "Đồng ý");
                });
                w.Click(id);

                string t = w.Text;
                // Word stores a manual page break as \f right after the last letter paragraph's
                // mark; the title is upper-cased and the default agency closes the attaching line.
                Assert.Contains(Letter[2] + "\r\f" + "Phụ lục II\rDANH MỤC THIẾT BỊ CẦN TRANG BỊ\r(Kèm theo Văn bản số      /      ngày      tháng      năm " + Year + " của ỦY BAN NHÂN DÂN XÃ ...)\r", t);
                // Statistic 2 counts pages, so the break must produce exactly two.
                Assert.Equal(2, (int)w.Doc.ComputeStatistics(2));
            }
        }

        [Fact]
        public void Appendix_Cancelled_LeavesDocument()
        {
            // Cancelling the appendix dialog must leave the text exactly as it was.
            using (var w = new Word(Letter))
            {
                string before = w.Text;
                w.Press("AskForm", "Hủy");
                w.Click("btnAppendix");
                Assert.Equal(before, w.Text);
            }
        }

        // J22 ---------------------------------------------------------------------------------------

        [Fact]
        public void FooterInfo_WritesContactLineIntoFooter()
        {
            // Once contact details are saved, the footer command writes them as one labelled line
            // into the first section's footer.
            using (var w = new Word(Letter))
            {
                SetAgencyContact(w);
                w.Click("btnFooterInfo");

                // Footers.Item(1) is the section's primary footer.
                dynamic footer = w.Doc.Sections.Item(1).Footers.Item(1).Range;
                Assert.Equal("Địa chỉ: Số 8 đường Trần Phú, xã Tân Thành; Điện thoại: 0219 3867 123; Email: ubnd@tanthanh.gov.vn\r", (string)footer.Text);
                dynamic p = footer.Paragraphs.Item(1);
                // Alignment 1 is centred, at 10 points, with a single top border (index -1)
                // separating it from the page.
                Assert.Equal(1, (int)p.Alignment);
                Assert.Equal(10f, (float)p.Range.Font.Size);
                Assert.Equal(1, (int)p.Borders.Item(-1).LineStyle);
                Assert.Contains("Đã chèn thông tin cơ quan vào chân trang.", w.LastShown);
            }
        }

        [Fact]
        public void FooterInfo_WithoutContactDetails_SaysWhereToFillThem()
        {
            // Without saved contact details, the command explains where to enter them and writes
            // nothing.
            using (var w = new Word(Letter))
            {
                w.Click("btnFooterInfo");
                Assert.Contains("Cơ quan \"UBND xã/phường\" chưa có địa chỉ, điện thoại, email, website. Hãy điền trong Cá nhân hóa → Cơ quan ban hành.", w.LastShown);
                // An empty footer range holds only its final paragraph mark.
                Assert.Equal("\r", (string)w.Doc.Sections.Item(1).Footers.Item(1).Range.Text);
            }
        }

        // J23 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("urgThuongKhan", "THƯỢNG KHẨN", "THƯỢNG KHẨN", 1)]
        [InlineData("urgNoiBo", "~LƯU HÀNH NỘI BỘ", "LƯU HÀNH NỘI BỘ", 0)]
        public void Urgency_CentredBoldLine_BoxedUnlessTilde(string id, string tag, string text, int box)
        {
            // The urgency tag becomes a centred bold line after the cursor paragraph; a leading
            // tilde is dropped and removes the box.
            using (var w = new Word(Letter))
            {
                w.Select(Letter[0].Substring(0, 9));
                w.Addin.OnUrgency(new Ctl(id, tag));

                // The cursor is in the first paragraph, so the line becomes paragraph two.
                Assert.Equal(text, w.Paras[1]);
                dynamic p = w.Doc.Paragraphs.Item(2);
                Assert.Equal(1, (int)p.Alignment);
                Assert.Equal(-1, (int)p.Range.Font.Bold);
                // Border index -3 is the bottom border; style 1 when boxed and 0 for a tilde tag.
                Assert.Equal(box, (int)p.Borders.Item(-3).LineStyle);
            }
        }

        [Fact]
        public void Urgency_InTable_GoesToEndOfCell()
        {
            // With the cursor in a table cell, the urgency line is added as the cell's last
            // paragraph, not after the table.
            using (var w = new Word(Letter))
            {
                w.Select(0, 0);
                w.Click("btnHeaderAuto");
                // Selecting the agency line places the cursor in the header table's first cell.
                w.Select("ỦY BAN NHÂN DÂN XÃ ...");
                w.Addin.OnUrgency(new Ctl("urgHoaToc", "HỎA TỐC"));

                var cell = (string)w.Doc.Tables.Item(1).Cell(1, 1).Range.Text;
                // Cell text ends with \r\a, so the new line must sit just before the end-of-cell
                // mark.
                Assert.EndsWith("\rHỎA TỐC\r\a", cell);
            }
        }

        // J24 ---------------------------------------------------------------------------------------

        [Theory]
        [InlineData("btnPlaceDate")]
        [InlineData("btnPlaceDate2")]
        public void PlaceDate_ReplacesSelectionWithTodayInItalics(string id)
        {
            // A placeholder paragraph is added at the end and selected; the date line must replace
            // it there.
            using (var w = new Word(Letter.Concat(new[] { "[ngày ký]" }).ToArray()))
            {
                w.Select("[ngày ký]");
                w.Click(id);

                var d = DateTime.Now;
                // The expected day is always padded to two digits, but the month only when below
                // 3: the 5th of March gives "05 tháng 3", while February gives "02".
                string line = "..., ngày " + d.Day.ToString("00") + " tháng " + (d.Month < 3 ? d.Month.ToString("00") : d.Month.ToString()) + " năm " + d.Year;
                Assert.Equal(line, w.Paras.Last());
                dynamic r = Find(w, line);
                Assert.Equal(-1, (int)r.Font.Italic);
                Assert.Equal(14f, (float)r.Font.Size);
                // After insertion the cursor is collapsed just past the date.
                Assert.Equal((int)r.End, (int)w.App.Selection.Start);
            }
        }

        // Helpers -----------------------------------------------------------------------------------

        /// <summary>The story's lines: paragraphs and cell texts, marks left out.</summary>
        private static string[] Lines(string text) => text.Split('\r', '\a', '\f');

        /// <summary>The range of the first occurrence of the text in the main story.</summary>
        private static dynamic Find(Word w, string text)
        {
            // Offsets found in the story text are used directly as range positions, so this relies
            // on both counting characters the same way.
            int i = w.Text.IndexOf(text, StringComparison.Ordinal);
            // Failing here names the missing text, not a range error.
            Assert.True(i >= 0, "not found: " + text);
            return w.Doc.Range(i, i + text.Length);
        }

        /// <summary>Types into the box under the label with this text.</summary>
        private static void Fill(Form f, string label, string text)
        {
            // First throws if no label matches exactly; each label is expected to be unique on the
            // form.
            var l = Word.All(f).OfType<Label>().First(x => x.Text == label);
            // The input box is taken to be the control added right after its label in the same
            // parent.
            var box = l.Parent.Controls[l.Parent.Controls.GetChildIndex(l) + 1];
            box.Text = text;
        }

        /// <summary>Fills the default agency's address, phone and email through Cá nhân hóa (agEdit).</summary>
        private static void SetAgencyContact(Word w)
        {
            // The answer fills only address, phone and email, then saves, before agEdit opens the
            // form.
            w.Answer("PersonalizeForm", f =>
            {
                Fill(f, "Địa chỉ (chân trang)", "Số 8 đường Trần Phú, xã Tân Thành");
                Fill(f, "Điện thoại", "0219 3867 123");
                Fill(f, "Email", "ubnd@tanthanh.gov.vn");
                Word.PressIn(f, "Lưu");
            });
            w.Click("agEdit");
        }
    }
}
