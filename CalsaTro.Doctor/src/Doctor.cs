/*
 * Diagnoses and optionally repairs the reasons Word does not load the CALSATRO COM add-in. It
 * reads and writes the registry, inspects files and processes, and drives running or newly started
 * Word instances through late-bound COM calls. A Doctor is built with the install folder and a fix
 * flag. RunAll or RunQuick then call the check methods in a fixed order; each appends Finding
 * entries and, when fix is true, writes the repair it reports. CheckWord must run first because
 * later checks read the WordPath, WordMajor and Word64 fields it fills. CheckRunningWord fills
 * HiddenWordIds and WordVisibleRunning, which ConnectRunningIfNeeded and EndHiddenWord use
 * afterwards, while ExitCode and Report summarise the collected findings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace CalsaTro.Addin
{
    /// <summary>Kiểm tra, giải thích và sửa lỗi add-in CALSATRO cho Word.</summary>
    internal sealed class Doctor
    {
        /// <summary>
        /// Register writes this class GUID and Registered compares against it. It is paired with
        /// ProgId, which is also the value or key name matched under Word's Addins, Resiliency,
        /// DoNotDisable and policy lists, so changing either constant stops the installed add-in
        /// from being recognised by these checks.
        /// </summary>
        public const string Clsid = "{8C2E5B71-4D09-4F3A-9B6E-D17A02C4E9F8}";
        public const string ProgId = "CalsaTro.Connect";
        /// <summary>
        /// Stored as the Class value under InprocServer32, next to the Assembly and CodeBase values
        /// that CheckCom builds from the add-in file.
        /// </summary>
        private const string ClassName = "CalsaTro.Addin.Connect";
        /// <summary>
        /// Subkey name under the CLSID's Implemented Categories; Registered requires this key to
        /// exist and Register creates it empty.
        /// </summary>
        private const string CategoryNet = "{62C8FE65-4EBB-45e7-B440-6E39B2CDBF29}";
        /// <summary>
        /// ProgIds whose leftover Addins and Classes keys CheckOldNames reports and, with fix,
        /// deletes from HKCU.
        /// </summary>
        private static readonly string[] OldProgIds = { "VCalsaTro.Connect" };
        /// <summary>
        /// Office registry version folders scanned by CheckDisabledItems and CheckPolicies;
        /// OfficeVersions appends the detected Word major version when it is not already listed.
        /// </summary>
        private static readonly string[] Versions = { "12.0", "14.0", "15.0", "16.0" };

        /// <summary>
        /// Install folder with trailing backslashes removed, so Path.Combine and the CodeBase URL
        /// built from Dll get no doubled separator.
        /// </summary>
        private readonly string dir;
        /// <summary>
        /// When true, each check that finds a problem writes the repair and reports Level.Fixed
        /// instead of Error or Warning.
        /// </summary>
        private readonly bool fix;

        /// <summary>
        /// Appended to in call order by every check and by the connect and verify methods; Report
        /// prints them in that order and ExitCode scans them.
        /// </summary>
        public readonly List<Finding> Findings = new List<Finding>();
        /// <summary>
        /// Null when FindWord finds no existing Winword.exe; CheckCom, CheckMachineCom and
        /// CheckActivation treat null as "bitness unknown".
        /// </summary>
        public string WordPath;
        /// <summary>
        /// Zero until CheckWord succeeds; OfficeVersions and CheckDoNotDisable then add nothing
        /// beyond their fixed version lists.
        /// </summary>
        public int WordMajor;
        public bool Word64;
        public readonly List<int> HiddenWordIds = new List<int>();
        public bool WordVisibleRunning;
        /// <summary>
        /// Set by ConnectAll only when a windowless Word runs an add-in older than the installed
        /// file; ExitCode maps it to 3.
        /// </summary>
        public bool HiddenRunsOld;

        public Doctor(string installDir, bool fix)
        {
            // installDir must not be null, since TrimEnd is called on it directly.
            this.dir = installDir.TrimEnd('\\');
            this.fix = fix;
        }

        /// <summary>
        /// Path of the add-in assembly, used as the existence test, as the source of the assembly
        /// name and version, and as the CodeBase target.
        /// </summary>
        private string Dll { get { return Path.Combine(dir, "CalsaTro.Addin.dll"); } }

        private void Add(Level level, string title, string detail = null)
        {
            // Findings keep insertion order, which is the order Report prints.
            Findings.Add(new Finding { Level = level, Title = title, Detail = detail });
        }

        public int ExitCode
        {
            // Priority is Error first, then an old add-in in hidden Word, then Warning: any Error
            // gives 2 even when HiddenRunsOld is set; one Warning plus HiddenRunsOld gives 3; a
            // Warning alone gives 1. Ok, Info and Fixed findings never raise the code above 0.
            get { return Findings.Any(f => f.Level == Level.Error) ? 2 : HiddenRunsOld ? 3 : Findings.Any(f => f.Level == Level.Warning) ? 1 : 0; }
        }

        public void RunAll()
        {
            // CheckWord is first because the checks after it read WordPath, WordMajor and Word64;
            // CheckRunningWord is last so the process lists reflect the state after any registry
            // repairs.
            foreach (var step in new Action[]
            {
                CheckWord, CheckDotNet, CheckFiles, CheckCom, CheckAddinKey,
                CheckOldNames, CheckDisabledItems, CheckDoNotDisable, CheckPolicies, CheckActivation,
                CheckRunningWord
            })
            {
                // One failing check becomes a Warning naming its method, and the loop goes on with
                // the remaining checks.
                try { step(); }
                catch (Exception ex) { Add(Level.Warning, "Không kiểm tra được một mục: " + step.Method.Name, ex.Message); }
            }
        }

        // ---------- môi trường ----------

        private void CheckWord()
        {
            // FindWord returns null when no App Paths entry points to an existing file; the method
            // then reports an Error and leaves WordMajor and Word64 at their defaults.
            WordPath = FindWord();
            if (WordPath == null)
            {
                Add(Level.Error, "Không tìm thấy Microsoft Word trên máy",
                    "CALSATRO là add-in cho Word 2007 trở lên. Hãy cài Microsoft Word.");
                return;
            }
            var versionInfo = FileVersionInfo.GetVersionInfo(WordPath);
            // The file's major version drives both the edition label and the minimum-version test
            // below.
            WordMajor = versionInfo.FileMajorPart;
            Word64 = IsPe64(WordPath);
            // Maps major versions to edition names: 16 and above share one label, while unlisted
            // values such as 13 or 11 are shown as the bare number.
            string edition = WordMajor >= 16 ? "2016 / 2019 / 2021 / Microsoft 365"
                       : WordMajor == 15 ? "2013"
                       : WordMajor == 14 ? "2010"
                       : WordMajor == 12 ? "2007"
                       : WordMajor.ToString();
            // An install path containing a \root\ segment is labelled Click-to-Run; the test is
            // case-insensitive.
            bool clickToRun = WordPath.IndexOf(@"\root\", StringComparison.OrdinalIgnoreCase) >= 0;
            // The same finding is Ok for major 12 or later and Error below that, e.g. major 11
            // gives an Error titled with the bare number 11.
            Add(WordMajor >= 12 ? Level.Ok : Level.Error,
                "Microsoft Word " + edition + ", bản " + (Word64 ? "64" : "32") + "-bit" + (clickToRun ? ", Click-to-Run" : "") + " (" + versionInfo.FileVersion + ")",
                WordPath);
        }

        /// <summary>Đường dẫn Winword.exe lấy từ khóa App Paths (HKLM rồi HKCU, 64-bit rồi 32-bit).</summary>
        private static string FindWord()
        {
            // Search order is HKLM 64-bit, HKLM 32-bit, HKCU 64-bit, HKCU 32-bit; the first entry
            // whose file exists wins, and a registry error in one view just moves on to the next.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                try
                {
                    using (var root = RegistryKey.OpenBaseKey(hive, view))
                    using (var k = root.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Winword.exe"))
                    {
                        // The key's default value holds the path; surrounding quotes are trimmed
                        // before File.Exists, which would otherwise fail on a quoted path.
                        string p = (k == null ? null : k.GetValue("") as string);
                        if (!string.IsNullOrEmpty(p)) p = p.Trim('"');
                        if (!string.IsNullOrEmpty(p) && File.Exists(p)) return p;
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>PE32+ (64-bit) hay PE32 (32-bit): đọc từ trường Machine của tiêu đề.</summary>
        private static bool IsPe64(string path)
        {
            // Reads the PE header of the executable: the DOS header stores the PE header offset at
            // 0x3C, and the Machine field follows the four-byte PE signature. 0x8664 is the x64
            // machine type; any other value is reported as 32-bit.
            using (var fs = File.OpenRead(path))
            using (var br = new BinaryReader(fs))
            {
                fs.Seek(0x3C, SeekOrigin.Begin);
                int peOffset = br.ReadInt32();
                fs.Seek(peOffset + 4, SeekOrigin.Begin);
                ushort machine = br.ReadUInt16();
                return machine == 0x8664;
            }
        }

        private void CheckDotNet()
        {
            // Stays 0 when the key or the Release value is missing or not a DWORD, which lands in
            // the Error branch below.
            int release = 0;
            // The 64-bit view is opened explicitly so a 32-bit process reads the same key as a
            // 64-bit one.
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var k = root.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                object r = k == null ? null : k.GetValue("Release");
                if (r is int) release = (int)r;
            }
            // Three bands of the Release number: 528040 or more is reported as 4.8 or later,
            // 378389 up to 528039 as an older 4.x (Warning), and anything lower, including a
            // missing value, as no .NET 4 (Error).
            if (release >= 528040)
                Add(Level.Ok, ".NET Framework 4.8 trở lên", null);
            else if (release >= 378389)
                Add(Level.Warning, ".NET Framework 4 đã có nhưng cũ hơn 4.8",
                    "Nên cài .NET Framework 4.8 (miễn phí, từ Microsoft) để CALSATRO chạy ổn định.");
            else
                Add(Level.Error, "Máy chưa có .NET Framework 4",
                    "CALSATRO cần .NET Framework 4.8. Tải tại https://dotnet.microsoft.com/download/dotnet-framework/net48 rồi cài, sau đó mở lại Word.");
        }

        private void CheckFiles()
        {
            // Stops at the first missing file and returns, so the version line and the
            // download-mark scan only run when both assemblies exist.
            foreach (string f in new[] { "CalsaTro.Addin.dll", "CalsaTro.Core.dll" })
            {
                if (!File.Exists(Path.Combine(dir, f)))
                {
                    Add(Level.Error, "Thiếu tệp " + f, "Hãy cài lại CALSATRO từ bộ cài.");
                    return;
                }
            }
            // GetAssemblyName reads the assembly's metadata; a file that is not a valid assembly
            // throws here, and RunAll turns that into a Warning.
            var asm = AssemblyName.GetAssemblyName(Dll);
            // ToString(3) shows major.minor.build, e.g. 2.3.1.
            Add(Level.Ok, "Tệp add-in CALSATRO " + asm.Version.ToString(3), dir);

            // Tệp tải về bị Windows gắn Mark of the Web: Word bỏ qua add-in .NET.
            int marked = 0;
            // Only .dll and .exe files directly in the install folder are scanned; subfolders are
            // not.
            foreach (string f in Directory.GetFiles(dir, "*.dll").Concat(Directory.GetFiles(dir, "*.exe")))
            {
                // The Zone.Identifier alternate data stream carries the download mark.
                // GetFileAttributes returns INVALID_FILE_ATTRIBUTES when the stream is absent.
                if (GetFileAttributes(f + ":Zone.Identifier") != INVALID_FILE_ATTRIBUTES) { marked++; if (fix) DeleteFile(f + ":Zone.Identifier"); }
            }
            // With fix the marks were removed in the loop above, so one finding covers every
            // marked file, reported as Fixed with its count.
            if (marked > 0)
                Add(fix ? Level.Fixed : Level.Error,
                    marked + " tệp mang dấu \"tải từ Internet\" nên Word không nạp được",
                    fix ? "Đã gỡ dấu." : "Bấm Sửa lỗi để gỡ dấu.");
        }

        // ---------- đăng ký COM ----------
        // Word tìm add-in qua ProgId CalsaTro.Connect (HKCU\Software\Classes\CalsaTro.Connect) rồi
        // CLSID (HKCU\Software\Classes\CLSID\{...}). Máy 64-bit: Word 64-bit đọc
        // registry 64-bit, Word 32-bit đọc phần chuyển hướng Wow6432Node.

        private IEnumerable<RegistryView> Views
        {
            get
            {
                // On a 32-bit OS there is one registry view, so each per-view check runs once with
                // RegistryView.Default instead of twice.
                return Environment.Is64BitOperatingSystem
                    ? new[] { RegistryView.Registry64, RegistryView.Registry32 }
                    : new[] { RegistryView.Default };
            }
        }

        /// <summary>
        /// Relative to a hive root, so the same path is used under HKCU by CheckCom and under HKLM
        /// by CheckMachineCom.
        /// </summary>
        private const string InprocKey = @"Software\Classes\CLSID\" + Clsid + @"\InprocServer32";

        private void CheckCom()
        {
            if (!File.Exists(Dll)) return;
            // The full name includes the assembly version, so after an upgrade the stored Assembly
            // value no longer matches and Registered fails until Register rewrites it.
            string asm = AssemblyName.GetAssemblyName(Dll).FullName;
            string codeBase = "file:///" + Dll.Replace('\\', '/');
            // The empty key stands for the InprocServer32 default value. Registered compares every
            // entry here and Register writes every entry, so adding an entry changes both the
            // check and the repair.
            var expected = new Dictionary<string, string>
            {
                { "", "mscoree.dll" },
                { "ThreadingModel", "Both" },
                { "Class", ClassName },
                { "Assembly", asm },
                { "RuntimeVersion", "v4.0.30319" },
                { "CodeBase", codeBase }
            };
            // Each registry view is judged and repaired on its own; on a 64-bit OS that yields one
            // finding for the 64-bit view and one for the 32-bit view.
            foreach (var view in Views)
            {
                string arch = view == RegistryView.Registry32 ? "32-bit"
                            : view == RegistryView.Registry64 ? "64-bit" : "";
                bool ok;
                List<string> stale;
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, view))
                {
                    // Stale entries are collected before any repair, so the finding lists what was
                    // found, not what remains.
                    stale = StaleVersions(root, codeBase);
                    // A view counts as good only when every expected value matches and no version
                    // subkey points elsewhere.
                    ok = Registered(root, expected) && stale.Count == 0;
                    // Register deletes every subkey under InprocServer32 before writing, which
                    // also removes the stale version entries found above.
                    if (!ok && fix) Register(root, expected);
                }
                // A bad view only counts as an Error when Word's bitness is unknown, the OS has
                // one view, or the view matches Word. For example, 32-bit Word on 64-bit Windows
                // makes a bad 32-bit view an Error and a bad 64-bit view a Warning.
                bool wordArchMatters = WordPath == null || view == RegistryView.Default
                                       || (view == RegistryView.Registry64) == Word64;
                Level badLevel = fix ? Level.Fixed : wordArchMatters ? Level.Error : Level.Warning;
                if (ok)
                    Add(Level.Ok, "Đăng ký COM " + arch + " cho Word đúng", null);
                else if (stale.Count > 0)
                    Add(badLevel,
                        "Đăng ký COM " + arch + " còn mục của bản cũ trỏ tới tệp không còn dùng",
                        fix ? "Đã xóa mục cũ và ghi lại đăng ký."
                            : string.Join("\n", stale) + "\n.NET đọc mục này thay cho đăng ký đúng nên Word báo lỗi 80070002 và tắt add-in. Bấm Sửa lỗi.");
                else
                    Add(badLevel,
                        "Đăng ký COM " + arch + " thiếu hoặc sai",
                        fix ? "Đã ghi lại." : "Word " + (Word64 ? "64" : "32") + "-bit cần mục này để nạp CALSATRO.");
            }
            // The machine-wide HKLM registration is judged after the per-user views, reusing the
            // same expected values.
            CheckMachineCom(expected, codeBase);
        }

        /// <summary>
        /// Five conditions, all compared case-insensitively: the CLSID default value is the ProgId,
        /// its ProgId subkey matches, the ProgId's CLSID subkey points back, every InprocServer32
        /// value matches, and the category key exists. The first failure returns false.
        /// </summary>
        private static bool Registered(RegistryKey root, Dictionary<string, string> expected)
        {
            if (!Same(root, @"Software\Classes\CLSID\" + Clsid, "", ProgId)) return false;
            if (!Same(root, @"Software\Classes\CLSID\" + Clsid + @"\ProgId", "", ProgId)) return false;
            if (!Same(root, @"Software\Classes\" + ProgId + @"\CLSID", "", Clsid)) return false;
            foreach (var kv in expected)
                if (!Same(root, InprocKey, kv.Key, kv.Value)) return false;
            using (var k = root.OpenSubKey(@"Software\Classes\CLSID\" + Clsid + @"\Implemented Categories\" + CategoryNet))
                return k != null;
        }

        /// <summary>
        /// CreateSubKey opens or creates each key for writing. An exception, such as missing write
        /// rights under HKLM, propagates to the caller, which for HKLM turns it into an Error
        /// finding.
        /// </summary>
        private static void Register(RegistryKey root, Dictionary<string, string> expected)
        {
            using (var k = root.CreateSubKey(@"Software\Classes\CLSID\" + Clsid)) k.SetValue("", ProgId);
            using (var k = root.CreateSubKey(InprocKey))
            {
                // Clearing version subkeys before writing the values ensures the default
                // InprocServer32 values are the ones used after repair.
                foreach (string s in k.GetSubKeyNames()) k.DeleteSubKeyTree(s);
                foreach (var kv in expected) k.SetValue(kv.Key, kv.Value);
            }
            using (var k = root.CreateSubKey(@"Software\Classes\CLSID\" + Clsid + @"\ProgId")) k.SetValue("", ProgId);
            // Only the key's existence matters to Registered, so the handle is disposed at once
            // without writing a value.
            root.CreateSubKey(@"Software\Classes\CLSID\" + Clsid + @"\Implemented Categories\" + CategoryNet).Dispose();
            using (var k = root.CreateSubKey(@"Software\Classes\" + ProgId)) k.SetValue("", ProgId);
            using (var k = root.CreateSubKey(@"Software\Classes\" + ProgId + @"\CLSID")) k.SetValue("", Clsid);
        }

        /// <summary>Mục <c>InprocServer32\&lt;phiên bản&gt;</c> còn sót của bản cài trước: .NET dùng
        /// mục này thay cho phần mặc định, trỏ tới tệp không còn nên Word tắt add-in
        /// (0x80070002).</summary>
        private static List<string> StaleVersions(RegistryKey root, string codeBase)
        {
            // Any version subkey whose CodeBase differs from the current file, ignoring case, or
            // that has no CodeBase at all, is listed as "InprocServer32\name → value". An absent
            // InprocServer32 key yields an empty list.
            var stale = new List<string>();
            using (var k = root.OpenSubKey(InprocKey))
            {
                if (k == null) return stale;
                foreach (string name in k.GetSubKeyNames())
                    using (var sub = k.OpenSubKey(name))
                    {
                        string cb = sub == null ? null : sub.GetValue("CodeBase") as string;
                        if (!string.Equals(cb, codeBase, StringComparison.OrdinalIgnoreCase))
                            stale.Add("InprocServer32\\" + name + " → " + (cb ?? "(không có CodeBase)"));
                    }
            }
            return stale;
        }

        /// <summary>Đăng ký trong <c>HKLM\...\InprocServer32</c> theo số bit của Word: Windows chỉ
        /// dùng khi Word chạy với quyền quản trị (Run as administrator, mục «elevated COM»),
        /// lúc đó nó bỏ qua đăng ký trong hồ sơ người dùng.</summary>
        private void CheckMachineCom(Dictionary<string, string> expected, string codeBase)
        {
            // A non-null reason means Word is judged to run elevated and to rely on the HKLM
            // registration; null makes any HKLM problem informational only.
            string reason = WordElevatedReason();
            // Picks the HKLM view matching Word's bitness, e.g. 32-bit Word on a 64-bit OS reads
            // the 32-bit view; Default is used when Word was not found or the OS is 32-bit.
            RegistryView view = WordPath == null || !Environment.Is64BitOperatingSystem
                ? RegistryView.Default
                : Word64 ? RegistryView.Registry64 : RegistryView.Registry32;
            bool ok, present;
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var k = root.OpenSubKey(InprocKey))
            {
                present = k != null;
                // present only tests for the InprocServer32 key, while ok requires the full
                // registration with no stale version entries.
                ok = present && Registered(root, expected) && StaleVersions(root, codeBase).Count == 0;
            }
            // A correct HKLM registration is only mentioned when Word runs elevated; otherwise
            // nothing is added.
            if (ok)
            {
                if (reason != null)
                    Add(Level.Ok, "Đăng ký COM cho mọi người dùng (Word chạy quyền quản trị dùng mục này) đúng", null);
                return;
            }
            if (reason == null)
            {
                // Word không chạy quyền quản trị nên không dùng mục HKLM: chỉ báo để biết thêm.
                if (present)
                    Add(Level.Info,
                        "Có đăng ký COM cũ cho mọi người dùng (HKLM)",
                        "Chỉ dùng khi Word chạy với quyền quản trị; Word thường dùng đăng ký của người dùng ở trên.");
                return;
            }
            // Writing HKLM needs both the fix flag and an elevated process; without elevation the
            // Error tells the user how to run the tool as administrator.
            if (fix && IsElevated)
            {
                try
                {
                    using (var machineRoot = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view)) Register(machineRoot, expected);
                    Add(Level.Fixed,
                        reason + ": đã ghi đăng ký COM cho mọi người dùng",
                        "Word chạy với quyền quản trị bỏ qua đăng ký theo người dùng nên cần mục này.");
                }
                catch (Exception ex) { Add(Level.Error, reason + ": không ghi được đăng ký COM cho mọi người dùng", ex.Message); }
            }
            else
            {
                Add(Level.Error,
                    reason + ": Windows bỏ qua đăng ký CALSATRO theo người dùng",
                    IsElevated
                        ? "Bấm Sửa lỗi để ghi đăng ký cho mọi người dùng."
                        : "Mở menu Start, bấm chuột phải vào \"Kiểm tra và sửa lỗi CALSATRO\", chọn Run as administrator, rồi bấm Sửa lỗi. Hoặc bỏ chế độ Run as administrator của Word.");
            }
        }

        /// <summary>
        /// True when the current token is in the Administrators role; any failure while querying it
        /// counts as not elevated.
        /// </summary>
        private static bool IsElevated
        {
            get
            {
                try
                {
                    using (var id = WindowsIdentity.GetCurrent())
                        return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch { return false; }
            }
        }

        /// <summary>Lý do Word chạy quyền quản trị (UAC tắt hoặc đặt Run as administrator).
        /// Khi đó Windows chỉ đọc đăng ký COM trong HKLM, nhất là khai báo ProgId
        /// <c>CalsaTro.Connect</c> mà Word dùng để tìm add-in.</summary>
        private string WordElevatedReason()
        {
            // Two signals are checked in order: UAC switched off (EnableLUA = 0) while this tool
            // itself is elevated, then a compatibility layer for Word's path containing RUNASADMIN
            // in HKCU or HKLM. The first match returns its message; errors reading either key are
            // ignored.
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
                {
                    object lua = k == null ? null : k.GetValue("EnableLUA");
                    if (lua is int && (int)lua == 0 && IsElevated) return "Máy đang tắt UAC nên Word chạy với quyền quản trị";
                }
            }
            catch { }
            if (WordPath != null)
                foreach (var hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
                    try
                    {
                        using (var k = hive.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers"))
                        {
                            // The compatibility layer value is named by the full executable path,
                            // so WordPath is used as the value name.
                            string v = k == null ? null : k.GetValue(WordPath) as string;
                            if (v != null && v.IndexOf("RUNASADMIN", StringComparison.OrdinalIgnoreCase) >= 0)
                                return "Word được đặt chạy với quyền quản trị (Run as administrator)";
                        }
                    }
                    catch { }
            // Null when neither signal was found, including when WordPath is null.
            return null;
        }

        /// <summary>
        /// False when the key is missing, the value is missing or not a string, or the text differs
        /// apart from letter case, so upper- and lower-case GUIDs both pass.
        /// </summary>
        private static bool Same(RegistryKey root, string path, string name, string value)
        {
            using (var k = root.OpenSubKey(path))
                return k != null && string.Equals(k.GetValue(name) as string, value, StringComparison.OrdinalIgnoreCase);
        }

        // ---------- khóa add-in ----------

        private void CheckAddinKey()
        {
            // Only a DWORD LoadBehavior of exactly 3 passes; a string "3", another number or a
            // missing key all take the repair branch.
            using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\" + ProgId))
            {
                object loadBehavior = k == null ? null : k.GetValue("LoadBehavior");
                if (k != null && loadBehavior is int && (int)loadBehavior == 3)
                    Add(Level.Ok, "Word được đặt nạp CALSATRO khi khởi động (LoadBehavior = 3)", null);
                else
                {
                    // A missing key and a disabled value get different explanations; a missing
                    // value is shown as a placeholder.
                    string detail = k == null
                        ? "Chưa có trong danh sách add-in của Word."
                        : "LoadBehavior = " + (loadBehavior ?? "(trống)") + ": Word đã tắt CALSATRO (thường sau một lần lỗi hoặc khởi động chậm).";
                    if (fix)
                    {
                        // The repair recreates the HKCU Addins key with LoadBehavior 3 and display
                        // texts, overwriting what was there.
                        using (var w = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Word\Addins\" + ProgId))
                        {
                            w.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                            w.SetValue("FriendlyName", "CALSATRO");
                            w.SetValue("Description", "Chuẩn hóa thể thức văn bản - tác giả RenbeVo");
                        }
                        try
                        {
                            // Clearing the UserDisabled flag matters because RunQuick skips
                            // CheckAddinKey while that flag is 1, so without this a later quick
                            // run would not re-enable the add-in.
                            using (var u = Registry.CurrentUser.OpenSubKey(@"Software\CalsaTro", true))
                                if (u != null) u.DeleteValue("UserDisabled", false);
                        }
                        catch { }
                    }
                    Add(fix ? Level.Fixed : Level.Error, "Word không được đặt nạp CALSATRO", detail + (fix ? " Đã bật lại." : ""));
                }
            }
            // Đăng ký cho cả máy (HKLM) ghi đè HKCU nếu khớp: chỉ báo khi tắt.
            foreach (var view in Views)
                using (var lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (var k = lm.OpenSubKey(@"Software\Microsoft\Office\Word\Addins\" + ProgId))
                {
                    // Only a DWORD other than 3 is reported; a missing key or a non-DWORD value
                    // adds nothing, and HKLM is never written here.
                    object loadBehavior = k == null ? null : k.GetValue("LoadBehavior");
                    if (loadBehavior is int && (int)loadBehavior != 3)
                        Add(Level.Warning,
                            "Có mục CALSATRO cho cả máy (HKLM) đang tắt",
                            "Mục này do quản trị máy đặt; nhờ quản trị xóa khóa HKLM\\Software\\Microsoft\\Office\\Word\\Addins\\CalsaTro.Connect.");
                }
        }

        /// <summary>Khóa add-in và ProgId còn sót của bản VCALSATRO cũ.</summary>
        private void CheckOldNames()
        {
            // Two locations are checked for each old ProgId: Word's Addins list and the class
            // registration under Software\Classes, both in HKCU.
            foreach (string old in OldProgIds)
            foreach (string basePath in new[] { @"Software\Microsoft\Office\Word\Addins\" + old, @"Software\Classes\" + old })
            {
                // The key is opened only to test that it exists and is closed before any deletion.
                using (var k = Registry.CurrentUser.OpenSubKey(basePath))
                {
                    if (k == null) continue;
                }
                // throwOnMissingSubKey is false, so deletion does not fail if the key vanished
                // after the existence test.
                if (fix) Registry.CurrentUser.DeleteSubKeyTree(basePath, false);
                Add(fix ? Level.Fixed : Level.Warning,
                    "Còn đăng ký của bản cũ VCALSATRO",
                    (fix ? "Đã xóa " : "Nên xóa ") + "HKCU\\" + basePath);
            }
        }

        // ---------- chặn khởi động ----------

        /// <summary>Các phiên bản Office cần quét: các bản đã biết cùng bản của Word trên máy.</summary>
        private IEnumerable<string> OfficeVersions
        {
            get
            {
                // Adds Word's own version only when it is 12 or above; e.g. major 16 adds a
                // duplicate that Distinct removes, while an unlisted major such as 17 adds "17.0".
                return Versions.Concat(WordMajor >= 12 ? new[] { WordMajor + ".0" } : new string[0]).Distinct();
            }
        }

        private void CheckDisabledItems()
        {
            // Counts matching values across every Office version and both Resiliency lists, so one
            // finding summarises them all.
            int found = 0;
            foreach (string ver in OfficeVersions)
                foreach (string key in new[] { "DisabledItems", "CrashingAddinList" })
                {
                    string path = @"Software\Microsoft\Office\" + ver + @"\Word\Resiliency\" + key;
                    // Opened for writing only when fix is set, since only then are values deleted.
                    using (var k = Registry.CurrentUser.OpenSubKey(path, fix))
                    {
                        if (k == null) continue;
                        foreach (string name in k.GetValueNames())
                        {
                            object v = k.GetValue(name);
                            string text;
                            byte[] bin = v as byte[];
                            // Binary entries are decoded both as UTF-16 and as ASCII and joined,
                            // so the add-in name is found in either encoding; other values are
                            // turned into text joined with the value name. Everything is
                            // lower-cased before the search.
                            if (bin != null) text = Encoding.Unicode.GetString(bin) + " " + Encoding.ASCII.GetString(bin);
                            else text = Convert.ToString(v) + " " + name;
                            text = text.ToLowerInvariant();
                            if (text.Contains("calsatro"))
                            {
                                found++;
                                // GetValueNames returned an array up front, so deleting a value
                                // does not change the list being looped over.
                                if (fix) k.DeleteValue(name, false);
                            }
                        }
                    }
                }
            if (found == 0)
                Add(Level.Ok, "CALSATRO không nằm trong danh sách Word vô hiệu hóa (Disabled Items)", null);
            else
                Add(fix ? Level.Fixed : Level.Error,
                    "Word đã đưa CALSATRO vào danh sách vô hiệu hóa (Disabled Items)",
                    fix ? "Đã gỡ " + found + " mục." : "Bấm Sửa lỗi để gỡ ra.");
        }

        private void CheckDoNotDisable()
        {
            var missing = new List<string>();
            // Scans 15.0 and 16.0 plus Word's own version when it is 15 or newer; Distinct keeps
            // each version once.
            foreach (string ver in new[] { "15.0", "16.0" }.Concat(WordMajor >= 15 ? new[] { WordMajor + ".0" } : new string[0]).Distinct())
            {
                string path = @"Software\Microsoft\Office\" + ver + @"\Word\Resiliency\DoNotDisableAddinList";
                using (var k = Registry.CurrentUser.OpenSubKey(path))
                {
                    object v = k == null ? null : k.GetValue(ProgId);
                    // Only a DWORD value of 1 under the ProgId counts as listed; a missing key,
                    // missing value or other number marks the version as missing.
                    if (v is int && (int)v == 1) continue;
                }
                missing.Add(ver);
                if (fix)
                    using (var w = Registry.CurrentUser.CreateSubKey(path))
                        w.SetValue(ProgId, 1, RegistryValueKind.DWord);
            }
            if (missing.Count == 0)
                Add(Level.Ok, "Word không tự tắt CALSATRO khi khởi động chậm", null);
            else
                Add(fix ? Level.Fixed : Level.Warning,
                    "Word có thể tự tắt CALSATRO khi máy khởi động chậm",
                    fix ? "Đã thêm CALSATRO vào danh sách không được tắt." : "Bấm Sửa lỗi để thêm vào danh sách không được tắt.");
        }

        // ---------- chính sách của cơ quan ----------

        private void CheckPolicies()
        {
            // Becomes true on any blocking policy or Trust Center setting, and decides whether the
            // closing Ok finding is added.
            bool any = false;
            foreach (string ver in OfficeVersions)
            {
                // Policies keys are shared by the 32- and 64-bit views, so one view is read.
                foreach (var hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
                foreach (var view in Views.Take(1))
                {
                    using (var root = RegistryKey.OpenBaseKey(hive, view))
                    {
                        // Labels each finding with the hive and Office version, e.g. "máy, Office
                        // 16.0" for a machine-wide policy.
                        string scope = (hive == RegistryHive.LocalMachine ? "máy" : "người dùng") + ", Office " + ver;
                        using (var k = root.OpenSubKey(@"Software\Policies\Microsoft\Office\" + ver + @"\Word\Security"))
                        {
                            if (On(k, "RequireAddinSig")) { any = true; Add(Level.Error, "Chính sách cơ quan buộc add-in phải có chữ ký số (" + scope + ")", "CALSATRO chưa ký số nên Word không nạp. Nhờ quản trị mạng bỏ chính sách \"Require that application add-ins are signed by Trusted Publisher\" cho Word hoặc thêm ngoại lệ."); }
                            if (On(k, "DisableAllAddins")) { any = true; Add(Level.Error, "Chính sách cơ quan tắt mọi add-in của Word (" + scope + ")", "Nhờ quản trị mạng bỏ chính sách \"Disable all application add-ins\"."); }
                        }
                        using (var k = root.OpenSubKey(@"Software\Policies\Microsoft\Office\" + ver + @"\Word\Resiliency"))
                        using (var addinList = root.OpenSubKey(@"Software\Policies\Microsoft\Office\" + ver + @"\Word\Resiliency\AddinList"))
                        {
                            // The managed list entry is read as a string: "0" blocks the add-in
                            // outright. With RestrictToList on, anything but "1", including no
                            // entry or a DWORD value, is also reported as blocked.
                            string listed = addinList == null ? null : addinList.GetValue(ProgId) as string;
                            if (listed == "0") { any = true; Add(Level.Error, "Chính sách cơ quan chặn riêng CALSATRO (" + scope + ")", "Nhờ quản trị mạng sửa danh sách add-in được quản lý (List of managed add-ins)."); }
                            else if (On(k, "RestrictToList") && listed != "1") { any = true; Add(Level.Error, "Chính sách cơ quan chỉ cho chạy add-in trong danh sách (" + scope + ")", "Nhờ quản trị mạng thêm CalsaTro.Connect với giá trị 1 vào \"List of managed add-ins\"."); }
                        }
                    }
                }
                // Non-policy Trust Center settings the user can change in Word are read from HKCU
                // for the same version, in addition to the policy keys above.
                using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\" + ver + @"\Word\Security"))
                {
                    if (On(k, "RequireAddinSig")) { any = true; Add(Level.Error, "Word đang bắt buộc add-in phải có chữ ký số (Office " + ver + ")", "Trong Word: File → Options → Trust Center → Trust Center Settings → Add-ins, bỏ chọn \"Require Application Add-ins to be signed by Trusted Publisher\", rồi mở lại Word."); }
                    if (On(k, "DisableAllAddins")) { any = true; Add(Level.Error, "Word đang tắt mọi add-in (Office " + ver + ")", "Trong Word: File → Options → Trust Center → Trust Center Settings → Add-ins, bỏ chọn \"Disable all Application Add-ins\", rồi mở lại Word."); }
                }
            }
            if (!any) Add(Level.Ok, "Không có chính sách hay cài đặt Trust Center nào chặn add-in", null);
        }

        /// <summary>
        /// True only for a nonzero DWORD; a missing key, missing value or non-DWORD counts as off.
        /// </summary>
        private static bool On(RegistryKey k, string name)
        {
            object v = k == null ? null : k.GetValue(name);
            return v is int && (int)v != 0;
        }

        // ---------- Word đang mở ----------

        private void CheckRunningWord()
        {
            // Matches processes by the name WINWORD; none running means the next Word start will
            // read the registry afresh.
            var procs = System.Diagnostics.Process.GetProcessesByName("WINWORD");
            if (procs.Length == 0)
            {
                Add(Level.Ok, "Word đang đóng: lần mở tới sẽ nạp CALSATRO", null);
                return;
            }
            foreach (var p in procs)
            {
                // A process without a visible OpusApp window is recorded as hidden, and its id is
                // what EndHiddenWord may later end.
                if (HasVisibleWindow(p.Id)) WordVisibleRunning = true; else HiddenWordIds.Add(p.Id);
            }
            if (WordVisibleRunning)
                Add(Level.Info, "Word đang mở", "Bấm Sửa lỗi để nạp CALSATRO ngay vào Word đang mở (không phải mở lại Word).");
            if (HiddenWordIds.Count > 0)
                Add(Level.Info, "Có " + HiddenWordIds.Count + " tiến trình Word chạy ngầm (không có cửa sổ)",
                    "Word mở sau sẽ dùng lại tiến trình này. Bấm Sửa lỗi để nạp CALSATRO vào đó; nếu vẫn không thấy tab, tắt WINWORD.EXE trong Task Manager hoặc khởi động lại máy.");
        }

        [DllImport("user32.dll")] private static extern bool EnumChildWindows(IntPtr parent, EnumProc f, IntPtr l);
        [DllImport("user32.dll")] private static extern bool EnumWindows(EnumProc f, IntPtr l);
        [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(IntPtr h, out uint pid);
        [DllImport("user32.dll")] private static extern bool IsWindowVisible(IntPtr h);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int GetClassName(IntPtr h, StringBuilder s, int n);
        private delegate bool EnumProc(IntPtr hwnd, IntPtr l);

        /// <summary>
        /// Walks all top-level windows and stops at the first visible window of class OpusApp owned
        /// by the given process.
        /// </summary>
        private static bool HasVisibleWindow(int pid)
        {
            bool found = false;
            EnumWindows(delegate(IntPtr h, IntPtr l)
            {
                uint p;
                GetWindowThreadProcessId(h, out p);
                // Returning true continues the enumeration; windows of other processes and
                // invisible ones are skipped.
                if ((int)p != pid || !IsWindowVisible(h)) return true;
                var cls = new StringBuilder(32);
                GetClassName(h, cls, cls.Capacity);
                // Returning false stops EnumWindows once a match is found.
                if (cls.ToString() == "OpusApp") { found = true; return false; }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        /// <summary>
        /// Each recorded hidden process is checked again for a visible window before being ended,
        /// so one that has shown a Word window since it was recorded is left running. Each kill
        /// waits up to 5 s; failures such as an already exited process are skipped, and the count
        /// of ended processes is returned.
        /// </summary>
        public int EndHiddenWord()
        {
            int n = 0;
            foreach (int pid in HiddenWordIds)
                try
                {
                    using (var p = System.Diagnostics.Process.GetProcessById(pid))
                        if (!HasVisibleWindow(pid)) { p.Kill(); p.WaitForExit(5000); n++; }
                }
                catch { }
            return n;
        }

        // ---------- nạp CALSATRO vào Word đang chạy ----------

        [DllImport("oleacc.dll")]
        private static extern int AccessibleObjectFromWindow(IntPtr hwnd, uint id,
            ref Guid iid, [MarshalAs(UnmanagedType.IDispatch)] out object obj);
        /// <summary>
        /// Object id passed to AccessibleObjectFromWindow to obtain Word's object model object for
        /// a document window.
        /// </summary>
        private const uint OBJID_NATIVEOM = 0xFFFFFFF0;

        // --- Đi qua bảng đối tượng đang chạy (ROT) ---
        // Word đăng ký đối tượng Application (moniker !{000209FF-...}) và các tài liệu
        // đang mở trong bảng đối tượng đang chạy (Running Object Table, ROT).

        [DllImport("ole32.dll")] private static extern int GetRunningObjectTable(int reserved, out System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot);
        [DllImport("ole32.dll")] private static extern int CreateBindCtx(int reserved, out System.Runtime.InteropServices.ComTypes.IBindCtx ctx);

        /// <summary>Các đối tượng Application của Word lấy từ ROT: mục Application và
        /// Application của các tài liệu Word đang mở.</summary>
        private static List<object> WordAppsFromRot()
        {
            // Application entries in the running object table are taken directly. Entries for
            // files with Word extensions are bound, and their Application is kept when its Name
            // contains "Word". The same Application can appear more than once; AddApp removes
            // duplicates. Any failure leaves the list as collected so far.
            var result = new List<object>();
            try
            {
                System.Runtime.InteropServices.ComTypes.IRunningObjectTable rot;
                // A nonzero result from GetRunningObjectTable returns an empty list.
                if (GetRunningObjectTable(0, out rot) != 0 || rot == null) return result;
                System.Runtime.InteropServices.ComTypes.IEnumMoniker monikers;
                rot.EnumRunning(out monikers);
                System.Runtime.InteropServices.ComTypes.IBindCtx bindCtx;
                CreateBindCtx(0, out bindCtx);
                var m = new System.Runtime.InteropServices.ComTypes.IMoniker[1];
                // Next returns 0 while it still fetches a moniker, so the loop ends when the table
                // is exhausted.
                while (monikers.Next(1, m, IntPtr.Zero) == 0)
                {
                    string displayName = null;
                    try { m[0].GetDisplayName(bindCtx, null, out displayName); } catch { }
                    if (string.IsNullOrEmpty(displayName)) continue;
                    // Matching on the class id inside the display name identifies an Application
                    // entry rather than a document.
                    bool isApp = displayName.IndexOf("000209FF-0000-0000-C000-000000000046", StringComparison.OrdinalIgnoreCase) >= 0;
                    // Chỉ nhận tài liệu có phần mở rộng của Word.
                    string ext = System.IO.Path.GetExtension(displayName).ToLowerInvariant();
                    bool isDoc = !isApp && (ext == ".doc" || ext == ".docx" || ext == ".docm"
                        || ext == ".dot" || ext == ".dotx" || ext == ".dotm" || ext == ".rtf");
                    if (!isApp && !isDoc) continue;
                    object o;
                    try { rot.GetObject(m[0], out o); } catch { continue; }
                    if (o == null) continue;
                    if (isApp) { result.Add(o); continue; }
                    try
                    {
                        object app = null;
                        // Late-bound property access, so no Word interop assembly is referenced.
                        try { app = o.GetType().InvokeMember("Application", System.Reflection.BindingFlags.GetProperty, null, o, null); } catch { }
                        if (app != null)
                        {
                            string name = app.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, app, null) as string;
                            // The Name check excludes files of other applications that happen to
                            // use an extension such as .rtf.
                            if (name != null && name.IndexOf("Word", StringComparison.OrdinalIgnoreCase) >= 0) result.Add(app);
                        }
                    }
                    catch { }
                }
            }
            catch { }
            return result;
        }

        private static object AddinItem(object addins)
        {
            // COMAddIns.Item throws when the ProgId is not in Word's list, which becomes null
            // here.
            try { return addins.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, addins, new object[] { ProgId }); }
            catch { return null; }
        }

        private static bool Loaded(object item)
        {
            // A non-null Object property means the add-in is connected and its object was created;
            // any COM error counts as not loaded.
            try { return item != null && item.GetType().InvokeMember("Object", System.Reflection.BindingFlags.GetProperty, null, item, null) != null; }
            catch { return false; }
        }

        /// <summary>Phiên bản CALSATRO đã cài, theo tệp add-in trên đĩa.</summary>
        private Version InstalledVersion
        {
            get
            {
                try
                {
                    var v = AssemblyName.GetAssemblyName(Dll).Version;
                    return new Version(v.Major, v.Minor, Math.Max(0, v.Build));
                }
                catch { return null; }
            }
        }

        private static Version RunningVersion(object item)
        {
            string report = null;
            // Late-bound call through dynamic on the add-in's own object.
            try { report = (string)((dynamic)item).Object.HealthReport(); }
            catch
            {
                // Bản cũ không có HealthReport: dùng LoadedVersion.
                try { report = (string)((dynamic)item).Object.LoadedVersion(); }
                catch { }
            }
            // Takes the first three-part number in the text, for example "CALSATRO 2.3.1 ..."
            // gives 2.3.1. With no report, or no such number, the result is null and no version
            // comparison is made.
            var m = Regex.Match(report ?? "", @"(\d+)\.(\d+)\.(\d+)");
            return m.Success ? new Version(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value)) : null;
        }

        /// <summary>Nạp CALSATRO vào đối tượng Word đang chạy. Trả kết luận và, khi
        /// add-in đang chạy là bản cũ hơn bản đã cài, trả old=true.</summary>
        private static Finding ConnectInto(object word, bool hidden, Version installed, out bool old)
        {
            // old stays false on every path except a running add-in older than the installed file.
            old = false;
            string where = hidden ? "Word chạy ngầm" : "Word đang mở";
            try
            {
                // COMAddIns is Word's list of registered COM add-ins; a failure here falls to the
                // catch below and becomes a Warning.
                object addins = word.GetType().InvokeMember("COMAddIns", System.Reflection.BindingFlags.GetProperty, null, word, null);
                object item = AddinItem(addins);
                if (item == null)
                {
                    // Update makes Word reread the registered add-ins, so an add-in registered
                    // after Word started can appear on the second lookup.
                    try { addins.GetType().InvokeMember("Update", System.Reflection.BindingFlags.InvokeMethod, null, addins, null); }
                    catch { }
                    item = AddinItem(addins);
                }
                if (item == null)
                    return new Finding { Level = Level.Warning, Title = where + " chưa thấy CALSATRO", Detail = "Hãy đóng hẳn Word rồi mở lại." };
                bool success = false;
                if (!Loaded(item))
                {
                    Exception bad = null;
                    // At most two rounds. Round one turns Connect off only if it is already on,
                    // then on; round two always turns it off and on again. Example: Connect is
                    // true but Object is null, so round one switches it false then true; if Object
                    // is still null, round two repeats the cycle.
                    for (int i = 0; i < 2 && !Loaded(item); i++)
                    {
                        // Add-in đã bật mà chưa có đối tượng: tắt rồi bật lại để Word nạp lại.
                        try
                        {
                            if (i > 0 || (bool)item.GetType().InvokeMember("Connect", System.Reflection.BindingFlags.GetProperty, null, item, null))
                                item.GetType().InvokeMember("Connect", System.Reflection.BindingFlags.SetProperty, null, item, new object[] { false });
                        }
                        catch { }
                        try { item.GetType().InvokeMember("Connect", System.Reflection.BindingFlags.SetProperty, null, item, new object[] { true }); }
                        catch (Exception ex) { bad = ex; }
                        // The item is fetched again after toggling, keeping the previous reference
                        // if the lookup fails.
                        item = AddinItem(addins) ?? item;
                    }
                    // Runs whether or not loading worked, so the HKCU Addins key ends with
                    // LoadBehavior 3 after Connect was toggled.
                    KeepLoadAtStart();
                    if (!Loaded(item))
                        return new Finding { Level = Level.Warning, Title = where + " chưa nạp được CALSATRO",
                            Detail = (bad == null ? "" : "Word báo: " + InnerMessage(bad) + "\n") + "Hãy đóng hẳn Word rồi mở lại; CALSATRO tự bật lại khi Word này đóng." };
                    success = true;
                }
                // Null when the add-in reports no three-part version, in which case no version
                // comparison is made.
                Version loaded = RunningVersion(item);
                // Add-in đã nạp giữ giao diện của bản đó (ribbon dựng một lần lúc nạp):
                // bản đang chạy cũ hơn bản đã cài thì phải tắt Word để dùng bản mới.
                if (loaded != null && installed != null && loaded < installed)
                {
                    // Reported as a Warning even after a successful load, because the running code
                    // is older than the file on disk.
                    old = true;
                    return new Finding { Level = Level.Warning,
                        Title = where + " vẫn dùng CALSATRO bản cũ " + loaded + " (đã cài " + installed + ")",
                        Detail = hidden
                            ? "Word mở sau sẽ dùng lại phiên chạy ngầm này nên vẫn thấy bản cũ: cần tắt nó (công cụ sẽ hỏi), hoặc khởi động lại máy."
                            : "Lưu văn bản, đóng hẳn Word rồi mở lại để dùng bản mới." };
                }
                // Fixed only when this call had to load the add-in; an add-in that was already
                // loaded gives Ok with its version when known.
                return success
                    ? new Finding { Level = Level.Fixed, Title = "Đã nạp CALSATRO vào " + where,
                        Detail = "Tab CALSATRO hiện ngay, không cần mở lại Word." }
                    : new Finding { Level = Level.Ok, Title = "CALSATRO đang chạy trong " + where + (loaded == null ? "" : " (bản " + loaded + ")") };
            }
            catch (Exception ex)
            {
                return new Finding { Level = Level.Warning, Title = where + " chưa nạp được CALSATRO", Detail = InnerMessage(ex) + "\nHãy đóng hẳn Word rồi mở lại." };
            }
            finally
            {
                // The runtime wrapper passed in is released on every path, so callers must not use
                // that object afterwards.
                try { Marshal.ReleaseComObject(word); } catch { }
            }
        }

        /// <summary>Với mỗi tiến trình Word có cửa sổ OpusApp đang hiện: cửa sổ con lớp _WwG
        /// đầu tiên tìm thấy.</summary>
        private static List<IntPtr> VisibleDocumentWindows()
        {
            // One document window per Word process: seen records a process id only after a _WwG
            // child was found, so another OpusApp window of the same process can still supply one.
            var result = new List<IntPtr>();
            var seen = new HashSet<uint>();
            EnumWindows(delegate(IntPtr h, IntPtr l)
            {
                var cls = new StringBuilder(32);
                GetClassName(h, cls, cls.Capacity);
                if (cls.ToString() != "OpusApp" || !IsWindowVisible(h)) return true;
                uint pid;
                GetWindowThreadProcessId(h, out pid);
                if (seen.Contains(pid)) return true;
                IntPtr doc = IntPtr.Zero;
                EnumChildWindows(h, delegate(IntPtr child, IntPtr l2)
                {
                    var c = new StringBuilder(32);
                    GetClassName(child, c, c.Capacity);
                    if (c.ToString() == "_WwG") { doc = child; return false; }
                    return true;
                }, IntPtr.Zero);
                if (doc != IntPtr.Zero) { seen.Add(pid); result.Add(doc); }
                return true;
            }, IntPtr.Zero);
            return result;
        }

        /// <summary>Nạp CALSATRO vào Word đang chạy, nếu có.</summary>
        public void ConnectRunningIfNeeded()
        {
            // Runs only when CheckRunningWord found Word processes; otherwise nothing is connected
            // and no finding is added.
            if (WordVisibleRunning || HiddenWordIds.Count > 0) ConnectRunning();
        }

        /// <summary>Chạy một việc COM trên luồng STA riêng, chờ tối đa <paramref name="timeout"/>.</summary>
        private static T OnSta<T>(Func<T> f, TimeSpan timeout, T onTimeout)
        {
            // result starts at onTimeout, so an exception inside f also yields onTimeout. On
            // timeout the background thread is left running and cannot keep the process alive.
            T result = onTimeout;
            var thread = new Thread(() =>
            {
                try { result = f(); }
                catch { }
            }) { IsBackground = true };
            // The apartment state has to be set before Start, as the runtime rejects the change
            // once the thread has begun.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            if (!thread.Join(timeout)) return onTimeout;
            return result;
        }

        public void ConnectRunning()
        {
            // ConnectAll gets 45 s; if it has not finished by then, the single fallback Warning
            // below is added instead of its findings.
            var found = OnSta<List<Finding>>(ConnectAll, TimeSpan.FromSeconds(45), new List<Finding>
            {
                new Finding { Level = Level.Warning, Title = "Word đang bận, chưa nạp ngay được",
                    Detail = "Đóng hẳn Word (cả Word chạy ngầm trong Task Manager) rồi mở lại để thấy tab CALSATRO." }
            });
            Findings.AddRange(found);
        }

        /// <summary>Tìm mọi Word đang chạy (qua cửa sổ tài liệu và ROT) rồi nạp CALSATRO vào từng cái.</summary>
        private List<Finding> ConnectAll()
        {
            // Windows found through document windows are added first and marked not hidden; ROT
            // results come next, with hidden decided by Word's Visible property. Because AddApp
            // ignores repeats, an instance already found through its window keeps the "Word PID"
            // label.
            var result = new List<Finding>();
            var apps = new List<Tuple<string, object, bool>>();
            var seen = new HashSet<IntPtr>();
            foreach (IntPtr doc in VisibleDocumentWindows())
            {
                try
                {
                    // IID of IDispatch, requested so the returned window object can be used
                    // through late binding.
                    var iid = new Guid("00020400-0000-0000-C000-000000000046");
                    uint pid;
                    GetWindowThreadProcessId(doc, out pid);
                    object window;
                    // A zero HRESULT and a non-null object are both required before the window's
                    // Application is taken.
                    if (AccessibleObjectFromWindow(doc, OBJID_NATIVEOM, ref iid, out window) == 0 && window != null)
                        AddApp(apps, seen, "Word PID " + pid,
                            window.GetType().InvokeMember("Application", System.Reflection.BindingFlags.GetProperty, null, window, null), false);
                }
                catch { }
            }
            foreach (object app in WordAppsFromRot())
            {
                bool visible = false;
                // If Visible cannot be read the instance is treated as hidden.
                try { visible = (bool)app.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.GetProperty, null, app, null); }
                catch { }
                AddApp(apps, seen, visible ? "Word đang mở" : "Word chạy ngầm (cửa sổ Word mở sau sẽ nằm trong phiên này)", app, !visible);
            }
            if (apps.Count == 0)
            {
                result.Add(new Finding { Level = Level.Info, Title = "Không có Word đang chạy để nạp ngay" });
                return result;
            }
            foreach (var entry in apps)
            {
                bool old;
                // Each instance is compared with the version of the add-in file currently on disk.
                Finding f = ConnectInto(entry.Item2, entry.Item3, InstalledVersion, out old);
                // Only an old add-in in a hidden instance sets the flag behind exit code 3; an old
                // one in a visible Word stays a Warning.
                if (old && entry.Item3) HiddenRunsOld = true;
                // Prefixes the detail with the instance label, e.g. "Word PID 4120. Hãy đóng hẳn
                // Word rồi mở lại.", or uses the label alone when the detail is empty.
                f.Detail = entry.Item1 + (string.IsNullOrEmpty(f.Detail) ? "" : ". " + f.Detail);
                result.Add(f);
            }
            return result;
        }

        /// <summary>Thêm một Application của Word, bỏ qua cái đã có (so theo IUnknown).</summary>
        private static void AddApp(List<Tuple<string, object, bool>> apps, HashSet<IntPtr> seen, string label, object app, bool hidden)
        {
            // COM identity is compared through the IUnknown pointer, so two wrappers for the same
            // Word instance count once. The reference added by GetIUnknownForObject is released in
            // finally. If obtaining IUnknown throws, the instance is added without the duplicate
            // test.
            if (app == null) return;
            IntPtr unknown = IntPtr.Zero;
            try
            {
                unknown = Marshal.GetIUnknownForObject(app);
                if (!seen.Add(unknown)) return;
            }
            catch { }
            finally
            {
                if (unknown != IntPtr.Zero) Marshal.Release(unknown);
            }
            apps.Add(Tuple.Create(label, app, hidden));
        }

        /// <summary>Khởi động Word ẩn, nạp CALSATRO, kiểm tra ribbon rồi đóng Word.</summary>
        public void VerifyInNewWord()
        {
            // Starts a new hidden Word, refreshes its add-in list, connects CALSATRO if needed,
            // then asks the add-in for its health text and ribbon XML. A null ribbon is an Error
            // even when loading worked. Word is quit and released in finally on every path once it
            // was created, and the whole test has 90 s before the timeout Warning is used.
            var result = OnSta<Finding>(delegate
            {
            var type = Type.GetTypeFromProgID("Word.Application");
            if (type == null) return new Finding { Level = Level.Error, Title = "Không khởi động được Word để thử", Detail = "Word chưa đăng ký tự động hóa (Word.Application)." };
            object word = null;
            try
            {
                word = Activator.CreateInstance(type);
                word.GetType().InvokeMember("Visible", System.Reflection.BindingFlags.SetProperty, null, word, new object[] { false });
                object addins = word.GetType().InvokeMember("COMAddIns", System.Reflection.BindingFlags.GetProperty, null, word, null);
                try { addins.GetType().InvokeMember("Update", System.Reflection.BindingFlags.InvokeMethod, null, addins, null); }
                catch { }
                dynamic item = null;
                try { item = addins.GetType().InvokeMember("Item", System.Reflection.BindingFlags.InvokeMethod, null, addins, new object[] { ProgId }); }
                catch { }
                if (item == null) return new Finding { Level = Level.Error, Title = "Thử trong Word: Word không thấy CALSATRO trong danh sách add-in", Detail = "Đăng ký add-in của Word chưa đúng. Bấm Sửa lỗi rồi thử lại." };
                // Read through dynamic; a failure to set Connect is kept in bad and shown when
                // Connect is still false afterwards.
                bool connected = (bool)item.Connect;
                string bad = null;
                if (!connected)
                {
                    try { item.Connect = true; }
                    catch (Exception ex) { bad = InnerMessage(ex); }
                }
                if (!(bool)item.Connect)
                    return new Finding { Level = Level.Error, Title = "Thử trong Word: Word không nạp được CALSATRO", Detail = bad ?? "Word từ chối nạp add-in (xem các mục chính sách, .NET ở trên)." };
                string health = "";
                try { health = (string)item.Object.HealthReport(); } catch { }
                string ribbon = null;
                try { ribbon = (string)item.Object.GetCustomUI("Microsoft.Word.Document"); } catch { }
                return ribbon == null
                    ? new Finding { Level = Level.Error, Title = "Thử trong Word: nạp được nhưng không tạo được ribbon", Detail = health }
                    : new Finding { Level = Level.Ok, Title = "Thử trong Word: nạp được CALSATRO, giao diện ribbon đầy đủ", Detail = health };
            }
            catch (Exception ex)
            {
                return new Finding { Level = Level.Error, Title = "Thử trong Word: lỗi", Detail = InnerMessage(ex) };
            }
            finally
            {
                try { if (word != null) word.GetType().InvokeMember("Quit", System.Reflection.BindingFlags.InvokeMethod, null, word, new object[] { 0 }); } catch { }
                try { if (word != null && Marshal.IsComObject(word)) Marshal.ReleaseComObject(word); } catch { }
            }
            }, TimeSpan.FromSeconds(90), new Finding { Level = Level.Warning, Title = "Thử trong Word: Word không phản hồi sau 90 giây" });
            // Runs after the test Word has closed, so LoadBehavior is 3 for the next normal start.
            KeepLoadAtStart();
            Findings.Add(result);
        }

        /// <summary>Đặt Word nạp CALSATRO khi khởi động (LoadBehavior = 3) và ghi tên hiển thị nếu thiếu.</summary>
        public static void KeepLoadAtStart()
        {
            // LoadBehavior is rewritten only when it is not already DWORD 3, and FriendlyName is
            // written only when missing, so an existing Description is kept. Any registry error is
            // ignored.
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\Word\Addins\" + ProgId))
                {
                    if (!(k.GetValue("LoadBehavior") is int) || (int)k.GetValue("LoadBehavior") != 3)
                        k.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
                    if (k.GetValue("FriendlyName") == null)
                        k.SetValue("FriendlyName", "CALSATRO");
                }
            }
            catch { }
        }

        /// <summary>
        /// True only for a DWORD 1 under HKCU\Software\CalsaTro; a missing key or value or a read
        /// error gives false.
        /// </summary>
        public static bool UserDisabled
        {
            get
            {
                try
                {
                    using (var k = Registry.CurrentUser.OpenSubKey(@"Software\CalsaTro"))
                    {
                        object v = k == null ? null : k.GetValue("UserDisabled");
                        return v is int && (int)v == 1;
                    }
                }
                catch { return false; }
            }
        }

        /// <summary>Kiểm tra nhanh: Word, đăng ký COM, danh sách vô hiệu hóa và danh sách
        /// không được tắt; sau đó khóa nạp add-in nếu người dùng không tự tắt CALSATRO.</summary>
        public void RunQuick()
        {
            // Unlike RunAll, failures here are swallowed without a finding. CheckWord runs first
            // because CheckCom uses the Word bitness.
            foreach (var step in new Action[] { CheckWord, CheckCom, CheckDisabledItems, CheckDoNotDisable })
            {
                try { step(); } catch { }
            }
            // Người dùng tự tắt trong COM Add-ins: giữ nguyên, không bật lại.
            if (UserDisabled)
            {
                Add(Level.Info, "CALSATRO do người dùng tự tắt trong COM Add-ins: giữ nguyên", null);
                return;
            }
            // CheckAddinKey may rewrite LoadBehavior, so it runs last and only when the user has
            // not switched the add-in off.
            try { CheckAddinKey(); } catch { }
        }

        // ---------- tạo thử đối tượng add-in ----------

        private void CheckActivation()
        {
            // Tiến trình khác số bit với Word không tạo được đúng bản add-in Word dùng: bỏ qua.
            if (WordPath != null && Environment.Is64BitProcess != Word64) return;
            // Thử trong tiến trình riêng trước; nếu không chạy được thì thử ngay tại đây.
            bool viaProcess;
            // viaProcess is false when the helper process could not be started, timed out or
            // printed no marked result; only then is creation tried inside this process.
            string result = CreateOutside(out viaProcess);
            if (!viaProcess) result = TryCreate();
            if (result == null)
            {
                Add(Level.Ok, "Tạo được đối tượng CALSATRO (đăng ký COM, .NET và tệp add-in đều dùng được)", null);
                return;
            }
            // The result is "Type|message", split at the first bar. Example: "COMException|Class
            // not registered" gives type COMException and the matching advice; text without a bar
            // at position 1 or later gets an empty type and the generic advice.
            int bar = result.IndexOf('|');
            string type = bar > 0 ? result.Substring(0, bar) : "";
            string msg = bar > 0 ? result.Substring(bar + 1) : result;
            string advice = type == "FileNotFoundException"
                ? "Đăng ký COM trỏ tới tệp không còn, hoặc phần mềm diệt virus đã chặn tệp add-in. Bấm Sửa lỗi; nếu vẫn lỗi, cho phép thư mục CALSATRO trong phần mềm diệt virus rồi cài lại."
                : type == "FileLoadException"
                ? "Không đọc được tệp add-in: có thể phần mềm diệt virus đã chặn tệp. Cho phép thư mục CALSATRO trong phần mềm diệt virus rồi cài lại."
                : type == "BadImageFormatException"
                ? "Tệp add-in bị hỏng. Cài lại CALSATRO."
                : type == "UnauthorizedAccessException"
                ? "Bị chặn quyền đọc tệp: kiểm tra phần mềm diệt virus hoặc chính sách của cơ quan."
                : type == "COMException"
                ? "Đăng ký COM chưa đúng: bấm Sửa lỗi rồi thử lại."
                : "Bấm Sao chép báo cáo và gửi tác giả.";
            Add(Level.Error,
                "Không tạo được đối tượng CALSATRO: Word sẽ tắt add-in khi nạp",
                type + ": " + msg + "\n" + advice);
        }

        /// <summary>Trả null nếu tạo được; ngược lại trả "TênLỗi|thông điệp".</summary>
        public static string TryCreate()
        {
            object instance = null;
            try
            {
                // throwOnError is true, so an unknown class id throws here instead of returning
                // null.
                var type = Type.GetTypeFromCLSID(new Guid(Clsid), true);
                instance = Activator.CreateInstance(type);
                return null;
            }
            catch (Exception ex)
            {
                // Creation errors can arrive wrapped in another exception, so the inner one is
                // reported when present, e.g. FileNotFoundException rather than its wrapper.
                var inner = ex.InnerException ?? ex;
                return inner.GetType().Name + "|" + inner.Message;
            }
            finally
            {
                // Releases the created object in every case, so a test instance is not kept alive.
                try { if (instance != null && Marshal.IsComObject(instance)) Marshal.ReleaseComObject(instance); } catch { }
            }
        }

        /// <summary>Tạo đối tượng trong tiến trình mới: bản sao của công cụ chạy với
        /// <c>/probe</c>, kết quả nằm sau mốc <c>KSPROBE</c> trong stdout. Trả null nếu tạo được
        /// hoặc không chạy được, "Loại|thông điệp" nếu tạo lỗi; ran=false nếu không có
        /// kết quả từ tiến trình đó.</summary>
        private static string CreateOutside(out bool ran)
        {
            // ran becomes true only after the output starts with ProbeMark; every earlier failure
            // returns null with ran false, which makes CheckActivation fall back to TryCreate.
            ran = false;
            try
            {
                // Chép công cụ ra thư mục dữ liệu của người dùng rồi chạy bản sao.
                string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro");
                Directory.CreateDirectory(dataDir);
                string probe = Path.Combine(dataDir, "CalsaTro.Probe.exe");
                // Copies the running tool's assembly over any earlier probe copy in the local
                // application data folder, then runs that copy.
                File.Copy(typeof(Doctor).Assembly.Location, probe, true);
                var psi = new System.Diagnostics.ProcessStartInfo(probe, "/probe");
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = true;
                psi.StandardOutputEncoding = Encoding.UTF8;
                using (var p = System.Diagnostics.Process.Start(psi))
                {
                    // Reading starts before the wait, so the child is not left blocked on a full
                    // output pipe while this process waits for it to exit.
                    var read = p.StandardOutput.ReadToEndAsync();
                    // After 30 s the child is killed and null is returned with ran still false.
                    if (!p.WaitForExit(30000))
                    {
                        try { p.Kill(); } catch { }
                        return null;
                    }
                    string output = read.Result.Trim();
                    if (!output.StartsWith(ProbeMark)) return null;
                    ran = true;
                    output = output.Substring(ProbeMark.Length).Trim();
                    // Example: output "KSPROBE OK" gives null (created), while "KSPROBE
                    // FileLoadException|..." returns the text after the prefix, trimmed.
                    return output == "OK" ? null : output;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Prefix that CreateOutside requires at the start of the probe's trimmed output before it
        /// trusts the result.
        /// </summary>
        public const string ProbeMark = "KSPROBE";

        // ---------- việc nhỏ trên file ----------

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern uint GetFileAttributes(string path);
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)] private static extern bool DeleteFile(string path);
        /// <summary>
        /// Value GetFileAttributes returns when the path, here an alternate data stream, cannot be
        /// found.
        /// </summary>
        private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;

        /// <summary>Thông điệp của lỗi bên trong, nếu có; nếu không thì của chính lỗi đó.</summary>
        private static string InnerMessage(Exception ex)
        {
            // Prefers the inner exception's message, which is where late-bound COM calls put the
            // real error.
            return (ex.InnerException ?? ex).Message;
        }

        // ---------- báo cáo ----------

        public string Report()
        {
            // The report is a header with local time, Windows name, build and bitness, then one
            // line per finding in order, then the tail of the add-in log when it exists.
            var sb = new StringBuilder();
            sb.AppendLine("KIỂM TRA CALSATRO  " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
            string win = "Windows";
            try
            {
                using (var k = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                    win = ((k == null ? null : k.GetValue("ProductName") as string) ?? "Windows") + " (bản dựng " + (k == null ? "?" : k.GetValue("CurrentBuildNumber") as string ?? "?") + ")";
            }
            catch { }
            sb.AppendLine(win + (Environment.Is64BitOperatingSystem ? ", 64-bit" : ", 32-bit"));
            sb.AppendLine();
            foreach (var f in Findings) sb.AppendLine(f.ToString());

            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "addin.log");
            if (File.Exists(log))
            {
                sb.AppendLine();
                sb.AppendLine("Nhật ký add-in (các dòng cuối):");
                // Reverse, Take and Reverse keep the last 12 lines in their original order; a
                // shorter log is printed whole.
                foreach (string s in File.ReadAllLines(log).Reverse().Take(12).Reverse())
                    sb.AppendLine("  " + s);
            }
            return sb.ToString();
        }

        public string SaveReport()
        {
            // The report is written as UTF-8 to the local application data folder. Write errors
            // are ignored, and the path is returned even when writing failed.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "kiem-tra.txt");
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Report(), Encoding.UTF8);
            }
            catch { }
            return path;
        }
    }
}
