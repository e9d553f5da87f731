using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    internal enum ButtonKind { Primary, Secondary, Ghost, Danger }

    /// <summary>Flat rounded button, painted like NavButton; its width follows its caption.</summary>
    internal class VButton : Button
    {
        bool hover, down;

        public VButton(string text, ButtonKind kind)
        {
            Text = text;
            Kind = kind;
            Font = Theme.Button;
            Cursor = Cursors.Hand;
            Height = 36;
            Width = TextRenderer.MeasureText(text, Theme.Button).Width + 32;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public ButtonKind Kind { get; set; }

        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { down = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { down = false; Invalidate(); base.OnMouseUp(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Color parent = Parent != null ? Parent.BackColor : Color.White;
            g.Clear(parent);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Color back, fore, border;
            bool filled = Kind == ButtonKind.Primary || Kind == ButtonKind.Danger;
            if (!Enabled)
            {
                back = filled ? Theme.BorderLight : Kind == ButtonKind.Ghost ? parent : Color.White;
                fore = Theme.TextMuted;
                border = Kind == ButtonKind.Secondary ? Theme.BorderLight : back;
            }
            else if (filled)
            {
                Color c = Kind == ButtonKind.Primary ? Theme.Primary : Theme.Danger;
                back = down ? ControlPaint.Dark(c, 0.15f) : hover ? ControlPaint.Dark(c, 0.05f) : c;
                if (down && Kind == ButtonKind.Primary) back = Theme.PrimaryPressed;
                fore = Color.White;
                border = back;
            }
            else
            {
                back = down ? Theme.BorderLight : hover ? Theme.Hover : Kind == ButtonKind.Ghost ? parent : Color.White;
                fore = Kind == ButtonKind.Ghost ? Theme.Primary : Theme.Text;
                border = Kind == ButtonKind.Secondary ? Theme.BorderLight : back;
            }
            using (GraphicsPath p = Theme.Rounded(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), 6))
            {
                using (var b = new SolidBrush(back)) g.FillPath(b, p);
                using (var pen = new Pen(Focused && ShowFocusCues ? Theme.Primary : border)) g.DrawPath(pen, p);
            }
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, fore,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>A text box in a rounded frame, with cue text while it is empty.</summary>
    internal class InputBox : UserControl
    {
        readonly Label cue;

        public InputBox(string value, bool multiline = false)
        {
            Box.BorderStyle = BorderStyle.None;
            Box.Multiline = multiline;
            Box.AcceptsReturn = multiline;
            Box.Font = Theme.Body;
            Box.ForeColor = Theme.Text;
            Box.BackColor = Color.White;
            Box.Text = value ?? "";
            cue = new Label { ForeColor = Theme.TextMuted, BackColor = Color.White, Font = Theme.Body, Cursor = Cursors.IBeam, Visible = false };
            cue.Click += (o, e) => Box.Focus();
            Box.TextChanged += (o, e) => UpdateCue();
            Box.Enter += (o, e) => { UpdateCue(); Invalidate(); };
            Box.Leave += (o, e) => { UpdateCue(); Invalidate(); };
            BackColor = Color.White;
            Controls.Add(Box);
            Controls.Add(cue);
            cue.BringToFront();
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(200, multiline ? 80 : 32);
        }

        // Created before the base constructor runs, so Text always has a box to pass through to.
        public TextBox Box { get; } = new TextBox();

        public string Placeholder { get { return cue.Text; } set { cue.Text = value; UpdateCue(); } }

        public override string Text { get { return Box.Text; } set { Box.Text = value; } }

        void UpdateCue() { cue.Visible = Box.Text.Length == 0 && !Box.Focused && !string.IsNullOrEmpty(cue.Text); }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // A single line is centred; a multi-line box fills the frame inside a small margin.
            if (Box.Multiline) Box.SetBounds(9, 7, Width - 18, Height - 14);
            else Box.SetBounds(9, (Height - Box.Height) / 2, Width - 18, Box.Height);
            cue.SetBounds(Box.Left, Box.Top, Box.Width, Box.Multiline ? 20 : Box.Height);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Box.BackColor = cue.BackColor = Enabled ? Color.White : Theme.Subtle;
        }

        protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); Box.Focus(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(Parent != null ? Parent.BackColor : Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = Theme.Rounded(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), 6))
            {
                using (var b = new SolidBrush(Enabled ? Color.White : Theme.Subtle)) g.FillPath(b, p);
                using (var pen = new Pen(Box.Focused ? Theme.Primary : Theme.BorderLight)) g.DrawPath(pen, p);
            }
        }
    }

    /// <summary>A panel with a rounded border and an optional title; content starts at ContentTop.</summary>
    internal class Card : Panel
    {
        readonly string title;

        public Card(string title = null, Color? back = null)
        {
            this.title = title;
            BackColor = back ?? Color.White;
            BorderColor = Theme.BorderLight;
            ContentTop = title == null ? 12 : 36;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw |
                     ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public int ContentTop { get; }
        public Color BorderColor { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Outside the round corners the parent's colour shows through.
            g.Clear(Parent != null ? Parent.BackColor : Color.White);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (GraphicsPath p = Theme.Rounded(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), 8f))
            using (var b = new SolidBrush(BackColor))
            using (var pen = new Pen(BorderColor))
            {
                g.FillPath(b, p);
                g.DrawPath(pen, p);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (title != null)
                TextRenderer.DrawText(e.Graphics, title, Theme.BodyBold, new Rectangle(14, 10, Width - 28, 22), Theme.Text,
                    TextFormatFlags.Left | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// The frame of every dialog: a heading band (heading and subtitle), a white body of the given
    /// height 20 px inside the edges, and a button row with a left and a right group.
    /// </summary>
    internal class KsDialog : Form
    {
        const int Pad = 20, FooterHeight = 64;
        readonly Panel header, footer;
        readonly Label headLabel, subLabel;
        readonly List<VButton> startButtons = new List<VButton>(), endButtons = new List<VButton>();
        int dialogWidth;

        /// <summary>
        /// width is the dialog's width, height the body's. The default width is the one the
        /// three-argument callers lay out for (PageNumberForm's two columns).
        /// </summary>
        protected KsDialog(string title, string heading, string subtitle, int width = 800, int height = 400)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.None;
            BackColor = Color.White;
            ForeColor = Theme.Text;
            Font = Theme.Body;
            Icon = Brand.AppIcon;

            // MessageForm passes no heading and no subtitle: then there is no band at all.
            if (heading != null || subtitle != null)
            {
                header = new Panel { Left = 0, Top = 0, BackColor = Color.White };
                header.Paint += (o, e) => { using (var pen = new Pen(Theme.BorderLight)) e.Graphics.DrawLine(pen, 0, header.Height - 1, header.Width, header.Height - 1); };
                if (heading != null) header.Controls.Add(headLabel = Lbl(heading, Pad, 16, width - 2 * Pad, Theme.Semi(14f), Theme.Text));
                if (subtitle != null) header.Controls.Add(subLabel = Lbl(subtitle, Pad, 16, width - 2 * Pad, Theme.Body, Theme.TextMuted));
                Controls.Add(header);
            }
            Body = new Panel { Left = Pad, Width = width - 2 * Pad, Height = height, BackColor = Color.White };
            footer = new Panel { Left = 0, Height = FooterHeight, BackColor = Theme.Subtle };
            footer.Paint += (o, e) => { using (var pen = new Pen(Theme.BorderLight)) e.Graphics.DrawLine(pen, 0, 0, footer.Width, 0); };
            Controls.Add(Body);
            Controls.Add(footer);
            Arrange(width);
        }

        protected Panel Body { get; }

        /// <summary>
        /// Sets the body height and moves the button row under it. The dialog widens to width but
        /// never narrows: the body's content was laid out for the width it had.
        /// </summary>
        protected void SetBodyHeight(int width, int height)
        {
            Body.Height = height;
            Arrange(Math.Max(width, dialogWidth));
        }

        /// <summary>
        /// start puts the button in the left group (secondary actions), otherwise it joins the
        /// right-aligned group; buttons keep the order they were added in. minWidth is the
        /// least width, for a caption that changes later.
        /// </summary>
        protected VButton AddButton(string text, ButtonKind kind, EventHandler onClick, bool start = false, int minWidth = 0)
        {
            var b = new VButton(text, kind);
            b.Width = Math.Max(b.Width, minWidth);
            b.Click += onClick;
            b.VisibleChanged += (o, e) => Arrange(dialogWidth);
            (start ? startButtons : endButtons).Add(b);
            footer.Controls.Add(b);
            Arrange(dialogWidth);
            return b;
        }

        protected VButton AddButton(string text, ButtonKind kind, EventHandler onClick, bool left) { return AddButton(text, kind, onClick, start: left); }

        void Arrange(int width)
        {
            dialogWidth = width;
            int y = 0;
            if (header != null)
            {
                y = 16;
                foreach (Label l in new[] { headLabel, subLabel })
                {
                    if (l == null) continue;
                    l.Top = y;
                    l.Width = width - 2 * Pad;
                    l.Height = TextHeight(l.Text, l.Font, l.Width);
                    y = l.Bottom + 4;
                }
                header.SetBounds(0, 0, width, y + 12);
                y = header.Bottom;
            }
            Body.SetBounds(Pad, y + Pad, width - 2 * Pad, Body.Height);
            // A box without buttons has no button row.
            footer.SetBounds(0, Body.Bottom + Pad, width, startButtons.Count + endButtons.Count > 0 ? FooterHeight : 0);
            int x = Pad;
            foreach (VButton b in startButtons)
            {
                if (!b.Visible && b.IsHandleCreated) continue;
                b.Location = new Point(x, (FooterHeight - b.Height) / 2);
                x += b.Width + 8;
            }
            x = width - Pad;
            for (int i = endButtons.Count - 1; i >= 0; i--)
            {
                VButton b = endButtons[i];
                if (!b.Visible && b.IsHandleCreated) continue;
                x -= b.Width;
                b.Location = new Point(x, (FooterHeight - b.Height) / 2);
                x -= 8;
            }
            ClientSize = new Size(width, footer.Bottom);
        }

        static int TextHeight(string text, Font font, int width)
        {
            // An empty label still gets one line, so text set later shows.
            return TextRenderer.MeasureText(string.IsNullOrEmpty(text) ? " " : text, font, new Size(width, int.MaxValue),
                                            TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl).Height + 2;
        }

        /// <summary>A transparent label; height 0 fits the wrapped text.</summary>
        internal static Label Lbl(string text, int x, int y, int w, Font font = null, Color? color = null, int height = 0)
        {
            font = font ?? Theme.Body;
            return new Label
            {
                Text = text, Left = x, Top = y, Width = w, Font = font, ForeColor = color ?? Theme.Text,
                BackColor = Color.Transparent, AutoSize = false, Height = height > 0 ? height : TextHeight(text, font, w)
            };
        }

        internal static CheckBox Check(string text, int x, int y, int w, bool isChecked = false)
        {
            return new CheckBox { Text = text, Left = x, Top = y, Width = w, Height = 24, Checked = isChecked, Font = Theme.Body, ForeColor = Theme.Text, BackColor = Color.Transparent };
        }

        internal static RadioButton Radio(string text, int x, int y, int w, bool isChecked, Font font = null)
        {
            return new RadioButton { Text = text, Left = x, Top = y, Width = w, Height = 24, Checked = isChecked, Font = font ?? Theme.Body, ForeColor = Theme.Text, BackColor = Color.Transparent };
        }

        /// <summary>The first value is clamped into min..max, since NumericUpDown throws outside its range.</summary>
        internal static NumericUpDown Num(double value, double min, double max, int x, int y, int w, int decimals = 0)
        {
            return new NumericUpDown
            {
                Left = x, Top = y, Width = w, Font = Theme.Body, DecimalPlaces = decimals, Minimum = (decimal)min, Maximum = (decimal)max,
                Value = (decimal)Math.Max(min, Math.Min(max, value))
            };
        }

        /// <summary>A drop-down list; the first item is selected.</summary>
        internal static ComboBox Combo(int x, int y, int w, params object[] items)
        {
            var c = new ComboBox { Left = x, Top = y, Width = w, Font = Theme.Body, DropDownStyle = ComboBoxStyle.DropDownList };
            if (items != null && items.Length > 0)
            {
                c.Items.AddRange(items);
                c.SelectedIndex = 0;
            }
            return c;
        }
    }
}
