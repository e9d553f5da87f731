using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaTro.Core
{
    /// <summary>
    /// ver.txt: the version on the first line, then one change per line ("- ...").
    /// </summary>
    public sealed class UpdateManifest
    {
        public Version Version { get; private set; }
        public string VersionText => Version.ToString(3);
        public List<string> Notes { get; } = new List<string>();

        /// <summary>Throws FormatException when the first line is not a version.</summary>
        public static UpdateManifest Parse(string text)
        {
            var lines = (text ?? "").TrimStart('\uFEFF').Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            Version v;
            if (lines.Count == 0 || !Version.TryParse(lines[0], out v))
                throw new FormatException("Tệp phiên bản không hợp lệ.");
            var m = new UpdateManifest { Version = Norm(v) };
            foreach (string l in lines.Skip(1))
                m.Notes.Add(l.TrimStart('-', '*', ' '));
            return m;
        }

        /// <summary>Both sides compare on three parts; null counts as older.</summary>
        public bool IsNewerThan(Version other) => other == null || Version > Norm(other);

        static Version Norm(Version v) => new Version(v.Major, v.Minor, Math.Max(v.Build, 0));
    }
}
