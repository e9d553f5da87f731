/*
 * Two dialogs of the add-in. The first lists Word files from the store's templates folder and
 * filters them by a search on the file name. From it the user can add, replace, rename, delete or
 * pick a file; each change is made in the folder and then Reload rebuilds the list with the
 * affected path selected. The chosen path comes back through OpenFile when the dialog closes with
 * OK. The second is a three-step setup wizard that edits a clone of the given settings and hands
 * it back through Result only when the last step is confirmed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Goc "Thu vien cua toi": mot thu muc rieng, do don vi tu di
    /// chep file mau vao. Mo mot bieu mau se tao ban sao de soan, file mau
    /// khong bi thay doi.</summary>
    internal sealed class MyTemplatesForm : KsDialog
    {
        private readonly SettingsStore store;
        private readonly ListView view;
        private readonly Label count;
        private readonly Label empty;
        private readonly InputBox search;

        public string OpenFile { get; private set; }

        /// <summary>
        /// Scans only the top level of the folder and matches extensions after lowercasing, so
        /// ".DOCX" counts too; results are sorted by full path with the default string comparer.
        /// </summary>
        public static IEnumerable<string> Files(SettingsStore store)
        {
            string[] ext = { ".docx", ".dotx", ".doc", ".dot", ".docm", ".dotm" };
            return Directory.GetFiles(store.TemplatesFolder)
                .Where(f => ext.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f);
        }

        public MyTemplatesForm(SettingsStore store, bool startWithAdd = false)
            : base("Thư viện của tôi",
                   "Thư viện của tôi",
                   "Các tệp Word mẫu của đơn vị. Khi mở, CALSATRO tạo một" +
                   " bản sao để bạn soạn; tệp mẫu luôn được giữ nguyên.", 900, 380)
        {
            this.store = store;

            // Every keystroke in the search box triggers a full Reload, which reads the folder
            // again.
            search = new InputBox("", false)
            {
                Left = 0, Top = 0, Width = 420,
                Placeholder = "Tìm biểu mẫu theo tên..." };
            search.Box.TextChanged += (o, e) => Reload();
            Body.Controls.Add(search);
            count = Lbl("", 436, 8, 200, null, Theme.TextMuted, 20);
            Body.Controls.Add(count);
            VButton folder = new VButton("Mở thư mục lưu trữ",
                                         ButtonKind.Ghost)
            { Top = 0, Height = 32 };
            // The button is placed against the right edge of Body using its own width.
            folder.Left = Body.Width - folder.Width;
            // The folder path is wrapped in quotes so a path with spaces reaches explorer as one
            // argument.
            folder.Click += (o, e) => System.Diagnostics.Process.Start(
                "explorer.exe", "\"" + store.TemplatesFolder + "\"");
            Body.Controls.Add(folder);

            view = ListStyle.Make(0, 44, Body.Width, Body.Height - 44);
            view.Columns.Add("Tên biểu mẫu", 330);
            view.Columns.Add("Tên tệp", 260);
            view.Columns.Add("Ngày sửa đổi", 150);
            // The first three columns take 740 pixels, and the last one gets what is left of
            // Body's width after a further 44.
            view.Columns.Add("Dung lượng", Body.Width - 760 - 24);
            view.DoubleClick += (o, e) => Open();
            Body.Controls.Add(view);

            // The empty-state label overlaps the list; BringToFront keeps it on top whenever
            // Reload makes it visible.
            empty = Lbl("Chưa có biểu mẫu nào. Bấm \"Thêm mẫu mới\" rồi chọn một" +
                        " tệp Word có sẵn trên máy.",
                40, 150, Body.Width - 80, Theme.BodyBold, Theme.TextMuted, 0);
            empty.TextAlign = ContentAlignment.MiddleCenter;
            Body.Controls.Add(empty);
            empty.BringToFront();

            AddButton("Thêm mẫu mới", ButtonKind.Secondary,
                      (o, e) => Add(), true);
            AddButton("Thay bằng tệp khác", ButtonKind.Secondary,
                      (o, e) => ReplaceFile(), true);
            AddButton("Đổi tên", ButtonKind.Secondary, (o, e) => Rename(), true);
            AddButton("Xóa mẫu", ButtonKind.Danger, (o, e) => Delete(), true);
            VButton close = AddButton("Đóng", ButtonKind.Secondary,
                (o, e) => DialogResult = DialogResult.Cancel, false);
            VButton open = AddButton("Mở để soạn", ButtonKind.Primary,
                (o, e) => Open(), false);
            // Enter runs the open action and Esc closes with Cancel.
            AcceptButton = open;
            CancelButton = close;

            Reload();
            // Add is deferred to Shown so the file picker opens only once this dialog is on screen
            // and can own it.
            if (startWithAdd) Shown += (o, e) => Add();
        }

        /// <summary>
        /// The full path is kept in each item's Tag. This is null when nothing is selected, and
        /// every action below stops on null.
        /// </summary>
        private string Selected
        {
            get
            {
                return view.SelectedItems.Count == 0
                    ? null : (string)view.SelectedItems[0].Tag;
            }
        }

        private void Reload(string select = null)
        {
            // The query and each file name both go through Viet.Unsign and lowercasing, so the
            // filter is a substring test on the transformed forms; an empty query keeps every
            // file.
            string q = Viet.Unsign(search.Text.Trim()).ToLowerInvariant();
            // The unfiltered list is kept so the total count and the empty-state label describe
            // the whole folder. A search that hides every file therefore leaves an empty list
            // without the label.
            var all = Files(store).ToList();
            view.BeginUpdate();
            view.Items.Clear();
            foreach (string f in all.Where(f => q.Length == 0
                || Viet.Unsign(Path.GetFileNameWithoutExtension(f))
                     .ToLowerInvariant().Contains(q)))
            {
                FileInfo info = new FileInfo(f);
                // Columns are the display name, the file name, the last-write time and the size in
                // KB with at most one decimal. For example, 1536 bytes shows "1.5 KB" and 1024
                // bytes shows "1 KB", because "0.#" drops a trailing zero.
                ListViewItem it = new ListViewItem(new[]
                {
                    Path.GetFileNameWithoutExtension(f), info.Name,
                    info.LastWriteTime.ToString("dd/MM/yyyy HH:mm"),
                    (info.Length / 1024.0).ToString("0.#") + " KB"
                });
                it.Tag = f;
                view.Items.Add(it);
                // Paths are compared ignoring case so the just-written file is reselected even if
                // the casing differs.
                if (string.Equals(f, select, StringComparison.OrdinalIgnoreCase))
                    it.Selected = true;
            }
            view.EndUpdate();
            // Falls back to the first row so the action buttons have a target after a reload.
            if (view.SelectedItems.Count == 0 && view.Items.Count > 0)
                view.Items[0].Selected = true;
            count.Text = "Tổng số: " + all.Count + " biểu mẫu";
            empty.Visible = all.Count == 0;
        }

        private string PickWord(string title)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = title;
                dlg.Filter = "Tệp Word (*.docx;*.doc;*.dotx;*.dot;*.docm;*.dotm)" +
                             "|*.docx;*.doc;*.dotx;*.dot;*.docm;*.dotm";
                // Returns null when the picker is cancelled; every caller stops on null.
                return dlg.ShowDialog(this) == DialogResult.OK
                    ? dlg.FileName : null;
            }
        }

        private void Add()
        {
            string src = PickWord("Chọn tệp Word mẫu để thêm vào" +
                                  " Thư viện của tôi");
            if (src == null) return;
            // Asks for the display name, prefilled with the source file's name. A null result
            // means cancel, and the first entry holds the typed text.
            var f = Prompt.Ask(this, "Thêm biểu mẫu",
                "Tên biểu mẫu hiển thị|" + Path.GetFileNameWithoutExtension(src));
            if (f == null) return;
            // Characters that are invalid in file names become spaces, and a name that is empty
            // after trimming aborts the add.
            string name = Safe(f[0]);
            if (name.Length == 0) return;
            // The stored file keeps the source extension, so the same name with two different
            // extensions appears as two entries.
            string dest = Path.Combine(store.TemplatesFolder,
                                       name + Path.GetExtension(src));
            if (File.Exists(dest) && !Ui.Confirm(this,
                    "Đã có mẫu tên \"" + name + "\". Ghi đè?")) return;
            // Overwrite is allowed here because an existing target was already confirmed above.
            File.Copy(src, dest, true);
            Reload(dest);
        }

        private void ReplaceFile()
        {
            string cur = Selected;
            if (cur == null) return;
            string src = PickWord("Chọn tệp Word thay cho \"" +
                Path.GetFileNameWithoutExtension(cur) + "\"");
            if (src == null) return;
            // The file keeps its current name but takes the new file's extension. For example,
            // replacing "A.doc" with "x.docx" writes "A.docx" and then deletes "A.doc". With the
            // same extension the copy simply overwrites in place.
            string dest = Path.ChangeExtension(cur,
                Path.GetExtension(src));
            File.Copy(src, dest, true);
            // Deleting only when the path changed avoids removing the file that was just written.
            if (!string.Equals(dest, cur, StringComparison.OrdinalIgnoreCase))
                File.Delete(cur);
            Reload(dest);
        }

        private void Rename()
        {
            string cur = Selected;
            if (cur == null) return;
            var f = Prompt.Ask(this, "Đổi tên biểu mẫu",
                "Tên mới|" + Path.GetFileNameWithoutExtension(cur));
            if (f == null) return;
            string name = Safe(f[0]);
            if (name.Length == 0) return;
            // Rename keeps the current extension and only changes the base name.
            string dest = Path.Combine(store.TemplatesFolder,
                                       name + Path.GetExtension(cur));
            // The comparison ignores case, so a new name that differs only in letter case counts
            // as the same path and nothing happens.
            if (string.Equals(dest, cur, StringComparison.OrdinalIgnoreCase))
                return;
            // Unlike Add, rename refuses to overwrite an existing template rather than asking.
            if (File.Exists(dest))
            {
                Ui.Error(this, "Đã có mẫu tên \"" + name + "\".");
                return;
            }
            File.Move(cur, dest);
            Reload(dest);
        }

        private void Delete()
        {
            string cur = Selected;
            if (cur == null) return;
            if (!Ui.Confirm(this, "Xóa biểu mẫu \"" +
                    Path.GetFileNameWithoutExtension(cur) +
                    "\" khỏi Thư viện của tôi?")) return;
            File.Delete(cur);
            // No path is passed, so the first remaining row becomes selected.
            Reload();
        }

        /// <summary>
        /// Setting DialogResult to OK closes the modal dialog, and the caller then reads OpenFile.
        /// </summary>
        private void Open()
        {
            if (Selected == null) return;
            OpenFile = Selected;
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Example: "a/b:c" becomes "a b c", since both separators are invalid file-name
        /// characters.
        /// </summary>
        private static string Safe(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, ' ');
            return name.Trim();
        }
    }

    /// <summary>Lan dau mo: 3 buoc don, dien vao la ap dung ngay.</summary>
    internal sealed class FirstRunForm : KsDialog
    {
        /// <summary>
        /// Three panels stacked in the same place below the step label; Go shows exactly one,
        /// chosen by step (0 to 2).
        /// </summary>
        private readonly Panel[] steps = new Panel[3];
        private readonly Label stepLabel;
        private readonly VButton back;
        private readonly VButton next;
        private int step = 0;

        public Settings Result { get; private set; }

        public FirstRunForm(Settings settings)
            : base("Thiết lập nhanh", "Thiết lập nhanh CALSATRO",
                   "Ba bước, khoảng một phút. Có thể sửa lại bất cứ lúc nào"
                   + " trong Cá nhân hóa.", 680, 330)
        {
            // All edits go to this clone, so the caller's settings stay unchanged unless Result is
            // used. The one exception is the "later" button, which marks the original as shown.
            Settings s = settings.Clone();
            stepLabel = Lbl("", 0, 0, 300, Theme.Caption, Theme.Primary);
            Body.Controls.Add(stepLabel);
            for (int i = 0; i < 3; i++)
            {
                steps[i] = new Panel
                {
                    Left = 0, Top = 26, Width = Body.Width,
                    Height = Body.Height - 26, BackColor = Color.White,
                    Visible = false
                };
                Body.Controls.Add(steps[i]);
            }

            // Buoc 1: loai van ban
            int wT = Body.Width;
            Panel s1 = steps[0];
            s1.Controls.Add(Lbl("Bạn thường soạn loại văn bản nào?",
                                0, 0, wT, Theme.Large));
            s1.Controls.Add(Lbl("CALSATRO sẽ trình bày văn bản theo quy định" +
                " của loại bạn chọn. Có thể đổi lại trên thanh công cụ Word (ô"
                + " Quy chuẩn).", 0, 28, wT, null, Theme.TextMuted));
            List<RadioButton> radios = new List<RadioButton>();
            int yT = 80;
            // One card per rule pack, titled by whether the pack is a party pack.
            foreach (RulePack p in RulePack.All)
            {
                Card c = new Card { Left = 0, Top = yT, Width = wT, Height = 70 };
                RadioButton r = Radio(p.IsParty ? "Văn bản của Đảng"
                                                : "Văn bản hành chính",
                                      14, 10, wT - 28, s.RulePackId == p.Id,
                                      Theme.BodyBold);
                c.Controls.Add(r);
                c.Controls.Add(Lbl(p.IsParty
                    ? "Đảng ủy, chi bộ, cơ quan Đảng (" + p.Name + ")"
                    : "Viện kiểm sát, UBND, sở, ban, ngành, trường học... ("
                      + p.Name + ")",
                    36, 38, wT - 50, Theme.Small, Theme.TextMuted));
                // Clicking anywhere on the card selects its radio.
                c.Click += (o, e) => r.Checked = true;
                r.Tag = p.Id;
                // Each radio sits in its own Card, so WinForms' automatic unchecking within one
                // container does not apply. The others are therefore cleared by hand, and then
                // only the card holding the checked radio gets the primary border.
                r.CheckedChanged += (o, e) =>
                {
                    if (!r.Checked) return;
                    foreach (RadioButton x in radios)
                        if (!ReferenceEquals(x, r)) x.Checked = false;
                    foreach (Card cc in s1.Controls.OfType<Card>())
                    {
                        cc.BorderColor = cc.Controls.Contains(
                            radios.FirstOrDefault(z => z.Checked))
                            ? Theme.Primary : Theme.BorderLight;
                        cc.Invalidate();
                    }
                };
                radios.Add(r);
                s1.Controls.Add(c);
                yT += 80;
            }
            // With no stored match the first pack is chosen. Otherwise the checked radio is
            // toggled off and on so CheckedChanged runs once and highlights its card.
            if (!radios.Any(r => r.Checked)) radios[0].Checked = true;
            else { RadioButton rr = radios.First(r => r.Checked);
                   rr.Checked = false; rr.Checked = true; }

            // Buoc 2: don vi ban hanh
            Panel s2 = steps[1];
            // Agency and signer are edited as copies and added to the lists only when the wizard
            // finishes.
            var ag = s.Agency.Copy();
            var sg = s.Signer.Copy();
            // Two columns with a 14 px gap; for example, wT = 600 gives half = 293 and a right
            // column starting at 307.
            int half = (wT - 14) / 2;
            s2.Controls.Add(Lbl("Cơ quan ban hành", 0, 0, wT, Theme.Caption,
                                Theme.Text));
            // r2y tracks the left column and yRow the right one. Ui.Field advances the y passed by
            // ref, and yRow is reset to r2y before each pair so both fields of a row share a top.
            int r2y = 20;
            int yRow = r2y;
            InputBox parent = Ui.Field(s2, "Cơ quan cấp trên (để trống nếu không có)",
                Clean(ag.ParentAgency), 0, ref r2y, half);
            InputBox name = Ui.Field(s2, "Tên cơ quan của bạn",
                Clean(ag.AgencyName), half + 14, ref yRow, half);
            yRow = r2y;
            InputBox loc = Ui.Field(s2, "Địa danh ở dòng ngày tháng",
                Clean(ag.Location), 0, ref r2y, half);
            InputBox code = Ui.Field(s2, "Chữ viết tắt trong số, ký hiệu",
                Clean(ag.CodePrefix), half + 14, ref yRow, half);
            s2.Controls.Add(Lbl("Người ký thường dùng", 0, r2y + 4, wT,
                                Theme.Caption, Theme.Text));
            // Leaves 24 px for the signer heading before the next row of fields.
            r2y += 24;
            yRow = r2y;
            InputBox auth = Ui.Field(s2, "Dòng ký thay (để trống nếu thủ trưởng ký)",
                Clean(sg.Authority), 0, ref r2y, half);
            InputBox pos = Ui.Field(s2, "Chức vụ",
                Clean(sg.Position), half + 14, ref yRow, half);
            InputBox who = Ui.Field(s2, "Họ và tên",
                Clean(sg.FullName), 0, ref r2y, half);

            // Buoc 3: cach dung
            Panel s3 = steps[2];
            s3.Controls.Add(Lbl("Cách dùng hằng ngày", 0, 0, wT, Theme.Large));
            string[] howTo =
            {
                "Mở văn bản cần trình bày.",
                "Trên thanh công cụ Word, chọn thẻ CALSATRO, bấm Chuẩn hóa tự động.",
                "Muốn thêm tiêu đề cơ quan hoặc chữ ký: bấm Tiêu đề cơ quan hoặc" +
                " Chữ ký nơi nhận ở nhóm Chèn.",
                "Bấm Ctrl+Z (hoặc nút Hoàn tác) nếu muốn trả lại như cũ."
            };
            int hy = 40;
            for (int i = 0; i < howTo.Length; i++)
            {
                s3.Controls.Add(new Badge((i + 1).ToString(), Theme.PrimaryLight,
                    Theme.Primary, 30) { Left = 0, Top = hy - 4 });
                Label l = Lbl(howTo[i], 44, hy, wT - 44);
                s3.Controls.Add(l);
                // Each step takes at least 26 px plus a 14 px gap, or more when its label wraps
                // taller.
                hy = Math.Max(l.Bottom, hy + 26) + 14;
            }
            VButton help = new VButton("Xem hướng dẫn sử dụng có hình minh họa",
                                       ButtonKind.Ghost)
            { Left = 0, Top = hy + 6 };
            help.Click += (o, e) => Brand.OpenHelp();
            s3.Controls.Add(help);

            // "Later" returns no result but sets FirstRunShown on the original settings object,
            // not on the clone.
            AddButton("Để sau", ButtonKind.Ghost, (o, e) =>
            {
                Result = null;
                settings.FirstRunShown = true;
                DialogResult = DialogResult.Cancel;
            }, true);
            back = AddButton("Quay lại", ButtonKind.Secondary,
                             (o, e) => Go(step - 1), false);
            next = AddButton("Tiếp tục", ButtonKind.Primary, (o, e) =>
            {
                // Steps 0 and 1 just advance; on step 2 the form values are written into the
                // clone.
                if (step < 2) { Go(step + 1); return; }
                // The chosen pack id comes from the checked radio's Tag.
                s.RulePackId = (string)radios.First(r => r.Checked).Tag;
                ag.ParentAgency = parent.Text.Trim();
                ag.AgencyName = name.Text.Trim();
                ag.Location = loc.Text.Trim();
                ag.CodePrefix = code.Text.Trim();
                // A non-empty agency name also becomes its alias.
                if (ag.AgencyName.Length > 0) ag.Alias = ag.AgencyName;
                sg.Authority = auth.Text.Trim();
                sg.Position = pos.Text.Trim();
                sg.FullName = who.Text.Trim();
                // The signer alias is the name followed by the position in lowercase parentheses,
                // e.g. name "X" and position "Y" give "X (y)", or just "X" when there is no
                // position.
                if (sg.FullName.Length > 0)
                    sg.Alias = sg.FullName + (sg.Position.Length > 0
                        ? " (" + sg.Position.ToLowerInvariant() + ")" : "");
                // The agency is put first and made active only when a name was entered; the signer
                // is handled the same way when either the position or the name is filled.
                if (ag.AgencyName.Length > 0)
                {
                    s.Agencies.Insert(0, ag);
                    s.ActiveAgency = 0;
                }
                if (sg.Position.Length > 0 || sg.FullName.Length > 0)
                {
                    s.Signers.Insert(0, sg);
                    s.ActiveSigner = 0;
                }
                s.FirstRunShown = true;
                Result = s;
                DialogResult = DialogResult.OK;
            }, false, 120);
            // The accept button is cleared so pressing Enter does not trigger a dialog button.
            AcceptButton = null;
            Go(0);
        }

        private void Go(int i)
        {
            // Clamps the index to 0..2, so Go(3) stays on the last step; Back is disabled on step
            // 0 and the last step relabels Next as "Hoàn tất".
            step = Math.Max(0, Math.Min(2, i));
            for (int k = 0; k < 3; k++) steps[k].Visible = k == step;
            stepLabel.Text = "Bước " + (step + 1) + " / 3";
            back.Enabled = step > 0;
            next.Text = step == 2 ? "Hoàn tất" : "Tiếp tục";
            next.Invalidate();
        }

        private string Clean(string v)
        {
            // A null value, or one containing "...", is treated as not filled in and shown as an
            // empty field.
            return v == null || v.Contains("...") ? "" : v;
        }
    }
}
