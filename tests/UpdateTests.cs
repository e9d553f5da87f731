/*
 * Tests the add-in's update flow end to end: each test points the stored update address at a local
 * HTTP server, loads a private copy of the add-in, and drives its dialogs without a person.
 * UpdateServer serves ver.txt (version on the first line, notes after) and a zip holding an empty
 * CalsaTro.Addin.dll stamped with that version. Answerer runs on the test thread's message loop
 * and answers whichever form is on top. AddinCopy then reads the installed version back from disk,
 * so each test asserts both the messages shown and the files left behind.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalsaTro.Core;
using Extensibility;
using Microsoft.Win32;
using Xunit;

namespace CalsaTro.Tests
{
    /// <summary>
    /// Auto-update (J65–J67, J75) against an update server on 127.0.0.1. Every test loads its own
    /// copy of the add-in from a temporary install folder, because an install replaces the files
    /// next to the loaded CalsaTro.Addin.dll.
    /// </summary>
    public class UpdateTests
    {
        // J75 ---------------------------------------------------------------------------------------

        [Fact]
        public void SelfTestUpdate_InstallsNewerVersionWhileLoaded()
        {
            // Disposing the server at the end of the using block closes its listener, which also
            // ends its serving thread.
            using (var srv = UpdateServer.Release("1.5.1"))
            {
                var addin = AddinCopy.Load();
                // SelfTestUpdate runs without any dialog, so hidden, non-after-startup connection
                // is enough here and no Answerer is needed.
                addin.Connect(visible: false, afterStartup: false);
                string r = addin.Connect_.SelfTestUpdate(srv.Url);
                // The report must name both versions: the new one from ver.txt and the one loaded
                // in memory, which stays the old build even after the files on disk are replaced.
                Assert.StartsWith("Bản mới 1.5.1 (Word đang chạy " + addin.Version + ")", r);
                Assert.Contains("100%", r);
                Assert.Contains("tệp trên đĩa 1.5.1", r);
                Assert.Contains("tệp .old: CalsaTro.Addin.dll.old", r);
                Assert.Contains("Word vẫn trả lời: True", r);
                Assert.Equal("1.5.1", addin.OnDisk);
                Assert.True(File.Exists(Path.Combine(addin.Folder, "CalsaTro.Addin.dll.old")));
            }
        }

        /// <summary>
        /// Drives one add-in through five failing servers in turn by editing srv.Files between
        /// calls, since the server looks files up on every request.
        /// </summary>
        [Fact]
        public void SelfTestUpdate_ReportsServerAndPackageFailures()
        {
            var addin = AddinCopy.Load();
            addin.Connect(visible: false, afterStartup: false);
            // FreePort returns a port that nothing listens on once it returns, so the connection
            // is refused.
            string down = "http://127.0.0.1:" + UpdateServer.FreePort() + "/";
            Assert.StartsWith("LỖI: Không kết nối được máy chủ cập nhật", (string)addin.Connect_.SelfTestUpdate(down));
            using (var srv = UpdateServer.Release("1.5.5"))
            {
                // The first line is not a version number, so ver.txt is rejected before any
                // download.
                srv.Files["ver.txt"] = Encoding.UTF8.GetBytes("phiên bản mới\n- ghi chú");
                Assert.Equal("LỖI: Tệp ver.txt trên máy chủ cập nhật không hợp lệ.", (string)addin.Connect_.SelfTestUpdate(srv.Url));
                srv.Files["ver.txt"] = Encoding.UTF8.GetBytes("1.0.0\n- bản cũ");
                Assert.Equal("Không có bản mới (1.0.0 <= " + addin.Version + ")", (string)addin.Connect_.SelfTestUpdate(srv.Url));
                srv.Files["ver.txt"] = Encoding.UTF8.GetBytes("1.5.5\n- gói thiếu");
                // Removing the zip makes the server answer 404 for the package while ver.txt still
                // offers 1.5.5.
                srv.Files.TryRemove("CalsaTro-1.5.5.zip", out _);
                Assert.StartsWith("LỖI: Không tải được gói cập nhật CalsaTro-1.5.5.zip", (string)addin.Connect_.SelfTestUpdate(srv.Url));
                // The package now downloads but is plain text, so opening it as a zip has to fail.
                srv.Files["CalsaTro-1.5.5.zip"] = Encoding.ASCII.GetBytes("không phải tệp zip");
                Assert.StartsWith("LỖI: Gói cập nhật CalsaTro-1.5.5.zip bị hỏng", (string)addin.Connect_.SelfTestUpdate(srv.Url));
            }
            // None of the failures may touch the install folder: the dll keeps the loaded version
            // and no .old backup is created.
            Assert.Equal(addin.Version, addin.OnDisk);
            Assert.Empty(Directory.GetFiles(addin.Folder, "*.old"));
        }

        // J65 ---------------------------------------------------------------------------------------

        [Fact]
        public void StartupUpdate_AnnouncesThenOffersAndInstallsNow()
        {
            using (var srv = UpdateServer.Release("1.5.2"))
            {
                // A recorded older version makes this start count as "just updated": the notice
                // and the check then come after 4 s instead of 20 s.
                Prepare(srv.Url, lastRun: "1.3.0", autoUpdate: true);
                var addin = AddinCopy.Load();
                var shown = new List<string>();
                using (new Answerer((f, text) =>
                {
                    // Any offer to update is accepted with "Cập nhật ngay"; every MessageForm is
                    // recorded and closed so the startup flow can continue.
                    if (f.GetType().Name == "UpdateReadyForm") return Answerer.Click(f, "Cập nhật ngay");
                    if (f.GetType().Name == "MessageForm") { shown.Add(text); f.Close(); return true; }
                    return false;
                }))
                {
                    addin.Connect(visible: true, afterStartup: true);
                    // The pump lets the timer tick and the startup timers fire; it stops once the
                    // install notice appears or after 60 s, and the asserts below then report
                    // which step never happened.
                    Answerer.PumpUntil(() => shown.Any(s => s.Contains("Đã cài xong")), 60);
                }
                addin.Disconnect();
                // The first notice names the loaded version, because the recorded last-run version
                // 1.3.0 is older than it.
                Assert.Contains(shown, s => s.Contains("CALSATRO đã được cập nhật lên phiên bản " + addin.Version + "."));
                Assert.Contains(shown, s => s.Contains("Đã cài xong CALSATRO 1.5.2."));
                Assert.Equal("1.5.2", addin.OnDisk);
                Assert.True(File.Exists(Path.Combine(addin.Folder, "CalsaTro.Addin.dll.old")));
            }
        }

        [Fact]
        public void StartupUpdate_LaterIsLoggedAndInstallsNothing()
        {
            // Each test uses its own version number, so a staged download removed by Release for
            // this version cannot come from another test.
            using (var srv = UpdateServer.Release("1.5.3"))
            {
                Prepare(srv.Url, lastRun: "1.3.0", autoUpdate: true);
                var addin = AddinCopy.Load();
                bool offered = false;
                using (new Answerer((f, text) =>
                {
                    // Choosing "Để sau" must only be logged; the flag shows the offer was really
                    // made rather than skipped.
                    if (f.GetType().Name == "UpdateReadyForm") { offered = true; return Answerer.Click(f, "Để sau"); }
                    if (f.GetType().Name == "MessageForm") { f.Close(); return true; }
                    return false;
                }))
                {
                    addin.Connect(visible: true, afterStartup: true);
                    // Waiting on the log line, not on a dialog, because choosing later shows no
                    // further message.
                    Answerer.PumpUntil(() => LogText().Contains("Người dùng để sau bản 1.5.3."), 60);
                }
                addin.Disconnect();
                Assert.True(offered);
                Assert.Contains("Người dùng để sau bản 1.5.3.", LogText());
                Assert.Equal(addin.Version, addin.OnDisk);
                Assert.Empty(Directory.GetFiles(addin.Folder, "*.old"));
            }
        }

        // J66 ---------------------------------------------------------------------------------------

        [Fact]
        public void CheckForUpdates_FromAboutDialog()
        {
            // No using block: the server is disposed by hand partway through to test an
            // unreachable server on the same add-in.
            var srv = UpdateServer.Release("1.5.4");
            // Startup checks are off and no last run is recorded, so only the About dialog's
            // button triggers a check.
            Prepare(srv.Url, lastRun: null, autoUpdate: false);
            var addin = AddinCopy.Load();
            addin.Connect(visible: true, afterStartup: false);

            // ver.txt names exactly the loaded version, so there is nothing newer to offer.
            srv.Files["ver.txt"] = Encoding.UTF8.GetBytes(addin.Version + "\n- bản hiện tại");
            Assert.Contains("Bạn đang dùng phiên bản mới nhất (" + addin.Version + ").", CheckFromAbout(addin, "Để sau").Single());

            srv.Files["ver.txt"] = Encoding.UTF8.GetBytes("1.5.4\n- Sửa lỗi\n- Mẫu mới");
            Assert.Contains("Đã cài xong CALSATRO 1.5.4.", CheckFromAbout(addin, "Cập nhật ngay").Single());
            Assert.Equal("1.5.4", addin.OnDisk);

            // ver.txt still offers 1.5.4, which is now on disk, so the check reports it as already
            // installed and needing a Word restart instead of installing again.
            Assert.Contains("Phiên bản 1.5.4 đã được cài. Hãy lưu văn bản, đóng rồi mở lại Word", CheckFromAbout(addin, "Để sau").Single());

            srv.Dispose();
            // The server is gone, so this round gets the connection failure.
            Assert.Contains("Không kết nối được máy chủ cập nhật", CheckFromAbout(addin, "Để sau").Single());
            addin.Disconnect();
        }

        /// <summary>btnBrand, then "Kiểm tra cập nhật"; an offer gets `choice`; returns the messages shown.</summary>
        static List<string> CheckFromAbout(AddinCopy addin, string choice)
        {
            // Collects the text of every MessageForm shown in this round; callers expect exactly
            // one.
            var shown = new List<string>();
            bool clicked = false;
            using (new Answerer((f, text) =>
            {
                // The About form is never added to the done set (it returns false), so it is
                // looked at again on later ticks until the round ends.
                if (f.GetType().Name == "AboutForm")
                {
                    // First the check button; once its result has been shown, "Đóng".
                    if (shown.Count > 0) return Answerer.Click(f, "Đóng");
                    // The flag stops a second click while the check is still running and its
                    // message has not appeared yet.
                    if (!clicked) { clicked = true; Answerer.Click(f, "Kiểm tra cập nhật"); }
                    return false;
                }
                if (f.GetType().Name == "UpdateReadyForm") return Answerer.Click(f, choice);
                if (f.GetType().Name == "MessageForm") { shown.Add(text); f.Close(); return true; }
                return false;
            }))
            {
                // OnAction opens the About form modally, so this call returns only after "Đóng"
                // has closed it.
                addin.Connect_.OnAction(new WordStandIn.RibbonControl { Id = "btnBrand" });
            }
            return shown;
        }

        // J67 ---------------------------------------------------------------------------------------

        [Fact]
        public void AboutCheckBox_TurnsStartupCheckOffAndOn()
        {
            // The address points at a free port with nothing on it, so any check the add-in starts
            // cannot reach a server.
            Prepare("http://127.0.0.1:" + UpdateServer.FreePort() + "/", lastRun: null, autoUpdate: true);
            var addin = AddinCopy.Load();
            addin.Connect(visible: true, afterStartup: false);
            // Each entry is DisableAutoUpdate: as shown, after unticking, after ticking again.
            var saved = new List<bool>();
            using (new Answerer((f, text) =>
            {
                if (f.GetType().Name != "AboutForm") return false;
                // Single throws if the box is missing or its label appears twice, so a renamed
                // checkbox fails the test here.
                CheckBox box = Answerer.All(f).OfType<CheckBox>().Single(c => c.Text == "Tự động kiểm tra cập nhật khi mở Word");
                // The first entry is read from the box as shown: ticked means startup checks on,
                // so DisableAutoUpdate is false.
                saved.Add(!box.Checked);
                box.Checked = false;
                // A fresh SettingsStore is loaded after each change, so the box must save the
                // setting as soon as it changes, not when the form closes.
                saved.Add(new SettingsStore(null).Load().DisableAutoUpdate);
                box.Checked = true;
                saved.Add(new SettingsStore(null).Load().DisableAutoUpdate);
                f.Close();
                return true;
            }))
            {
                addin.Connect_.OnAction(new WordStandIn.RibbonControl { Id = "btnBrand" });
            }
            addin.Disconnect();
            // Expected: false as shown (Prepare turned checks on), true after unticking, false
            // after ticking again.
            Assert.Equal(new[] { false, true, false }, saved);
        }

        // Helpers -----------------------------------------------------------------------------------

        /// <summary>Points the update address at `url` and writes the settings the start reads.</summary>
        static void Prepare(string url, string lastRun, bool autoUpdate)
        {
            // CreateSubKey opens the key if it already exists, so the value is overwritten for
            // every test.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\CalsaTro"))
                rk.SetValue("UpdateUrl", url);
            var store = new SettingsStore(null);
            Settings s = store.Load();
            s.LastRunVersion = lastRun;
            s.DisableAutoUpdate = !autoUpdate;
            // Marking the first run as shown keeps any first-run dialog from appearing, so it
            // cannot sit in front of the update dialogs.
            s.FirstRunShown = true;
            store.Save(s);
        }

        static string LogText()
        {
            string p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "addin.log");
            // A missing log reads as empty, so Contains checks just fail instead of throwing.
            return File.Exists(p) ? File.ReadAllText(p) : "";
        }

        /// <summary>
        /// A copy of the add-in (CalsaTro.Addin.dll and CalsaTro.Core.dll) in a temporary install
        /// folder, loaded from there, so an update replaces the copy and never the tests' own files.
        /// </summary>
        sealed class AddinCopy
        {
            public string Folder;
            /// <summary>
            /// Dynamic, so tests can call the add-in's own members such as SelfTestUpdate and
            /// OnAction that the extensibility interface does not declare.
            /// </summary>
            public dynamic Connect_;
            public string Version;
            object connect;

            public static AddinCopy Load()
            {
                string bin = Path.GetDirectoryName(typeof(UpdateTests).Assembly.Location);
                // A new GUID per call (32 hex digits in "N" form) gives every test its own folder,
                // so updates in one test never meet files from another.
                string dir = Path.Combine(Path.GetTempPath(), "calsatro-install-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dir);
                foreach (string f in new[] { "CalsaTro.Addin.dll", "CalsaTro.Core.dll" })
                    File.Copy(Path.Combine(bin, f), Path.Combine(dir, f));
                // LoadFile loads from this exact path, so the add-in sees the temporary folder as
                // its install folder.
                Assembly asm = Assembly.LoadFile(Path.Combine(dir, "CalsaTro.Addin.dll"));
                object c = Activator.CreateInstance(asm.GetType("CalsaTro.Addin.Connect"));
                return new AddinCopy { Folder = dir, connect = c, Connect_ = c, Version = asm.GetName().Version.ToString(3) };
            }

            /// <summary>
            /// Version of CalsaTro.Addin.dll now in the install folder, read from a copy: Mono
            /// answers for the loaded file's path from the loaded image.
            /// </summary>
            public string OnDisk
            {
                get
                {
                    string copy = Path.GetTempFileName();
                    // GetTempFileName has already created an empty file, so the copy must
                    // overwrite it.
                    File.Copy(Path.Combine(Folder, "CalsaTro.Addin.dll"), copy, true);
                    string v = AssemblyName.GetAssemblyName(copy).Version.ToString(3);
                    File.Delete(copy);
                    return v;
                }
            }

            public void Connect(bool visible, bool afterStartup)
            {
                var app = new WordStandIn.Application();
                app.Visible = visible;
                Array custom = null;
                ((IDTExtensibility2)connect).OnConnection(app, afterStartup ? ext_ConnectMode.ext_cm_AfterStartup : ext_ConnectMode.ext_cm_Startup, null, ref custom);
            }

            public void Disconnect()
            {
                Array custom = null;
                ((IDTExtensibility2)connect).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            }
        }

        /// <summary>
        /// Answers the add-in's dialogs from a UI-thread timer, which also ticks inside their modal
        /// loops. `answer` gets the newest form with the text of its labels and says whether it is
        /// done with it.
        /// After 90 s every open form is closed, so a stuck dialog fails the test instead of hanging it.
        /// </summary>
        sealed class Answerer : IDisposable
        {
            /// <summary>
            /// A Windows Forms timer ticks on the thread that pumps messages, which is why answers
            /// still arrive while a modal dialog runs its own loop.
            /// </summary>
            readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 150 };
            /// <summary>
            /// Forms already handled are skipped, so a form whose click is still queued is not
            /// answered a second time.
            /// </summary>
            readonly HashSet<Form> done = new HashSet<Form>();
            readonly Stopwatch clock = Stopwatch.StartNew();

            public Answerer(Func<Form, string, bool> answer)
            {
                timer.Tick += (s, e) =>
                {
                    // Only the newest open form is answered: the ones below it wait in their modal loops.
                    Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible);
                    // No visible form, nothing to answer on this tick.
                    if (f == null) return;
                    // After 90 s the newest form is closed on every tick, one per 150 ms, until
                    // none are left.
                    if (clock.Elapsed.TotalSeconds > 90) f.Close();
                    else if (!done.Contains(f) && answer(f, string.Join("\n", All(f).OfType<System.Windows.Forms.Label>().Select(c => c.Text)))) done.Add(f);
                };
                timer.Start();
            }

            public void Dispose()
            {
                // Disposing stops the timer, so forms shown after the using block are no longer
                // answered.
                timer.Dispose();
            }

            /// <summary>
            /// Walks the control tree depth-first, each parent before its children, so buttons and
            /// labels inside panels are found too.
            /// </summary>
            public static IEnumerable<Control> All(Control parent)
            {
                foreach (Control c in parent.Controls)
                {
                    yield return c;
                    foreach (Control d in All(c)) yield return d;
                }
            }

            /// <summary>Clicks the button with this text from the message loop, not from inside the tick.</summary>
            public static bool Click(Form f, string text)
            {
                // Single throws if no button or more than one button has this text.
                Button b = All(f).OfType<Button>().Single(x => x.Text == text);
                // BeginInvoke queues the click; a handler that opens another modal dialog then
                // runs its loop outside this tick, and later ticks can answer that dialog.
                f.BeginInvoke((Action)(() => b.PerformClick()));
                return true;
            }

            public static void PumpUntil(Func<bool> ready, int seconds)
            {
                Stopwatch w = Stopwatch.StartNew();
                // Checks the condition before each pump, so it returns at once if already true; it
                // returns quietly after the time limit, leaving the caller's asserts to fail.
                while (!ready() && w.Elapsed.TotalSeconds < seconds)
                {
                    // DoEvents processes this thread's queued messages, including the Answerer
                    // timer's ticks.
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// The update server on 127.0.0.1: serves ver.txt and CalsaTro-&lt;version&gt;.zip, whose
        /// CalsaTro.Addin.dll carries that version (an empty assembly made here).
        /// </summary>
        sealed class UpdateServer : IDisposable
        {
            /// <summary>
            /// Keys are request paths without the leading slash, such as "ver.txt"; tests replace
            /// or remove entries while the server runs.
            /// </summary>
            public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();
            public readonly string Url;
            readonly HttpListener listener = new HttpListener();

            UpdateServer()
            {
                // The prefix must end with a slash for HttpListener to accept it.
                Url = "http://127.0.0.1:" + FreePort() + "/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // A background thread does not keep the test process alive if the server is never
                // disposed.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public static UpdateServer Release(string version)
            {
                var s = new UpdateServer();
                // UTF-8 bytes of "1.5.1" followed by note lines, for example; the version is the
                // first line.
                s.Files["ver.txt"] = Encoding.UTF8.GetBytes(version + "\n- Sửa lỗi chèn chữ ký\n- Thêm biểu mẫu tờ trình");
                // The package name follows the pattern CalsaTro-<version>.zip, which the add-in
                // requests after reading ver.txt.
                s.Files["CalsaTro-" + version + ".zip"] = Package(version);
                // A download left by an earlier test of the same version would be reused.
                string staged = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "Updates", version);
                if (Directory.Exists(staged)) Directory.Delete(staged, true);
                return s;
            }

            public static int FreePort()
            {
                // Binding port 0 makes the system pick a free port; it is released before return,
                // so the caller binds it next.
                var l = new TcpListener(IPAddress.Loopback, 0);
                l.Start();
                int port = ((IPEndPoint)l.LocalEndpoint).Port;
                l.Stop();
                return port;
            }

            static byte[] Package(string version)
            {
                string dir = Path.Combine(Path.GetTempPath(), "calsatro-pkg-" + Guid.NewGuid().ToString("N"));
                var name = new AssemblyName("CalsaTro.Addin") { Version = new Version(version + ".0") };
                AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.Combine(dir, "files"));
                ab.DefineDynamicModule("CalsaTro.Addin", "CalsaTro.Addin.dll");
                // Save writes into the directory given above, so it must exist before Save runs.
                Directory.CreateDirectory(Path.Combine(dir, "files"));
                ab.Save("CalsaTro.Addin.dll");
                // The zip holds CalsaTro.Addin.dll at its root, taken from the files folder.
                ZipFile.CreateFromDirectory(Path.Combine(dir, "files"), Path.Combine(dir, "p.zip"));
                byte[] zip = File.ReadAllBytes(Path.Combine(dir, "p.zip"));
                // The bytes are kept in memory, so the temporary folder is removed straight away.
                Directory.Delete(dir, true);
                return zip;
            }

            void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once the listener is closed; returning then ends the
                    // thread.
                    try { ctx = listener.GetContext(); }
                    catch { return; }
                    byte[] body;
                    // For example "/CalsaTro-1.5.5.zip" becomes "CalsaTro-1.5.5.zip"; a missing
                    // key leaves body null.
                    Files.TryGetValue(ctx.Request.Url.AbsolutePath.TrimStart('/'), out body);
                    // An unknown path gets 404 with an empty body.
                    ctx.Response.StatusCode = body == null ? 404 : 200;
                    if (body != null)
                    {
                        ctx.Response.ContentLength64 = body.Length;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    // Closing the response sends it and frees the connection before the next
                    // request is taken.
                    ctx.Response.Close();
                }
            }

            public void Dispose()
            {
                // Requests after this fail to connect, which the about-dialog test relies on.
                listener.Close();
            }
        }
    }
}
