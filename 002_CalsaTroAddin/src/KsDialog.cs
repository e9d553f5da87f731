using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    internal enum ButtonKind { Primary, Secondary, Ghost, Danger }

    internal class VButton : Button
    {
        public VButton(string text, ButtonKind kind) { Text = text; Kind = kind; }
        public ButtonKind Kind { get; set; }
    }

    internal class InputBox : UserControl
    {
        public InputBox(string value, bool multiline = false) { Box = new TextBox { Text = value, Multiline = multiline }; }
        public TextBox Box { get; }
        public string Placeholder { get; set; }
        public override string Text { get { return Box.Text; } set { Box.Text = value; } }
    }

    internal class Card : Panel
    {
        public Card(string title = null, Color? back = null) { }
        public int Top0 { get; }
        public Color BorderColor { get; set; }
    }

    internal class KsDialog : Form
    {
        protected KsDialog(string title, string heading, string subtitle, int width = 720, int height = 400) { Body = new Panel(); }
        protected Panel Body { get; }
        protected void SetBodyHeight(int width, int height) { }
        protected VButton AddButton(string text, ButtonKind kind, EventHandler onClick, bool start = false, int extraOffset = 0) { return null; }
        protected VButton AddButton(string text, ButtonKind kind, EventHandler onClick, bool left) { return AddButton(text, kind, onClick, start: left); }
        internal static Label Lbl(string text, int x, int y, int w, Font font = null, Color? color = null, int height = 0) { return null; }
        internal static CheckBox Check(string text, int x, int y, int w, bool isChecked = false) { return null; }
        internal static RadioButton Radio(string text, int x, int y, int w, bool isChecked, Font font = null) { return null; }
        internal static NumericUpDown Num(double value, double min, double max, int x, int y, int w, int decimals = 0) { return null; }
        internal static ComboBox Combo(int x, int y, int w, params object[] items) { return null; }
    }
}
