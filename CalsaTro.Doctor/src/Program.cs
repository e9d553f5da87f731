using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    internal static class Program
    {
        /// <summary>
        /// "/probe" is the child CreateOutside starts; "/quick" and "/fix" repair without a
        /// window and return ExitCode; no argument opens the window. The install folder is the
        /// tool's own folder.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string mode = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (mode == "/probe")
            {
                Print(Doctor.ProbeMark + " " + (Doctor.TryCreate() ?? "OK"));
                return 0;
            }
            if (mode == "/quick" || mode == "/fix")
            {
                var d = new Doctor(dir, true);
                if (mode == "/quick") d.RunQuick();
                else { d.RunAll(); d.ConnectRunningIfNeeded(); }
                Print(d.Report());
                d.SaveReport();
                return d.ExitCode;
            }
            Application.EnableVisualStyles();
            Application.Run(new DoctorForm(dir));
            return 0;
        }

        /// <summary>
        /// Writes UTF-8 without a byte-order mark, which the /probe parent expects. It goes to the
        /// output stream directly: setting Console.OutputEncoding needs a console, and a WinExe
        /// started with redirected output has none.
        /// </summary>
        private static void Print(string text)
        {
            using (var w = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)))
                w.WriteLine(text);
        }
    }

    /// <summary>Cửa sổ kiểm tra và sửa lỗi: danh sách kết luận cùng ba nút.</summary>
    internal sealed class DoctorForm : Form
    {
        private readonly string dir;
        private readonly TextBox list = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Font = new Font("Segoe UI", 10f) };
        private readonly Button fixButton = new Button { Text = "Sửa lỗi", AutoSize = true };
        private readonly Button verifyButton = new Button { Text = "Thử trong Word", AutoSize = true };
        private readonly Button copyButton = new Button { Text = "Sao chép báo cáo", AutoSize = true };
        private Doctor doctor;

        public DoctorForm(string dir)
        {
            this.dir = dir;
            Text = "Kiểm tra và sửa lỗi CALSATRO";
            ClientSize = new Size(780, 520);
            StartPosition = FormStartPosition.CenterScreen;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(6) };
            buttons.Controls.AddRange(new Control[] { copyButton, verifyButton, fixButton });
            Controls.Add(list);
            Controls.Add(buttons);
            Shown += async (s, e) => await Run(() => { var d = new Doctor(this.dir, false); d.RunAll(); return d; });
            fixButton.Click += async (s, e) =>
            {
                await Run(() => { var d = new Doctor(this.dir, true); d.RunAll(); d.ConnectRunningIfNeeded(); return d; });
                // A hidden Word still running the old add-in is ended only with the user's consent.
                if (doctor.HiddenRunsOld
                    && MessageBox.Show(this, "Word chạy ngầm vẫn dùng CALSATRO bản cũ. Tắt các tiến trình Word chạy ngầm này để lần mở Word sau dùng bản mới?",
                        Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    int n = await Task.Run(() => doctor.EndHiddenWord());
                    MessageBox.Show(this, "Đã tắt " + n + " tiến trình Word chạy ngầm.", Text);
                }
            };
            // The test's finding joins the last run's list.
            verifyButton.Click += async (s, e) => await Run(() => { doctor.VerifyInNewWord(); return doctor; });
            copyButton.Click += (s, e) => Clipboard.SetText(doctor.Report());
        }

        /// <summary>
        /// Runs the work off the UI thread (the probe, Word and the test can each take up to 90
        /// seconds), then lists its findings and saves the report.
        /// </summary>
        private async Task Run(Func<Doctor> work)
        {
            fixButton.Enabled = verifyButton.Enabled = copyButton.Enabled = false;
            list.Text = "Đang kiểm tra...";
            doctor = await Task.Run(work);
            // Finding.ToString breaks detail lines with "\n", which a TextBox does not show.
            list.Text = string.Join("\r\n", doctor.Findings.Select(f => f.ToString().Replace("\n", "\r\n")));
            list.Select(0, 0);
            doctor.SaveReport();
            fixButton.Enabled = verifyButton.Enabled = copyButton.Enabled = true;
        }
    }
}
