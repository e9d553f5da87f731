using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Word COM add-in: loads the settings in the background, serves the ribbon and keeps itself up to date.
    /// UI work is always marshalled to the UI thread via Control.BeginInvoke.
    /// </summary>
    [ComVisible(true)]
    [Guid("8C2E5B71-4D09-4F3A-9B6E-D17A02C4E9F8")]
    [ProgId("CalsaTro.Connect")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Word's process does not probe the add-in's folder, so this handler resolves the
        /// CalsaTro.* assemblies from the folder holding this assembly. It is hooked in the static
        /// constructor so it is in place before any member touches those types.
        /// </summary>
        static Connect()
        {
            try
            {
                AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
                {
                    try
                    {
                        AssemblyName want = new AssemblyName(e.Name);
                        // Other names return null so the normal binding and other handlers stay in
                        // charge of them.
                        if (!want.Name.StartsWith("CalsaTro.", StringComparison.OrdinalIgnoreCase)) { return null; }
                        string path = Path.Combine(Path.GetDirectoryName(typeof(Connect).Assembly.Location), want.Name + ".dll");
                        if (!File.Exists(path)) { return null; }
                        // Returning a copy that is already loaded keeps a single instance of each
                        // type. A second load of the same file would give types that do not cast
                        // to each other. When no version is requested, any loaded copy with the
                        // same name matches.
                        Assembly already = System.Linq.Enumerable.FirstOrDefault(AppDomain.CurrentDomain.GetAssemblies(), a =>
                        {
                            try
                            {
                                // GetName can throw for some loaded assemblies; treating that as
                                // "no match" keeps one odd assembly from ending the search.
                                AssemblyName n = a.GetName();
                                return n.Name == want.Name && (want.Version == null || n.Version == want.Version);
                            }
                            catch { return false; }
                        });
                        if (already != null) { return already; }

                        // Nếu yêu cầu phiên bản cụ thể thì kiểm tra; KHÔNG ném lỗi nữa — dùng dll tại chỗ với cảnh báo log.
                        if (want.Version != null && AssemblyName.GetAssemblyName(path).Version != want.Version)
                        {
                            Health.Log(string.Format("Cảnh báo: {0} {1} không có, dùng tệp đang cài ({2}).", want.Name, want.Version, AssemblyName.GetAssemblyName(path).Version));
                        }
                        return Assembly.LoadFrom(path);
                    }
                    catch { return null; }
                };
            }
            catch { }
        }

        // Application as late-bound object.
        private dynamic app;
        private object appObject;

        private dynamic ribbon;        // IRibbonUI (CustomUI ribbon), handed to us OnLoad
        private SettingsStore store;
        private SpellChecker checker;
        private bool started;
        private Task<Settings> settingsLoad;
        private Settings settingsValue;

        // Hidden control used to marshal work onto the UI thread.
        private Control ui;
        private bool offering;            // the "update ready" prompt is open, so don't pop many prompts
        private string previousVersion;   // the version that ran the last time Word was started

        // CustomUI "alias" ids that may still be referenced by Ribbon.xml from older editions. Kept resolvable so
        // Word never fails with a somewhat mysterious COM-backed ribbon problem after an update.
        private static readonly Dictionary<string, string> Aliases =
            new Dictionary<string, string>
            {
                { "btnTableStd", "btnTables" }, { "btnPageNum2", "btnPageNum" },
                { "btnSpell2", "btnSpell" }, { "btnPlaceDate2", "btnPlaceDate" }
            };

        private const string MenuNs = "<menu xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\">";

        /// <summary>
        /// Blocks the caller until the background load finishes. GetResult does not throw here
        /// because the load lambda in Start catches everything and falls back to defaults. The
        /// first value obtained is cached and kept from then on.
        /// </summary>
        private Settings settings
        {
            get
            {
                Settings s = settingsValue;
                if (s == null)
                {
                    Settings loaded = settingsLoad == null ? Settings.CreateDefault() : settingsLoad.GetAwaiter().GetResult();
                    this.settingsValue = loaded;
                    s = loaded;
                }
                return s;
            }
            set { settingsValue = value; }
        }

        /// <summary>
        /// General-purpose spell checker that merges dictionaries with the add-in's user-word dictionary.
        /// </summary>
        private SpellChecker Checker
        {
            get
            {
                // Built once and cached. If reading the user words fails, the checker is still
                // returned without them; this includes the case where store could not be created
                // at all.
                if (checker != null) { return checker; }
                SpellChecker c = new SpellChecker();
                try
                {
                    foreach (string w in store.LoadUserWords())
                    {
                        c.AddUserWord(w);
                    }
                }
                catch (Exception ex)
                {
                    Health.Log("Đọc từ điển riêng lỗi: " + ex.Message);
                }
                return checker = c;
            }
        }

        // IDTExtensibility2 -----------------------------------------------------------------------------

        public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            app = Application;
            appObject = Application;

            // Expose this object through the add-in's `Object` property.
            try
            {
                // Setting the add-in's Object property late-bound lets other code reach this
                // instance through the COM add-in entry. A failure only loses that access.
                AddInInst.GetType().InvokeMember("Object", BindingFlags.SetProperty, null, AddInInst, new object[] { this });
            }
            catch { }

            try
            {
                Start(ConnectMode);
            }
            catch (Exception ex)
            {
                // Whatever happens we don't disable the add-in ourselves.
                try { Health.Log("Lỗi khi nạp add-in (Word vẫn giữ add-in bật): " + ex); } catch { }
            }
        }

        private void Start(ext_ConnectMode ConnectMode)
        {
            Stopwatch timer = Stopwatch.StartNew();
            // Every connection clears the "user disabled" flag; OnDisconnection sets it again only
            // when the user closes the add-in.
            Health.SetUserDisabled(false);
            // A null folder uses the default location, with a temp-folder fallback. If both fail,
            // store stays null and the load below returns defaults.
            try { store = new SettingsStore(null); }
            catch (Exception ex) { Health.Log("Không tạo được thư mục dữ liệu: " + ex.Message); try { store = new SettingsStore(Path.Combine(Path.GetTempPath(), "CalsaTro")); } catch (Exception ex2) { Health.Log("Thư mục tạm cũng lỗi: " + ex2.Message); } }
            // Copied to a local so the task sees the store as it is at this moment.
            SettingsStore st = store;
            // Migration runs before Load so migrated data is what gets read. Either failure ends
            // in defaults, so this task never faults.
            settingsLoad = Task.Run(() => { try { Legacy.MigrateUserData(); } catch (Exception ex) { Health.Log("Chuyển dữ liệu cũ lỗi: " + ex.Message); } try { return st == null ? Settings.CreateDefault() : st.Load(); } catch (Exception ex) { Health.Log("Đọc cài đặt lỗi: " + ex.Message); return Settings.CreateDefault(); } });
            try { System.Windows.Forms.Application.EnableVisualStyles(); } catch { }
            Health.Log(string.Format("Nạp add-in {0} vào Word {1} ({2}-bit), chế độ {3}, {4} ms", AutoUpdate.Current.ToString(3), SafeWordVersion(), Environment.Is64BitProcess ? "64" : "32", ConnectMode, timer.ElapsedMilliseconds));

            // When loaded after Word has started, Word does not call OnStartupComplete, so it is
            // called here. The started flag keeps it from running twice.
            if (ConnectMode == ext_ConnectMode.ext_cm_AfterStartup)
            {
                Array noOp = null;
                OnStartupComplete(ref noOp);
            }
        }

        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            try
            {
                Health.Log("Gỡ add-in khỏi Word: " + RemoveMode);
                if (RemoveMode == ext_DisconnectMode.ext_dm_UserClosed)
                {
                    // The user turned the add-in off: remember that.
                    Health.SetUserDisabled(true);
                }
                app = null;
                ribbon = null;
                GC.Collect();
            }
            catch { }
        }

        public void OnAddInsUpdate(ref Array custom) { }

        public void OnStartupComplete(ref Array custom)
        {
            if (started)
            {
                return;
            }
            started = true;
            try
            {
                string ver = SafeWordVersion();
                // The version is read here, on Word's thread, so the background task never touches
                // the Word object.
                Task.Run(() => Health.KeepEnabled(ver));

                // The control is created on this thread and its handle is forced. BeginInvoke
                // needs a handle, and this makes queued work run on this thread.
                ui = new Control();
                ui.CreateControl();
                IntPtr dummy = ui.Handle;

                // Delete the *.old files left behind next to the add-in.
                foreach (string old in Directory.GetFiles(Path.GetDirectoryName(typeof(Connect).Assembly.Location), "*.old"))
                {
                    // Files still locked are skipped and retried on a later start.
                    try { File.Delete(old); } catch { }
                }

                // Everything else waits for the settings and then runs on the UI thread.
                settingsLoad.ContinueWith(_ => OnUi(AfterSettingsLoaded));
            }
            catch (Exception ex)
            {
                Health.Log("Khởi động lỗi: " + ex);
            }
        }

        /// <summary>Runs once the settings are loaded: remembers the version, starts the update work and the first-run notice.</summary>
        private void AfterSettingsLoaded()
        {
            try
            {
                string current = AutoUpdate.Current.ToString(3);
                // A version must already have been recorded, so a fresh install is not announced.
                // For example, last "1.3.2" and current "1.4.0" gives true; no last version gives
                // false.
                bool justUpdated = !string.IsNullOrEmpty(settings.LastRunVersion) && settings.LastRunVersion != current;
                previousVersion = settings.LastRunVersion;
                if (settings.LastRunVersion != current)
                {
                    settings.LastRunVersion = current;
                    SaveSettings();
                }
                // After an update this work runs even when auto-update is off, so the "updated"
                // notice is still shown. StartupUpdateWork returns before fetching when
                // auto-update is disabled.
                if (justUpdated || !settings.DisableAutoUpdate)
                {
                    Task.Run(() => StartupUpdateWork(justUpdated));
                }
                if (!settings.FirstRunShown)
                {
                    Task.Delay(TimeSpan.FromSeconds(3)).ContinueWith(_ => OnUi(ShowFirstRunIfNeeded));
                }
            }
            catch (Exception ex)
            {
                Health.Log("Khởi động lỗi: " + ex);
            }
        }

        private bool WordVisible()
        {
            try
            {
                // A hidden Word, or any COM failure, counts as not visible; callers use this to
                // skip dialogs.
                return (bool)app.Visible;
            }
            catch { return false; }
        }

        private void OnUi(Action action)
        {
            try
            {
                // Before the control exists, or after its handle is gone, the action is dropped
                // without running.
                if (ui != null && ui.IsHandleCreated)
                {
                    ui.BeginInvoke(action);
                }
            }
            catch { }
        }

        /// <summary>After startup: announce a finished update, then fetch, download and offer a newer version.</summary>
        private async Task StartupUpdateWork(bool justUpdated)
        {
            // The wait is 4 s right after an update so the notice comes quickly, and 20 s
            // otherwise to stay out of Word's startup.
            try { await Task.Delay(TimeSpan.FromSeconds(justUpdated ? 4 : 20)).ConfigureAwait(false);
            Legacy.CleanUp(Path.GetDirectoryName(typeof(Connect).Assembly.Location));

            // Announce that an update had gone successfully, after one of the previous editions.
            if (justUpdated) { OnUi(() => { if (WordVisible()) { Ui.Info(Owner(), "CALSATRO đã được cập nhật lên phiên bản " + AutoUpdate.Current.ToString(3) + "." + UpdateNews()); } }); }

            if (settings.DisableAutoUpdate)
            {
                return;
            }
            UpdateManifest m = await AutoUpdate.FetchManifestAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
            // The manifest must be newer than both the running build and the build already
            // installed on disk. An installed update that waits for a Word restart is therefore
            // not offered again.
            if (!m.IsNewerThan(AutoUpdate.Current) || !m.IsNewerThan(AutoUpdate.InstalledOnDisk))
            {
                return;
            }
            // Download first so a later install can be one click from the "Update now" button.
            string folder = await AutoUpdate.DownloadAsync(m, null, System.Threading.CancellationToken.None).ConfigureAwait(false);
            OnUi(() => { if (WordVisible()) { OfferUpdate(m, folder, Owner()); } });
        } catch (Exception e) { Trace.WriteLine("CALSATRO update check: " + e.Message); AutoUpdate.Log("Tự kiểm tra cập nhật lỗi: " + e.Message); } }

        /// <summary>The "Check for updates" button: fetch, download, dialog if there is one.</summary>
        private void CheckForUpdates(IWin32Window owner)
        {
            UpdateManifest m = ProgressForm<UpdateManifest>.Run(owner, "Cập nhật", (p, ct) => { p.Report("Đang kiểm tra phiên bản mới tại phanmem.example..."); return AutoUpdate.FetchManifestAsync(ct); });
            string myVer = AutoUpdate.Current.ToString(3);
            if (!m.IsNewerThan(AutoUpdate.Current))
            {
                Ui.Info(owner, "Bạn đang dùng phiên bản mới nhất (" + myVer + ").");
                return;
            }
            if (!m.IsNewerThan(AutoUpdate.InstalledOnDisk))
            {
                Ui.Info(owner, "Phiên bản " + AutoUpdate.InstalledOnDisk.ToString(3) + " đã được cài. Hãy lưu văn bản, đóng rồi mở lại Word để dùng bản mới.");
                return;
            }
            string folder = ProgressForm<string>.Run(owner, "Cập nhật", (p, ct) => AutoUpdate.DownloadAsync(m, p, ct));
            OfferUpdate(m, folder, owner);
        }

        /// <summary>Dialog offering the downloaded update; installs it when the user picks "now".</summary>
        private void OfferUpdate(UpdateManifest m, string folder, IWin32Window owner)
        {
            // Only one prompt is open at a time. The on-disk check is repeated because an install
            // may have finished between the download and this prompt.
            if (offering || !m.IsNewerThan(AutoUpdate.InstalledOnDisk))
            {
                return;
            }
            offering = true;
            try
            {
                using (UpdateReadyForm d = new UpdateReadyForm(m))
                {
                    d.ShowDialog(owner);
                    if (d.Result != UpdateReadyForm.Choice.Now)
                    {
                        AutoUpdate.Log("Người dùng để sau bản " + m.VersionText + ".");
                        return;
                    }
                }

                ProgressForm<bool>.Run(owner, "Cập nhật phần mềm", "Đang cài phiên bản " + m.VersionText + "...", async (p, ct) =>
                {
                    await AutoUpdate.InstallNowAsync(m, folder, p).ConfigureAwait(false);
                    return true;
                }, false);

                Ui.Info(owner, "Đã cài xong CALSATRO " + m.VersionText + ".\r\n\r\nBạn cứ làm việc tiếp bình thường. Bản mới có hiệu lực từ lần mở Word sau: khi tiện, lưu văn bản rồi đóng và mở lại Word.");
            }
            catch (Exception e)
            {
                AutoUpdate.Log("Cập nhật lỗi: " + e);
                Ui.Error(owner, "Không cập nhật được: " + e.Message + "\r\n\r\nCó thể tải bộ cài mới tại phanmem.example và cài lại (dữ liệu của bạn được giữ nguyên). Nhật ký: " + AutoUpdate.LogPath);
            }
            finally
            {
                // Reset in finally so that a failed install still allows later offers.
                offering = false;
            }
        }

        public void OnBeginShutdown(ref Array custom) { }

        // IRibbonExtensibility --------------------------------------------------------------------------

        public string GetCustomUI(string RibbonID)
        {
            try
            {
                string xml;
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("CalsaTro.Ribbon.xml"))
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                {
                    xml = r.ReadToEnd();
                }

                // Word 2007 only understands the 2006 customUI schema and gets no context menus.
                if ((SafeWordVersion() ?? "").StartsWith("12."))
                {
                    xml = xml.Replace("http://schemas.microsoft.com/office/2009/07/customui", "http://schemas.microsoft.com/office/2006/01/customui")
                             .Replace("<!--CONTEXT-MENUS-->", "");
                }
                else
                {
                    // The placeholder in Ribbon.xml is where the context menus are inserted.
                    xml = xml.Replace("<!--CONTEXT-MENUS-->", ContextMenusXml());
                }

                Health.Log("Word lấy giao diện ribbon (" + RibbonID + ")");
                return xml;
            }
            catch (Exception ex)
            {
                Health.Log("Lỗi tạo ribbon: " + ex);
                // Returning null leaves Word without this ribbon rather than letting the exception
                // reach Word.
                return null;
            }
        }

        /// <summary>Word hands over the ribbon once it is shown.</summary>
        public void OnRibbonLoad(object ribbonUI)
        {
            ribbon = ribbonUI;
            Health.Log("Ribbon CALSATRO đã hiện");
        }

        /// <summary>Plain-text status line: version, ribbon state, Word version and bitness.</summary>
        public string HealthReport()
        {
            return "Phiên bản " + AutoUpdate.Current.ToString(3) + "; ribbon " + ((ribbon != null) ? "đã hiện" : "chưa hiện") + "; Word " + SafeWordVersion() + " " + (Environment.Is64BitProcess ? "64" : "32") + "-bit";
        }

        private string SafeWordVersion()
        {
            try
            {
                return appObject == null ? null : appObject.GetType().InvokeMember("Version", BindingFlags.GetProperty, null, appObject, null) as string;
            }
            catch { return null; }
        }

        /// <summary>Changes that need a mention in the post-update notice (the rename, the news in 1.4 and 1.3).</summary>
        private string UpdateNews()
        {
            string s = "";
            // The notices add up: a user coming from "1.0.x" gets all three, and one coming from
            // "1.2.5" gets the 1.4 and 1.3 notices. A missing or unparsable previous version gets
            // none from the version checks.
            if (previousVersion != null && previousVersion.StartsWith("1.0."))
            {
                s += "\r\n\r\nPhần mềm đổi tên thành CALSATRO (dữ liệu cơ quan, người ký, mẫu của bạn được giữ nguyên). Mới: Mục lục tự động, hộp \"Đang thực hiện...\" khi xử lý.";
            }
            Version pv14;
            if (Version.TryParse(previousVersion ?? "", out pv14) && pv14 < new Version(1, 4, 0))
            {
                s += "\r\n\r\nMới: giao diện các hộp thoại gọn và dễ nhìn hơn; CALSATRO tự bật lại khi Word tự tắt add-in (bỏ tick trong COM Add-ins).";
            }
            Version pv;
            if (Version.TryParse(previousVersion ?? "", out pv) && pv < new Version(1, 3, 0))
            {
                s += "\r\n\r\nMới: nút \"Tạo văn bản\" (cạnh Nhận diện lại): chọn Hành chính hoặc Đảng, chọn loại văn bản, điền khung là có trang văn bản đủ thể thức. Nhóm \"Định dạng\" (định dạng nhanh, gạch đầu dòng, đường kẻ, kiểu chữ, bảng), menu chuột phải CALSATRO, chuyển mã VNI. Văn bản Đảng theo Hướng dẫn 05-HD/VPTW (2026).";
            }
            return s;
        }

        // ribbonUI Callbacks ----------------------------------------------------------------------------

        public int GetPackIndex(object control)
        {
            // Only "HD36" maps to index 1; any other id shows index 0.
            return (settings != null && settings.RulePackId == "HD36") ? 1 : 0;
        }

        public void OnPackChanged(object control, string selectedId, int selectedIndex)
        {
            settings.RulePackId = selectedId;
            SaveSettings();
        }

        public int GetLayoutIndex(object control)
        {
            return (settings != null && settings.TwoSided) ? 1 : 0;
        }

        public void OnLayoutChanged(object control, string selectedId, int selectedIndex)
        {
            // Any id other than "twoSide" means one-sided.
            settings.TwoSided = (selectedId == "twoSide");
            SaveSettings();
            // If a document is open, apply the page setup to it now.
            Guard(owner =>
            {
                // Page setup is applied only when at least one document is open.
                if ((int)app.Documents.Count > 0) { new WordOps(app, settings).ApplyPageSetupNow(); }
            });
        }

        public object GetImage(object control)
        {
            string id = "";
            // The control id picks the icon.
            try { dynamic c = control; id = (string)c.Id; } catch { }
            try { return Brand.RibbonImage(id); }
            catch (Exception ex) { Health.Log("Lỗi vẽ icon " + id + ": " + ex.Message); return null; }
        }

        /// <summary>Single callback for all buttons: drops any prefix up to "__" and maps old ids to current ones.</summary>
        public void OnAction(object control)
        {
            string id;
            try { dynamic c = control; id = (string)c.Id; } catch { return; }

            // Only the text after the first "__" is kept. For example, "ctx__btnSpell2" becomes
            // "btnSpell2" and then maps to "btnSpell". Ids without "__" pass through unchanged.
            int idx = id.IndexOf("__", StringComparison.Ordinal);
            if (idx >= 0)
            {
                id = id.Substring(idx + 2);
            }
            string alias;
            // Aliases are applied once after the prefix is stripped; an alias target is not looked
            // up again.
            if (Aliases.TryGetValue(id, out alias))
            {
                id = alias;
            }

            // Run the command with error handling.
            Guard(owner => Run(id, owner));
        }
    }
}
