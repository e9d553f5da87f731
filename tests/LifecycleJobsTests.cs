/*
 * Covers the add-in's start-up, settings and support features against real files and the current
 * user's registry. After each action the tests read settings.json under Word.Home, the log under
 * local application data and the CalsaTro registry key. Dialogs are driven by handlers registered
 * with Answer, or by answers queued with Press before the click that opens them; form controls are
 * found by the text of the label in front of them. Work the add-in does later on the message loop,
 * such as the first-run wizard and the registry entries, is awaited with Pump. Extra starts in the
 * same application come from StartAgain and are ended with Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using CalsaTro.Addin;
using CalsaTro.Core;
using Extensibility;
using Microsoft.Win32;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>Settings, first run, about, help, lifecycle, ribbon serving, health and self-test (J62–J64, J68–J76).</summary>
    public class LifecycleJobsTests
    {
        /// <summary>
        /// A short letter whose third line holds the amount 1.524.000, which the amount test reads
        /// out in words. The other lines give the header, signature and standardize commands text
        /// to work on.
        /// </summary>
        private static readonly string[] Letter =
        {
            "Kính gửi: Sở Tài chính tỉnh Bắc Ninh",
            "Thực hiện Kế hoạch số 45/KH-UBND của Ủy ban nhân dân tỉnh, Ủy ban nhân dân xã đề nghị Sở Tài chính hướng dẫn thanh quyết toán kinh phí năm 2024.",
            "Kinh phí hỗ trợ mỗi hộ gia đình là 1.524.000 đồng.",
            "Trân trọng đề nghị Sở Tài chính quan tâm, giải quyết./.",
        };

        /// <summary>
        /// Saved reads this path after each action, so the assertions see what was written to disk.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(Word.Home, "CalsaTro", "settings.json");
        /// <summary>
        /// LoadAndUnload fills this log past its size limit, and DataFolderFallback reads it for
        /// the folder error.
        /// </summary>
        private static readonly string AddinLog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "addin.log");
        /// <summary>
        /// The full registry path as Registry.GetValue expects it; its UserDisabled value records
        /// that the user turned the add-in off.
        /// </summary>
        private const string Key = @"HKEY_CURRENT_USER\Software\CalsaTro";

        /// <summary>The IRibbonUI Word hands to onLoad, keeping the calls the add-in makes on it.</summary>
        public sealed class RibbonUI
        {
            /// <summary>
            /// Each call is kept as text in call order, so the tests compare the exact sequence of
            /// invalidations and tab activations.
            /// </summary>
            public readonly List<string> Calls = new List<string>();
            public void InvalidateControl(string id) => Calls.Add("Invalidate " + id);
            public void ActivateTab(string id) => Calls.Add("ActivateTab " + id);
            public void ActivateTabMso(string id) => Calls.Add("ActivateTabMso " + id);
        }

        /// <summary>Word 2007 as the add-in sees it: only its version.</summary>
        public sealed class Word2007 { public string Version => "12.0"; }

        // J62
        [Fact]
        public void RulePackChosen()
        {
            using (var w = new Word(Letter))
            {
                // The pack dropdown starts at index 0, which is ND30 in the ribbon's order.
                // Choosing HD36 at index 1 must both change the index and be written to the
                // settings file.
                Assert.Equal(0, w.Addin.GetPackIndex(new Ctl("ddPack")));
                w.Addin.OnPackChanged(new Ctl("ddPack"), "HD36", 1);
                Assert.Equal(1, w.Addin.GetPackIndex(new Ctl("ddPack")));
                Assert.Equal("HD36", Saved().RulePackId);
                w.Click("btnHeaderAuto");
                // With the HD36 pack, the automatic header includes the party heading line.
                Assert.Contains("ĐẢNG CỘNG SẢN VIỆT NAM", w.Text);
            }
        }

        // J62, J63: the settings file cannot be written
        [Fact]
        public void SettingsNotSaved()
        {
            using (var w = new Word(Letter))
            {
                // Runs the message loop briefly, so work the start queued on it happens before the
                // settings path is replaced.
                Pump(500);
                if (File.Exists(SettingsFile)) File.Delete(SettingsFile);
                // A directory with the settings file's name makes writing the file fail, and this
                // must surface as a message. The directory is removed afterwards so later saves
                // can succeed.
                Directory.CreateDirectory(SettingsFile);
                w.Addin.OnPackChanged(new Ctl("ddPack"), "HD36", 1);
                Assert.StartsWith("MessageForm: Không lưu được cài đặt: ", w.LastShown);
                Directory.Delete(SettingsFile, true);
            }
        }

        // J63: agencies, before any document is open; the next header insert uses them
        [Fact]
        public void PersonalizeAgency()
        {
            using (var w = new Word(null))
            {
                // A recording ribbon is loaded first, so the invalidations made on saving can be
                // checked.
                var ribbon = new RibbonUI();
                w.Addin.OnRibbonLoad(ribbon);
                bool page = false;
                // The handler runs when the personalize dialog opens. It notes whether the agency
                // page is the visible one, fills the fields found by their labels, and saves.
                w.Answer("PersonalizeForm", f =>
                {
                    page = Page(f, "Cơ quan ban hành").Visible;
                    Fill(f, "Cơ quan cấp trên (ví dụ: VIỆN KSND TỈNH ...)", "ỦY BAN NHÂN DÂN TỈNH BẮC NINH");
                    Fill(f, "Cơ quan ban hành (ví dụ: VIỆN KIỂM SÁT NHÂN DÂN HUYỆN ...)", "ỦY BAN NHÂN DÂN XÃ TÂN LẬP");
                    Fill(f, "Địa danh ở dòng ngày tháng", "Tân Lập");
                    Word.PressIn(f, "Lưu");
                });
                w.Click("btnSettings");
                Assert.True(page);
                Assert.Equal("ỦY BAN NHÂN DÂN XÃ TÂN LẬP", Saved().Agency.AgencyName);
                // Saving the agency refreshes only the agency and signer galleries, in that order.
                Assert.Equal(new[] { "Invalidate dynAgencies", "Invalidate dynSigners" }, ribbon.Calls);

                // A document is created only now, after saving, to show that the next header
                // insert reads the saved upper agency, agency and place name.
                w.App.Documents.Add();
                // Word separates paragraphs with "\r".
                w.Doc.Content.Text = string.Join("\r", Letter);
                w.Click("btnHeaderAuto");
                Assert.Contains("ỦY BAN NHÂN DÂN TỈNH BẮC NINH", w.Text);
                Assert.Contains("ỦY BAN NHÂN DÂN XÃ TÂN LẬP", w.Text);
                Assert.Contains("Tân Lập, ngày", w.Text);
            }
        }

        // J63: signers and recipients (sgEdit opens their page); the next signature uses them
        [Fact]
        public void PersonalizeSigner()
        {
            using (var w = new Word(Letter))
            {
                bool page = false;
                // sgEdit must open the dialog on the signer and recipients page.
                w.Answer("PersonalizeForm", f =>
                {
                    page = Page(f, "Người ký và nơi nhận").Visible;
                    Fill(f, "Dòng ký thay (ví dụ: KT. VIỆN TRƯỞNG)", "KT. CHỦ TỊCH");
                    Fill(f, "Chức vụ (ví dụ: PHÓ VIỆN TRƯỞNG)", "PHÓ CHỦ TỊCH");
                    Fill(f, "Họ và tên người ký", "Phạm Văn Hùng");
                    // The recipients box gets Windows line breaks, a blank line and trailing
                    // spaces. Saving must keep three trimmed lines and drop the blank one.
                    Fill(f, "Nơi nhận: mỗi nơi một dòng, dòng cuối thường là \"- Lưu: VT, ...\"", "- Như trên;\r\n- Văn phòng UBND tỉnh;\r\n\r\n- Lưu: VT.  ");
                    Word.PressIn(f, "Lưu");
                });
                w.Click("sgEdit");
                Assert.True(page);
                var s = Saved();
                Assert.Equal("Phạm Văn Hùng", s.Signer.FullName);
                Assert.Equal(new[] { "- Như trên;", "- Văn phòng UBND tỉnh;", "- Lưu: VT." }, s.Recipients);

                // The cursor goes to the last character, so the signature is placed at the end of
                // the letter.
                w.Doc.Characters.Last.Select();
                w.Click("btnSignAuto");
                // The signing-for line and the title end up in consecutive paragraphs, joined by
                // "\r", followed by the signer's name.
                Assert.Contains("KT. CHỦ TỊCH\rPHÓ CHỦ TỊCH", w.Text);
                Assert.Contains("Phạm Văn Hùng", w.Text);
            }
        }

        // J63: format overrides and amount reading; standardize and the amount button use them
        [Fact]
        public void PersonalizeLayoutAndAmount()
        {
            using (var w = new Word(Letter))
            {
                w.Answer("PersonalizeForm", f =>
                {
                    // Ticking the override box allows the size fields to apply; the body size set
                    // next is 13 pt.
                    Word.All(f).OfType<CheckBox>().First(c => c.Text.StartsWith("Dùng cỡ chữ, giãn dòng", StringComparison.Ordinal)).Checked = true;
                    ((NumericUpDown)Next(f, "Cỡ chữ nội dung (pt):")).Value = 13;
                    // These options choose "Tư" for a four after the tens and "ngàn" for thousand
                    // when amounts are read out; both are checked as saved flags below.
                    foreach (string r in new[] { "Tư", "ngàn" }) Word.All(f).OfType<RadioButton>().First(x => x.Text == r).Checked = true;
                    Word.PressIn(f, "Lưu");
                });
                w.Click("btnSettings");
                Assert.Equal(13, Saved().Overrides.BodyFontPt);
                Assert.True(Saved().Vnd.FourAsTu && Saved().Vnd.ThousandAsNgan);

                w.Select("1.524.000");
                w.Click("btnAmount");
                // 1.524.000 uses dots between thousands: one million, five hundred and twenty-four
                // thousand. The reading therefore uses "tư" and "ngàn" from the saved options, and
                // it is inserted after the number in brackets.
                Assert.Equal("MessageForm: Đã chèn: Một triệu năm trăm hai mươi tư ngàn đồng", w.LastShown);
                Assert.Contains("1.524.000 (Bằng chữ: Một triệu năm trăm hai mươi tư ngàn đồng)", w.Text);

                // Standardizing shows its result dialog and applies the 13 pt override to Word's
                // paragraph 2, the letter's second line.
                w.Click("btnAuto");
                Assert.StartsWith("ResultForm: ", w.LastShown);
                Assert.Equal(13f, (float)w.Doc.Paragraphs.Item(2).Range.Font.Size);
            }
        }

        // J63: "Đóng" keeps the settings as they were
        [Fact]
        public void PersonalizeClosed()
        {
            using (var w = new Word(Letter))
            {
                var ribbon = new RibbonUI();
                w.Addin.OnRibbonLoad(ribbon);
                // The agency field is changed, but the dialog is closed with "Đóng". The header
                // then still shows the default agency text, and the ribbon gets no invalidation.
                w.Answer("PersonalizeForm", f => { Fill(f, "Cơ quan ban hành (ví dụ: VIỆN KIỂM SÁT NHÂN DÂN HUYỆN ...)", "SỞ Y TẾ"); Word.PressIn(f, "Đóng"); });
                w.Click("agEdit");
                w.Click("btnHeaderAuto");
                Assert.Contains("ỦY BAN NHÂN DÂN XÃ ...", w.Text);
                Assert.Empty(ribbon.Calls);
            }
        }

        // J63: deleting a profile listed before the default (here the last one) keeps that default
        [Theory]
        [InlineData("agEdit", "Cơ quan ban hành", "ĐẢNG ỦY ...")]
        [InlineData("sgEdit", "Người ký và nơi nhận", "Lê Văn C")]
        public void PersonalizeDeleteKeepsTheDefault(string id, string title, string expected)
        {
            using (var w = new Word(null))
            {
                w.Answer("PersonalizeForm", f =>
                {
                    // The page is found by its title label, and the first combo box on it lists
                    // the profiles.
                    var page = Page(f, title);
                    var combo = Word.All(page).OfType<ComboBox>().First();
                    // Profile 2 is made the default by ticking the "Dùng ..." box, then profile 0
                    // is selected and deleted. Press queues the answer to the confirmation that
                    // Xóa raises, so it must come before the press.
                    combo.SelectedIndex = 2;
                    Word.All(page).OfType<CheckBox>().First(c => c.Text.StartsWith("Dùng ", StringComparison.Ordinal)).Checked = true;
                    combo.SelectedIndex = 0;
                    w.Press("MessageForm", "Đồng ý");
                    Word.PressIn(page, "Xóa");
                    Word.PressIn(f, "Lưu");
                });
                w.Click(id);
                var s = Saved();
                // After the delete, the default moves from index 2 to 1 but must still be the same
                // profile, whose name is the expected value.
                Assert.Equal(expected, id == "agEdit" ? s.Agency.AgencyName : s.Signer.FullName);
            }
        }

        // J64 from btnFirstRun: pack, agency and signer in three steps
        [Fact]
        public void FirstRunWizard()
        {
            using (var w = new Word(Letter))
            {
                var ribbon = new RibbonUI();
                w.Addin.OnRibbonLoad(ribbon);
                bool lastStep = false;
                w.Answer("FirstRunForm", f =>
                {
                    // Step one picks the party pack, which is saved as HD36. Step two fills the
                    // agency and signer fields. Step three must show the daily-use page before
                    // Hoàn tất ends the wizard.
                    Word.All(f).OfType<RadioButton>().First(r => r.Text == "Văn bản của Đảng").Checked = true;
                    Word.PressIn(f, "Tiếp tục");
                    Fill(f, "Cơ quan cấp trên (để trống nếu không có)", "ĐẢNG BỘ TỈNH BẮC NINH");
                    Fill(f, "Tên cơ quan của bạn", "ĐẢNG ỦY XÃ TÂN LẬP");
                    Fill(f, "Địa danh ở dòng ngày tháng", "Tân Lập");
                    Fill(f, "Chữ viết tắt trong số, ký hiệu", "ĐU");
                    Fill(f, "Dòng ký thay (để trống nếu thủ trưởng ký)", "T/M ĐẢNG ỦY");
                    Fill(f, "Chức vụ", "BÍ THƯ");
                    Fill(f, "Họ và tên", "Nguyễn Thị Lan");
                    Word.PressIn(f, "Tiếp tục");
                    lastStep = Page(f, "Cách dùng hằng ngày").Visible;
                    Word.PressIn(f, "Hoàn tất");
                });
                w.Click("btnFirstRun");
                Assert.True(lastStep);
                var s = Saved();
                Assert.True(s.FirstRunShown);
                Assert.Equal("HD36", s.RulePackId);
                Assert.Equal("ĐẢNG ỦY XÃ TÂN LẬP", s.Agency.AgencyName);
                // The signer's alias is the full name followed by the title in lower case in
                // brackets, so BÍ THƯ becomes "bí thư".
                Assert.Equal("Nguyễn Thị Lan (bí thư)", s.Signer.Alias);
                // Finishing the wizard refreshes the pack dropdown, the title menu and both
                // galleries, in this order.
                Assert.Equal(new[] { "ddPack", "mnuTitle", "dynAgencies", "dynSigners" }.Select(i => "Invalidate " + i), ribbon.Calls);

                w.Click("btnHeaderAuto");
                Assert.Contains("ĐẢNG BỘ TỈNH BẮC NINH", w.Text);
                Assert.Contains("ĐẢNG ỦY XÃ TÂN LẬP", w.Text);
                Assert.Contains("ĐẢNG CỘNG SẢN VIỆT NAM", w.Text);
            }
        }

        // J64 at start: not while Word is hidden; once Word is visible, once only ("Để sau" marks it)
        [Fact]
        public void FirstRunAtStart()
        {
            using (var w = new Word(Letter))
            {
                // While the application is hidden, the start must neither show the wizard nor mark
                // it as shown, even after four seconds of message loop.
                Pump(4000);
                Assert.DoesNotContain(w.Shown, s => s.StartsWith("FirstRunForm"));
                Assert.False(Saved().FirstRunShown);

                w.App.Visible = true;
                // The "Để sau" answer is queued before a second start on the now visible
                // application. The wizard must appear within six seconds and, though postponed, be
                // marked as shown, while the agency keeps its default.
                w.Press("FirstRunForm", "Để sau");
                var second = StartAgain((object)w.App);
                Assert.True(Pump(6000, () => w.Shown.Any(s => s.StartsWith("FirstRunForm"))));
                Assert.True(Saved().FirstRunShown);
                Assert.Equal("ỦY BAN NHÂN DÂN XÃ ...", Saved().Agency.AgencyName);

                // A third start must not show the wizard again, so the shown list still holds
                // exactly one.
                var third = StartAgain((object)w.App);
                Pump(4000);
                Assert.Single(w.Shown, s => s.StartsWith("FirstRunForm"));
                // The extra starts are ended as on host shutdown.
                Disconnect(second, third);
            }
        }

        // J64 at start: an agency already filled in only marks the wizard as shown
        [Fact]
        public void FirstRunSkippedWhenAgencyFilled()
        {
            using (var w = new Word(Letter))
            {
                // Pumping first lets the first start finish before the settings file is
                // overwritten with an agency that already has a name.
                Pump(4000);
                var s = Settings.CreateDefault();
                s.Agencies[0].AgencyName = "ỦY BAN NHÂN DÂN XÃ TÂN LẬP";
                File.WriteAllText(SettingsFile, s.ToJson(), Encoding.UTF8);
                w.App.Visible = true;
                var second = StartAgain((object)w.App);
                // The next start must mark the wizard as shown without opening any dialog.
                Assert.True(Pump(5000, () => Saved().FirstRunShown));
                Assert.Empty(w.Shown);
                Disconnect(second);
            }
        }

        // J68
        [Fact]
        public void About()
        {
            using (var w = new Word(null))
            {
                string[] buttons = null;
                // The handler records the button captions before closing the form.
                w.Answer("AboutForm", f => { buttons = Buttons(f); Word.PressIn(f, "Đóng"); });
                w.Click("btnBrand");
                Assert.StartsWith("AboutForm: ", w.LastShown);
                // The assertions expect the form's text with cells separated by "|", including a
                // version row and an author row.
                Assert.Contains("| Phiên bản 1.4.0 |", w.LastShown);
                Assert.Contains("| Tác giả | Nguyễn Văn An | https://author.example |", w.LastShown);
                // Sorting ordinally makes the comparison independent of the order in which the
                // buttons were added.
                Assert.Equal(new[] { "Hướng dẫn sử dụng", "Kiểm tra cập nhật", "Đóng" }, buttons.OrderBy(b => b, StringComparer.Ordinal));
            }
        }

        // J69: the guide opens in a browser (Process.Start), which a test must not start: checked is
        // that the ribbon button reaches OnAction and that the wizard offers the guide too (About: J68).
        [Fact]
        public void HelpOffered()
        {
            using (var w = new Word(null))
            {
                // Reads the served ribbon XML to check the help button's callback and label
                // without clicking it.
                var help = Ribbon(w.Addin).Descendants().Single(e => (string)e.Attribute("id") == "btnHelp");
                Assert.Equal("OnAction", (string)help.Attribute("onAction"));
                Assert.Equal("Hướng dẫn sử dụng", (string)help.Attribute("label"));
                string[] buttons = null;
                // The wizard's buttons are captured, and the wizard is postponed with "Để sau".
                w.Answer("FirstRunForm", f => { buttons = Buttons(f); Word.PressIn(f, "Để sau"); });
                w.Click("btnFirstRun");
                Assert.Contains("Xem hướng dẫn sử dụng có hình minh họa", buttons);
            }
        }

        // J70: start (old VCalsaTro data migrated, kept enabled, logged: past 256 KB the log keeps its
        // newest half) and the user turning it off
        [Fact]
        public void LoadAndUnload()
        {
            // The data folder under its old name, which the start migrates from.
            string old = Path.Combine(Word.Home, "VCalsaTro");
            // Removing the Resiliency keys for both versions means the entries checked later can
            // only come from this start.
            foreach (string v in new[] { "15.0", "16.0" }) Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\" + v + @"\Word\Resiliency", false);
            try
            {
                // The old settings choose HD36 and make agency 2, which has a name, the active
                // one. A user word list and an Updates folder sit beside them.
                var s = Settings.CreateDefault();
                s.RulePackId = "HD36";
                s.Agencies[2].AgencyName = "ĐẢNG ỦY XÃ TÂN LẬP";
                s.ActiveAgency = 2;
                Directory.CreateDirectory(old);
                File.WriteAllText(Path.Combine(old, "settings.json"), s.ToJson(), Encoding.UTF8);
                File.WriteAllText(Path.Combine(old, "user_words.txt"), "Tân Lập\r\n", Encoding.UTF8);
                Directory.CreateDirectory(Path.Combine(old, "Updates", "1.3.2"));
                Directory.CreateDirectory(Path.GetDirectoryName(AddinLog));
                // 300 KB is past the 256 KB limit, so the start must cut the log to its newest
                // half, about 150 KB.
                File.WriteAllText(AddinLog, new string('x', 300 * 1024));
                using (var w = new Word(Letter))
                {
                    // Migration must carry over the pack (index 1), the word list and the active
                    // agency, but not the Updates folder.
                    Assert.Equal(1, w.Addin.GetPackIndex(new Ctl("ddPack")));
                    Assert.True(File.Exists(Path.Combine(Word.Home, "CalsaTro", "user_words.txt")));
                    Assert.False(Directory.Exists(Path.Combine(Word.Home, "CalsaTro", "Updates")));
                    w.Click("btnHeaderAuto");
                    Assert.Contains("ĐẢNG ỦY XÃ TÂN LẬP", w.Text);

                    // The registry entries are written later on the message loop, so the check is
                    // polled for up to five seconds. Value 1 under DoNotDisableAddinList keeps
                    // Office from disabling the add-in.
                    Assert.True(Pump(5000, () => new[] { "15.0", "16.0" }.All(v => 1.Equals(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + v + @"\Word\Resiliency\DoNotDisableAddinList", "CalsaTro.Connect", null)))));
                    string log = File.ReadAllText(AddinLog);
                    // The 150 KB left from the old log plus the lines written at start must fall
                    // between 150 and 155 KB. The padding is ASCII, so its characters match bytes.
                    Assert.InRange(log.Length, 150 * 1024, 155 * 1024);
                    Assert.Contains("Nạp add-in 1.4.0 vào Word 16.0", log);

                    Array custom = null;
                    // A user-closed disconnection must write UserDisabled = 1 and log the
                    // disconnect mode.
                    w.Addin.OnDisconnection(ext_DisconnectMode.ext_dm_UserClosed, ref custom);
                    Assert.Equal(1, Registry.GetValue(Key, "UserDisabled", null));
                    Assert.Contains("Gỡ add-in khỏi Word: ext_dm_UserClosed", File.ReadAllText(AddinLog));
                }
                // The next start must clear UserDisabled again.
                using (new Word(null))
                    Assert.Null(Registry.GetValue(Key, "UserDisabled", null));
            }
            finally { Directory.Delete(old, true); }
        }

        // J70: the data folder cannot be made: the settings go to %TEMP%\CalsaTro
        [Fact]
        public void DataFolderFallback()
        {
            // data is the settings folder, temp the fallback folder and file the fallback settings
            // file. Whether temp existed, and its old settings, are kept so they can be restored.
            string data = Path.GetDirectoryName(SettingsFile), temp = Path.Combine(Path.GetTempPath(), "CalsaTro"), file = Path.Combine(temp, "settings.json");
            bool had = Directory.Exists(temp);
            string kept = File.Exists(file) ? File.ReadAllText(file) : null;
            if (Directory.Exists(data)) Directory.Delete(data, true);
            Directory.CreateDirectory(Word.Home);
            // A file at the data folder's path makes creating that folder fail.
            File.WriteAllText(data, "");
            try
            {
                using (var w = new Word(Letter))
                {
                    w.Addin.OnPackChanged(new Ctl("ddPack"), "HD36", 1);
                    // Saving must land in the fallback file. The failure is only logged, and no
                    // dialog may appear, even after pumping.
                    Assert.Equal("HD36", Settings.FromJson(File.ReadAllText(file)).RulePackId);
                    Assert.Contains("Không tạo được thư mục dữ liệu: ", File.ReadAllText(AddinLog));
                    Pump(500);
                    Assert.Empty(w.Shown);
                }
            }
            finally
            {
                // Restores the temp folder to how it was: removed if the test created it,
                // otherwise its earlier settings are put back or the file is deleted.
                File.Delete(data);
                if (!had) Directory.Delete(temp, true);
                else if (kept != null) File.WriteAllText(file, kept); else File.Delete(file);
            }
        }

        // J70: the *.old files next to the add-in go at start; run on a copy of the add-in folder
        [Fact]
        public void OldFilesRemoved()
        {
            // The add-in's output folder is copied whole, so the .old files can be removed without
            // touching the build output.
            string bin = Path.GetDirectoryName(typeof(Connect).Assembly.Location);
            string copy = TempDir();
            foreach (string f in Directory.GetFiles(bin)) File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(copy, "CalsaTro.Addin.dll.old"), "1.3.2");
            File.WriteAllText(Path.Combine(copy, "CalsaTro.Core.dll.old"), "1.3.2");
            // A separate AppDomain whose base is the copy loads the add-in from there. Results
            // come back as plain values through SetData and GetData.
            var domain = AppDomain.CreateDomain("Word", null, new AppDomainSetup { ApplicationBase = copy });
            domain.DoCallBack(ConnectInCopy);
            // The assembly location proves the copy was loaded, and entry.Object must be the
            // add-in itself.
            Assert.Equal(copy, (string)domain.GetData("folder"));
            Assert.True((bool)domain.GetData("object"));
            // Starting must remove both .old files while keeping the add-in DLL.
            Assert.Empty(Directory.GetFiles(copy, "*.old"));
            Assert.True(File.Exists(Path.Combine(copy, "CalsaTro.Addin.dll")));
            Directory.Delete(copy, true);
        }

        /// <summary>
        /// DoCallBack needs a static method. It runs inside the new domain and builds its own
        /// application with one document.
        /// </summary>
        private static void ConnectInCopy()
        {
            var app = new WordStandIn.Application();
            app.Documents.Add();
            var entry = new AddInEntry();
            var addin = new Connect();
            Array custom = null;
            addin.OnConnection(app, ext_ConnectMode.ext_cm_AfterStartup, entry, ref custom);
            AppDomain.CurrentDomain.SetData("folder", Path.GetDirectoryName(typeof(Connect).Assembly.Location));
            // Connection must hand the add-in itself back through the entry's Object.
            AppDomain.CurrentDomain.SetData("object", ReferenceEquals(entry.Object, addin));
            addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        // J71
        [Fact]
        public void RibbonServed()
        {
            using (var w = new Word(null))
            {
                var ui = Ribbon(w.Addin);
                // The ribbon must use the 2009 customUI namespace, and its root must name
                // OnRibbonLoad as the onLoad callback.
                XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
                Assert.Equal(ns + "customUI", ui.Name);
                Assert.Equal("OnRibbonLoad", (string)ui.Attribute("onLoad"));
                // The dropdown lists ND30 then HD36, matching pack indexes 0 and 1.
                Assert.Equal(new[] { "ND30", "HD36" }, ui.Descendants(ns + "dropDown").Single(d => (string)d.Attribute("id") == "ddPack").Elements().Select(i => (string)i.Attribute("id")));
                // The text context menu must carry the cT__ role entries that reach OnRole.
                var menu = ui.Descendants(ns + "contextMenu").First(m => (string)m.Attribute("idMso") == "ContextMenuText");
                Assert.Contains(menu.Descendants(), e => ((string)e.Attribute("id") ?? "").StartsWith("cT__", StringComparison.Ordinal));

                // The brand icon is served as a 32×32 image.
                var image = (Image)w.Addin.GetImage(new Ctl("btnBrand"));
                Assert.Equal(new Size(32, 32), image.Size);

                var old = new Connect();
                Array custom = null;
                // An add-in connected to an application reporting 12.0 must get the 2006 customUI
                // namespace. That XML has no context menus section and no CONTEXT-MENUS text
                // anywhere in it.
                old.OnConnection(new Word2007(), ext_ConnectMode.ext_cm_Startup, new AddInEntry(), ref custom);
                var ui12 = XElement.Parse(old.GetCustomUI("Microsoft.Word.Document"));
                Assert.Equal("http://schemas.microsoft.com/office/2006/01/customui", ui12.Name.NamespaceName);
                Assert.Empty(ui12.Descendants(ui12.Name.Namespace + "contextMenus"));
                Assert.DoesNotContain("CONTEXT-MENUS", old.GetCustomUI("Microsoft.Word.Document"));
            }
        }

        // J72
        [Fact]
        public void HealthForRepairTool()
        {
            using (var w = new Word(Letter))
            {
                // The report names the bitness of the running process, so the expected string
                // follows it.
                string bits = Environment.Is64BitProcess ? "64" : "32";
                var second = StartAgain((object)w.App);
                // Before its own ribbon loads, the second instance reports the ribbon as not
                // shown; after OnRibbonLoad it reports it as shown.
                Assert.Equal("Phiên bản 1.4.0; ribbon chưa hiện; Word 16.0 " + bits + "-bit", second.HealthReport());
                second.OnRibbonLoad(new RibbonUI());
                Assert.Equal("Phiên bản 1.4.0; ribbon đã hiện; Word 16.0 " + bits + "-bit", second.HealthReport());
                // LoadedVersion gives the loaded version, with the version on disk in brackets.
                Assert.Equal("1.4.0 (trên đĩa 1.4.0)", second.LoadedVersion());
                Disconnect(second);
            }
        }

        // J76
        [Fact]
        public void RibbonTabActivated()
        {
            using (var w = new Word(null))
            {
                var ribbon = new RibbonUI();
                w.Addin.OnRibbonLoad(ribbon);
                // A built-in tab id goes to ActivateTabMso. No argument means tabKS, the add-in's
                // own tab, and so does naming tabKS; both go through ActivateTab.
                w.Addin.ActivateRibbonTab("TabHome");
                w.Addin.ActivateRibbonTab();
                w.Addin.ActivateRibbonTab("tabKS");
                Assert.Equal(new[] { "ActivateTabMso TabHome", "ActivateTab tabKS", "ActivateTab tabKS" }, ribbon.Calls);
                // tabKS must exist in the served ribbon.
                Assert.Contains(Ribbon(w.Addin).Descendants(), e => e.Name.LocalName == "tab" && (string)e.Attribute("id") == "tabKS");
            }
        }

        // J73
        [Fact]
        public void SelfTest()
        {
            string dir = TempDir();
            using (var w = new Word(null))
            {
                // SelfTest writes its documents and pictures into dir, and the report must contain
                // no LỖI line.
                string report = w.Addin.SelfTest(dir);
                Assert.DoesNotContain("LỖI", report);
                Assert.Contains("HD36 tự động:", report);
                // Each page-numbering run applies its own options.
                Assert.Contains("Bỏ qua 2 trang đầu: Đã đánh số trang ở góc phải phía dưới: các trang 1 đến 2 không hiện số; trang 3 in số 1.", report);
                // Five general documents plus seven ND30 and five HD36 samples, each written as
                // .docx and .pdf: 34 files in all.
                var docs = "chuanhoa ks_tu_dong so_trang_hai_phan muc_luc muc_luc_quy_che".Split(' ')
                    .Concat("Quyet_dinh Cong_van Thong_bao To_trinh Bien_ban Ke_hoach Giay_moi".Split(' ').Select(t => "tao_ND30_" + t))
                    .Concat("Quyet_dinh Cong_van Nghi_quyet To_trinh Bien_ban".Split(' ').Select(t => "tao_HD36_" + t));
                foreach (string d in docs) { Written(dir, d + ".docx"); Written(dir, d + ".pdf"); }
                Written(dir, "trang_bang_chan_trang.docx");
                Written(dir, "cong_cu_dinh_dang.docx");
                // The shared dialog shots and four other pictures must open as images.
                foreach (string p in Shots.Concat("hop_dang_thuc_hien.png logo.png icon_cua_so.png icon_ribbon.png".Split(' '))) Picture(dir, p);
                // Opening the standardized sample must show the national heading.
                w.App.Documents.Add(Path.Combine(dir, "chuanhoa.docx"));
                Assert.Contains("CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM", w.Text);
            }
            Directory.Delete(dir, true);
        }

        // J73: a folder that does not exist stops the run, and no test document stays open
        [Fact]
        public void SelfTest_MissingFolder_LeavesNoDocumentOpen()
        {
            using (var w = new Word(null))
            {
                // A fresh GUID path that was never created.
                string report = w.Addin.SelfTest(Path.Combine(Path.GetTempPath(), "calsatro-" + Guid.NewGuid().ToString("N")));
                Assert.Contains("LỖI", report);
                // The failed run must close every document it opened.
                Assert.Equal(0, (int)w.App.Documents.Count);
            }
        }

        // J74
        [Fact]
        public void DialogSnapshots()
        {
            string dir = TempDir();
            using (var w = new Word(null))
            {
                // SnapDialogs saves its pictures into dir and must not show any dialog while doing
                // it.
                string report = w.Addin.SnapDialogs(dir);
                Assert.DoesNotContain("LỖI", report);
                Assert.Contains("Chụp hộp thoại: 23 ảnh", report);
                foreach (string p in Shots.Concat(new[] { "hop_xac_nhan.png" })) Picture(dir, p);
                Assert.Empty(w.Shown);
            }
            Directory.Delete(dir, true);
        }

        // Helpers -----------------------------------------------------------------------------------

        /// <summary>The dialog pictures both SelfTest and SnapDialogs take.</summary>
        private static readonly string[] Shots = ("thong_bao cap_nhat gioi_thieu tao_van_ban tao_van_ban_dang danh_so_trang can_le ca_nhan_hoa_1 ca_nhan_hoa_2 "
            + "ca_nhan_hoa_3 ca_nhan_hoa_4 ket_qua nhan_dien ra_soat chen so_tien thu_vien thu_vien_cua_toi thiet_lap_nhanh muc_luc chinh_ta").Split(' ').Select(n => "hop_" + n + ".png").ToArray();

        /// <summary>
        /// Reads the file fresh on every call.
        /// </summary>
        private static Settings Saved() => Settings.FromJson(File.ReadAllText(SettingsFile, Encoding.UTF8));

        /// <summary>
        /// Parses the ribbon XML served for Word's document ribbon id.
        /// </summary>
        private static XElement Ribbon(Connect c) => XElement.Parse(c.GetCustomUI("Microsoft.Word.Document"));

        /// <summary>
        /// Each call gets its own folder, named with a GUID in N format.
        /// </summary>
        private static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "calsatro-" + Guid.NewGuid().ToString("N"))).FullName;

        private static string[] Buttons(Form f) => Word.All(f).OfType<Button>().Select(b => b.Text).ToArray();

        /// <summary>
        /// FileInfo.Length throws when the file is absent, so a missing file fails with an
        /// exception and an empty file fails with the message.
        /// </summary>
        private static void Written(string dir, string name) => Assert.True(new FileInfo(Path.Combine(dir, name)).Length > 0, "not written: " + name);

        /// <summary>
        /// Image.FromFile fails on anything that is not a picture. Disposing the image releases the
        /// lock it holds on the file, so the folder can be deleted afterwards.
        /// </summary>
        private static void Picture(string dir, string name) { using (var img = Image.FromFile(Path.Combine(dir, name))) Assert.True(img.Width > 0 && img.Height > 0, name); }

        /// <summary>The control right after the label with this text: the box it names.</summary>
        private static Control Next(Form f, string label) { var l = Word.All(f).OfType<Label>().First(x => x.Text == label); return l.Parent.Controls[l.Parent.Controls.GetChildIndex(l) + 1]; }

        /// <summary>
        /// Works only where the box was added right after its label in the same parent.
        /// </summary>
        private static void Fill(Form f, string label, string text) => Next(f, label).Text = text;

        /// <summary>The page (panel) holding the label with this text.</summary>
        private static Control Page(Form f, string title) => Word.All(f).OfType<Label>().First(x => x.Text == title).Parent;

        /// <summary>Another start of the add-in in the same Word (Word started again with the same settings).</summary>
        private static Connect StartAgain(object app)
        {
            // Each call builds a separate Connect, connected after start-up with its own
            // AddInEntry, on the same application object.
            var c = new Connect();
            Array custom = null;
            c.OnConnection(app, ext_ConnectMode.ext_cm_AfterStartup, new AddInEntry(), ref custom);
            return c;
        }

        /// <summary>
        /// Disconnects each instance as on host shutdown.
        /// </summary>
        private static void Disconnect(params Connect[] cs) { Array custom = null; foreach (var c in cs) c.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom); }

        /// <summary>Runs Word's message loop for up to ms milliseconds, or until the condition holds.</summary>
        private static bool Pump(int ms, Func<bool> until = null)
        {
            // Checks the condition before each DoEvents and sleeps 20 ms between rounds. Once the
            // time runs out it checks one last time. With no condition it always returns false, so
            // callers that only wait ignore the result.
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                if (until != null && until()) return true;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return until != null && until();
        }
    }
}
