using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>
    /// The repair tool as a user runs it: the built CalsaTro.Doctor.exe under mono, copied into a
    /// temporary install folder (it checks its own folder), against the temporary HOME and
    /// MONO_REGISTRY_PATH that tests/run.sh sets. Word's App Paths entry names the 32-bit Word
    /// stand-in, so the tool's own bitness rule skips the COM activation test, which aborts Mono.
    /// </summary>
    public class DoctorTests : IDisposable
    {
        private const string AddinKey = @"Software\Microsoft\Office\Word\Addins\CalsaTro.Connect";
        private static readonly string Build = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(DoctorTests).Assembly.Location), "..", "..", "..", "build"));
        private readonly string install = Path.Combine(Path.GetTempPath(), "calsatro-doctor-" + Guid.NewGuid().ToString("N"));

        public DoctorTests()
        {
            // The install folder holds the tool and CalsaTro.Core.dll, not CalsaTro.Addin.dll.
            Directory.CreateDirectory(install);
            foreach (string f in new[] { "CalsaTro.Doctor.exe", "CalsaTro.Core.dll" })
                File.Copy(Path.Combine(Build, f), Path.Combine(install, f));
            using (var k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe"))
                k.SetValue("", Path.Combine(Build, "WINWORD.exe"));
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                k.SetValue("Release", 528040, RegistryValueKind.DWord);
            Registry.CurrentUser.DeleteSubKeyTree(AddinKey, false);
            using (var k = Registry.CurrentUser.CreateSubKey(@"Software\CalsaTro")) k.DeleteValue("UserDisabled", false);
        }

        public void Dispose()
        {
            Directory.Delete(install, true);
        }

        private Tuple<int, string> Run(string mode)
        {
            Assert.True(File.Exists(Path.Combine(Build, "WINWORD.exe")), "build the Word stand-in first");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(install, "CalsaTro.Doctor.exe") + "\" " + mode)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
                WorkingDirectory = install
            };
            using (var p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), "the tool did not end");
                return Tuple.Create(p.ExitCode, output);
            }
        }

        private static object Value(string key, string name)
        {
            using (var k = Registry.CurrentUser.OpenSubKey(key))
                return k == null ? null : k.GetValue(name);
        }

        [Fact]
        public void MissingAddinFileIsAnErrorWithExitCode2()
        {
            var r = Run("/fix");
            Assert.Contains("✗ Thiếu tệp CalsaTro.Addin.dll", r.Item2);
            Assert.Equal(2, r.Item1);
        }

        [Fact]
        public void FixThenCheckAgainClearsTheLoadSettingError()
        {
            using (var k = Registry.CurrentUser.CreateSubKey(AddinKey)) k.SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            Assert.Contains("↻ Word không được đặt nạp CALSATRO\n    LoadBehavior = 2", Run("/fix").Item2);
            string again = Run("/fix").Item2;
            Assert.Contains("✓ Word được đặt nạp CALSATRO khi khởi động (LoadBehavior = 3)", again);
            Assert.DoesNotContain("Word không được đặt nạp", again);
            Assert.Equal(3, Value(AddinKey, "LoadBehavior"));
        }

        [Fact]
        public void QuickRepairKeepsTheUserDisabledFlag()
        {
            using (var k = Registry.CurrentUser.CreateSubKey(@"Software\CalsaTro")) k.SetValue("UserDisabled", 1, RegistryValueKind.DWord);
            using (var k = Registry.CurrentUser.CreateSubKey(AddinKey)) k.SetValue("LoadBehavior", 2, RegistryValueKind.DWord);
            Assert.Contains("• CALSATRO do người dùng tự tắt trong COM Add-ins: giữ nguyên", Run("/quick").Item2);
            Assert.Equal(1, Value(@"Software\CalsaTro", "UserDisabled"));
            Assert.Equal(2, Value(AddinKey, "LoadBehavior"));
        }

        [Fact]
        public void ReportKeepsFindingOrderAndTheLogTail()
        {
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro");
            Directory.CreateDirectory(data);
            File.WriteAllLines(Path.Combine(data, "addin.log"), Enumerable.Range(1, 20).Select(i => "dòng " + i));
            string report = Run("/quick").Item2;
            // RunQuick's order: Word, Disabled Items, the do-not-disable list, then the load setting.
            int[] at = new[] { "✓ Microsoft Word", "(Disabled Items)", "khởi động chậm", "Word không được đặt nạp CALSATRO" }
                .Select(s => report.IndexOf(s, StringComparison.Ordinal)).ToArray();
            Assert.True(at[0] >= 0 && at.Zip(at.Skip(1), (a, b) => a < b).All(x => x), report);
            string tail = report.Substring(report.IndexOf("Nhật ký add-in (các dòng cuối):", StringComparison.Ordinal));
            // A delayed update check of an earlier test's add-in may append a line: the tail is the
            // log's last 12 lines as it stands.
            Assert.Contains("  dòng 20", tail);
            Assert.Equal(File.ReadAllLines(Path.Combine(data, "addin.log")).Reverse().Take(12).Reverse().Select(l => "  " + l), tail.Trim().Split('\n').Skip(1));
            // The saved report is the printed one (after the time line).
            string saved = File.ReadAllText(Path.Combine(data, "kiem-tra.txt"));
            Assert.Equal(report.Substring(report.IndexOf('\n')).Trim(), saved.Substring(saved.IndexOf('\n')).Trim());
        }
    }
}
