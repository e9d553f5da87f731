using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    /// <summary>
    /// The "Đang thực hiện..." box. The work runs on the caller's (UI) thread, so the box lives on
    /// its own STA thread with its own message loop; it appears only when the work outlasts the
    /// delay, and closes on Dispose.
    /// </summary>
    internal static class BusyIndicator
    {
        static int shown, beats;
        static volatile string status;

        public static IDisposable Show(IWin32Window owner, string what, int delayMs = 400)
        {
            status = null;
            return new Session(what, delayMs);
        }

        public static int ShownCount => shown;

        /// <summary>The status line under the title, e.g. "đã xử lý 120 đoạn".</summary>
        public static void Status(string text) { status = text; Interlocked.Increment(ref beats); }

        /// <summary>A sign of progress from a long loop: the box's bar moves one step.</summary>
        public static void KeepAlive() { Interlocked.Increment(ref beats); }

        /// <summary>Draws the box with the given title and status to a PNG.</summary>
        public static void Snapshot(string pngPath, string title, string status)
        {
            using (var bmp = new Bitmap(BoxForm.W, BoxForm.H))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                BoxForm.Render(g, title, status, 60);
                bmp.Save(pngPath, ImageFormat.Png);
            }
        }

        sealed class Session : IDisposable
        {
            readonly ManualResetEvent done = new ManualResetEvent(false);
            readonly object gate = new object();
            BoxForm form;
            bool closed;

            public Session(string what, int delayMs)
            {
                var t = new Thread(() =>
                {
                    if (done.WaitOne(delayMs)) return;
                    lock (gate)
                    {
                        if (closed) return;
                        form = new BoxForm(what);
                        // The handle must exist before Dispose can post the close to it.
                        IntPtr h = form.Handle;
                    }
                    Interlocked.Increment(ref shown);
                    Application.Run(form);
                    form.Dispose();
                }) { IsBackground = true, Name = "CALSATRO busy" };
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
            }

            public void Dispose()
            {
                lock (gate)
                {
                    if (closed) return;
                    closed = true;
                    done.Set();
                    if (form != null) form.BeginInvoke(new Action(form.Close));
                }
            }
        }

        sealed class BoxForm : Form
        {
            internal const int W = 460, H = 104;
            readonly string what;
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            int seen, pos;

            public BoxForm(string what)
            {
                this.what = what;
                FormBorderStyle = FormBorderStyle.None;
                StartPosition = FormStartPosition.CenterScreen;
                ShowInTaskbar = false;
                TopMost = true;
                ClientSize = new Size(W, H);
                BackColor = Color.White;
                SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
                timer.Tick += (o, e) =>
                {
                    int b = beats;
                    if (b != seen) { seen = b; pos += 12; }
                    Invalidate();
                };
                timer.Start();
            }

            // The box must not take the focus from Word.
            protected override bool ShowWithoutActivation => true;

            protected override void OnPaint(PaintEventArgs e) { Render(e.Graphics, what, status, pos); }

            protected override void Dispose(bool disposing)
            {
                if (disposing) timer.Dispose();
                base.Dispose(disposing);
            }

            internal static void Render(Graphics g, string what, string status, int pos)
            {
                g.Clear(Color.White);
                using (var pen = new Pen(Theme.BorderLight)) g.DrawRectangle(pen, 0, 0, W - 1, H - 1);
                TextFormatFlags f = TextFormatFlags.Left | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis;
                TextRenderer.DrawText(g, "Đang thực hiện...", Theme.Caption, new Rectangle(20, 14, W - 40, 18), Theme.Primary, f);
                TextRenderer.DrawText(g, what ?? "", Theme.BodyBold, new Rectangle(20, 34, W - 40, 22), Theme.Text, f);
                TextRenderer.DrawText(g, status ?? "", Theme.Small, new Rectangle(20, 58, W - 40, 18), Theme.TextMuted, f);
                // A short segment runs along the track, one step per sign of progress.
                int track = W - 40, seg = 80, x = pos % (track + seg) - seg;
                using (var b = new SolidBrush(Theme.PrimaryLight)) g.FillRectangle(b, 20, 84, track, 4);
                g.SetClip(new Rectangle(20, 84, track, 4));
                using (var b = new SolidBrush(Theme.Primary)) g.FillRectangle(b, 20 + x, 84, seg, 4);
                g.ResetClip();
            }
        }
    }
}
