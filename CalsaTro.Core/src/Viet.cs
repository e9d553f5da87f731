using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CalsaTro.Core
{
    /// <summary>
    /// Vietnamese letters. Tones are numbered 0 none, 1 huyền, 2 hỏi, 3 ngã, 4 sắc, 5 nặng.
    /// </summary>
    public static class Viet
    {
        // One row per vowel: the bare vowel, then its five toned forms in tone order.
        static readonly string[] Rows = {
            "aàảãáạ", "ăằẳẵắặ", "âầẩẫấậ", "eèẻẽéẹ", "êềểễếệ", "iìỉĩíị",
            "oòỏõóọ", "ôồổỗốộ", "ơờởỡớợ", "uùủũúụ", "ưừửữứự", "yỳỷỹýỵ" };

        static readonly Dictionary<char, KeyValuePair<char, int>> Parts = BuildParts();

        static Dictionary<char, KeyValuePair<char, int>> BuildParts()
        {
            var d = new Dictionary<char, KeyValuePair<char, int>>();
            foreach (string row in Rows)
                for (int t = 0; t < row.Length; t++)
                    d[row[t]] = new KeyValuePair<char, int>(row[0], t);
            return d;
        }

        /// <summary>True for a Vietnamese vowel, with or without tone, in either case.</summary>
        public static bool Decompose(char c, out char baseLower, out int tone)
        {
            if (Parts.TryGetValue(char.ToLowerInvariant(c), out var p))
            {
                baseLower = p.Key; tone = p.Value;
                return true;
            }
            baseLower = char.ToLowerInvariant(c); tone = 0;
            return false;
        }

        /// <summary>A base that is not a vowel comes back unchanged apart from its case.</summary>
        public static char Compose(char baseChar, int tone, bool upper)
        {
            char c = char.ToLowerInvariant(baseChar);
            foreach (string row in Rows)
                if (row[0] == c) { c = row[tone]; break; }
            return upper ? char.ToUpperInvariant(c) : c;
        }

        public static bool IsVowel(char c) => Parts.ContainsKey(char.ToLowerInvariant(c));

        /// <summary>
        /// Drops the tone marks and keeps ă â ê ô ơ ư đ. tone is the last mark found; markCount
        /// counts the letters that carry one.
        /// </summary>
        public static string StripTone(string lowerNfc, out int tone, out int markCount)
        {
            tone = 0; markCount = 0;
            var sb = new StringBuilder(lowerNfc.Length);
            foreach (char c in lowerNfc)
            {
                if (Parts.TryGetValue(c, out var p))
                {
                    if (p.Value != 0) { tone = p.Value; markCount++; }
                    sb.Append(p.Key);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>"Cộng hòa" → "Cong hoa": every mark goes, đ becomes d.</summary>
        public static string Unsign(string s)
        {
            var sb = new StringBuilder(s.Length);
            foreach (char c in s.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark) continue;
                sb.Append(c == 'đ' ? 'd' : c == 'Đ' ? 'D' : c);
            }
            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static bool HasDiacritics(string s) => Unsign(s) != s.Normalize(NormalizationForm.FormC);
    }
}
