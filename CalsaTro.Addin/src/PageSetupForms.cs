/*
 * Builds the WinForms pieces for page setup. PageNumberForm edits page-number options in one of
 * three exclusive modes. MarginForm collects margins, header and footer distances, orientation,
 * scope and a rule pack, and NavButton is a custom-painted list button. Both dialogs lay out cards
 * in Body and write their public result properties only inside the primary button's handler, so a
 * caller should read them only after DialogResult.OK. PageNumberForm can also return OK with
 * RemoveRequested set instead of updated options.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Đánh số trang: ba cách, lựa chọn số trang xuất phát.</summary>
    internal sealed class PageNumberForm : KsDialog
    {
        /// <summary>
        /// Starts as current.Copy() and is overwritten field by field only when the number button
        /// is pressed, so after Close or Remove it still holds the copied values.
        /// </summary>
        public PageNumberOptions Options { get; }
        /// <summary>
        /// Set together with DialogResult.OK by the remove button, so the caller must check it
        /// before treating OK as "apply Options".
        /// </summary>
        public bool RemoveRequested { get; private set; }

        /// <summary>
        /// All three style combos share this order, so a stored style is an index 0..2 into this
        /// array.
        /// </summary>
        static readonly object[] Styles = { "1, 2, 3", "i, ii, iii", "I, II, III" };

        public PageNumberForm(PageNumberOptions current, int pages)
            : base("Đánh số trang", "Đánh số trang",
                   "Chọn một trong ba cách rồi bấm Đánh số trang. " +
                   "Văn bản hiện có " + pages + " trang.")
        {
            Options = current.Copy();

            const int col = 470;
            const int gap = 16;
            int rightW = Body.Width - col - gap;

            // ---------- Cách 1
            Card cardA = new Card { Left = 0, Top = 0, Width = col, Height = 78 };
            RadioButton rA = Radio("Đánh số từ đầu văn bản (thường dùng)", 12, 10, col - 24,
                                   Options.Mode == PageNumberMode.AllPages, Theme.BodyBold);
            // The box is the inverse of ShowFirstPage: it starts checked when the first page is
            // hidden.
            CheckBox hideFirst = Check("Trang đầu không hiện số (đúng quy định văn bản hành chính)",
                                       34, 40, col - 48, !Options.ShowFirstPage);
            cardA.Controls.AddRange(new Control[] { rA, hideFirst });

            // ---------- Cách 2
            Card cardB = new Card { Left = 0, Top = cardA.Bottom + 10, Width = col, Height = 110 };
            RadioButton rB = Radio("Bỏ qua các trang đầu (trang bìa, mục lục)", 12, 10, col - 24,
                                   Options.Mode == PageNumberMode.FromPage, Theme.BodyBold);
            // The lower bound 2 means mode 2 always skips at least page 1; Math.Max(2, pages)
            // keeps the upper bound from falling below it, so a one-page document still gets a
            // valid 2..2 range.
            NumericUpDown startPage = Num(Options.StartPage, 2, Math.Max(2, pages), 300, 42, 90);
            NumericUpDown startNumber = Num(Options.StartNumber, 1, 999, 300, 74, 90);
            cardB.Controls.AddRange(new Control[] { rB,
                Lbl("Bắt đầu hiện số từ trang:", 34, 44, 260), startPage,
                Lbl("Số đầu tiên in ra là:", 34, 76, 260), startNumber });

            // ---------- Cách 3
            Card cardC = new Card { Left = 0, Top = cardB.Bottom + 10, Width = col, Height = 182 };
            RadioButton rC = Radio("Chia hai phần (đề án, luận văn, sách)", 12, 10, col - 24,
                                   Options.Mode == PageNumberMode.TwoParts, Theme.BodyBold);
            // The bound pages - 1 leaves at least one page for the back part; Math.Max(1, ...)
            // turns a one-page document's 0 into 1.
            NumericUpDown frontEnd = Num(Options.FrontEndPage, 1, Math.Max(1, pages - 1), 300, 66, 90);
            ComboBox frontStyle = Combo(300, 98, 150, Styles);
            frontStyle.SelectedIndex = Clamp(Options.FrontStyle);
            ComboBox backStyle = Combo(300, 136, 150, Styles);
            backStyle.SelectedIndex = Clamp(Options.BackStyle);
            NumericUpDown backStart = Num(Options.BackStart, 1, 999, 300, 178, 90);
            cardC.Controls.AddRange(new Control[] { rC,
                Lbl("Ví dụ: trang 1 đến 5 in i, ii, iii...; từ trang 6 đến hết in 1, 2, 3...", 34, 38, col - 48, Theme.Small, Theme.TextMuted),
                Lbl("Phần đầu kết thúc ở trang:", 34, 68, 260), frontEnd,
                Lbl("Kiểu số phần đầu:", 34, 105, 260), frontStyle,
                Lbl("Kiểu số phần sau:", 34, 143, 260), backStyle,
                Lbl("Phần sau bắt đầu bằng số:", 34, 180, 260), backStart });
            // Resized after its controls are placed; cardC.Bottom feeds both the note card's
            // height and the body height, so this must run before those lines.
            cardC.Height = 216;

            // ---------- Vế phải
            Card cardStyle = new Card("Kiểu số", null) { Left = col + gap, Top = 0, Width = rightW, Height = 78 };
            ComboBox style = Combo(14, cardStyle.ContentTop, rightW - 28, Styles);
            style.SelectedIndex = Clamp(Options.Style);
            cardStyle.Controls.Add(style);

            Card cardPos = new Card("Đặt số trang ở đâu", null) { Left = col + gap, Top = cardStyle.Bottom + 10, Width = rightW, Height = 180 };
            RadioButton headerCenter = Radio("Trên đầu trang, ở giữa", 14, cardPos.ContentTop, rightW - 28, Options.Position == PageNumberPosition.HeaderCenter);
            Label headerNote = Lbl("đúng quy định văn bản hành chính", 34, cardPos.ContentTop + 24, rightW - 48, Theme.Small, Theme.TextMuted);
            RadioButton footerCenter = Radio("Cuối trang, ở giữa", 14, cardPos.ContentTop + 52, rightW - 28, Options.Position == PageNumberPosition.FooterCenter);
            RadioButton footerRight = Radio("Cuối trang, bên phải", 14, cardPos.ContentTop + 82, rightW - 28, Options.Position == PageNumberPosition.FooterRight);
            cardPos.Controls.AddRange(new Control[] { headerCenter, headerNote, footerCenter, footerRight });

            // Stretches the note so its bottom lines up with cardC: cardC ends at 208 + 216 = 424,
            // cardPos ends at 268, so the height is 424 - 268 - 10 = 146 and its bottom is also
            // 424.
            Card cardNote = new Card(null, Theme.Subtle) { Left = col + gap, Top = cardPos.Bottom + 10, Width = rightW, Height = cardC.Bottom - cardPos.Bottom - 10 };
            cardNote.Controls.Add(Lbl("Số trang dùng phông Times New Roman, cỡ chữ theo quy chuẩn. " +
                         "Bấm Bỏ đánh số để xóa toàn bộ số trang đã có.", 14, 12, rightW - 28, Theme.Small, Theme.TextSecondary));

            Body.Controls.AddRange(new Control[] { cardA, cardB, cardC, cardStyle, cardPos, cardNote });
            SetBodyHeight(800, cardC.Bottom);

            // The three mode radios sit in different Card containers, so WinForms does not make
            // them exclusive automatically; updateState unchecks the others by hand.
            var modes = new[] { rA, rB, rC };
            Action<RadioButton> updateState = delegate(RadioButton chosen)
            {
                foreach (RadioButton r in modes)
                    if (r != chosen) r.Checked = false;
                // Rõ ràng phần nào đang được dùng
                hideFirst.Enabled = rA.Checked;
                startPage.Enabled = startNumber.Enabled = rB.Checked;
                frontEnd.Enabled = frontStyle.Enabled = backStyle.Enabled = backStart.Enabled = rC.Checked;
                // Mode 3 uses its own front and back styles, so the single style combo is disabled
                // there.
                style.Enabled = !rC.Checked;   // cách 3 tự quản kiểu số
                cardA.BorderColor = rA.Checked ? Theme.Primary : Theme.BorderLight;
                cardB.BorderColor = rB.Checked ? Theme.Primary : Theme.BorderLight;
                cardC.BorderColor = rC.Checked ? Theme.Primary : Theme.BorderLight;
                foreach (Card cc in new[] { cardA, cardB, cardC }) cc.Invalidate();
            };
            // Reacts only when a radio becomes checked; the unchecks done inside updateState fire
            // CheckedChanged with Checked false and are ignored, which stops the calls from
            // recursing.
            foreach (RadioButton r in modes) r.CheckedChanged += delegate(object o, EventArgs e) { if (((RadioButton)o).Checked) updateState((RadioButton)o); };
            cardA.Click += delegate { rA.Checked = true; };
            cardB.Click += delegate { rB.Checked = true; };
            cardC.Click += delegate { rC.Checked = true; };
            // If the stored Mode matches none of the radios, mode 1 is chosen.
            if (!modes.Any(delegate(RadioButton r) { return r.Checked; })) rA.Checked = true;
            // Called directly because radios checked at creation fired no event (handlers were
            // attached later), so enabled states and borders would otherwise never be set.
            updateState(modes.First(delegate(RadioButton r) { return r.Checked; }));

            AddButton("Bỏ đánh số", ButtonKind.Danger, delegate
            {
                RemoveRequested = true;
                DialogResult = DialogResult.OK;
            }, left: true);
            var close = AddButton("Đóng", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
            var ok = AddButton("Đánh số trang", ButtonKind.Primary, delegate
            {
                // rC is the fallback when neither of the first two radios is checked.
                Options.Mode = rA.Checked ? PageNumberMode.AllPages
                             : rB.Checked ? PageNumberMode.FromPage : PageNumberMode.TwoParts;
                Options.ShowFirstPage = !hideFirst.Checked;
                // Every field is written whatever the mode, so values of the inactive modes are
                // kept in Options too.
                Options.StartPage = (int)startPage.Value;
                Options.StartNumber = (int)startNumber.Value;
                Options.FrontEndPage = (int)frontEnd.Value;
                Options.FrontStyle = frontStyle.SelectedIndex;
                Options.BackStyle = backStyle.SelectedIndex;
                Options.BackStart = (int)backStart.Value;
                Options.Style = style.SelectedIndex;
                // FooterRight is the fallback, including when the original Position matched none
                // of the three radios.
                Options.Position = headerCenter.Checked ? PageNumberPosition.HeaderCenter
                                 : footerCenter.Checked ? PageNumberPosition.FooterCenter : PageNumberPosition.FooterRight;
                DialogResult = DialogResult.OK;
            });
            AcceptButton = ok;
            CancelButton = close;
        }

        /// <summary>
        /// Maps any index outside 0..2 to 0, for example -1 → 0, 3 → 0, 2 → 2, so SelectedIndex
        /// stays within Styles.
        /// </summary>
        private static int Clamp(int i) { return i < 0 || i > 2 ? 0 : i; }
    }

    /// <summary>Căn lề trang: bốn lề, đầu/chân, hướng giấy, lưu mặc định.</summary>
    internal sealed class MarginForm : KsDialog
    {
        /// <summary>
        /// Stays null until the apply button builds it.
        /// </summary>
        public MarginOptions Result { get; private set; }
        public bool SaveAsDefault { get; private set; }
        public string PackId { get; private set; }

        /// <summary>
        /// twoSided forces the mirror box on initially even if now.Mirror is false.
        /// </summary>
        public MarginForm(RulePack current, MarginOptions now, bool twoSided)
            : base("Căn lề trang", "Căn lề trang A4",
                   "Bốn lề trang và khoảng cách đầu trang, chân trang; nút Mặc định quy chuẩn đặt lại theo thể thức.")
        {
            // Chọn quy chuẩn -> điền sẵn lề của quy chuẩn đó.
            Body.Controls.Add(Lbl("Quy chuẩn áp dụng:", 0, 6, 150, null, Theme.TextSecondary));
            RulePack[] packs = RulePack.All.ToArray();
            ComboBox pack = Combo(150, 2, 380, packs.Select(delegate(RulePack p) { return (object)p.Name; }).ToArray());
            // FindIndex gives -1 when current.Id is not among the packs; Math.Max turns that into
            // the first pack.
            pack.SelectedIndex = Math.Max(0, Array.FindIndex(packs, delegate(RulePack p) { return p.Id == current.Id; }));
            Body.Controls.Add(pack);

            Card card = new Card("Thông số căn lề trang A4 (mm)") { Left = 0, Top = 40, Width = Body.Width, Height = 190 };
            // c2 starts the second column just past the middle of Body; each numeric box sits at x
            // + nx - 14, to the right of its label.
            int c1 = 14, c2 = Body.Width / 2 + 8, nx = 170, top = card.ContentTop;
            // Adds a label and a numeric box into the margins card at (x, y) and returns the box.
            NumericUpDown Mk(string label, double v, int x, int y)
            {
                card.Controls.Add(Lbl(label, x, y + 3, nx - 10));
                NumericUpDown n = Num(v, 0, 80, x + nx - 14, y, 90, 1);
                card.Controls.Add(n);
                return n;
            }
            // Named top_ because the local top already holds the card's content Y.
            NumericUpDown top_ = Mk("Lề trên:", now.Top, c1, top),
                          bottom = Mk("Lề dưới:", now.Bottom, c2, top),
                          left = Mk("Lề trái:", now.Left, c1, top + 36),
                          right = Mk("Lề phải:", now.Right, c2, top + 36),
                          header = Mk("Đầu trang (header):", now.Header, c1, top + 72),
                          footer = Mk("Chân trang (footer):", now.Footer, c2, top + 72);
            CheckBox mirror = Check("In 2 mặt đối xứng (Mirror margins: đổi lề trái/phải ở mặt sau)",
                                    c1, top + 110, Body.Width - 40, now.Mirror || twoSided);
            card.Controls.Add(mirror);
            Body.Controls.Add(card);

            // Two cards side by side with a 12-pixel gap: a Body 700 wide gives 344 each, the
            // second starting at 356.
            int half = (Body.Width - 12) / 2;
            Card cardScope = new Card("Phạm vi áp dụng") { Left = 0, Top = card.Bottom + 12, Width = half, Height = 96 };
            // Scope always starts at the whole document; it is not read from now.
            RadioButton scopeAll = Radio("Toàn bộ văn bản", 14, cardScope.ContentTop, half - 28, true);
            RadioButton scopeSec = Radio("Phần (section) đang đặt con trỏ", 14, cardScope.ContentTop + 28, half - 28, false);
            cardScope.Controls.AddRange(new Control[] { scopeAll, scopeSec });

            Card cardOri = new Card("Hướng giấy") { Left = half + 12, Top = card.Bottom + 12, Width = half, Height = 96 };
            RadioButton oriP = Radio("Trang đứng (dọc)", 14, cardOri.ContentTop, half - 28, !now.Landscape);
            RadioButton oriL = Radio("Trang ngang", 14, cardOri.ContentTop + 28, half - 28, now.Landscape);
            cardOri.Controls.AddRange(new Control[] { oriP, oriL });
            Body.Controls.AddRange(new Control[] { cardScope, cardOri });

            CheckBox save = Check("Lưu làm lề mặc định cho \"Căn lề A4\" và \"Chuẩn hóa tự động\"", 0, cardScope.Bottom + 12, Body.Width, false);
            Body.Controls.Add(save);
            // Lists every pack's four margins; the format 0.# drops a zero fraction, so 20.0
            // prints as 20 and 17.5 as 17.5.
            Label note = Lbl("Ghi chú: " + string.Join(". ", RulePack.All.Select(delegate(RulePack p)
    {
        return string.Format("{0}: trên {1:0.#}, dưới {2:0.#}, trái {3:0.#}, phải {4:0.#} mm",
                             p.Name, p.MarginTopMm, p.MarginBottomMm, p.MarginLeftMm, p.MarginRightMm);
    }).ToArray()) + ".", 0, save.Bottom + 6, Body.Width, Theme.Small, Theme.TextMuted);
            Body.Controls.Add(note);
            SetBodyHeight(720, note.Bottom);

            // Both changing the pack and the defaults button run Fill, which resets only the four
            // margins and leaves header, footer, mirror and orientation as typed.
            pack.SelectedIndexChanged += delegate { Fill(); };
            AddButton("Mặc định quy chuẩn", ButtonKind.Secondary, delegate { Fill(); }, left: true);
            var close = AddButton("Đóng", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
            var ok = AddButton("Áp dụng căn lề", ButtonKind.Primary, delegate
            {
                Result = new MarginOptions
                {
                    Top = (double)top_.Value, Bottom = (double)bottom.Value,
                    Left = (double)left.Value, Right = (double)right.Value,
                    Header = (double)header.Value, Footer = (double)footer.Value,
                    Mirror = mirror.Checked, CurrentSectionOnly = scopeSec.Checked,
                    Landscape = oriL.Checked
                };
                SaveAsDefault = save.Checked;
                // Math.Max guards against SelectedIndex -1 when indexing packs.
                PackId = packs[Math.Max(0, pack.SelectedIndex)].Id;
                DialogResult = DialogResult.OK;
            });
            AcceptButton = ok;
            CancelButton = close;

            // Declared after its uses, which a C# local function allows; it reads whichever pack
            // is selected when it runs.
            void Fill()
            {
                RulePack chosen = packs[Math.Max(0, pack.SelectedIndex)];
                top_.Value = (decimal)chosen.MarginTopMm; bottom.Value = (decimal)chosen.MarginBottomMm;
                left.Value = (decimal)chosen.MarginLeftMm; right.Value = (decimal)chosen.MarginRightMm;
            }
        }
    }

    /// <summary>Nút chức năng ô trái: chữ thường, có mạch màu khi được chọn.</summary>
    internal sealed class NavButton : Control
    {
        /// <summary>
        /// Both flags change what OnPaint draws; each setter path invalidates.
        /// </summary>
        bool hover, sel;

        /// <summary>
        /// Setting Selected repaints at once so the highlight follows the selection.
        /// </summary>
        public bool Selected { get { return sel; } set { sel = value; Invalidate(); } }

        public NavButton(string text)
        {
            Text = text;
            Height = 40;
            Cursor = Cursors.Hand;
            Font = Theme.Body;
            // The control paints itself fully, double-buffered, and repaints on resize so the
            // rounded shape and bar follow the new size.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Clears to the parent's color so the area outside the rounded corners blends in;
            // Theme.Subtle is used when there is no parent.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Subtle);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (sel || hover)
            {
                // The half-pixel inset and 1.5 reduction keep the antialiased edge inside the
                // control's bounds.
                using (GraphicsPath p = Theme.Rounded(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), 6))
                using (SolidBrush b = new SolidBrush(sel ? Theme.PrimaryLight : Theme.Hover)) g.FillPath(b, p);
            }
            // The accent bar is 3 pixels wide and inset 9 pixels top and bottom: with Height 40 it
            // runs from y 9 for 22 pixels.
            if (sel)
                using (SolidBrush b = new SolidBrush(Theme.Primary)) g.FillRectangle(b, 0, 9, 3, Height - 18);
            // Text starts at x 14 to clear the bar and is cut with an ellipsis when it does not
            // fit.
            TextRenderer.DrawText(g, Text, sel ? Theme.BodyBold : Theme.Body,
                new Rectangle(14, 0, Width - 18, Height),
                sel ? Theme.PrimaryPressed : Theme.Text,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
        }
    }
}
