/*
 * Reads and writes settings.json and a user word list in one folder, by default CalsaTro under the
 * roaming application-data folder. The constructor creates that folder and a Templates subfolder.
 */
using System;
using System.IO;
using System.Text;

namespace CalsaTro.Core
{
    /// <summary>Load &amp; save settings plus user dictionary in %APPDATA%/CalsaTro.</summary>
    public sealed class SettingsStore
    {
        public string Folder { get; }

        public string SettingsPath => Path.Combine(Folder, "settings.json");
        public string UserWordsPath => Path.Combine(Folder, "user_words.txt");
        public string TemplatesFolder => Path.Combine(Folder, "Templates");

        public SettingsStore(string folder = null)
        {
            Folder = folder ?? Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalsaTro");
            Directory.CreateDirectory(Folder);
            Directory.CreateDirectory(TemplatesFolder);
        }

        /// <summary>
        /// A missing file, or any exception while reading or parsing, yields CreateDefault(); the
        /// defaults are not written back here.
        /// </summary>
        public Settings Load()
        {
            try
            {
                if (File.Exists(SettingsPath))
                    return Settings.FromJson(File.ReadAllText(SettingsPath, Encoding.UTF8));
            }
            catch (Exception) { /* corrupt file → fall back to defaults */ }
            return Settings.CreateDefault();
        }

        /// <summary>
        /// Writes to a .tmp file first, so a failure during writing leaves the old settings.json in
        /// place; File.Move throws when the target exists, hence the delete before it.
        /// </summary>
        public void Save(Settings s)
        {
            string tmp = SettingsPath + ".tmp";
            File.WriteAllText(tmp, s.ToJson(), Encoding.UTF8);
            if (File.Exists(SettingsPath)) File.Delete(SettingsPath);
            File.Move(tmp, SettingsPath);
        }

        public System.Collections.Generic.IEnumerable<string> LoadUserWords()
        {
            // Lines are returned as stored, including any blank ones.
            if (!File.Exists(UserWordsPath)) return new string[0];
            return File.ReadAllLines(UserWordsPath, Encoding.UTF8);
        }

        public void AppendUserWord(string w)
            => File.AppendAllText(UserWordsPath, w.Trim() + Environment.NewLine, Encoding.UTF8);
    }
}
