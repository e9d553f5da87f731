using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>A downloaded update is ready: install now or later.</summary>
    internal sealed class UpdateReadyForm : KsDialog
    {
        public enum Choice { Later, Now }

        public UpdateReadyForm(UpdateManifest m)
            : base("Cập nhật", "Có phiên bản mới", "CALSATRO " + m.VersionText + " đã tải về, sẵn sàng để cài (đang dùng " + Brand.Version + ").", 520, 10)
        {
            var card = new Card("Có gì mới", Theme.Subtle) { Left = 0, Top = 0, Width = Body.Width };
            int y = card.ContentTop;
            foreach (string n in m.Notes)
            {
                Label l = Lbl("• " + n, 14, y, card.Width - 28);
                card.Controls.Add(l);
                y = l.Bottom + 2;
            }
            if (m.Notes.Count == 0) y = card.ContentTop + 2;
            card.Height = y + 10;
            Body.Controls.Add(card);
            Label note = Lbl("Bản mới có hiệu lực từ lần mở Word sau.", 0, card.Bottom + 10, Body.Width, Theme.Small, Theme.TextMuted);
            Body.Controls.Add(note);
            SetBodyHeight(520, note.Bottom);

            // Closing the box any other way counts as "later".
            var later = AddButton("Để sau", ButtonKind.Secondary, delegate { Result = Choice.Later; Close(); });
            var now = AddButton("Cập nhật ngay", ButtonKind.Primary, delegate { Result = Choice.Now; Close(); });
            AcceptButton = now; CancelButton = later;
        }

        public Choice Result { get; private set; }
    }

    /// <summary>Runs async work behind a modal box with a progress line; the work's own exception comes back out.</summary>
    internal static class ProgressForm<T>
    {
        public static T Run(IWin32Window owner, string title, Func<IProgress<string>, CancellationToken, Task<T>> work)
        {
            return Run(owner, title, null, work, true);
        }

        /// <summary>Cancel (or closing the box) throws OperationCanceledException.</summary>
        public static T Run(IWin32Window owner, string title, string message, Func<IProgress<string>, CancellationToken, Task<T>> work, bool canCancel)
        {
            using (var f = new Box(title, message, work, canCancel))
            {
                f.ShowDialog(owner);
                if (f.Error != null) ExceptionDispatchInfo.Capture(f.Error).Throw();
                if (!f.Finished) throw new OperationCanceledException(f.Token);
                return f.Result;
            }
        }

        sealed class Box : KsDialog
        {
            readonly CancellationTokenSource cts = new CancellationTokenSource();
            public T Result;
            public Exception Error;
            public bool Finished;
            public CancellationToken Token => cts.Token;

            public Box(string title, string message, Func<IProgress<string>, CancellationToken, Task<T>> work, bool canCancel)
                : base(title, null, null, 460, 10)
            {
                int y = 0;
                if (message != null)
                {
                    Label m = Lbl(message, 0, 0, Body.Width, Theme.BodyBold);
                    Body.Controls.Add(m);
                    y = m.Bottom + 6;
                }
                Label line = Lbl("Đang thực hiện...", 0, y, Body.Width, Theme.Body, Theme.TextSecondary, 40);
                var bar = new ProgressBar { Left = 0, Top = line.Bottom + 6, Width = Body.Width, Height = 8, Style = ProgressBarStyle.Marquee };
                Body.Controls.Add(line);
                Body.Controls.Add(bar);
                SetBodyHeight(460, bar.Bottom);
                if (canCancel) CancelButton = AddButton("Hủy", ButtonKind.Secondary, delegate { Close(); });
                else ControlBox = false;

                FormClosing += (o, e) =>
                {
                    if (Finished || Error != null) return;
                    if (canCancel) cts.Cancel(); else e.Cancel = true;
                };
                Shown += async delegate
                {
                    // Reports come back on this thread through the form's synchronisation context.
                    var progress = new Progress<string>(s => line.Text = s);
                    try { Result = await work(progress, cts.Token); Finished = true; }
                    catch (Exception ex) { Error = ex; }
                    if (!IsDisposed && Visible) Close();
                };
            }
        }
    }
}
