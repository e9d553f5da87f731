/*
 * Runs the template library, my-template manager, save-as-template and table-of-contents commands
 * through ribbon callbacks and `Click` on a `Word` harness, answering each form with queued
 * `Press` or `Answer` actions. Template files live under `Mine`. They are made by `AddMine` or
 * copied from a document that `SaveDoc` writes to a fresh folder, and the tests then check that
 * folder, the number of open documents and the new document's text. The manager form opens further
 * dialogs from its own handlers, so its presses go through `Later`. The contents tests start from
 * `Report` with the cursor on its blank line and inspect paragraphs, outline levels, fields and
 * bookmarks.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>Templates (J54–J57) and the table of contents (J58–J61) through Connect's callbacks on the
    /// Word stand-in; templates are the stand-in's saved files under a Word extension.</summary>
    public class TemplatesTocJobsTests
    {
        /// <summary>
        /// A letter with agency, number and subject lines but no numbered headings; contents built
        /// on it find no heading.
        /// </summary>
        private static readonly string[] Letter =
        {
            "ỦY BAN NHÂN DÂN", "HUYỆN GIA LÂM", "Số: 125/UBND-VP", "V/v tổ chức tập huấn nghiệp vụ văn thư",
            "Kính gửi: Các phòng, ban chuyên môn thuộc Ủy ban nhân dân huyện.",
            "Ủy ban nhân dân huyện tổ chức lớp tập huấn nghiệp vụ văn thư, lưu trữ năm 2024.",
        };

        /// <summary>
        /// A report whose headings use Roman numerals and '1.', '2.'; index 3 is the empty line
        /// where `ReportAtBlank` puts the cursor.
        /// </summary>
        private static readonly string[] Report =
        {
            "ỦY BAN NHÂN DÂN TỈNH BẮC NINH", "BÁO CÁO", "Kết quả thực hiện nhiệm vụ năm 2024", "", "I. KẾT QUẢ ĐẠT ĐƯỢC",
            "1. Công tác chỉ đạo, điều hành", "Ủy ban nhân dân tỉnh đã ban hành 45 quyết định và 12 chỉ thị về các nhiệm vụ trọng tâm.",
            "2. Phát triển kinh tế", "Tổng sản phẩm trên địa bàn tăng 7,5% so với năm 2023, vượt kế hoạch đề ra.",
            "II. TỒN TẠI, HẠN CHẾ", "Một số chỉ tiêu về giải ngân vốn đầu tư công chưa đạt kế hoạch.",
            "III. PHƯƠNG HƯỚNG, NHIỆM VỤ NĂM 2025", "Tiếp tục đẩy mạnh cải cách hành chính, chuyển đổi số trong cơ quan nhà nước.",
        };

        /// <summary>
        /// This is the folder shown as 'Thư viện của tôi'. Tests compare its files by name and
        /// content.
        /// </summary>
        private static string Mine => Path.Combine(Word.Home, "CalsaTro", "Templates");

        /// <summary>Saves the active document (the stand-in's file) under a Word name in a fresh folder.</summary>
        private static string SaveDoc(Word w, string name)
        {
            // A new GUID folder per call keeps two saves of the same name apart and keeps source
            // files out of `Mine`.
            string path = Path.Combine(Directory.CreateDirectory(Path.Combine(Word.Home, "Văn bản", Guid.NewGuid().ToString("N"))).FullName, name);
            w.Doc.SaveAs2(path);
            return path;
        }

        /// <summary>A template in "Thư viện của tôi" holding these paragraphs.</summary>
        private static string AddMine(string name, params string[] paras)
        {
            // A separate application instance writes the template, so it does not add to
            // `w.App.Documents`, which the tests count.
            var d = new WordStandIn.Application().Documents.Add();
            // Paragraphs are joined with '\r', Word's paragraph mark.
            d.Content.Text = string.Join("\r", paras);
            d.SaveAs2(Path.Combine(Mine, name));
            // Returns the saved full path, which tests pass as a menu tag or check for deletion.
            return d.FullName;
        }

        /// <summary>
        /// Fills the first text box in the form, which is the name or search box in each dialog
        /// used here.
        /// </summary>
        private static void Fill(Form f, string text) { Word.All(f).OfType<TextBox>().First().Text = text; }

        /// <summary>Runs presses that open further dialogs after the harness's poll returns, so that those
        /// are polled too; the form is closed afterwards if they left it open.</summary>
        private static void Later(Form f, Action act)
            => f.BeginInvoke(new Action(() =>
            {
                // Exceptions from the presses are written to the console instead of escaping the
                // queued call. The finally step closes the form only if it is still shown with no
                // DialogResult, so a press that already ended it is left as is.
                try { act(); }
                catch (Exception e) { Console.WriteLine(e); }
                finally { if (f.Visible && f.DialogResult == DialogResult.None) f.Close(); }
            }));

        private static void Pick(Form f, string row)
        {
            var list = Word.All(f).OfType<ListView>().First();
            // Selects exactly the row whose text matches and deselects all others, making it the
            // target of the next button.
            foreach (ListViewItem it in list.Items) it.Selected = it.Text == row;
        }

        // J54 -------------------------------------------------------------------------------------

        [Fact]
        public void Library_BuiltInTypeFoundWithoutAccentsOpensCreateForm()
        {
            using (var w = new Word(Letter))
            {
                // Typing 'quyet dinh' without accents still finds 'Quyết định', and the create
                // form then makes a second document.
                w.Answer("TemplateLibraryForm", f => { Fill(f, "quyet dinh"); Word.PressIn(f, "Sử dụng mẫu"); })
                 .Answer("CreateDocForm", f => Word.PressIn(f, "Tạo văn bản"));
                w.Click("btnTemplates");
                Assert.Equal(2, (int)w.App.Documents.Count);
                Assert.Contains("QUYẾT ĐỊNH", w.Text);
                Assert.Contains("CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM", w.Text);
                // Shown[1] is the create form opened from the library, which is Shown[0].
                Assert.StartsWith("CreateDocForm", w.Shown[1]);
            }
        }

        [Fact]
        public void Library_MyTemplateStartsANewDocumentFromIt()
        {
            using (var w = new Word(Letter))
            {
                AddMine("Giấy mời họp.docx", "UBND HUYỆN GIA LÂM", "GIẤY MỜI", "Kính mời: ...");
                w.Answer("TemplateLibraryForm", f =>
                {
                    // Switching the list to 'Thư viện của tôi' uses the saved template directly.
                    // No create form follows (Single), and the new document counts as saved.
                    Word.All(f).OfType<ListBox>().First().SelectedItem = "Thư viện của tôi";
                    Word.PressIn(f, "Sử dụng mẫu");
                });
                w.Click("btnTemplates");
                Assert.Equal(2, (int)w.App.Documents.Count);
                Assert.Equal("GIẤY MỜI", w.Paras[1]);
                Assert.True((bool)w.Doc.Saved);
                Assert.Single(w.Shown);
            }
        }

        [Fact]
        public void LibraryMenu_TypeItemOpensCreateFormOnThatType()
        {
            using (var w = new Word(Letter))
            {
                string menu = w.Addin.GetLibraryMenu(null);
                Assert.Contains("id=\"btnTemplates\"", menu);
                // Each built-in type is a menu button whose tag is 'pack|type', which
                // `OnQuickType` reads.
                Assert.Contains("id=\"lib0_1\" label=\"Mẫu Quyết định\" imageMso=\"FileSaveAsWordDocx\" tag=\"ND30|Quyết định\" onAction=\"OnQuickType\"", menu);
                w.Press("CreateDocForm", "Tạo văn bản");
                // Calling the callback with that id and tag opens the create form on Quyết định.
                w.Addin.OnQuickType(new Ctl("lib0_1", "ND30|Quyết định"));
                Assert.Contains("QUYẾT ĐỊNH", w.Text);
            }
        }

        // J55 -------------------------------------------------------------------------------------

        [Fact]
        public void MyManager_RenamesDeletesAndOpensTemplates()
        {
            using (var w = new Word(Letter))
            {
                AddMine("Công văn mẫu.docx", Letter);
                AddMine("Tờ trình mẫu.docx", "UBND HUYỆN GIA LÂM", "TỜ TRÌNH", "Về việc ...");
                // The manager renames 'Công văn mẫu', deletes 'Tờ trình mẫu' and opens the renamed
                // one. The queued AskForm and MessageForm answers serve the rename and the delete
                // question.
                w.Answer("MyTemplatesForm", f => Later(f, () =>
                {
                    Pick(f, "Công văn mẫu");
                    Word.PressIn(f, "Đổi tên");
                    Pick(f, "Tờ trình mẫu");
                    Word.PressIn(f, "Xóa mẫu");
                    Pick(f, "Công văn tập huấn");
                    Word.PressIn(f, "Mở để soạn");
                }))
                 .Answer("AskForm", f => { Fill(f, "Công văn/tập huấn"); Word.PressIn(f, "Đồng ý"); })
                 .Press("MessageForm", "Đồng ý");
                w.Click("btnMyManager");
                // The '/' in 'Công văn/tập huấn' became a space, so 'Công văn tập huấn.docx' is
                // the only file left.
                Assert.Equal(new[] { "Công văn tập huấn.docx" }, Directory.GetFiles(Mine).Select(Path.GetFileName).ToArray());
                Assert.Equal(2, (int)w.App.Documents.Count);
                Assert.Equal(Letter, w.Paras);
                // Shown[0] is the manager, Shown[1] the rename AskForm and Shown[2] the delete
                // question.
                Assert.Contains("Xóa biểu mẫu \"Tờ trình mẫu\" khỏi Thư viện của tôi?", w.Shown[2]);
            }
        }

        [Fact]
        public void MyManager_RenameToAnExistingNameIsRefused()
        {
            using (var w = new Word(Letter))
            {
                AddMine("Công văn mẫu.docx", Letter);
                AddMine("Tờ trình mẫu.docx", "TỜ TRÌNH");
                // The new name equals another template's, so the rename is refused and both files
                // remain.
                w.Answer("MyTemplatesForm", f => Later(f, () => { Pick(f, "Công văn mẫu"); Word.PressIn(f, "Đổi tên"); Word.PressIn(f, "Đóng"); }))
                 .Answer("AskForm", f => { Fill(f, "Tờ trình mẫu"); Word.PressIn(f, "Đồng ý"); });
                w.Click("btnMyManager");
                Assert.Contains("MessageForm: Đã có mẫu tên \"Tờ trình mẫu\".", w.Shown[2]);
                Assert.Equal(2, Directory.GetFiles(Mine).Length);
            }
        }

        [Fact]
        public void MyManager_AddCopiesThePickedFileUnderTheChosenName()
        {
            using (var w = new Word(Letter))
            {
                // An older template with the same name exists. Adding src under that name asks to
                // overwrite, 'Đồng ý' accepts, and the file then holds src's contents.
                AddMine("Công văn tập huấn.docx", "BẢN CŨ");
                string src = SaveDoc(w, "cong-van-tap-huan.docx");
                w.Answer("MyTemplatesForm", f => Later(f, () => { Word.PressIn(f, "Thêm mẫu mới"); Word.PressIn(f, "Đóng"); }))
                 .Answer(FileDialogType, f => PickFile(f, src))
                 .Answer("AskForm", f => { Fill(f, "Công văn tập huấn"); Word.PressIn(f, "Đồng ý"); })
                 .Press("MessageForm", "Đồng ý");
                w.Click("btnMyManager");
                Assert.Equal("MessageForm: Đã có mẫu tên \"Công văn tập huấn\". Ghi đè?", w.LastShown);
                Assert.Equal(File.ReadAllText(src), File.ReadAllText(Path.Combine(Mine, "Công văn tập huấn.docx")));
            }
        }

        [Fact]
        public void MyAdd_OpensThePickerAtOnceAndCancelAddsNothing()
        {
            using (var w = new Word(Letter))
            {
                w.Click("btnMyAdd");   // both dialogs closed unanswered
                Assert.Contains(w.Shown, s => s.StartsWith(FileDialogType + ":"));
                Assert.Contains(w.Shown, s => s.StartsWith("MyTemplatesForm:"));
                // Cancelling the picker adds no file.
                Assert.Empty(Directory.GetFiles(Mine));
            }
        }

        [Fact]
        public void MyManager_ReplaceTakesTheNewFileUnderTheSameName()
        {
            using (var w = new Word(Letter))
            {
                // Replace removes the old .docx and stores src under the old name with src's own
                // extension, .dotx.
                string old = AddMine("Công văn mẫu.docx", "BẢN CŨ");
                string src = SaveDoc(w, "cong-van-moi.dotx");
                w.Answer("MyTemplatesForm", f => Later(f, () => { Word.PressIn(f, "Thay bằng tệp khác"); Word.PressIn(f, "Đóng"); }))
                 .Answer(FileDialogType, f => PickFile(f, src));
                w.Click("btnMyManager");
                Assert.False(File.Exists(old));
                Assert.Equal(File.ReadAllText(src), File.ReadAllText(Path.Combine(Mine, "Công văn mẫu.dotx")));
            }
        }

        /// <summary>
        /// The form type under which the file-open dialog is recorded and answered.
        /// </summary>
        private const string FileDialogType = "DialogForm";

        private static void PickFile(Form f, string path)
        {
            // The one combo box with DropDown style is taken as the editable file-name box.
            var box = Word.All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
            box.Text = path;
            Word.PressIn(f, "Open");
        }

        // J56 -------------------------------------------------------------------------------------

        [Fact]
        public void SaveTemplate_CopiesTheSavedDocumentIntoMyLibrary()
        {
            using (var w = new Word(Letter))
            {
                // The document must be saved first, and its file name without extension,
                // '125-UBND-VP', is offered as the template name.
                string path = SaveDoc(w, "125-UBND-VP.docx");
                w.Answer("AskForm", f => { Fill(f, "Công văn / tập huấn"); Word.PressIn(f, "Đồng ý"); });
                w.Click("btnSaveTemplate");
                Assert.StartsWith("AskForm: Lưu thành mẫu | Tên biểu mẫu | 125-UBND-VP", w.Shown[0]);
                // Each '/' becomes a space while the surrounding spaces stay, so 'Công văn / tập
                // huấn' gives 'Công văn   tập huấn' with three spaces.
                Assert.Equal("MessageForm: Đã lưu vào Thư viện của tôi: Công văn   tập huấn", w.LastShown);
                Assert.Equal(File.ReadAllText(path), File.ReadAllText(Path.Combine(Mine, "Công văn   tập huấn.docx")));
                // The new file appears as my0 in the ribbon menu.
                Assert.Contains("my0", w.Addin.GetMyTemplates(null));
            }
        }

        [Fact]
        public void SaveTemplate_ExistingNameIsKeptUnlessConfirmed()
        {
            using (var w = new Word(Letter))
            {
                // 'Không' to the overwrite question keeps the old file's 'BẢN CŨ' content.
                string old = AddMine("Công văn.docx", "BẢN CŨ");
                SaveDoc(w, "cv.docx");
                w.Answer("AskForm", f => { Fill(f, "Công văn"); Word.PressIn(f, "Đồng ý"); })
                 .Press("MessageForm", "Không");
                w.Click("btnSaveTemplate");
                Assert.Contains("Đã có mẫu cùng tên. Ghi đè?", w.LastShown);
                Assert.Contains("BẢN CŨ", File.ReadAllText(old));
            }
        }

        [Fact]
        public void SaveTemplate_UnsavedOrEditedDocumentMustBeSavedFirst()
        {
            using (var w = new Word(Letter))
            {
                // The first click is on a document never saved; the second comes after
                // InsertAfter, when it is saved but edited. Both refuse with the same message, and
                // `Mine` stays empty.
                w.Click("btnSaveTemplate");
                SaveDoc(w, "cv.docx");
                w.Doc.Content.InsertAfter("Nơi nhận:");
                w.Click("btnSaveTemplate");
                Assert.Equal(2, w.Shown.Count(s => s == "MessageForm: Hãy lưu văn bản trước, rồi lưu thành mẫu."));
                Assert.Empty(Directory.GetFiles(Mine));
            }
        }

        // J57 -------------------------------------------------------------------------------------

        [Fact]
        public void MyTemplateMenu_ListsTemplatesAndStartsADocument()
        {
            using (var w = new Word(Letter))
            {
                // With `Mine` empty, the menu holds only the myNone placeholder.
                Assert.Contains("id=\"myNone\"", w.Addin.GetMyTemplates(null));
                string path = AddMine("Giấy mời họp.docx", "UBND HUYỆN GIA LÂM", "GIẤY MỜI", "Kính mời: ...");
                string menu = w.Addin.GetMyTemplates(null);
                Assert.Contains("id=\"my0\" label=\"Giấy mời họp\"", menu);
                // The menu item's tag is the file path, and opening it makes a second document
                // holding the template's paragraphs.
                w.Addin.OnMyTemplate(new Ctl("my0", path));
                Assert.Equal(new[] { "UBND HUYỆN GIA LÂM", "GIẤY MỜI", "Kính mời: ..." }, w.Paras);
                Assert.Equal(2, (int)w.App.Documents.Count);
            }
        }

        [Fact]
        public void MyTemplateMenu_MissingFileDoesNothing()
        {
            using (var w = new Word(Letter))
            {
                // A path that does not exist opens nothing and shows no dialog.
                w.Addin.OnMyTemplate(new Ctl("my0", Path.Combine(Mine, "Đã xóa.docx")));
                Assert.Equal(1, (int)w.App.Documents.Count);
                Assert.Empty(w.Shown);
            }
        }

        // J58 -------------------------------------------------------------------------------------

        /// <summary>A report with the cursor on the empty line under its summary.</summary>
        private static Word ReportAtBlank()
        {
            var w = new Word(Report);
            // The first '\r\r' ends Report[2], so +1 puts the collapsed selection at the start of
            // the empty Report[3].
            int at = w.Text.IndexOf("\r\r", StringComparison.Ordinal) + 1;
            w.Select(at, at);
            return w;
        }

        private static void BuildToc(Word w)
        {
            // Accepts the TocForm defaults, queued before the click that opens the form.
            w.Press("TocForm", "Tạo mục lục");
            w.Click("btnToc");
        }

        [Fact]
        public void Toc_BuildsContentsOfDetectedHeadingsAtTheCursor()
        {
            using (var w = ReportAtBlank())
            {
                BuildToc(w);
                Assert.StartsWith("TocForm: Mục lục tự động | Đã nhận diện 5 đề mục.", w.Shown[0]);
                Assert.StartsWith("MessageForm: Đã tạo mục lục 5 đề mục, hiện 3 cấp (5 dòng).", w.LastShown);
                var p = w.Paras;
                // From index 2 on: the summary, 'MỤC LỤC', 'Trang', five entries ending in a tab
                // and page 3, a '\f' page-break paragraph, then the first heading.
                Assert.Equal(new[] { "Kết quả thực hiện nhiệm vụ năm 2024", "MỤC LỤC", "Trang", "I. KẾT QUẢ ĐẠT ĐƯỢC\t3", "1. Công tác chỉ đạo, điều hành\t3",
                    "2. Phát triển kinh tế\t3", "II. TỒN TẠI, HẠN CHẾ\t3", "III. PHƯƠNG HƯỚNG, NHIỆM VỤ NĂM 2025\t3", "\f", "I. KẾT QUẢ ĐẠT ĐƯỢC" }, p.Skip(2).Take(10));
                var title = w.Doc.Paragraphs[4];   // centred, bold, on a page of its own
                Assert.Equal(1, (int)title.Alignment);
                Assert.Equal(-1, (int)title.Range.Font.Bold);
                // Information(3) is the page of the range end; the title is on page 2, and the
                // break puts the headings on page 3.
                Assert.Equal(2, (int)title.Range.Information(3));
                Assert.Equal(1, (int)w.Doc.TablesOfContents.Count);
                // LastIndexOf finds the body heading, and +1 turns the 0-based array index into
                // Word's 1-based one. The detected '2.' heading gets outline level 2.
                Assert.Equal(2, (int)w.Doc.Paragraphs[Array.LastIndexOf(p, "2. Phát triển kinh tế") + 1].OutlineLevel);
                // The contents are marked with bookmark KsToc, which removal deletes too.
                Assert.True((bool)w.Doc.Bookmarks.Exists("KsToc"));
            }
        }

        [Fact]
        public void Toc_OptionsChosenInTheForm()
        {
            using (var w = ReportAtBlank())
            {
                w.Answer("TocForm", f =>
                {
                    Fill(f, "Mục lục báo cáo");
                    // The form is set to show one level and placement index 1, which puts the
                    // title first in the document, with all options off and II. unticked.
                    Word.All(f).OfType<NumericUpDown>().Single().Value = 1;
                    Word.All(f).OfType<ComboBox>().Single().SelectedIndex = 1;
                    foreach (var c in Word.All(f).OfType<CheckBox>()) c.Checked = false;
                    Word.All(f).OfType<ListView>().Single().Items[3].Checked = false;   // II. TỒN TẠI, HẠN CHẾ
                    Word.PressIn(f, "Tạo mục lục");
                });
                w.Click("btnToc");
                // Only I. and III. are listed, at one level, with page 1.
                Assert.Equal("MessageForm: Đã tạo mục lục 2 đề mục, hiện 1 cấp (2 dòng).", w.LastShown.Split('\r')[0]);
                Assert.Equal(new[] { "Mục lục báo cáo", "I. KẾT QUẢ ĐẠT ĐƯỢC\t1", "III. PHƯƠNG HƯỚNG, NHIỆM VỤ NĂM 2025\t1" }, w.Paras.Take(3));
                var toc = w.Doc.TablesOfContents[1];
                // The cleared check boxes give TabLeader 0 and no hyperlinks. The unticked II. is
                // set to level 10, body text, so it stays out.
                Assert.Equal(0, (int)toc.TabLeader);
                Assert.Equal(0, (int)toc.Range.Hyperlinks.Count);
                Assert.Equal(10, (int)w.Doc.Paragraphs[Array.LastIndexOf(w.Paras, "II. TỒN TẠI, HẠN CHẾ") + 1].OutlineLevel);
            }
        }

        [Fact]
        public void Toc_ChapterTitleLinesGoInByTcFieldsAndARebuildReplacesTheContents()
        {
            // Each 'Chương' line is joined with its title on the next paragraph into one entry,
            // for example 'Chương I. NHỮNG QUY ĐỊNH CHUNG'.
            using (var w = new Word("QUY CHẾ", "Làm việc của Ủy ban nhân dân tỉnh", "", "Chương I", "NHỮNG QUY ĐỊNH CHUNG",
                "Điều 1. Phạm vi điều chỉnh", "Quy chế này quy định về nguyên tắc, chế độ trách nhiệm, lề lối làm việc.",
                "Chương II", "TỔ CHỨC THỰC HIỆN", "Điều 2. Trách nhiệm thi hành", "Chánh Văn phòng chịu trách nhiệm thi hành Quy chế này."))
            {
                w.Select(w.Text.IndexOf("\r\r") + 1, w.Text.IndexOf("\r\r") + 1);
                BuildToc(w);
                // The second build picks placement index 3, the 'Thay mục lục đang có' choice, so
                // there is still only one table of contents.
                w.Answer("TocForm", f => { Word.All(f).OfType<ComboBox>().Single().SelectedIndex = 3; Word.PressIn(f, "Tạo mục lục"); });
                w.Click("btnToc");   // "Thay mục lục đang có"
                Assert.Equal(new[] { "QUY CHẾ", "Làm việc của Ủy ban nhân dân tỉnh", "MỤC LỤC", "Trang", "Chương I. NHỮNG QUY ĐỊNH CHUNG\t3",
                    "Điều 1. Phạm vi điều chỉnh\t3", "Chương II. TỔ CHỨC THỰC HIỆN\t3", "Điều 2. Trách nhiệm thi hành\t3", "\f", "Chương I" }, w.Paras.Take(10));
                Assert.Equal(1, (int)w.Doc.TablesOfContents.Count);
                // The joined entry comes from a TC field with identifier K (\f K) at level 1 (\l
                // 1).
                Assert.Equal("TC \"Chương II. TỔ CHỨC THỰC HIỆN\" \\f K \\l 1", ((string)w.Doc.Fields[3].Code.Text).Trim());
                w.Press("MessageForm", "Đồng ý");
                w.Click("btnTocRemove");
                // Removal also takes the TC fields, leaving no field in the document.
                Assert.Equal(0, (int)w.Doc.Fields.Count);   // the TC fields went with the contents
            }
        }

        [Fact]
        public void Toc_NoHeadingsLeavesTheDocumentUnchanged()
        {
            using (var w = new Word(Letter))
            {
                string before = w.Text;
                w.Click("btnToc");
                Assert.StartsWith("MessageForm: Không nhận diện được đề mục nào.", w.LastShown);
                Assert.Equal(before, w.Text);
            }
        }

        [Fact]
        public void Toc_CursorInATableCannotTakeTheContents()
        {
            using (var w = new Word(Report))
            {
                // A 2×2 table is placed at the last paragraph, and the cursor is put in its first
                // cell.
                var t = w.Doc.Tables.Add(w.Doc.Paragraphs.Last.Range, 2, 2);
                t.Cell(1, 1).Range.Text = "Chỉ tiêu";
                t.Cell(1, 1).Range.Select();
                string before = w.Text;
                string place = null;
                // The form's default placement reads 'Đầu văn bản' when the cursor is in a table.
                // Choosing index 0 instead leads to the refusal below, with nothing inserted.
                w.Answer("TocForm", f => { var box = Word.All(f).OfType<ComboBox>().Single(); place = box.Text; box.SelectedIndex = 0; Word.PressIn(f, "Tạo mục lục"); });
                w.Click("btnToc");
                Assert.Equal("Đầu văn bản", place);
                Assert.Equal("MessageForm: Hãy đặt con trỏ ra ngoài bảng rồi thử lại.", w.LastShown);
                Assert.Equal(before, w.Text);
                Assert.Equal(0, (int)w.Doc.TablesOfContents.Count);
            }
        }

        [Theory]
        [InlineData("btnSaveTemplate")]
        [InlineData("btnToc")]
        [InlineData("btnTocUpdate")]
        [InlineData("btnTocL1")]
        [InlineData("btnTocRemove")]
        public void NoDocumentOpen(string id)
        {
            using (var w = new Word(null))
            {
                // Removal may ask first, so its answer is queued.
                if (id == "btnTocRemove") w.Press("MessageForm", "Đồng ý");
                w.Click(id);
                Assert.Equal("MessageForm: Chưa có văn bản nào đang mở.", w.LastShown);
            }
        }

        // J59 -------------------------------------------------------------------------------------

        [Fact]
        public void TocUpdate_RefreshesEntriesAndPageNumbers()
        {
            using (var w = ReportAtBlank())
            {
                BuildToc(w);
                // LastIndexOf hits the heading in the body, not its contents entry above.
                int at = w.Text.LastIndexOf("TỒN TẠI, HẠN CHẾ", StringComparison.Ordinal);
                w.Doc.Range(at, at + "TỒN TẠI, HẠN CHẾ".Length).Text = "KHÓ KHĂN, VƯỚNG MẮC";
                at = w.Text.LastIndexOf("chưa đạt kế hoạch.", StringComparison.Ordinal) + "chưa đạt kế hoạch.".Length;
                // Eighty paragraphs inserted after the II. section push III. past page 3.
                w.Doc.Range(at, at).InsertBefore(string.Concat(Enumerable.Repeat("\rĐánh giá kết quả thực hiện các chỉ tiêu kinh tế - xã hội chủ yếu.", 80)));
                w.Click("btnTocUpdate");
                Assert.Equal("MessageForm: Đã cập nhật đề mục và số trang của mục lục.", w.LastShown);
                Assert.Contains("\rII. KHÓ KHĂN, VƯỚNG MẮC\t3\r", w.Text);
                Assert.DoesNotContain("TỒN TẠI", w.Text);
                // The entry must show the heading's actual page, read with Information(3).
                int page = (int)w.Doc.Paragraphs[Array.LastIndexOf(w.Paras, "III. PHƯƠNG HƯỚNG, NHIỆM VỤ NĂM 2025") + 1].Range.Information(3);
                Assert.True(page > 3);
                Assert.Contains("\rIII. PHƯƠNG HƯỚNG, NHIỆM VỤ NĂM 2025\t" + page + "\r", w.Text);
            }
        }

        // J60 -------------------------------------------------------------------------------------

        [Theory]
        [InlineData("btnTocL1", 1, "Đã đặt 2 đoạn làm đề mục cấp 1.")]
        [InlineData("btnTocL2", 2, "Đã đặt 2 đoạn làm đề mục cấp 2.")]
        [InlineData("btnTocL3", 3, "Đã đặt 2 đoạn làm đề mục cấp 3.")]
        [InlineData("btnTocL0", 10, "Đã bỏ 2 đoạn khỏi mục lục.")]
        public void Heading_SetsTheSelectedParagraphsLevel(string id, int level, string message)
        {
            using (var w = new Word(Report))
            {
                var p = w.Doc.Paragraphs;
                // The levels are set to 4 first so each button's change is visible. p[4] is the
                // empty line, and p[5] and p[6] are the 'I.' and '1.' headings.
                p[5].OutlineLevel = 4;
                p[6].OutlineLevel = 4;
                // The empty paragraph is skipped, so 2 paragraphs change while p[7] stays at 10,
                // body text. btnTocL0 sets 10, which takes the paragraphs out of the contents.
                w.Select((int)p[4].Range.Start, (int)p[6].Range.End);   // an empty line and two headings
                w.Click(id);
                Assert.Equal("MessageForm: " + message + " Bấm Mục lục tự động để tạo mục lục.", w.LastShown);
                Assert.Equal(level, (int)p[5].OutlineLevel);
                Assert.Equal(level, (int)p[6].OutlineLevel);
                Assert.Equal(10, (int)p[7].OutlineLevel);
            }
        }

        [Fact]
        public void Heading_NewHeadingJoinsExistingContents()
        {
            using (var w = ReportAtBlank())
            {
                BuildToc(w);
                // Marking a body paragraph as level 3 while contents exist also updates the
                // contents, adding its text as an entry.
                w.Select("Tổng sản phẩm");
                w.Click("btnTocL3");
                Assert.Equal("MessageForm: Đã đặt 1 đoạn làm đề mục cấp 3. Mục lục đã được cập nhật.", w.LastShown);
                Assert.Contains("\rTổng sản phẩm trên địa bàn tăng 7,5% so với năm 2023, vượt kế hoạch đề ra.\t", w.Text);
            }
        }

        [Fact]
        public void Heading_EmptyParagraphIsNotChanged()
        {
            using (var w = ReportAtBlank())
            {
                // The cursor is on the blank line, so no paragraph qualifies.
                w.Click("btnTocL1");
                Assert.Equal("MessageForm: Không đổi được đoạn nào (đoạn trống, trong bảng hoặc đang dùng kiểu Heading của Word).", w.LastShown);
            }
        }

        // J61 -------------------------------------------------------------------------------------

        [Fact]
        public void TocRemove_DeletesContentsAndItsTitles()
        {
            using (var w = ReportAtBlank())
            {
                // This is the text before the contents were built; after removal it differs only
                // by the lost blank line.
                string before = w.Text;
                BuildToc(w);
                w.Press("MessageForm", "Đồng ý");
                w.Click("btnTocRemove");
                Assert.Equal("MessageForm: Đã xóa mục lục.", w.LastShown);
                Assert.Equal(0, (int)w.Doc.TablesOfContents.Count);
                Assert.False((bool)w.Doc.Bookmarks.Exists("KsToc"));
                // The blank line the contents were placed on went with them.
                Assert.Equal(before.Replace("2024\r\r", "2024\r"), w.Text);
            }
        }

        [Fact]
        public void TocRemove_DeclinedKeepsTheContents()
        {
            using (var w = ReportAtBlank())
            {
                BuildToc(w);
                string built = w.Text;
                // 'Không' keeps the text and the single table of contents.
                w.Press("MessageForm", "Không");
                w.Click("btnTocRemove");
                Assert.StartsWith("MessageForm: Xóa mục lục khỏi văn bản?", w.LastShown);
                Assert.Equal(built, w.Text);
                Assert.Equal(1, (int)w.Doc.TablesOfContents.Count);
            }
        }

        [Theory]
        [InlineData("btnTocUpdate", "Văn bản chưa có mục lục. Bấm Mục lục tự động để tạo.")]
        [InlineData("btnTocRemove", "Văn bản chưa có mục lục.")]
        public void UpdateOrRemoveWithoutContentsSaysSo(string id, string message)
        {
            // The report has no contents, so Update and Remove both only say so.
            using (var w = new Word(Report))
            {
                if (id == "btnTocRemove") w.Press("MessageForm", "Đồng ý");
                w.Click(id);
                Assert.Equal("MessageForm: " + message, w.LastShown);
            }
        }
    }
}
