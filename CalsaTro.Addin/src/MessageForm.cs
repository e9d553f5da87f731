/*
 * Provides the shared message box in the KsDialog style, plus Badge, a control that draws a short
 * glyph on a filled circle. Show builds a MessageForm, shows it modally over the owner and
 * disposes it. The flags choose the title, badge colours and buttons, and question takes
 * precedence over warning. A question dialog returns Yes or No; the others return OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    internal sealed class Badge : Control
    {
        private readonly string glyph;
        private readonly Color back, fore;

        /// <summary>
        /// This short form draws a white glyph on a 24-pixel badge.
        /// </summary>
        public Badge(string glyph, Color back) : this(glyph, back, Color.White, 24) { }

        public Badge(string glyph, Color back, Color fore, int size = 44)
        {
            this.glyph = glyph;
            this.back = back;
            this.fore = fore;
            Size = new Size(size, size);
            // The control paints itself, double-buffered, with a transparent background, so only
            // the circle and the glyph appear.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // The circle is one pixel smaller than the control so its right and bottom edges are
            // not clipped.
            using (var fill = new SolidBrush(back)) g.FillEllipse(fill, 0, 0, Width - 1, Height - 1);
            // The glyph size is 36 percent of the height, so a 36-pixel badge uses about 13-point
            // text. The font is created and disposed on every paint.
            using (var f = new Font("Segoe UI", Height * 0.36f, FontStyle.Bold))
                TextRenderer.DrawText(g, glyph, f, ClientRectangle, fore, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }

    /// <summary>Hộp thoại thông báo dùng chung, cùng khung và màu với các hộp thoại còn lại.</summary>
    internal sealed class MessageForm : KsDialog
    {
        private MessageForm(string text, bool warning, bool question)
            : base(question ? "Xác nhận" : warning ? "Lưu ý" : "Thông báo", null, null, 480, 40)
        {
            var badge = question ? new Badge("?", Theme.PrimaryLight, Theme.Primary, 36)
                      : warning ? new Badge("!", Theme.WarningLight, Theme.Warning, 36)
                                : new Badge("i", Theme.PrimaryLight, Theme.Primary, 36);
            badge.Location = new Point(0, 0);
            Body.Controls.Add(badge);

            var msg = KsDialog.Lbl(text, 52, 0, Body.Width - 52, Theme.Body, Theme.Text, 0);
            // A message shorter than the 36-pixel badge is centred beside it. For example, a
            // 20-pixel label gets top 8.
            if (msg.Height < 36) msg.Top = (36 - msg.Height) / 2;
            Body.Controls.Add(msg);
            // The body is tall enough for whichever is lower, the badge or the message.
            SetBodyHeight(480, Math.Max(36, msg.Bottom));

            if (question)
            {
                VButton no = AddButton("Không", ButtonKind.Secondary, (o, e) => DialogResult = DialogResult.No);
                VButton yes = AddButton("Đồng ý", ButtonKind.Primary, (o, e) => DialogResult = DialogResult.Yes);
                // Enter answers Yes and Escape answers No.
                AcceptButton = yes; CancelButton = no;
            }
            else
            {
                VButton ok = AddButton("Đóng", ButtonKind.Primary, (o, e) => DialogResult = DialogResult.OK);
                AcceptButton = ok; CancelButton = ok;
            }
        }

        public static DialogResult Show(IWin32Window owner, string text, bool warning = false, bool question = false)
        {
            using (var f = new MessageForm(text, warning, question)) return f.ShowDialog(owner);
        }
    }
}
