using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Mục lục tự động: the headings found, their levels, and how the table is laid out.</summary>
    internal sealed class TocForm : KsDialog
    {
        readonly ListView list;

        public TocOptions Options { get; }
        public IList<TocEntry> Entries { get; }

        /// <summary>
        /// inTable is what the caller reads from Selection.Information(12) (wdWithInTable): a table
        /// of contents cannot go into a table cell, so then it is placed at the start instead.
        /// </summary>
        public TocForm(List<TocEntry> entries, TocOptions options, bool hasToc, bool inTable)
            : base("Mục lục tự động", "Mục lục tự động",
                   "Đã nhận diện " + entries.Count + " đề mục. Bỏ chọn dòng không đưa vào mục lục; chọn một dòng rồi bấm Lên cấp / Xuống cấp để đổi cấp.",
                   820, 380)
        {
            Options = options.Copy();
            Entries = entries;
            const int side = 280, gap = 16;
            int lw = Body.Width - side - gap;

            list = ListStyle.Make(0, 0, lw, Body.Height - 46);
            list.CheckBoxes = true;
            list.Columns.Add("Cấp", 56);
            list.Columns.Add("Đề mục", lw - 56 - 24);
            foreach (TocEntry e in entries)
                list.Items.Add(new ListViewItem(new[] { "", "" }) { Tag = e, Checked = e.Include });
            Refill();
            list.ItemChecked += (o, e) => ((TocEntry)e.Item.Tag).Include = e.Item.Checked;
            Body.Controls.Add(list);

            var up = new VButton("← Lên cấp", ButtonKind.Secondary) { Left = 0, Top = list.Bottom + 10, Height = 32 };
            var down = new VButton("Xuống cấp →", ButtonKind.Secondary) { Left = up.Right + 8, Top = list.Bottom + 10, Height = 32 };
            up.Click += (o, e) => Shift(-1);
            down.Click += (o, e) => Shift(1);
            Body.Controls.Add(up);
            Body.Controls.Add(down);

            var card = new Card("Cách trình bày") { Left = lw + gap, Top = 0, Width = side, Height = Body.Height };
            int w = side - 28, y = card.ContentTop;
            InputBox title = Ui.Field(card, "Tiêu đề", Options.Title, 14, ref y, w);
            card.Controls.Add(Lbl("Số cấp trong mục lục", 14, y + 3, w - 80, null, Theme.TextSecondary));
            NumericUpDown levels = Num(Options.Levels, 1, 9, 14 + w - 70, y, 70);
            card.Controls.Add(levels);
            y += 36;
            card.Controls.Add(Lbl("Đặt mục lục", 14, y, w, null, Theme.TextSecondary, 20));
            var places = new List<object> { "Tại vị trí con trỏ", "Đầu văn bản", "Cuối văn bản" };
            if (hasToc) places.Add("Thay mục lục đang có");
            ComboBox place = Combo(14, y + 21, w, places.ToArray());
            int pos = Options.Position;
            if (pos == TocOptions.ReplaceExisting && !hasToc) pos = TocOptions.AtCursor;
            if (pos == TocOptions.AtCursor && inTable) pos = TocOptions.AtStart;
            place.SelectedIndex = Math.Max(0, Math.Min(places.Count - 1, pos));
            card.Controls.Add(place);
            y += 60;
            CheckBox ownPage = Check("Mục lục ở trang riêng", 14, y, w, Options.OwnPage);
            CheckBox pageHeader = Check("Dòng \"Trang\" trên cột số trang", 14, y + 28, w, Options.PageHeader);
            CheckBox dots = Check("Dấu chấm dẫn tới số trang", 14, y + 56, w, Options.DotLeader);
            CheckBox links = Check("Bấm đề mục để tới trang", 14, y + 84, w, Options.Links);
            card.Controls.AddRange(new Control[] { ownPage, pageHeader, dots, links });
            Body.Controls.Add(card);

            var cancel = AddButton("Hủy", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
            var ok = AddButton("Tạo mục lục", ButtonKind.Primary, delegate
            {
                Options.Title = title.Text.Trim();
                Options.Levels = (int)levels.Value;
                Options.Position = place.SelectedIndex;
                Options.OwnPage = ownPage.Checked;
                Options.PageHeader = pageHeader.Checked;
                Options.DotLeader = dots.Checked;
                Options.Links = links.Checked;
                DialogResult = DialogResult.OK;
            });
            AcceptButton = ok; CancelButton = cancel;
        }

        /// <summary>Moves the selected heading one level up or down, within 1..9.</summary>
        void Shift(int by)
        {
            if (list.SelectedItems.Count == 0) return;
            var e = (TocEntry)list.SelectedItems[0].Tag;
            e.Level = Math.Max(1, Math.Min(9, e.Level + by));
            Refill();
        }

        /// <summary>Writes each row's level and its text indented by level.</summary>
        void Refill()
        {
            foreach (ListViewItem it in list.Items)
            {
                var e = (TocEntry)it.Tag;
                it.SubItems[0].Text = e.Level.ToString();
                it.SubItems[1].Text = new string(' ', (e.Level - 1) * 4) + e.Text;
            }
        }
    }
}
