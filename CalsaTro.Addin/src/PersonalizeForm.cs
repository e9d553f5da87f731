/*
 * Builds a dialog that edits a cloned Settings object across four pages, each chosen from a column
 * of navigation buttons on the left. Each page builder lays out its controls and registers exactly
 * one commit action and one reset action. Because of that, nav, pages, commits and resets stay
 * index-aligned, and the shared reset button can run resets[current]. The agency and signer pages
 * keep working copies of their profile lists, plus a "shown" index that controls when the text
 * boxes are copied back. Saving runs every commit in page order and then publishes the clone
 * through Result; closing never assigns Result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Cá nhân hóa: bốn nhóm thiết lập — cơ quan ban hành, người ký và nơi nhận,
    /// lề trang và đoạn văn, cách đọc số tiền. Mỗi nhóm là một trang riêng, chọn ở cột điều hướng.
    ///
    /// Mọi chỉnh sửa làm trên bản sao của thiết lập hiện tại. Nhấn "Lưu" thì dữ liệu của các trang
    /// được đưa vào bản sao và trả về qua Result; nhấn "Đóng" thì bỏ qua mọi thay đổi.
    /// </summary>
    internal sealed class PersonalizeForm : KsDialog
    {
        /// <summary>
        /// Clone made in the constructor: every page reads its starting values from it and every
        /// commit writes into it.
        /// </summary>
        private readonly Settings s;
        private readonly Panel content;
        /// <summary>
        /// Nav buttons, page panels, commits and resets are appended together for each page, so one
        /// index identifies a page in all four lists.
        /// </summary>
        private readonly List<NavButton> nav = new List<NavButton>();
        private readonly List<Panel> pages = new List<Panel>();
        private readonly List<Action> commits = new List<Action>();   // đưa dữ liệu trong các trang vào s
        private readonly List<Action> resets = new List<Action>();    // khôi phục mặc định của từng trang
        /// <summary>
        /// Index of the visible page, set only by ShowPage; the reset button uses it to pick which
        /// page to restore.
        /// </summary>
        private int current;

        /// <summary>
        /// Null until Save is pressed; after that it is the same object as s, holding every page's
        /// committed values.
        /// </summary>
        public Settings Result { get; private set; }

        public PersonalizeForm(Settings settings, int startPage = 0)
            : base("Cá nhân hóa", "Cá nhân hóa",
                  "Thông tin cơ quan, người ký, nơi nhận, lề trang và cách đọc số tiền của đơn vị, "
                  + "dùng khi chuẩn hóa và chèn thể thức.", 900, 470)
        {
            // Cloned before any page builder runs, because each builder reads s while creating its
            // controls.
            s = settings.Clone();

            // Cột điều hướng bên trái, khung phía phải hiện trang tương ứng
            var side = new Panel { Left = 0, Top = 0, Width = 200, Height = Body.Height, BackColor = Theme.Subtle };
            // Paints a rounded border inset by half a pixel, so the one-pixel antialiased pen
            // falls on pixel centres and the outline stays inside the panel.
            side.Paint += (o, e) =>
            {
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                using (var path = Theme.Rounded(new RectangleF(0.5f, 0.5f, side.Width - 1.5f, side.Height - 1.5f), 8f))
                using (var pen = new Pen(Theme.BorderLight))
                    e.Graphics.DrawPath(pen, path);
            };
            // Starts 24 pixels to the right of the 200-pixel side column and fills the rest of
            // Body; every page panel is sized to this panel.
            content = new Panel { Left = 224, Top = 0, Width = Body.Width - 224, Height = Body.Height, BackColor = Color.White };
            Body.Controls.Add(side);
            Body.Controls.Add(content);

            // Order matters: a page's position here is the index that startPage, ShowPage and
            // resets[current] refer to.
            AddPage(side, "Cơ quan ban hành", AgencyPage);
            AddPage(side, "Người ký và nơi nhận", SignerPage);
            AddPage(side, "Lề trang và đoạn văn", LayoutPage);
            AddPage(side, "Đọc số tiền thành chữ", AmountPage);

            // Placed 52 pixels above the column's bottom edge, below the four navigation buttons,
            // which are stacked from the top.
            side.Controls.Add(Lbl("Lưu trên máy này, giữ nguyên khi cập nhật phần mềm.",
                14, side.Height - 52, side.Width - 28, Theme.Small, Theme.TextMuted));

            // Clamps startPage into the range of built pages; with four pages, 7 becomes 3 and -1
            // becomes 0.
            ShowPage(Math.Max(0, Math.Min(startPage, pages.Count - 1)));

            // Runs only the current page's reset, so edits on the other pages are kept.
            AddButton("Khôi phục mặc định", ButtonKind.Ghost, (o, e) => { resets[current](); }, true);
            var close = AddButton("Đóng", ButtonKind.Secondary, (o, e) => { DialogResult = DialogResult.Cancel; });
            AddButton("Lưu", ButtonKind.Primary, (o, e) =>
            {
                // Each commit copies one page's controls into s, in page order; only after all
                // have run is s handed out and the dialog closed with OK.
                foreach (var c in commits) c();
                Result = s;
                DialogResult = DialogResult.OK;
            });
            // With no accept button, pressing Enter does not trigger Save through the form; Escape
            // is mapped to Close, which cancels.
            AcceptButton = null;
            CancelButton = close;
        }

        private void AddPage(Panel side, string title, Action<Panel> build)
        {
            // The index is read before the button is added, so it equals the new page's position
            // in nav and pages. The click lambda captures this per-call copy; for example, the
            // third call gets 2 and a button top of 10 + 2 * 44 = 98.
            int index = nav.Count;
            var btn = new NavButton(title) { Left = 8, Top = 10 + index * 44, Width = side.Width - 16 };
            btn.Click += (o, e) => ShowPage(index);
            side.Controls.Add(btn);
            nav.Add(btn);

            // Hidden until ShowPage selects it; AutoScroll lets a page taller than the content
            // panel scroll.
            var page = new Panel { Left = 0, Top = 0, Width = content.Width, Height = content.Height, BackColor = Color.White, Visible = false, AutoScroll = true };
            content.Controls.Add(page);
            pages.Add(page);
            // Built last, after nav and pages have grown, so the commit and reset the builder
            // registers land at the same index as its button and panel.
            build(page);
        }

        /// <summary>
        /// Shows exactly one page and highlights its button; i must be a valid index, which the
        /// constructor's clamp ensures.
        /// </summary>
        private void ShowPage(int i)
        {
            current = i;
            for (int n = 0; n < pages.Count; n++)
            {
                pages[n].Visible = n == i;
                nav[n].Selected = n == i;
            }
        }

        /// <summary>
        /// Adds the large title at the top and the muted subtitle 28 pixels below it; callers place
        /// their next row from the returned label's Bottom.
        /// </summary>
        private static Label PageTitle(Panel page, string title, string sub)
        {
            page.Controls.Add(Lbl(title, 0, 0, page.Width - 20, Theme.Large));
            var subLbl = Lbl(sub, 0, 28, page.Width - 20, Theme.Small, Theme.TextMuted);
            page.Controls.Add(subLbl);
            return subLbl;
        }

        private void AgencyPage(Panel page)
        {
            // Edits copies of each profile, so changes reach s only through the commit, which
            // replaces s.Agencies with this list.
            var items = s.Agencies.Select(a => a.Copy()).ToList();
            // Guarantees at least one profile, so show and the combo always have an item to
            // select.
            if (items.Count == 0) items.Add(new AgencyProfile());
            // Clamps a stored default index that is out of range; for example, 5 with three
            // profiles becomes 2.
            int active = Math.Max(0, Math.Min(s.ActiveAgency, items.Count - 1));
            int shown = -1;     // mẫu đang hiển thị trong ô nhập
            int w = page.Width - 20;
            // Two columns with a 14-pixel gap; a 656-pixel row gives halves of 321 pixels.
            int half = (w - 14) / 2;
            int y = PageTitle(page,
                "Cơ quan ban hành",
                "Dùng khi chèn tiêu đề cơ quan, số ký hiệu, địa danh ngày tháng và chân trang. Lưu được nhiều cơ quan."
            ).Bottom + 12;

            // Chọn mẫu đã lưu / thêm / xóa
            page.Controls.Add(Lbl("Mẫu đã lưu:", 0, y + 5, 90, null, Theme.TextSecondary));
            var combo = Combo(92, y, 260);
            var add = new VButton("+ Thêm mới", ButtonKind.Secondary) { Left = 362, Top = y, Height = 32 };
            var del = new VButton("Xóa", ButtonKind.Danger) { Left = add.Right + 8, Top = y, Height = 32, Width = 70 };
            page.Controls.AddRange(new Control[] { combo, add, del });
            y += 40;

            var isDefault = Check("Dùng cơ quan này mặc định khi chèn và chuẩn hóa", 0, y, w, false);
            page.Controls.Add(isDefault);
            y += 32;

            // ry tracks the right column's y so paired fields share one row; Ui.Field advances
            // whichever y it is given by reference.
            int ry = y;
            var alias = Ui.Field(page, "Tên mẫu (để bạn dễ nhận ra)", "", 0, ref y, half, false, 0);
            var code = Ui.Field(page, "Chữ viết tắt trong số, ký hiệu (ví dụ: UBND)", "", half + 14, ref ry, half, false, 0);
            var parent = Ui.Field(page, "Cơ quan cấp trên (ví dụ: VIỆN KSND TỈNH ...)", "", 0, ref y, w, false, 0);
            var name = Ui.Field(page, "Cơ quan ban hành (ví dụ: VIỆN KIỂM SÁT NHÂN DÂN HUYỆN ...)", "", 0, ref y, w, false, 0);
            ry = y;
            var loc = Ui.Field(page, "Địa danh ở dòng ngày tháng", "", 0, ref y, half, false, 0);
            var addr = Ui.Field(page, "Địa chỉ (chân trang)", "", half + 14, ref ry, half, false, 0);
            // Three columns with two 14-pixel gaps, and ry3 keeps the row's top so email and
            // website start level with phone. For example, a 656-pixel row gives 209-pixel columns
            // at x = 0, 223 and 446.
            int third = (w - 28) / 3;
            int ry3 = y;
            var phone = Ui.Field(page, "Điện thoại", "", 0, ref y, third, false, 0);
            ry = ry3; var email = Ui.Field(page, "Email", "", third + 14, ref ry, third, false, 0);
            ry = ry3; var web = Ui.Field(page, "Website", "", third * 2 + 28, ref ry, third, false, 0);

            // Copies the boxes back into the profile being shown. It does nothing while shown is
            // -1, which is how refresh and delete keep the boxes from being written into the wrong
            // profile.
            Action store = () =>
            {
                if (shown < 0 || shown >= items.Count) return;
                var a = items[shown];
                a.Alias = alias.Text.Trim();
                a.CodePrefix = code.Text.Trim();
                a.ParentAgency = parent.Text.Trim();
                a.AgencyName = name.Text.Trim();
                a.Location = loc.Text.Trim();
                a.Phone = phone.Text.Trim();
                a.Address = addr.Text.Trim();
                a.Email = email.Text.Trim();
                a.Website = web.Text.Trim();
            };
            // Loads profile i into the boxes and marks it as shown. Setting isDefault here raises
            // CheckedChanged, but the handler does nothing because i already equals active.
            Action<int> show = i =>
            {
                shown = i;
                var a = items[i];
                alias.Text = a.Alias;
                code.Text = a.CodePrefix;
                parent.Text = a.ParentAgency;
                name.Text = a.AgencyName;
                loc.Text = a.Location;
                phone.Text = a.Phone;
                addr.Text = a.Address;
                email.Text = a.Email;
                web.Text = a.Website;
                isDefault.Checked = i == active;
                // Delete stays disabled while only one profile exists, so the list never becomes
                // empty.
                del.Enabled = items.Count > 1;
            };
            // Rebuilds the combo texts so alias edits and the default mark appear, then selects
            // the given item. shown is cleared first, so the selection change loads the item
            // without storing into a stale index.
            Action<int> refresh = select =>
            {
                combo.Items.Clear();
                foreach (var a in items)
                    combo.Items.Add(a + (items.IndexOf(a) == active ? "  (mặc định)" : ""));
                shown = -1;
                combo.SelectedIndex = select;
            };

            // Saves the edits of the profile being left before loading the newly selected one.
            combo.SelectedIndexChanged += (o, e) => { store(); if (combo.SelectedIndex >= 0) show(combo.SelectedIndex); };
            // Leaving the alias box rebuilds the combo so its entry reflects the new text, keeping
            // the same selection.
            alias.Box.Leave += (o, e) => { store(); refresh(combo.SelectedIndex); };
            // Only ticking moves the default to the shown profile; unticking does nothing, so one
            // profile always remains the default.
            isDefault.CheckedChanged += (o, e) => { if (isDefault.Checked && shown >= 0 && active != shown) { active = shown; store(); refresh(shown); } };
            add.Click += (o, e) =>
            {
                store();
                // The new alias is numbered from the list size after adding; with two profiles,
                // the new one ends in 3.
                items.Add(new AgencyProfile { Alias = "Cơ quan mới " + (items.Count + 1) });
                refresh(items.Count - 1);
                alias.Box.Focus();
            };
            del.Click += (o, e) =>
            {
                // Repeats the rule that del.Enabled enforces, and ignores clicks while no profile
                // is shown.
                if (items.Count < 2 || shown < 0) return;
                if (!Ui.Confirm(this, "Xóa mẫu cơ quan \"" + items[shown] + "\"?")) return;
                items.RemoveAt(shown);
                // This keeps the default pointing at the same profile after a removal. Example:
                // with four items, default 3, deleting item 1 makes the default 2. Deleting the
                // default itself falls back to 0.
                if (active == shown) active = 0;
                else if (active > shown) active--;
                // The removed index must not be stored into, since it now names the next profile
                // in the list.
                shown = -1;
                refresh(0);
            };

            // Initial load selects the default profile.
            refresh(active);

            commits.Add(() =>
            {
                // Captures pending edits of the visible profile before the list is published.
                store();
                s.Agencies = items; s.ActiveAgency = active;
            });
            // After confirmation, replaces the list with the default profiles; nothing reaches s
            // until Save runs the commit.
            resets.Add(() =>
            {
                if (!Ui.Confirm(this, "Đưa danh sách cơ quan về mẫu ban đầu của phần mềm?")) return;
                items.Clear();
                items.AddRange(Settings.CreateDefault().Agencies);
                active = 0; shown = -1;
                refresh(0);
            });
        }

        private void SignerPage(Panel page)
        {
            // Same working-copy scheme as the agency page; recipients are shared by all signers,
            // so they live in one multi-line box outside the per-signer fields.
            var items = s.Signers.Select(a => a.Copy()).ToList();
            if (items.Count == 0) items.Add(new SignerProfile());
            int active = Math.Max(0, Math.Min(s.ActiveSigner, items.Count - 1));
            int shown = -1;
            int w = page.Width - 20;
            int half = (w - 14) / 2;
            int y = PageTitle(page,
                "Người ký và nơi nhận",
                "Khối chữ ký: dòng quyền hạn (TM., KT., TL., TUQ., Q.), chức vụ, họ tên. "
                + "Nơi nhận dùng chung cho mọi người ký."
            ).Bottom + 12;

            page.Controls.Add(Lbl("Mẫu đã lưu:", 0, y + 5, 90, null, Theme.TextSecondary));
            var combo = Combo(92, y, 260);
            var add = new VButton("+ Thêm mới", ButtonKind.Secondary) { Left = 362, Top = y, Height = 32 };
            var del = new VButton("Xóa", ButtonKind.Danger) { Left = add.Right + 8, Top = y, Height = 32, Width = 70 };
            page.Controls.AddRange(new Control[] { combo, add, del });
            y += 40;

            var isDefault = Check("Dùng người ký này mặc định khi chèn chữ ký", 0, y, w, false);
            page.Controls.Add(isDefault);
            y += 32;

            int sy = y;
            var alias = Ui.Field(page, "Tên mẫu (để bạn dễ nhận ra)", "", 0, ref y, half, false, 0);
            var auth = Ui.Field(page, "Dòng ký thay (ví dụ: KT. VIỆN TRƯỞNG)", "", half + 14, ref sy, half, false, 0);
            sy = y;
            var pos = Ui.Field(page, "Chức vụ (ví dụ: PHÓ VIỆN TRƯỞNG)", "", 0, ref y, half, false, 0);
            var name = Ui.Field(page, "Họ và tên người ký", "", half + 14, ref sy, half, false, 0);
            // One recipient per line in a 110-pixel multi-line box; its text is parsed only when
            // the page is committed.
            var rec = Ui.Field(page,
                "Nơi nhận: mỗi nơi một dòng, dòng cuối thường là \"- Lưu: VT, ...\"",
                string.Join(Environment.NewLine, s.Recipients), 0, ref y, w, true, 110);

            // Writes only the four per-signer fields; the recipient box is not part of a signer
            // profile.
            Action store = () =>
            {
                if (shown < 0 || shown >= items.Count) return;
                var a = items[shown];
                a.Alias = alias.Text.Trim();
                a.Authority = auth.Text.Trim();
                a.Position = pos.Text.Trim();
                a.FullName = name.Text.Trim();
            };
            Action<int> show = i =>
            {
                shown = i;
                var a = items[i];
                alias.Text = a.Alias;
                auth.Text = a.Authority;
                pos.Text = a.Position;
                name.Text = a.FullName;
                isDefault.Checked = i == active;
                del.Enabled = items.Count > 1;
            };
            Action<int> refresh = select =>
            {
                combo.Items.Clear();
                foreach (var a in items)
                    combo.Items.Add(a + (items.IndexOf(a) == active ? "  (mặc định)" : ""));
                shown = -1;
                combo.SelectedIndex = select;
            };

            combo.SelectedIndexChanged += (o, e) => { store(); if (combo.SelectedIndex >= 0) show(combo.SelectedIndex); };
            alias.Box.Leave += (o, e) => { store(); refresh(combo.SelectedIndex); };
            isDefault.CheckedChanged += (o, e) => { if (isDefault.Checked && shown >= 0 && active != shown) { active = shown; store(); refresh(shown); } };
            add.Click += (o, e) =>
            {
                store();
                items.Add(new SignerProfile { Alias = "Người ký mới " + (items.Count + 1) });
                refresh(items.Count - 1);
                alias.Box.Focus();
            };
            del.Click += (o, e) =>
            {
                if (items.Count < 2 || shown < 0) return;
                if (!Ui.Confirm(this, "Xóa mẫu người ký \"" + items[shown] + "\"?")) return;
                items.RemoveAt(shown);
                if (active == shown) active = 0;
                else if (active > shown) active--;
                shown = -1;
                refresh(0);
            };

            refresh(active);

            commits.Add(() =>
            {
                store();
                s.Signers = items; s.ActiveSigner = active;
                // Splits on CRLF or LF, drops blank and whitespace-only lines, and trims only the
                // right side so leading dashes and indentation stay. For example, "- A  ", an
                // empty line, a line of spaces and "- Lưu: VT" become "- A" and "- Lưu: VT".
                s.Recipients = rec.Text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => x.TrimEnd()).Where(x => x.Trim().Length > 0).ToList();
            });
            resets.Add(() =>
            {
                if (!Ui.Confirm(this, "Đưa danh sách người ký và nơi nhận về mẫu ban đầu của phần mềm?")) return;
                var def = Settings.CreateDefault();
                items.Clear();
                items.AddRange(def.Signers);
                active = 0; shown = -1;
                refresh(0);
                // Recipients are reset in the box as well, so the next commit stores the default
                // list.
                rec.Text = string.Join(Environment.NewLine, def.Recipients);
            });
        }

        /// <summary>
        /// An Overrides field left at 0 means the rule pack's value applies; the two tickboxes
        /// decide whether each group is written as the entered values or as 0.
        /// </summary>
        private void LayoutPage(Panel page)
        {
            // Edited in place, so the commit writes straight into the overrides object held by s.
            var o = s.Overrides;
            // Supplies the values shown when no override is set, and those restored by reset.
            var pack = RulePack.ById(s.RulePackId);
            int w = page.Width - 20;
            int half = (w - 14) / 2;
            int y = PageTitle(page,
                "Lề trang và đoạn văn",
                "Bỏ chọn thì CALSATRO dùng thông số của quy chuẩn đang chọn (" + pack.Name + ").").Bottom + 12;

            // --- Lề trang ---
            bool marginsSet = o.MarginTopMm > 0 || o.MarginBottomMm > 0 || o.MarginLeftMm > 0 || o.MarginRightMm > 0;
            var mCard = new Card("Lề trang (mm)") { Left = 0, Top = y, Width = w, Height = 136 };
            var useMargins = Check("Dùng lề trang riêng của đơn vị khi chuẩn hóa", 14, mCard.ContentTop, w - 28, marginsSet);
            // The box rows start 32 pixels below the tickbox; margins take two rows 34 pixels
            // apart, split into left and right columns.
            int r1 = mCard.ContentTop + 32;
            var top = MarginBox("Lề trên:", o.MarginTopMm, pack.MarginTopMm, 14, r1);
            var bottom = MarginBox("Lề dưới:", o.MarginBottomMm, pack.MarginBottomMm, half + 14, r1);
            var left = MarginBox("Lề trái:", o.MarginLeftMm, pack.MarginLeftMm, 14, r1 + 34);
            var right = MarginBox("Lề phải:", o.MarginRightMm, pack.MarginRightMm, half + 14, r1 + 34);
            mCard.Controls.Add(useMargins);
            page.Controls.Add(mCard);

            // Greys the four margin boxes whenever the tickbox is clear, and once now for the
            // initial state.
            useMargins.CheckedChanged += (a, b) => GreyMargins();
            GreyMargins();

            // --- Phông chữ và đoạn ---
            bool paragraphSet = o.BodyFontPt > 0 || o.LineSpacing > 0 || o.FirstLineIndentCm > 0 || o.UseSpacing;
            var pCard = new Card("Phông chữ và đoạn văn") { Left = 0, Top = mCard.Bottom + 12, Width = w, Height = 172 };
            var useParagraph = Check("Dùng cỡ chữ, giãn dòng, thụt đầu dòng và khoảng cách đoạn dưới đây", 14, pCard.ContentTop, w - 28, paragraphSet);
            int r2 = pCard.ContentTop + 32;
            var font = ParagraphBox("Cỡ chữ nội dung (pt):", o.BodyFontPt, pack.BodyFontPt, 10, 16, 14, r2, 1);
            var line = ParagraphBox("Giãn dòng (lần):", o.LineSpacing, pack.LineSpacing, 1, 3, half + 14, r2, 2);
            // Line spacing steps by 0.05 within 1 to 3; the indent below steps by 0.1 cm within 0
            // to 3.
            line.Increment = 0.05M;
            var indent = ParagraphBox("Thụt đầu dòng (cm):", o.FirstLineIndentCm, pack.FirstLineIndentCm, 0, 3, 14, r2 + 34, 2);
            indent.Increment = 0.1M;
            // Spacing is shown from the stored values only when UseSpacing is set, because 0 pt is
            // a valid spacing and cannot serve as the "unset" marker.
            var before = ParagraphBox("Cách đoạn trước (pt):", o.UseSpacing ? o.SpaceBeforePt : pack.SpaceBeforePt, pack.SpaceBeforePt, 0, 30, half + 14, r2 + 34, 0);
            var after = ParagraphBox("Cách đoạn sau (pt):", o.UseSpacing ? o.SpaceAfterPt : pack.SpaceAfterPt, pack.SpaceAfterPt, 0, 30, 14, r2 + 68, 0);
            // ParagraphBox substitutes the rule-pack value whenever the stored value is 0. A saved spacing of
            // 0 pt would therefore appear as the pack spacing, so the real stored values are put
            // back here.
            if (o.UseSpacing) { before.Value = (decimal)o.SpaceBeforePt; after.Value = (decimal)o.SpaceAfterPt; }
            pCard.Controls.Add(useParagraph);
            page.Controls.Add(pCard);

            useParagraph.CheckedChanged += (a, b) => GreyParagraph();
            GreyParagraph();

            // Shows the stored margin when it is positive, otherwise the pack margin, in a box
            // bounded by 5 and 60 mm with one decimal.
            NumericUpDown MarginBox(string label, double v, double def, int x, int yy)
            {
                mCard.Controls.Add(Lbl(label, x, yy + 3, 90, null));
                var n = Num(v > 0 ? v : def, 5, 60, x + 90, yy, 80, 1);
                mCard.Controls.Add(n);
                return n;
            }
            NumericUpDown ParagraphBox(string label, double v, double def, double min, double max, int x, int yy, int dec)
            {
                pCard.Controls.Add(Lbl(label, x, yy + 3, 170, null));
                // Same fallback as MarginBox, with per-field bounds and decimals; for example,
                // font size is 10 to 16 pt with one decimal.
                var n = Num(v > 0 ? v : def, min, max, x + 170, yy, 80, dec);
                pCard.Controls.Add(n);
                return n;
            }
            void GreyMargins()
            {
                foreach (var n in new[] { top, bottom, left, right }) n.Enabled = useMargins.Checked;
            }
            void GreyParagraph()
            {
                foreach (var n in new[] { font, line, indent, before, after }) n.Enabled = useParagraph.Checked;
            }

            // Stored directly as a boolean, independent of the two override tickboxes.
            var num = Check("Đánh số trang khi bấm Chuẩn hóa tự động (theo cách đã chọn ở nút Đánh số trang)",
                0, pCard.Bottom + 12, w, s.PageNumbersOnStandardize);
            page.Controls.Add(num);

            commits.Add(() =>
            {
                // Unticked groups are written as 0 so the pack values apply; ticked ones store the
                // box values. For example, with margins unticked, a box showing 25 still saves
                // MarginTopMm = 0.
                o.MarginTopMm = useMargins.Checked ? (double)top.Value : 0;
                o.MarginBottomMm = useMargins.Checked ? (double)bottom.Value : 0;
                o.MarginLeftMm = useMargins.Checked ? (double)left.Value : 0;
                o.MarginRightMm = useMargins.Checked ? (double)right.Value : 0;
                o.BodyFontPt = useParagraph.Checked ? (double)font.Value : 0;
                o.LineSpacing = useParagraph.Checked ? (double)line.Value : 0;
                o.FirstLineIndentCm = useParagraph.Checked ? (double)indent.Value : 0;
                o.UseSpacing = useParagraph.Checked;
                // Spacing values are kept even when the group is unticked; UseSpacing records
                // whether they were chosen, and the page shows them again only when it is true.
                o.SpaceBeforePt = (double)before.Value;
                o.SpaceAfterPt = (double)after.Value;
                s.PageNumbersOnStandardize = num.Checked;
            });
            resets.Add(() =>
            {
                // Unticking raises CheckedChanged, which greys the boxes; they are then filled
                // with pack values, so ticking again starts from the standard, and page numbering
                // goes back on.
                useMargins.Checked = false; useParagraph.Checked = false; num.Checked = true;
                top.Value = (decimal)pack.MarginTopMm; bottom.Value = (decimal)pack.MarginBottomMm;
                left.Value = (decimal)pack.MarginLeftMm; right.Value = (decimal)pack.MarginRightMm;
                font.Value = (decimal)pack.BodyFontPt; line.Value = (decimal)pack.LineSpacing;
                indent.Value = (decimal)pack.FirstLineIndentCm;
                before.Value = (decimal)pack.SpaceBeforePt; after.Value = (decimal)pack.SpaceAfterPt;
            });
        }

        /// <summary>
        /// Each rule becomes a card with two radio buttons, the second meaning the option is on; a
        /// live preview reads the sample amount with the current choices.
        /// </summary>
        private void AmountPage(Panel page)
        {
            var v = s.Vnd;
            int w = page.Width - 20;
            int half = (w - 14) / 2;
            int y;
            RadioButton tu, le, ngan;
            Label outText;

            // Local function that also moves the shared y to 8 pixels below the new card; y must
            // be assigned before the first call, which the title line does.
            Card AddRule(string caption, string a, string b, bool second, string example, out RadioButton rb)
            {
                var card = new Card(caption) { Left = 0, Top = y, Width = w, Height = 82 };
                // The first choice is the default, checked when the stored option is false.
                var r1 = Radio(a, 14, card.ContentTop - 2, half - 20, !second);
                // rb returns the second choice, whose Checked value becomes the option in gather.
                rb = Radio(b, half, card.ContentTop - 2, half - 20, second);
                card.Controls.AddRange(new Control[] { r1, rb,
                    Lbl(example, 14, card.ContentTop + 24, w - 28, Theme.Small, Theme.TextMuted, 18) });
                page.Controls.Add(card);
                y = card.Bottom + 8;
                return card;
            }

            y = PageTitle(page, "Đọc số tiền thành chữ",
                "Cách đọc dùng cho nút Đọc số tiền. Bấm Lưu để áp dụng.").Bottom + 12;

            AddRule("Số 4 ở hàng đơn vị (từ 24 trở lên)", "Bốn (mặc định)", "Tư",
                v.FourAsTu, "Ví dụ: 24 → \"Hai mươi bốn đồng\" hoặc \"Hai mươi tư đồng\". Số 14 luôn đọc \"mười bốn\".", out tu);
            AddRule("Hàng chục bằng 0", "linh (mặc định)", "lẻ", v.ZeroTensAsLe,
                "Ví dụ: 105 → \"Một trăm linh năm đồng\" hoặc \"Một trăm lẻ năm đồng\".", out le);
            AddRule("Hàng nghìn", "nghìn (mặc định)", "ngàn", v.ThousandAsNgan,
                "Ví dụ: 2.000 → \"Hai nghìn đồng\" hoặc \"Hai ngàn đồng\".", out ngan);

            var cap = Check("Viết hoa chữ cái đầu", 0, y, half, v.CapitalizeFirst);
            // Ticked when the stored suffix is non-empty; saving writes either "đồng" or an empty
            // suffix.
            var dong = Check("Thêm chữ \"đồng\" ở cuối", half, y, half, !string.IsNullOrEmpty(v.Suffix));
            page.Controls.AddRange(new Control[] { cap, dong });
            y += 32;

            // Xem trước
            var demo = new Card("Xem trước", Theme.PrimaryLight)
            {
                Left = 0,
                Top = y,
                Width = w,
                Height = 84,
                BorderColor = Color.FromArgb(191, 219, 254),
            };
            // Prefilled with a sample amount so the preview shows a reading when the page first
            // appears.
            var input = new InputBox("2.345.000") { Left = 14, Top = demo.ContentTop, Width = 160 };
            outText = Lbl("", 186, demo.ContentTop + 6, w - 200, Theme.BodyBold, Theme.PrimaryPressed, 48);
            demo.Controls.AddRange(new Control[] { input, outText });
            page.Controls.Add(demo);

            // Builds the options from the controls alone; both preview and commit use it, so the
            // preview matches what Save stores.
            Func<VndOptions> gather = () => new VndOptions
            {
                FourAsTu = tu.Checked,
                ZeroTensAsLe = le.Checked,
                ThousandAsNgan = ngan.Checked,
                CapitalizeFirst = cap.Checked,
                Suffix = dong.Checked ? "đồng" : "",
            };
            Action preview = () =>
            {
                long amount;
                // Input that fails to parse shows a prompt instead of a reading.
                outText.Text = VndReader.TryParse(input.Text, out amount)
                    ? VndReader.Read(amount, gather()) : "(nhập một số tiền)";
            };
            // Hooks both radios of every rule card on the page; the preview card has no radios, so
            // it adds nothing.
            foreach (var r in page.Controls.OfType<Card>().SelectMany(c => c.Controls.OfType<RadioButton>()))
                r.CheckedChanged += (a, b) => preview();
            cap.CheckedChanged += (a, b) => preview();
            dong.CheckedChanged += (a, b) => preview();
            input.Box.TextChanged += (a, b) => preview();
            preview();

            commits.Add(() => s.Vnd = gather());
            // Checks the first radio in each card, which is each rule's default, and skips the
            // preview card, which has none; these changes rerun the preview.
            resets.Add(() =>
            {
                foreach (var c in page.Controls.OfType<Card>())
                {
                    var first = c.Controls.OfType<RadioButton>().FirstOrDefault();
                    if (first != null) first.Checked = true;
                }
                cap.Checked = true; dong.Checked = true;
            });
        }
    }
}
