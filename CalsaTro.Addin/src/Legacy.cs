/*
 * Carries a previous install's roaming user data over to the current data folder, and removes that
 * install's program folder, local data folder and Word add-in registration. MigrateUserData copies
 * files recursively without replacing existing ones and reports through Trace. CleanUp deletes
 * folders and registry keys and swallows every error. Neither method lets an exception reach its
 * caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace CalsaTro.Addin
{
    static class Legacy
    {
        const string OldData = "VCalsaTro";
        const string OldProgram = "VCALSATRO";
        const string OldProgId = "VCalsaTro.Connect";

        /// <summary>Copy the old version's user data across once; existing files are never overwritten.</summary>
        public static void MigrateUserData()
        {
            try
            {
                string roaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string from = Path.Combine(roaming, OldData);
                string to = Path.Combine(roaming, "CalsaTro");
                // Does nothing when there is no old data, or when the new folder already has
                // settings.json. That case covers both a migration that already ran and a user who
                // has already set up the new version.
                if (!Directory.Exists(from) || File.Exists(Path.Combine(to, "settings.json"))) return;
                CopyDir(from, to);
                Trace.WriteLine("CALSATRO: đã chuyển dữ liệu từ " + from);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CALSATRO migrate: " + ex.Message);
            }
        }

        static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from))
            {
                string dest = Path.Combine(to, Path.GetFileName(f));
                // A file already present at the destination is kept as is.
                if (!File.Exists(dest)) File.Copy(f, dest);
            }
            foreach (string d in Directory.GetDirectories(from))
            {
                string name = Path.GetFileName(d);
                // A subfolder named Updates, in any letter case, is skipped together with
                // everything under it, at every depth.
                if (name.Equals("Updates", StringComparison.OrdinalIgnoreCase)) continue;
                CopyDir(d, Path.Combine(to, name));
            }
        }

        /// <summary>
        /// Remove the old version's install folder (only when it holds the old add-in and is not
        /// our own folder), its local data folder, and its Word registration.
        /// </summary>
        public static void CleanUp(string ourFolder)
        {
            try
            {
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string prog = Path.Combine(local, "Programs", OldProgram);
                // Deletes the old program folder only when it exists, is not the folder passed in,
                // and contains the old add-in DLL.
                if (Directory.Exists(prog) && !SamePath(prog, ourFolder)
                    && File.Exists(Path.Combine(prog, "VCalsaTro.Addin.dll"))) TryDelete(prog);
                string data = Path.Combine(local, OldData);
                if (Directory.Exists(data)) TryDelete(data);
            }
            catch { }

            try
            {
                // Passing false means a key that is already gone is not an error.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Office\Word\Addins\" + OldProgId, false);
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + OldProgId, false);
            }
            catch { }
        }

        static bool SamePath(string a, string b)
        {
            // Compares full paths ignoring case and trailing backslashes, so "C:\X\" and "c:\x"
            // count as the same folder. A null second path is treated as an empty string.
            return string.Equals(Path.GetFullPath(a).TrimEnd('\\'), Path.GetFullPath(b ?? "").TrimEnd('\\'), StringComparison.OrdinalIgnoreCase);
        }

        static void TryDelete(string dir)
        {
            // Clears attributes first so read-only files can be deleted. A file that still cannot
            // be deleted is skipped, and the recursive delete of the folder is then attempted on
            // whatever remains.
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                try { File.SetAttributes(f, FileAttributes.Normal); File.Delete(f); } catch { }
            try { Directory.Delete(dir, true); } catch { }
        }
    }
}
