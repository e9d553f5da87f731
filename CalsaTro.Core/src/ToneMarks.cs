/*
 * Moves a tone mark between the two vowels at the end of a word for the pairs oa, oe and uy.
 * ToNewStyle puts the mark on the first vowel and ToOldStyle on the second, both through Move.
 * Convert rewrites every letter run in a text this way, and PlanReplacements lists the distinct
 * words that would change.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CalsaTro.Core
{
    public static class ToneMarks
    {
        public static string ToNewStyle(string word)
        {
            return Move(word, true);
        }

        public static string ToOldStyle(string word)
        {
            return Move(word, false);
        }

        /// <summary>
        /// Only the last two letters are examined, and both must split through Viet.Decompose into
        /// a base letter and a tone, with 0 treated as no tone. The pair uy after q is left alone,
        /// as is any pair preceded by another vowel. A mark moves only from the other vowel onto a
        /// toneless target, so toward the first vowel "hoà" becomes "hòa". The case of each letter
        /// is kept.
        /// </summary>
        private static string Move(string w, bool toFirst)
        {
            int n = w.Length;
            if (n < 2)
            {
                return w;
            }
            char v1 = w[n - 2];
            char v2 = w[n - 1];
            if (!Viet.Decompose(v1, out char b1, out int t1) || !Viet.Decompose(v2, out char b2, out int t2))
            {
                return w;
            }
            bool movablePair = (b1 == 'o' && (b2 == 'a' || b2 == 'e')) ||
                          (b1 == 'u' && b2 == 'y' && (n < 3 || char.ToLowerInvariant(w[n - 3]) != 'q'));
            if (!movablePair)
            {
                return w;
            }
            if (n >= 3 && Viet.IsVowel(w[n - 3]))
            {
                return w;
            }
            bool up1 = char.IsUpper(v1);
            bool up2 = char.IsUpper(v2);
            if (toFirst && t1 == 0 && t2 != 0)
            {
                return w.Substring(0, n - 2) + Viet.Compose(b1, t2, up1) + Viet.Compose(b2, 0, up2);
            }
            if (!toFirst && t1 != 0 && t2 == 0)
            {
                return w.Substring(0, n - 2) + Viet.Compose(b1, 0, up1) + Viet.Compose(b2, t1, up2);
            }
            return w;
        }

        /// <summary>
        /// Matches runs of letters only, so digits and punctuation split words and are never
        /// changed.
        /// </summary>
        private static readonly Regex Word = new Regex(@"[\p{L}]+", RegexOptions.Compiled);

        /// <summary>
        /// Each distinct word is planned once and kept only if it changes. Keys are case-sensitive,
        /// so "Hoà" and "hoà" are separate entries.
        /// </summary>
        public static Dictionary<string, string> PlanReplacements(string text, bool toNew)
        {
            var dict = new Dictionary<string, string>();
            foreach (Match m in Word.Matches(text))
            {
                string w = m.Value;
                if (dict.ContainsKey(w))
                {
                    continue;
                }
                string r = toNew ? ToNewStyle(w) : ToOldStyle(w);
                if (r != w)
                {
                    dict[w] = r;
                }
            }
            return dict;
        }

        public static string Convert(string text, bool toNew)
        {
            return Word.Replace(text, m => toNew ? ToNewStyle(m.Value) : ToOldStyle(m.Value));
        }
    }
}
