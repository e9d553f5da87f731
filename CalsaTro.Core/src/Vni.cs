using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CalsaTro.Core
{
    /// <summary>
    /// VNI fonts (VNI-Times...): a Vietnamese letter is its base letter followed by an accent
    /// code, e.g. "ộ" = "oä", "Việt" = "Vieät"; ơ, ư, đ and the toned i have one code each.
    /// </summary>
    public static class Vni
    {
        // Per vowel of Viet's rows, in tone order (none, huyền, hỏi, ngã, sắc, nặng).
        static readonly string[][] Codes = {
            new[] { "a", "aø", "aû", "aõ", "aù", "aï" },
            new[] { "aê", "aè", "aú", "aü", "aé", "aë" },
            new[] { "aâ", "aà", "aå", "aã", "aá", "aä" },
            new[] { "e", "eø", "eû", "eõ", "eù", "eï" },
            new[] { "eâ", "eà", "eå", "eã", "eá", "eä" },
            new[] { "i", "ì", "æ", "ó", "í", "ò" },
            new[] { "o", "oø", "oû", "oõ", "où", "oï" },
            new[] { "oâ", "oà", "oå", "oã", "oá", "oä" },
            new[] { "ô", "ôø", "ôû", "ôõ", "ôù", "ôï" },
            new[] { "u", "uø", "uû", "uõ", "uù", "uï" },
            new[] { "ö", "öø", "öû", "öõ", "öù", "öï" },
            new[] { "y", "yø", "yû", "yõ", "yù", "yî" },
        };
        const string Bases = "aăâeêioôơuưy";

        static readonly Dictionary<char, string> ToVni = Build();

        static Dictionary<char, string> Build()
        {
            var d = new Dictionary<char, string> { ['đ'] = "ñ", ['Đ'] = "Ñ" };
            for (int v = 0; v < Bases.Length; v++)
                for (int t = 0; t < 6; t++)
                {
                    d[Viet.Compose(Bases[v], t, false)] = Codes[v][t];
                    d[Viet.Compose(Bases[v], t, true)] = Codes[v][t].ToUpperInvariant();
                }
            return d;
        }

        /// <summary>
        /// VNI text → Unicode pairs, two-code keys first. Keys overlap ("ô" alone is ơ, "oâ" is ô),
        /// so a caller replaces every key with a placeholder before writing the values.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> Replacements { get; } =
            ToVni.Where(kv => kv.Value != kv.Key.ToString())
                 .Select(kv => new KeyValuePair<string, string>(kv.Value, kv.Key.ToString()))
                 .OrderByDescending(kv => kv.Key.Length).ToList();

        public static string FromUnicode(string text)
        {
            var sb = new StringBuilder(text.Length * 2);
            foreach (char c in text.Normalize(NormalizationForm.FormC))
                sb.Append(ToVni.TryGetValue(c, out string v) ? v : c.ToString());
            return sb.ToString();
        }

        public static bool IsVniFont(string fontName)
        {
            return !string.IsNullOrEmpty(fontName) && fontName.StartsWith("VNI", StringComparison.OrdinalIgnoreCase);
        }
    }
}
