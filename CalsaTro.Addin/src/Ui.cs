/*
 * Provides helpers shared by the dialogs. They wrap a raw window handle as an owner window, show
 * messages through MessageForm, and lay out labelled input boxes that stack down a column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Lets a native window handle act as the owner for modal dialogs.
    /// </summary>
    internal sealed class Win32Window : IWin32Window
    {
        public Win32Window(IntPtr h) { Handle = h; }
        public IntPtr Handle { get; }
    }

    internal static class Ui
    {
        public const string Title = "CALSATRO";
        public static Font BaseFont => Theme.Body;
        public static Color Accent => Theme.Primary;

        public static void Info(IWin32Window o, string m) => MessageForm.Show(o, m);
        public static void Error(IWin32Window o, string m) => MessageForm.Show(o, m, warning: true);
        /// <summary>
        /// Only the Yes answer counts; No, or closing the dialog any other way, returns false.
        /// </summary>
        public static bool Confirm(IWin32Window o, string m) => MessageForm.Show(o, m, question: true) == DialogResult.Yes;

        /// <summary>
        /// Each field is a 20-pixel label with its box 21 pixels below the label's top. y then
        /// moves past the box plus a 10-pixel gap, so a 56-pixel box adds 87 to y.
        /// </summary>
        public static InputBox Field(Control parent, string label, string value, int x, ref int y, int w,
                                     bool multiline = false, int height = 0)
        {
            var l = new Label { Text = label, Left = x, Top = y, Width = w, Height = 20, ForeColor = Theme.TextSecondary, BackColor = Color.Transparent };
            var b = new InputBox(value, multiline) { Left = x, Top = y + 21, Width = w };
            if (height > 0) b.Height = height;
            parent.Controls.Add(l);
            parent.Controls.Add(b);
            y += 21 + b.Height + 10;
            return b;
        }
    }
}
