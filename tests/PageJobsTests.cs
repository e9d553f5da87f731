/*
 * Tests for the add-in's page commands. Each test builds a document from paragraph strings, clicks
 * a ribbon id, and then checks three things: the last message shown, each section's page setup,
 * and the printed pages. Dialog replies are registered with Answer or Press before the Click that
 * opens the dialog. Inside a dialog, radio buttons and check boxes are found by their visible text
 * and numeric boxes by their order. The printed pages are split into line arrays whose first line
 * is the header.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>The page group (J34–J43): page setup, margins, sections, blank pages, page numbers.</summary>
    public class PageJobsTests
    {
        /// <summary>
        /// A short document with fifteen paragraphs. Tests find positions in it by text, and
        /// InsertSectionAtCursor relies on index 9 being the paragraph that starts "Điều 2.".
        /// </summary>
        private static readonly string[] Decision =
        {
            "ỦY BAN NHÂN DÂN TỈNH BẮC NINH",
            "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
            "Độc lập - Tự do - Hạnh phúc",
            "Số: 125/QĐ-UBND",
            "Bắc Ninh, ngày 15 tháng 3 năm 2024",
            "QUYẾT ĐỊNH",
            "Về việc ban hành Quy chế làm việc của Ủy ban nhân dân tỉnh",
            "Căn cứ Luật Tổ chức chính quyền địa phương ngày 19 tháng 6 năm 2015;",
            "Điều 1. Ban hành kèm theo Quyết định này Quy chế làm việc của Ủy ban nhân dân tỉnh.",
            "Điều 2. Quyết định này có hiệu lực kể từ ngày ký.",
            "Nơi nhận:",
            "- Như Điều 2;",
            "- Lưu: VT.",
            "CHỦ TỊCH",
            "Nguyễn Văn An",
        };

        /// <summary>A report of five pages: each page after the first starts with a page break.</summary>
        private static readonly string[] Report = Enumerable.Range(1, 5).Select(k => (k > 1 ? "\f" : "") + "Mục " + k + ". Kết quả thực hiện nhiệm vụ phát triển kinh tế - xã hội năm 2024.").ToArray();

        /// <summary>
        /// Converts millimetres to points at 72 points per 25.4 mm. For example, 210 mm gives
        /// 595.28 pt and 297 mm gives 841.89 pt. Assertions compare these to one decimal place.
        /// </summary>
        private static float Pt(double mm) => (float)(mm * 72.0 / 25.4);

        /// <summary>
        /// Sections are indexed from 1, so Setup(w, 2) exists only after a break has created a
        /// second section.
        /// </summary>
        private static dynamic Setup(Word w, int section) => w.Doc.Sections.Item(section).PageSetup;

        /// <summary>The printed pages (the stand-in's rendering): each page's lines, header first, footer last.</summary>
        private static string[][] Print(Word w)
        {
            // The export goes to a fresh temp file, which is read back as text and then deleted,
            // so each call prints the current state.
            string f = Path.GetTempFileName();
            w.Doc.ExportAsFixedFormat(f, 17);
            // Pages are separated by form feeds and lines by '\n'. The trailing '\r' is trimmed so
            // comparisons don't depend on line-ending style.
            var pages = File.ReadAllText(f).Split('\f').Select(p => p.Split('\n').Select(l => l.TrimEnd('\r')).ToArray()).ToArray();
            File.Delete(f);
            return pages;
        }

        private static string Head(string[] page) => page[0];
        /// <summary>
        /// Takes the second-to-last element rather than the last one, matching how the printed page
        /// text ends.
        /// </summary>
        private static string Foot(string[] page) => page[page.Length - 2];

        /// <summary>
        /// First throws if no radio button has exactly this text, so a renamed option fails the
        /// test at once.
        /// </summary>
        private static void Radio(Form f, string text) => Word.All(f).OfType<RadioButton>().First(r => r.Text == text).Checked = true;
        /// <summary>
        /// Matches on an ordinal prefix, so a label only has to start with the given words.
        /// </summary>
        private static void Tick(Form f, string start) => Word.All(f).OfType<CheckBox>().First(c => c.Text.StartsWith(start, StringComparison.Ordinal)).Checked = true;
        /// <summary>
        /// The order is the order Word.All yields the controls. The margin test shows index 0 to 5
        /// are top, bottom, left, right, header and footer, since the values 25, 20, 35, 15, 12, 10
        /// come back in that order in the message.
        /// </summary>
        private static NumericUpDown[] Nums(Form f) => Word.All(f).OfType<NumericUpDown>().ToArray();

        [Theory]
        [InlineData("btnPage")]
        [InlineData("btnMargins")]
        [InlineData("btnLandscape")]
        [InlineData("btnPortrait")]
        [InlineData("btnBlankPages")]
        [InlineData("btnPageNum")]
        [InlineData("btnPnStd")]
        [InlineData("btnPnHere1")]
        public void NoDocument(string id)
        {
            // With no open document, every listed command must stop with the same message before
            // touching anything.
            using (var w = new Word(null))
            {
                w.Click(id);
                Assert.Equal("MessageForm: Chưa có văn bản nào đang mở.", w.LastShown);
            }
        }

        // J34
        [Fact]
        public void PageSetupA4()
        {
            using (var w = new Word(Decision))
            {
                // Inserting this break at position 0 splits the document so the assertions below
                // can read Setup(w, 2). The first section is then set to orientation 1, which the
                // landscape test shows gives a 297 mm wide page.
                w.Doc.Range(0, 0).InsertBreak(2);
                Setup(w, 1).Orientation = 1;
                w.Click("btnPage");
                Assert.Equal("MessageForm: Đã đặt khổ A4, lề trên 20 mm, dưới 20 mm, trái 30 mm, phải 15 mm.", w.LastShown);
                // Section 1 keeps its landscape width of 297 mm, while section 2 gets the A4
                // portrait size of 210 × 297 mm, so the command sets sizes without forcing
                // orientation.
                Assert.Equal(Pt(297), (float)Setup(w, 1).PageWidth, 1);
                Assert.Equal(Pt(210), (float)Setup(w, 2).PageWidth, 1);
                Assert.Equal(Pt(297), (float)Setup(w, 2).PageHeight, 1);
                Assert.Equal(Pt(20), (float)Setup(w, 2).TopMargin, 1);
                Assert.Equal(Pt(30), (float)Setup(w, 2).LeftMargin, 1);
                Assert.Equal(Pt(15), (float)Setup(w, 2).RightMargin, 1);
                Assert.Equal(0, (int)Setup(w, 2).MirrorMargins);
            }
        }

        // J35, whole document, mirrored and kept as the default
        [Fact]
        public void MarginsWholeDocumentAsDefault()
        {
            using (var w = new Word(Decision))
            {
                w.Answer("MarginForm", f =>
                {
                    var n = Nums(f);
                    // The dialog opens on 25.4 mm (one inch) when no default margins have been
                    // saved yet.
                    Assert.Equal(25.4m, n[0].Value);
                    n[0].Value = 25; n[1].Value = 20; n[2].Value = 35; n[3].Value = 15; n[4].Value = 12; n[5].Value = 10;
                    Tick(f, "In 2 mặt");
                    Tick(f, "Lưu làm lề");
                    Word.PressIn(f, "Áp dụng căn lề");
                });
                w.Click("btnMargins");
                Assert.Equal("MessageForm: Đã căn lề toàn bộ văn bản: trên 25, dưới 20, trái 35, phải 15 mm; đầu trang 12, chân trang 10 mm; in 2 mặt đối xứng. Đã lưu làm lề mặc định (Cá nhân hóa → Lề trang để bỏ).", w.LastShown);
                Assert.Equal(Pt(35), (float)Setup(w, 1).LeftMargin, 1);
                Assert.Equal(Pt(12), (float)Setup(w, 1).HeaderDistance, 1);
                Assert.Equal(Pt(10), (float)Setup(w, 1).FooterDistance, 1);
                // Ticking two-sided printing sets MirrorMargins to -1, which is the COM true
                // value, and moves the layout dropdown to index 1.
                Assert.Equal(-1, (int)Setup(w, 1).MirrorMargins);
                Assert.Equal(1, w.Addin.GetLayoutIndex(new Ctl("ddLayout")));
                // btnPage now uses the saved margins (25/20/35/15) instead of 20/20/30/15 and
                // notes two-sided printing, which proves the default was kept.
                w.Click("btnPage");
                Assert.Equal("MessageForm: Đã đặt khổ A4, lề trên 25 mm, dưới 20 mm, trái 35 mm, phải 15 mm (in 2 mặt).", w.LastShown);
            }
        }

        // J35, current section only, landscape
        [Fact]
        public void MarginsCurrentSectionLandscape()
        {
            using (var w = new Word(Decision))
            {
                int at = w.Text.IndexOf("Điều 1.", StringComparison.Ordinal);
                w.Doc.Range(at, at).InsertBreak(2);
                // The break occupies position at, so at + 1 places the cursor inside the new
                // second section.
                w.Select(at + 1, at + 1);
                w.Answer("MarginForm", f =>
                {
                    Radio(f, "Phần (section) đang đặt con trỏ");
                    Radio(f, "Trang ngang");
                    Word.PressIn(f, "Áp dụng căn lề");
                });
                w.Click("btnMargins");
                // No values were edited, so the message reports the defaults of 25.4 mm margins
                // and 12.7 mm header and footer distances.
                Assert.Equal("MessageForm: Đã căn lề phần hiện tại: trên 25.4, dưới 25.4, trái 25.4, phải 25.4 mm; đầu trang 12.7, chân trang 12.7 mm.", w.LastShown);
                Assert.Equal(1, (int)Setup(w, 2).Orientation);
                Assert.Equal(Pt(297), (float)Setup(w, 2).PageWidth, 1);
                // Only the section under the cursor turns landscape; section 1 stays portrait at
                // 210 mm.
                Assert.Equal(0, (int)Setup(w, 1).Orientation);
                Assert.Equal(Pt(210), (float)Setup(w, 1).PageWidth, 1);
                // Two-sided printing was not ticked, so the layout dropdown stays at 0.
                Assert.Equal(0, w.Addin.GetLayoutIndex(new Ctl("ddLayout")));
            }
        }

        // J36
        [Fact]
        public void LayoutTwoSidedThenOneSided()
        {
            using (var w = new Word(Decision))
            {
                // 40 points is about 14.1 mm. Switching to two-sided printing must replace it with
                // 20 mm, so the test shows the choice also resets margins.
                Setup(w, 1).TopMargin = 40;
                w.Addin.OnLayoutChanged(new Ctl("ddLayout"), "twoSide", 1);
                Assert.Equal(1, w.Addin.GetLayoutIndex(new Ctl("ddLayout")));
                Assert.Equal(-1, (int)Setup(w, 1).MirrorMargins);
                Assert.Equal(Pt(20), (float)Setup(w, 1).TopMargin, 1);
                w.Addin.OnLayoutChanged(new Ctl("ddLayout"), "oneSide", 0);
                Assert.Equal(0, w.Addin.GetLayoutIndex(new Ctl("ddLayout")));
                Assert.Equal(0, (int)Setup(w, 1).MirrorMargins);
                // Changing the layout dropdown works silently, with no message either way.
                Assert.Empty(w.Shown);
            }
        }

        // J36 with no document: the choice is only kept
        [Fact]
        public void LayoutWithoutDocument()
        {
            using (var w = new Word(null))
            {
                // Without a document, the dropdown index is stored and later read back, and no
                // message is shown.
                w.Addin.OnLayoutChanged(new Ctl("ddLayout"), "twoSide", 1);
                Assert.Equal(1, w.Addin.GetLayoutIndex(new Ctl("ddLayout")));
                Assert.Empty(w.Shown);
            }
        }

        // J37, J38
        [Theory]
        [InlineData("btnLandscape", 3, 1)]
        [InlineData("btnPortrait", 2, 0)]
        public void InsertSectionAtCursor(string id, int sections, int orientation)
        {
            using (var w = new Word(Decision))
            {
                // For the portrait case, the document is made landscape first, so the inserted
                // section has a different orientation to switch to.
                if (orientation == 0) Setup(w, 1).Orientation = 1;
                w.Select("Điều 2.");
                w.Click(id);
                Assert.Empty(w.Shown);
                Assert.Equal(sections, (int)w.Doc.Sections.Count);
                // After the click, the cursor must be in section 2, which holds the re-oriented
                // page.
                Assert.Equal(2, (int)w.App.Selection.Sections[1].Index);
                dynamic ps = w.App.Selection.Sections[1].PageSetup;
                Assert.Equal(orientation, (int)ps.Orientation);
                Assert.Equal(Pt(orientation == 1 ? 297 : 210), (float)ps.PageWidth, 1);
                Assert.Equal(Pt(30), (float)ps.LeftMargin, 1);
                Assert.Equal(1 - orientation, (int)Setup(w, 1).Orientation);
                // Landscape produces three sections and portrait two. Both breaks show up as form
                // feeds prefixed to "Điều 2." (index 9), for example "\f\f" when there are three
                // sections, and the other paragraphs stay unchanged.
                Assert.Equal(Decision.Select((p, i) => i == 9 ? new string('\f', sections - 1) + p : p), w.Paras);
            }
        }

        // J39
        [Fact]
        public void DeleteBlankPages()
        {
            // Four pages, one real break kept between the two headings. The extra breaks and empty
            // paragraphs around them make blank pages.
            using (var w = new Word("Mục 1. Kết quả năm 2024.", "\f", "", "\f", "Mục 2. Nhiệm vụ năm 2025.", "", "\f", ""))
            {
                Assert.Equal(4, (int)w.Doc.ComputeStatistics(2));
                w.Click("btnBlankPages");
                // Four breaks or empty lines are removed, which leaves two pages.
                Assert.Equal("MessageForm: Đã xóa 4 ngắt trang / dòng trống tạo trang trắng.", w.LastShown);
                Assert.Equal(2, (int)w.Doc.ComputeStatistics(2));
                Assert.Equal(new[] { "Mục 1. Kết quả năm 2024.", "\f", "Mục 2. Nhiệm vụ năm 2025." }, w.Paras);
            }
        }

        // J39: nothing to delete; Track Changes on
        [Theory]
        [InlineData(false, "Không tìm thấy trang trắng thừa nào.")]
        [InlineData(true, "Hãy tắt Theo dõi thay đổi (Track Changes) rồi thử lại.")]
        public void DeleteBlankPagesRefused(bool track, string message)
        {
            using (var w = new Word(Report))
            {
                // Report has no blank pages. With revision tracking on, the command refuses before
                // searching, and the page count stays at 5 either way.
                w.Doc.TrackRevisions = track;
                w.Click("btnBlankPages");
                Assert.Equal("MessageForm: " + message, w.LastShown);
                Assert.Equal(5, (int)w.Doc.ComputeStatistics(2));
            }
        }

        // J40, mode 1: all pages, first page shown, bottom right, Roman (through the old id)
        [Fact]
        public void PageNumberFormAllPages()
        {
            using (var w = new Word(Report))
            {
                w.Answer("PageNumberForm", f =>
                {
                    Assert.Contains("Văn bản hiện có 5 trang.", Word.Texts(f));
                    // Unticking this box shows the number on the first page too, as the message
                    // confirms.
                    Word.All(f).OfType<CheckBox>().First(c => c.Text.StartsWith("Trang đầu", StringComparison.Ordinal)).Checked = false;
                    Radio(f, "Cuối trang, bên phải");
                    Word.All(f).OfType<ComboBox>().Last().SelectedIndex = 2;
                    Word.PressIn(f, "Đánh số trang");
                });
                // The older id must still open the same dialog.
                w.Click("btnPageNum2");
                Assert.Equal("MessageForm: Đã đánh số trang ở góc phải phía dưới, hiện cả ở trang đầu.", w.LastShown);
                var pages = Print(w);
                Assert.Equal(new[] { "I", "II", "III", "IV", "V" }, pages.Select(Foot).ToArray());
                Assert.Equal(2, (int)w.Doc.Sections.Item(1).Footers.Item(1).Range.Paragraphs.Item(1).Alignment);
            }
        }

        // J40, mode 2: skip the first pages
        [Fact]
        public void PageNumberFormFromPage()
        {
            using (var w = new Word(Report))
            {
                w.Answer("PageNumberForm", f =>
                {
                    Radio(f, "Bỏ qua các trang đầu (trang bìa, mục lục)");
                    var n = Nums(f);
                    // n[0] is the first numbered page and n[1] is its printed number. So pages 1–2
                    // show nothing and page 3 prints 1.
                    n[0].Value = 3; n[1].Value = 1;
                    Word.PressIn(f, "Đánh số trang");
                });
                w.Click("btnPageNum");
                Assert.Equal("MessageForm: Đã đánh số trang ở giữa phía trên: các trang 1 đến 2 không hiện số; trang 3 in số 1.", w.LastShown);
                var pages = Print(w);
                Assert.Equal(new[] { "", "", "1", "2", "3" }, pages.Select(Head).ToArray());
                // The split adds one section but no page, because page 3 of Report already begins
                // with a page break.
                Assert.Equal(2, (int)w.Doc.Sections.Count);
                Assert.Equal(5, pages.Length);
            }
        }

        // J40, mode 3: two parts; a header that holds text keeps it, with one number a page
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PageNumberFormTwoParts(bool draftHeader)
        {
            using (var w = new Word(Report))
            {
                // A header that already holds text tests that numbering adds a line above it
                // rather than replacing it.
                if (draftHeader) w.Doc.Sections.Item(1).Headers.Item(1).Range.Text = "DỰ THẢO";
                w.Answer("PageNumberForm", f =>
                {
                    Radio(f, "Chia hai phần (đề án, luận văn, sách)");
                    // Nums(f)[2] is the last page of the front part. Pages 1–2 get i, ii and page
                    // 3 restarts at 1.
                    Nums(f)[2].Value = 2;
                    Radio(f, draftHeader ? "Trên đầu trang, ở giữa" : "Cuối trang, ở giữa");
                    Word.PressIn(f, "Đánh số trang");
                });
                w.Click("btnPageNum");
                Assert.Equal("MessageForm: Đã đánh số trang ở giữa phía " + (draftHeader ? "trên" : "dưới") + ": phần đầu (trang 1 đến 2) kiểu i, ii, iii, phần sau từ trang 3 kiểu 1, 2, 3 bắt đầu bằng 1.", w.LastShown);
                var pages = Print(w);
                Assert.Equal(new[] { "i", "ii", "1", "2", "3" }, pages.Select(p => draftHeader ? Head(p) : Foot(p)).ToArray());
                // Every page keeps the draft text on the line after the number.
                if (draftHeader) Assert.All(pages, p => Assert.Equal("DỰ THẢO", p[1]));
            }
        }

        // J40: the page to split at starts inside a table
        [Fact]
        public void PageNumberFormPageInsideTable()
        {
            using (var w = new Word("Danh sách cán bộ được khen thưởng năm 2024", ""))
            {
                // 120 rows push the table past at least two page boundaries, so page 2 begins
                // inside it.
                w.Doc.Tables.Add(w.Doc.Paragraphs.Last.Range, 120, 2);
                Assert.True((int)w.Doc.ComputeStatistics(2) >= 3);
                w.Answer("PageNumberForm", f =>
                {
                    Radio(f, "Bỏ qua các trang đầu (trang bìa, mục lục)");
                    Nums(f)[0].Value = 2;
                    Word.PressIn(f, "Đánh số trang");
                });
                w.Click("btnPageNum");
                Assert.Equal("MessageForm: Trang 2 bắt đầu giữa một bảng nên không chia phần được. Hãy chèn ngắt trang trước trang 2 rồi thử lại.", w.LastShown);
                // The refusal leaves the document unsplit.
                Assert.Equal(1, (int)w.Doc.Sections.Count);
            }
        }

        // J40: "Bỏ đánh số" in the dialog
        [Fact]
        public void PageNumberFormRemove()
        {
            using (var w = new Word(Report))
            {
                // Numbers the pages first, so the dialog's remove button has something to delete.
                w.Click("btnPnStd");
                w.Press("PageNumberForm", "Bỏ đánh số");
                w.Click("btnPageNum");
                Assert.Equal("MessageForm: Đã bỏ số trang (1 chỗ).", w.LastShown);
                // After removal, every printed header is empty, including the pages after the
                // first.
                Assert.All(Print(w), p => Assert.Equal("", Head(p)));
            }
        }

        // J41
        [Fact]
        public void PageNumbersStandard()
        {
            using (var w = new Word(Report))
            {
                w.Click("btnPnStd");
                Assert.Equal("MessageForm: Đã đánh số trang ở giữa phía trên, trang đầu không hiện số.", w.LastShown);
                Assert.Equal(new[] { "", "2", "3", "4", "5" }, Print(w).Select(Head).ToArray());
                dynamic num = w.Doc.Sections.Item(1).Headers.Item(1).Range;
                // The header holds a field of type 33, set in Times New Roman at 13 pt with
                // paragraph alignment 1.
                Assert.Equal(33, (int)num.Fields.Item(1).Type);
                Assert.Equal("Times New Roman", (string)num.Font.Name);
                Assert.Equal(13f, (float)num.Font.Size);
                Assert.Equal(1, (int)num.Paragraphs.Item(1).Alignment);
            }
        }

        // J42: from the cursor's page, restarting at 1 or keeping the real number; on page 1 all pages
        [Theory]
        [InlineData("btnPnHere1", 3, "Đã đánh số trang ở giữa phía trên: các trang 1 đến 2 không hiện số; trang 3 in số 1.", ",,1,2,3")]
        [InlineData("btnPnHereReal", 3, "Đã đánh số trang ở giữa phía trên: các trang 1 đến 2 không hiện số; trang 3 in số 3.", ",,3,4,5")]
        [InlineData("btnPnHere1", 1, "Đã đánh số trang ở giữa phía trên, hiện cả ở trang đầu.", "1,2,3,4,5")]
        public void PageNumbersFromCursor(string id, int page, string message, string heads)
        {
            using (var w = new Word(Report))
            {
                // Each Report heading starts its own page, so selecting "Mục 3." puts the cursor
                // on page 3.
                w.Select("Mục " + page + ".");
                w.Click(id);
                Assert.Equal("MessageForm: " + message, w.LastShown);
                Assert.Equal(heads, string.Join(",", Print(w).Select(Head)));
            }
        }

        // J42 on a portrait section inserted after J41, numbering at the bottom: its page shows the number once
        [Fact]
        public void PageNumbersFromCursorInNewSection()
        {
            using (var w = new Word(Decision))
            {
                // Numbers at the bottom through the dialog, then again at the top with btnPnStd,
                // so both header and footer hold numbers before the new section is added.
                w.Answer("PageNumberForm", f => { Radio(f, "Cuối trang, ở giữa"); Word.PressIn(f, "Đánh số trang"); });
                w.Click("btnPageNum");
                w.Click("btnPnStd");
                w.Select("Điều 2.");
                w.Click("btnPortrait");
                w.Click("btnPnHere1");
                var page = Print(w)[1];
                // The new portrait section's first page shows 1 only in its footer, with an empty
                // header, so the number is not printed twice.
                Assert.Equal("|1", Head(page) + "|" + Foot(page));
            }
        }

        // J43
        [Theory]
        [InlineData(true, "Đồng ý", "Đã bỏ số trang (1 chỗ).")]
        [InlineData(false, "Đồng ý", "Văn bản chưa có số trang.")]
        [InlineData(true, "Không", null)]
        public void RemovePageNumbers(bool numbered, string answer, string message)
        {
            using (var w = new Word(Report))
            {
                if (numbered) w.Click("btnPnStd");
                // The reply to the confirmation is queued before the click that asks for it.
                w.Press("MessageForm", answer);
                w.Click("btnPnRemove");
                // When the pages are numbered, btnPnStd's message comes first, so the confirmation
                // is at index 1 instead of 0.
                Assert.StartsWith("MessageForm: Xóa toàn bộ số trang trong đầu trang và chân trang?", w.Shown[numbered ? 1 : 0]);
                if (message != null) Assert.Equal("MessageForm: " + message, w.LastShown);
                // Answering "Không" leaves the one page field in place. Otherwise no field
                // remains.
                Assert.Equal(numbered && message == null ? 1 : 0, (int)w.Doc.Sections.Item(1).Headers.Item(1).Range.Fields.Count);
            }
        }
    }
}
