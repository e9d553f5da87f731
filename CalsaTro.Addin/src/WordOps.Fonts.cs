using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Puts one paragraph's text in the pack's font. Symbol fonts (KeepFonts) stay; a paragraph
        /// with TCVN3/VNI-font text is left whole for "Chuyển mã Unicode" and counted in
        /// Tcvn3Skipped, since a Unicode font would show its letters wrong.
        /// </summary>
        private void FixFont(dynamic r, FormatStats st)
        {
            HashSet<string> fonts = FontsOf(r);
            if (IsLegacy(fonts)) { st.Tcvn3Skipped++; return; }
            bool symbols = fonts.Overlaps(KeepFonts);
            fonts.Remove(pack.FontName);
            fonts.ExceptWith(KeepFonts);
            if (fonts.Count == 0) return;
            st.FontsFixed++;
            if (!symbols) { r.Font.Name = pack.FontName; return; }
            // Mixed with a symbol font: only the words (or characters) in other fonts change.
            int n = (int)r.Words.Count;
            for (int i = 1; i <= n; i++)
            {
                dynamic w = r.Words.Item(i);
                string f = (string)w.Font.Name ?? "";
                if (f.Length > 0)
                {
                    if (!KeepFonts.Contains(f)) w.Font.Name = pack.FontName;
                    continue;
                }
                dynamic chars = w.Characters;
                int c = (int)chars.Count;
                for (int j = 1; j <= c; j++)
                    if (!KeepFonts.Contains((string)chars.Item(j).Font.Name ?? "")) chars.Item(j).Font.Name = pack.FontName;
            }
        }

        private static bool IsLegacy(HashSet<string> fonts) => fonts.Any(f => Tcvn3.IsTcvn3Font(f) || Vni.IsVniFont(f));
    }
}
