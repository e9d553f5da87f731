using System;
using System.IO;
using Microsoft.Win32;

namespace CalsaTro.Addin
{
    /// <summary>The add-in's log and its on/off switches in the registry.</summary>
    static class Health
    {
        public const string ProgId = "CalsaTro.Connect";

        internal static string LogPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CalsaTro", "addin.log");
            }
        }

        static readonly object gate = new object();

        /// <summary>Append a timestamped line to the log; past 256 KB the older half is dropped.</summary>
        public static void Log(string line)
        {
            try
            {
                // The lock orders writers within this process only.
                lock (gate)
                {
                    string p = LogPath;
                    Directory.CreateDirectory(Path.GetDirectoryName(p));
                    var fi = new FileInfo(p);
                    // The trim runs before the append, so right after it the file holds about 128
                    // KB plus the new line. The cut counts characters, so the first kept line may
                    // start partway through.
                    if (fi.Exists && fi.Length > 256 * 1024)
                    {
                        string all = File.ReadAllText(p);
                        File.WriteAllText(p, all.Substring(all.Length / 2));     // keep the newest half
                    }
                    File.AppendAllText(p, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "  " + line + Environment.NewLine);
                }
            }
            catch { }
        }

        /// <summary>Record or clear the user's choice to turn the add-in off.</summary>
        public static void SetUserDisabled(bool on)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\CalsaTro"))
                {
                    // Turning the switch off deletes the value instead of writing 0.
                    if (on) rk.SetValue("UserDisabled", 1, RegistryValueKind.DWord);
                    else if (rk.GetValue("UserDisabled") != null) rk.DeleteValue("UserDisabled", false);
                }
            }
            catch { }
        }

        /// <summary>
        /// List the add-in in Word's DoNotDisableAddinList key for Office 15.0, 16.0 and the
        /// running Word version, so Word does not switch it off on its own.
        /// </summary>
        public static void KeepEnabled(string wordVersion)
        {
            try
            {
                foreach (string ver in new[] { "15.0", "16.0", wordVersion })
                {
                    // Empty or dotless version strings are skipped. A running version of 15.0 or
                    // 16.0 repeats an entry and is caught by the check below.
                    if (string.IsNullOrEmpty(ver) || !ver.Contains(".")) continue;
                    using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Office\" + ver + @"\Word\Resiliency\DoNotDisableAddinList"))
                    {
                        object cur = rk.GetValue(ProgId);
                        // Leaves an existing value of 1 untouched, so the key is written only when
                        // it is missing or different.
                        if (cur is int && (int)cur == 1) continue;
                        rk.SetValue(ProgId, 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex) { Log("Không ghi được DoNotDisableAddinList: " + ex.Message); }
        }
    }
}
