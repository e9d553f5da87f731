/*
 * Exercises the Vietnamese text tools and the user dictionary end to end through a Word test
 * harness. Each test builds a document from paragraph strings, or none when passed null, clicks a
 * control by id, and checks the paragraphs, files and forms that result. Forms the tool opens are
 * handled by callbacks registered with Answer or Press before the Click that brings them up.
 * Controls inside those forms are found through Word.All, and the helpers below read and drive the
 * spell-check list and file dialogs that way. Several tests seed and read the shared user
 * dictionary file directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalsaTro.Core;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>J44–J53: the Vietnamese text tools (Dấu và khác) and the user dictionary.</summary>
    public class TextToolsJobsTests
    {
        /// <summary>
        /// Path of the user dictionary under Word.Home; tests seed it and compare its lines
        /// exactly, so order and spelling matter.
        /// </summary>
        private static readonly string UserWords = Path.Combine(Word.Home, "CalsaTro", "user_words.txt");

        /// <summary>
        /// Six paragraphs used as a realistic letter; the last one holds the typo "coong" that J44
        /// corrects in place.
        /// </summary>
        private static readonly string[] Letter =
        {
            "ỦY BAN NHÂN DÂN TỈNH ĐẮK LẮK",
            "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
            "Số: 125/UBND-VP",
            "V/v triển khai kế hoạch chuyển đổi số năm 2024",
            "Kính gửi: Ủy ban nhân dân huyện Krông Pắc.",
            "Đề nghị các đơn vị coong khai kết quả, báo cáo về Văn phòng trước ngày 20/3/2024.",
        };

        /// <summary>
        /// Flattens the first ListView in the form into "text | second column" strings, so an issue
        /// row reads like "coong | Lỗi gõ phím".
        /// </summary>
        private static string[] Rows(Form f) => Word.All(f).OfType<ListView>().First().Items.Cast<ListViewItem>().Select(i => i.Text + " | " + i.SubItems[1].Text).ToArray();

        /// <summary>
        /// Leaves exactly the rows whose text equals word selected and clears every other row, so a
        /// following button acts on that word alone.
        /// </summary>
        private static void Pick(Form f, string word)
        {
            // Only the first ListView is used, matching Rows.
            var list = Word.All(f).OfType<ListView>().First();
            // Assigning false to non-matching rows drops any selection left over from an earlier
            // Pick.
            foreach (ListViewItem i in list.Items) i.Selected = i.Text == word;
        }

        /// <summary>Answers a Mono file dialog: types the full path in its file name box and confirms.</summary>
        private static Action<Form> FileDialog(string path, string button) => f =>
        {
            // The editable file name box is picked out as the first ComboBox with DropDown style;
            // any other combos in the dialog are skipped.
            Word.All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            Word.PressIn(f, button);
        };

        /// <summary>
        /// Prefixes a 32-digit hyphen-free GUID so temporary files and folders from different tests
        /// never share a name.
        /// </summary>
        private static string Temp(string name) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + name);

        // ---- J44 spell check ----

        [Theory]
        [InlineData("btnSpell")]
        [InlineData("btnSpell2")]
        public void J44_SpellCheck_ListsIssues_FixesOne_LearnsAWord(string id)
        {
            // Runs once per spell-check button id, and both must behave the same.
            using (var w = new Word(Letter))
            {
                string[] before = null, after = null;
                // Registered before the click: captures the issue list, replaces "coong", adds
                // "Krông" to the dictionary, captures the list again, then closes.
                w.Answer("SpellForm", f =>
                {
                    before = Rows(f);
                    Pick(f, "coong");
                    Word.PressIn(f, "Thay từ này");
                    Pick(f, "Krông");
                    Word.PressIn(f, "Thêm vào từ điển của tôi");
                    after = Rows(f);
                    Word.PressIn(f, "Đóng");
                });
                w.Click(id);
                // The count covers all issues found in Letter, including the two handled in the
                // form.
                Assert.Contains("5 vấn đề.", w.LastShown);
                Assert.Contains("coong | Lỗi gõ phím", before);
                Assert.Contains("Krông | Chính tả", before);
                // Both handled words must be gone from the list while the form is still open.
                Assert.DoesNotContain(after, r => r.StartsWith("coong") || r.StartsWith("Krông"));
                // The replacement is written back into paragraph index 5 only; "coong" becomes
                // "công".
                Assert.Equal("Đề nghị các đơn vị công khai kết quả, báo cáo về Văn phòng trước ngày 20/3/2024.", w.Paras[5]);
                // Adding a word leaves it as the file's only line, confirming the file started
                // empty for this test.
                Assert.Equal(new[] { "Krông" }, File.ReadAllLines(UserWords));
            }
        }

        [Theory]
        [InlineData("btnSpell")]
        [InlineData("btnTcvn")]
        [InlineData("btnFixVniSel")]
        [InlineData("btnToneNew")]
        [InlineData("btnUnsign")]
        [InlineData("btnClean")]
        public void TextTools_NoDocument_SayNoDocumentIsOpen(string id)
        {
            // Passing null opens no document, so every listed tool must stop with the same
            // message.
            using (var w = new Word(null))
            {
                w.Click(id);
                Assert.Equal("MessageForm: Chưa có văn bản nào đang mở.", w.LastShown);
            }
        }

        // ---- J45 amount in words ----

        [Fact]
        public void J45_SelectedAmount_GetsItsWordsAfterIt()
        {
            // The amount is in the first paragraph; the second shows that other text stays
            // unchanged.
            using (var w = new Word("Tổng kinh phí thực hiện: 1.250.000 đồng.", "Nguồn kinh phí: ngân sách tỉnh."))
            {
                // The selection covers the number and its currency word; the words go in brackets
                // right after it and before the period.
                w.Select("1.250.000 đồng");
                w.Click("btnAmount");
                Assert.Equal("Tổng kinh phí thực hiện: 1.250.000 đồng (Bằng chữ: Một triệu hai trăm năm mươi nghìn đồng).", w.Paras[0]);
                Assert.Equal("MessageForm: Đã chèn: Một triệu hai trăm năm mươi nghìn đồng", w.LastShown);
            }
        }

        /// <summary>
        /// Either button must save the ticked reading options, but only "Chèn vào văn bản" inserts
        /// the words.
        /// </summary>
        [Theory]
        [InlineData("Chèn vào văn bản", "Bằng chữ: Một triệu không trăm năm mươi tư ngàn đồng")]
        [InlineData("Đóng", "Bằng chữ: ")]
        public void J45_AmountForm_InsertsAtCursor_AndKeepsReadingOptions(string button, string para)
        {
            // The second paragraph holds the label "Bằng chữ: " that receives the words.
            using (var w = new Word("Tổng kinh phí thực hiện: 1.054.000 đồng.", "Bằng chữ: "))
            {
                // A collapsed selection one character before the end of w.Text puts the cursor
                // after the label, as the expected second paragraph shows.
                w.Select(w.Text.Length - 1, w.Text.Length - 1);
                w.Answer("AmountForm", f =>
                {
                    // Ticks every option whose label mentions "ngàn" or "tư"; for 1.054.000 this
                    // gives "không trăm năm mươi tư ngàn" instead of the default reading.
                    foreach (var c in Word.All(f).OfType<CheckBox>().Where(c => c.Text.Contains("ngàn") || c.Text.Contains("tư"))) c.Checked = true;
                    // The typed amount replaces whatever the form filled in, so the result does
                    // not depend on the selection.
                    Word.All(f).OfType<TextBox>().First().Text = "1.054.000";
                    Word.PressIn(f, button);
                });
                w.Click("btnAmount");
                Assert.Equal(para, w.Paras[1]);
                // Reloads settings from the store, so the options must have been saved, not just
                // held in the open form.
                var vnd = new SettingsStore().Load().Vnd;
                // ZeroTensAsLe must stay false because no option label containing "ngàn" or "tư"
                // maps to it.
                Assert.True(vnd.ThousandAsNgan && vnd.FourAsTu && !vnd.ZeroTensAsLe);
            }
        }

        // ---- J46 legacy fonts to Unicode ----

        [Fact]
        public void J46_Tcvn3AndVniFonts_BecomeUnicodeInThePackFont()
        {
            // The first three paragraphs are in legacy encodings and the fourth is already
            // Unicode.
            using (var w = new Word("uû ban nh©n d©n tØnh ®¾k l¾k", "Céng hoµ x· héi chñ nghÜa ViÖt Nam", "Ñoäc laäp - Töï do - Haïnh phuùc", "Số: 125/UBND-VP"))
            {
                // Fonts are paired with paragraphs by index; paragraphs are 1-based in the
                // document model.
                string[] fonts = { ".VnTimeH", ".VnTime", "VNI-Times", "Times New Roman" };
                for (int i = 0; i < 4; i++) w.Doc.Paragraphs.Item(i + 1).Range.Font.Name = fonts[i];
                w.Click("btnTcvn");
                Assert.Equal(new[] { "UỶ BAN NHÂN DÂN TỈNH ĐẮK LẮK", "Cộng hoà xã hội chủ nghĩa Việt Nam", "Độc lập - Tự do - Hạnh phúc", "Số: 125/UBND-VP" }, w.Paras);
                // After conversion the whole content shares one Unicode font, not only the three
                // converted paragraphs.
                Assert.Equal("Times New Roman", (string)w.Doc.Content.Font.Name);
                // Three legacy-font paragraphs are counted; the Times New Roman paragraph adds
                // nothing to the count.
                Assert.Equal("MessageForm: Đã chuyển 3 phông TCVN3 sang Unicode Times New Roman.", w.LastShown);
            }
        }

        [Fact]
        public void J46_NoLegacyFont_SaysSo()
        {
            // Letter is all Unicode text in its default font, so nothing is converted and the
            // paragraphs must match exactly.
            using (var w = new Word(Letter))
            {
                w.Click("btnTcvn");
                Assert.Equal(Letter, w.Paras);
                Assert.Equal("MessageForm: Không thấy chữ phông TCVN3 (.Vn...) trong nội dung văn bản.", w.LastShown);
            }
        }

        // ---- J47 mis-encoded selection ----

        [Theory]
        [InlineData("btnFixVniSel", "Coäng hoøa xaõ hoäi chuû nghóa Vieät Nam", "Cộng hòa xã hội chủ nghĩa Việt Nam")]
        [InlineData("btnFixTcvnSel", "Céng hoµ x· héi chñ nghÜa ViÖt Nam", "Cộng hoà xã hội chủ nghĩa Việt Nam")]
        public void J47_MisEncodedSelection_BecomesUnicode(string id, string shown, string fixedText)
        {
            // The mis-encoded line is surrounded by proper Unicode lines that must come through
            // unchanged.
            using (var w = new Word("ỦY BAN NHÂN DÂN TỈNH ĐẮK LẮK", shown, "Độc lập - Tự do - Hạnh phúc"))
            {
                w.Select(shown);
                w.Click(id);
                Assert.Equal(new[] { "ỦY BAN NHÂN DÂN TỈNH ĐẮK LẮK", fixedText, "Độc lập - Tự do - Hạnh phúc" }, w.Paras);
                // A successful conversion shows no form at all.
                Assert.Empty(w.Shown);
            }
        }

        [Theory]
        [InlineData("btnFixVniSel", "VNI")]
        [InlineData("btnFixTcvnSel", "TCVN3")]
        public void J47_SelectionWithoutLegacyCodes_SuggestsTheOtherTool(string id, string code)
        {
            // Proper Unicode text holds none of the legacy codes, so each tool must leave the text
            // alone and point to the other conversion tool.
            using (var w = new Word("Kính gửi: Sở Nội vụ tỉnh Đắk Lắk."))
            {
                w.Select("Sở Nội vụ");
                w.Click(id);
                Assert.Equal("Kính gửi: Sở Nội vụ tỉnh Đắk Lắk.", w.Paras[0]);
                Assert.StartsWith("MessageForm: Đoạn đang chọn không có ký tự mã " + code + " nào. Thử dòng chuyển mã còn lại", w.LastShown);
            }
        }

        [Theory]
        [InlineData("btnFixVniSel", "Hãy bôi đen đoạn chữ đang hiện sai dấu (ví dụ \"Coäng hoøa xaõ hoäi\") rồi bấm lại.")]
        [InlineData("btnFixTcvnSel", "Hãy bôi đen đoạn chữ đang hiện sai dấu (ví dụ \"Céng hoµ x· héi\") rồi bấm lại.")]
        [InlineData("btnUnsign", "Hãy bôi đen đoạn văn bản cần bỏ dấu tiếng Việt.")]
        public void SelectionTools_NothingSelected_AskForASelection(string id, string message)
        {
            // Each selection tool must refuse a collapsed selection and change nothing.
            using (var w = new Word(Letter))
            {
                // Start and end are both 5, so the cursor sits inside the first paragraph with no
                // text selected.
                w.Select(5, 5);
                w.Click(id);
                Assert.Equal(Letter, w.Paras);
                Assert.Equal("MessageForm: " + message, w.LastShown);
            }
        }

        // ---- J48 tone-mark placement ----

        [Theory]
        [InlineData("btnToneOld", "Ủy ban nhân dân xã Hòa Thuận hỗ trợ sửa chữa công trình thủy lợi, kiện toàn tổ hòa giải.",
            "Uỷ ban nhân dân xã Hoà Thuận hỗ trợ sửa chữa công trình thuỷ lợi, kiện toàn tổ hoà giải.", "cũ (hoà, thuỷ)")]
        [InlineData("btnToneNew", "Uỷ ban nhân dân xã Hoà Thuận hỗ trợ sửa chữa công trình thuỷ lợi, kiện toàn tổ hoà giải.",
            "Ủy ban nhân dân xã Hòa Thuận hỗ trợ sửa chữa công trình thủy lợi, kiện toàn tổ hòa giải.", "mới (hòa, thủy)")]
        public void J48_ToneMarks_MoveToTheChosenStyle(string id, string text, string expected, string style)
        {
            // The paragraphs before and after the body show that tone marks move throughout the
            // document without a selection.
            using (var w = new Word("Số: 125/UBND-VP", text, "Nơi nhận: Như trên; Lưu: VT."))
            {
                w.Click(id);
                Assert.Equal(new[] { "Số: 125/UBND-VP", expected, "Nơi nhận: Như trên; Lưu: VT." }, w.Paras);
                // Four words move in each direction: Ủy/Uỷ, Hòa/Hoà, thủy/thuỷ and hòa/hoà.
                Assert.Equal("MessageForm: Đã đổi 4 từ sang kiểu dấu " + style + ".", w.LastShown);
            }
        }

        [Fact]
        public void J48_NothingToMove_SaysSo()
        {
            // Neither paragraph contains a word whose tone mark differs between the two styles.
            using (var w = new Word("Số: 125/UBND-VP", "Kính gửi: Sở Nội vụ tỉnh Đắk Lắk."))
            {
                w.Click("btnToneOld");
                Assert.Equal("MessageForm: Không có từ nào cần đổi.", w.LastShown);
            }
        }

        // ---- J49 remove diacritics, J50 clean spaces ----

        [Fact]
        public void J49_Unsign_StripsTheSelectionOnly()
        {
            // Only the second paragraph is selected; the first must keep its diacritics.
            using (var w = new Word(Letter))
            {
                w.Select("CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM");
                w.Click("btnUnsign");
                Assert.Equal(new[] { "ỦY BAN NHÂN DÂN TỈNH ĐẮK LẮK", "CONG HOA XA HOI CHU NGHIA VIET NAM" }, w.Paras.Take(2));
                // The selection has seven marked letters but Ộ appears twice, so six distinct
                // characters are reported.
                Assert.Equal("MessageForm: Đã bỏ dấu 6 loại ký tự trong vùng chọn.", w.LastShown);
            }
        }

        [Fact]
        public void J50_CleanSpacing_FixesBodyText_LeavesTables()
        {
            // The empty second paragraph is replaced below by a table, so body-text cleanup can be
            // checked against table text.
            using (var w = new Word("Đề nghị các đơn vị  báo cáo kết quả ( trước ngày 20/3/2024 ) , gửi về Sở Nội vụ,Sở Tài chính.", "", "Nơi nhận:"))
            {
                // A one-row, two-cell table whose cells hold the same kind of spacing that gets
                // fixed in the body.
                var table = w.Doc.Tables.Add(w.Doc.Paragraphs.Item(2).Range, 1, 2);
                table.Cell(1, 1).Range.Text = "Sở  Tài chính";
                table.Cell(1, 2).Range.Text = "( 02 bản )";
                w.Click("btnClean");
                // The five changes counted are the double space, the spaces inside both brackets,
                // the space before the comma and the missing space after "Nội vụ,".
                Assert.Equal("Đề nghị các đơn vị báo cáo kết quả (trước ngày 20/3/2024), gửi về Sở Nội vụ, Sở Tài chính.", w.Paras[0]);
                // Cell text ends with a paragraph mark and end-of-cell mark, which are trimmed
                // before comparing.
                Assert.Equal("Sở  Tài chính", ((string)table.Cell(1, 1).Range.Text).TrimEnd('\r', '\a'));
                Assert.Equal("( 02 bản )", ((string)table.Cell(1, 2).Range.Text).TrimEnd('\r', '\a'));
                Assert.Equal("MessageForm: Đã xóa dấu cách thừa 5 lượt (chỉ phần nội dung, không động vào bảng).", w.LastShown);
            }
        }

        // ---- J51–J53 user dictionary ----

        [Fact]
        public void J51_DictOpen_StartsNotepadOnTheFile_AndTheNextCheckReadsIt()
        {
            // A notepad.exe on PATH plays the user: it logs its arguments, adds a word and saves.
            string bin = Temp("bin"), log = Path.Combine(bin, "args.txt"), path = Environment.GetEnvironmentVariable("PATH");
            // Holds a fake notepad.exe, a shell script that appends "Krông" to its first argument
            // and logs every argument one per line.
            Directory.CreateDirectory(bin);
            // The log goes to a .tmp file and is then renamed, so it appears whole and the polling
            // loop never reads it half-written.
            File.WriteAllText(Path.Combine(bin, "notepad.exe"), "#!/bin/sh\necho Krông >> \"$1\"\nprintf '%s\\n' \"$@\" > '" + log + ".tmp'\nmv '" + log + ".tmp' '" + log + "'\n");
            // The script needs the execute bit to be started as a program.
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "notepad.exe") + "\"").WaitForExit();
            // The bin folder is put first on PATH with a Unix ':' separator so the fake notepad is
            // found before any other.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using (var w = new Word(Letter))
                {
                    string[] rows = null;
                    // Pre-answers the first spell check so it closes at once without recording
                    // rows.
                    w.Press("SpellForm", "Đóng");
                    w.Click("btnSpell");
                    w.Click("btnDictOpen");
                    // Polls for up to 200 × 25 ms, about five seconds, because the dictionary
                    // editor runs as a separate process.
                    for (int i = 0; i < 200 && !File.Exists(log); i++) Thread.Sleep(25);
                    // Notepad must get the dictionary path as its only argument.
                    Assert.Equal(new[] { UserWords }, File.ReadAllLines(log));
                    Assert.Equal(new[] { "Krông" }, File.ReadAllLines(UserWords));
                    // Only the first spell-check form has been shown; opening the dictionary shows
                    // no message.
                    Assert.Single(w.Shown);
                    w.Answer("SpellForm", f => { rows = Rows(f); Word.PressIn(f, "Đóng"); });
                    w.Click("btnSpell");
                    // The second check must read the word written by notepad and stop flagging
                    // "Krông".
                    Assert.DoesNotContain("Krông | Chính tả", rows);
                }
            }
            finally
            {
                // Restores PATH and removes the fake binary even if an assertion fails.
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(bin, true);
            }
        }

        [Fact]
        public void J52_DictExport_WritesDistinctWordsToTheChosenFile()
        {
            using (var w = new Word(null))
            {
                // Trimming, dropping blank lines and ignoring case reduce the five lines to three
                // words, keeping the first spelling "Krông".
                File.WriteAllLines(UserWords, new[] { "Krông", " krông ", "", "Sêrêpốk", "Ea H'leo" });
                // The export is written to a new temporary path given through the Save dialog.
                string file = Temp("tu-dien.txt");
                w.Answer("DialogForm", FileDialog(file, "Save"));
                w.Click("btnDictExport");
                Assert.Equal(new[] { "Krông", "Sêrêpốk", "Ea H'leo" }, File.ReadAllLines(file));
                Assert.Equal("MessageForm: Đã xuất 3 từ ra " + Path.GetFileName(file) + ". Đồng nghiệp dùng \"Nhập từ điển từ tệp\" để gộp vào máy của họ.", w.LastShown);
                File.Delete(file);
            }
        }

        [Fact]
        public void J52_DictExport_EmptyDictionary_SaysHowToAddWords()
        {
            using (var w = new Word(null))
            {
                // UserWords is not written here, and the export is expected to report an empty
                // dictionary.
                w.Click("btnDictExport");
                Assert.Equal("MessageForm: Từ điển của tôi chưa có từ nào. Thêm từ bằng nút \"Thêm vào từ điển của tôi\" trong Kiểm tra chính tả.", w.LastShown);
            }
        }

        /// <summary>
        /// The '|'-separated strings become file lines; the '#' line is a header and is never
        /// imported.
        /// </summary>
        [Theory]
        [InlineData("# Từ điển phòng Tư pháp|Krông|Sêrêpốk|Ea H'leo", "Krông|Sêrêpốk|Ea H'leo", "Đã thêm 2 từ mới vào Từ điển của tôi.")]
        [InlineData("# Từ điển phòng Tư pháp| KRÔNG |", "Krông", "Không có từ mới (các từ trong tệp đã có trong từ điển của bạn).")]
        public void J53_DictImport_AddsOnlyNewWords(string lines, string words, string message)
        {
            using (var w = new Word(null))
            {
                // The dictionary starts with "Krông", so only the other two words are new in the
                // first case.
                File.WriteAllLines(UserWords, new[] { "Krông" });
                string file = Temp("tu-dien.txt");
                File.WriteAllLines(file, lines.Split('|'));
                w.Answer("DialogForm", FileDialog(file, "Open"));
                w.Click("btnDictImport");
                // New words are appended in file order after the existing one; " KRÔNG " matches
                // "Krông" ignoring case and spaces, and the blank line is skipped.
                Assert.Equal(words.Split('|'), File.ReadAllLines(UserWords));
                Assert.Equal("MessageForm: " + message, w.LastShown);
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("btnDictExport")]
        [InlineData("btnDictImport")]
        public void DictFileDialog_Cancelled_ChangesNothing(string id)
        {
            using (var w = new Word(null))
            {
                File.WriteAllLines(UserWords, new[] { "Krông" });
                // Cancelling the file dialog must end the tool without any later message, leaving
                // the dialog as the last form shown.
                w.Press("DialogForm", "Cancel");
                w.Click(id);
                Assert.Equal(new[] { "Krông" }, File.ReadAllLines(UserWords));
                Assert.StartsWith("DialogForm:", w.LastShown);
            }
        }
    }
}
