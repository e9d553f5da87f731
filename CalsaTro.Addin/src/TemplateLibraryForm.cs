/*
 * A template picker that merges the document types of every built-in RulePack with the user's
 * saved template files into one list of Item records. A group list and a search box filter that
 * list, and Fill rebuilds the view each time either one changes. Use copies the chosen item into
 * the Chosen* properties and closes the dialog with OK, and the caller reads those properties
 * afterwards. The initial group is set from the caller's current pack id.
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
    /// <summary>
    /// Searchable template library: every document type from the built-in rule packs, plus the
    /// user's own saved templates.
    /// </summary>
    internal sealed class TemplateLibraryForm : KsDialog
    {
        /// <summary>
        /// Built-in items have PackId and Type set and File left unset. User items have only File,
        /// so Use reports one kind of source or the other.
        /// </summary>
        private sealed class Item
        {
            public string Name, Group, Note;
            public string PackId;        // built-in template
            public string File;          // user template
            public DocType Type;
        }

        private readonly List<Item> all = new List<Item>();
        private readonly SettingsStore store;
        private readonly InputBox search;
        private readonly ListBox groups;
        private readonly ListView view;
        private readonly Label empty;

        public DocType ChosenType { get; private set; }
        public string ChosenPackId { get; private set; }
        public string ChosenFile { get; private set; }

        public TemplateLibraryForm(SettingsStore store, string currentPackId)
            : base("Thư viện biểu mẫu", "Thư viện biểu mẫu",
                   "Tạo văn bản mới đủ thể thức từ mẫu chuẩn của từng quy chuẩn, hoặc từ mẫu riêng của đơn vị bạn.",
                   width: 900, height: 420)
        {
            this.store = store;

            // One item per document type of each pack. The group is the pack's GroupName, so packs
            // with the same IsParty value fall into the same group.
            foreach (var p in RulePack.All)
                foreach (var t in p.DocTypes)
                    all.Add(new Item
                    {
                        Name = t.Name, Group = GroupName(p), PackId = p.Id, Type = t,
                        Note = "Đủ thể thức: quốc hiệu, cơ quan, số, tên loại, chữ ký",
                    });
            // User templates are only listed when the templates folder exists.
            if (Directory.Exists(store.TemplatesFolder))
                foreach (var f in MyTemplatesForm.Files(store))
                    all.Add(new Item
                    {
                        Name = Path.GetFileNameWithoutExtension(f), Group = "Thư viện của tôi",
                        File = f, Note = "Mẫu của bạn (mở bản sao để soạn)",
                    });

            // Search box across the top.
            search = new InputBox("") { Left = 0, Top = 0, Width = Body.Width, Placeholder = "Tìm biểu mẫu theo tên (gõ không dấu cũng được)..." };
            search.Box.TextChanged += (_, _) => Fill();
            Body.Controls.Add(search);

            // Group list on the left.
            groups = new ListBox
            {
                Left = 0, Top = 44, Width = 230, Height = Body.Height - 44,
                BorderStyle = BorderStyle.FixedSingle, Font = Theme.Body,
                DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 34, IntegralHeight = false,
            };
            // Index 0 is "all", then one entry per pack in RulePack.All order, then the user
            // group. Pre-selection depends on this order to add 1 to a pack's index.
            var names = new List<string> { "Tất cả biểu mẫu" };
            names.AddRange(RulePack.All.Select(GroupName));
            names.Add("Thư viện của tôi");
            groups.Items.AddRange(names.Cast<object>().ToArray());
            // The groups list is owner-drawn. Each row paints its background, then the name, cut
            // with an ellipsis before the right 60 px, then the item count right-aligned in that
            // strip.
            groups.DrawItem += (_, e) =>
            {
                if (e.Index < 0) return;
                bool sel = (e.State & DrawItemState.Selected) != 0;
                using (var b = new SolidBrush(sel ? Theme.PrimaryLight : Color.White)) e.Graphics.FillRectangle(b, e.Bounds);
                string name = (string)groups.Items[e.Index];
                // Counts are matched by group name, so two pack entries with the same name show
                // the same count.
                int count = e.Index == 0 ? all.Count : all.Count(i => i.Group == name);
                TextRenderer.DrawText(e.Graphics, name, sel ? Theme.BodyBold : Theme.Body,
                    new Rectangle(e.Bounds.X + 12, e.Bounds.Y, e.Bounds.Width - 60, e.Bounds.Height),
                    sel ? Theme.PrimaryPressed : Theme.Text, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                TextRenderer.DrawText(e.Graphics, count.ToString(), Theme.Small,
                    new Rectangle(e.Bounds.Right - 48, e.Bounds.Y, 40, e.Bounds.Height),
                    Theme.TextMuted, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
            };
            groups.SelectedIndexChanged += (_, _) => Fill();
            Body.Controls.Add(groups);

            // Template list on the right.
            view = ListStyle.Make(230 + 16, 44, Body.Width - 246, Body.Height - 44);
            view.Columns.Add("Biểu mẫu", 190);
            view.Columns.Add("Nhóm", 180);
            view.Columns.Add("Ghi chú", Body.Width - 246 - 370 - 24);
            view.DoubleClick += (_, _) => Use();
            Body.Controls.Add(view);

            empty = Lbl("Không tìm thấy biểu mẫu phù hợp. Thử từ khóa khác hoặc xóa ô tìm kiếm.", 270, 120, Body.Width - 300, color: Theme.TextMuted);
            Body.Controls.Add(empty);
            empty.BringToFront();

            // Pre-select the group of the current document.
            int at = Array.FindIndex(RulePack.All.ToArray(), p => p.Id == currentPackId);
            // Setting SelectedIndex raises SelectedIndexChanged, which runs Fill and produces the
            // first list. An unknown pack id falls back to "all".
            groups.SelectedIndex = at >= 0 ? at + 1 : 0;

            // The folder path is quoted so Explorer opens paths that contain spaces.
            AddButton("Mở thư mục mẫu của tôi", ButtonKind.Ghost, (_, _) => System.Diagnostics.Process.Start("explorer.exe", "\"" + store.TemplatesFolder + "\""), true, 0);
            var cancel = AddButton("Đóng", ButtonKind.Secondary, (_, _) => DialogResult = DialogResult.Cancel, false, 0);
            var accept = AddButton("Sử dụng mẫu", ButtonKind.Primary, (_, _) => Use(), false, 0);
            AcceptButton = accept;
            CancelButton = cancel;
        }

        private static string GroupName(RulePack p) => p.IsParty ? "Văn bản Đảng (HD 05)" : "Hành chính (NĐ 30)";

        private void Fill()
        {
            // Index 0 (or no selection) turns off group filtering.
            string g = groups.SelectedIndex <= 0 ? null : (string)groups.SelectedItem;
            // The query and each name go through the same Viet.Unsign and lowercasing, so they are
            // compared in the same form. An empty query matches every name.
            string q = Viet.Unsign(search.Text.Trim()).ToLowerInvariant();

            var shown = all.Where(i => (g == null || i.Group == g)
                                       && (q.Length == 0 || Viet.Unsign(i.Name).ToLowerInvariant().Contains(q))).ToList();

            view.BeginUpdate();
            view.Items.Clear();
            foreach (var i in shown) view.Items.Add(new ListViewItem(new[] { i.Name, i.Group, i.Note }) { Tag = i });
            view.EndUpdate();
            empty.Visible = shown.Count == 0;
            // The first row is selected automatically so Enter or the accept button can use it
            // right away.
            if (view.Items.Count > 0) view.Items[0].Selected = true;
        }

        private void Use()
        {
            // With nothing selected, Use does nothing and the dialog stays open.
            if (view.SelectedItems.Count == 0) return;
            var it = (Item)view.SelectedItems[0].Tag;
            ChosenType = it.Type;
            ChosenPackId = it.PackId;
            ChosenFile = it.File;
            DialogResult = DialogResult.OK;
        }
    }
}
