/*
 * Finds list markers, headings and the first real letter of a paragraph. BulletLength measures a
 * leading bullet, and both IsHeading and FirstLetterIndex build on it. FirstLetterIndex also skips
 * one item number, and CapitalizeStart uses its result to uppercase that letter.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaTro.Core
{
    public static class TextTools
    {
        private static readonly char[] BulletChars = { '-', '+', '–', '—', '•', '*', '●', '▪', '◦', '\uF0B7', '\uF02D' };
        /// <summary>
        /// Matches a list marker followed by one whitespace character, such as "1.2 ", "a) ", "B. "
        /// or "IV. ". A dotted number may end with or without a final dot.
        /// </summary>
        private static readonly Regex Numbered = new Regex(@"^(\d+(\.\d+)*\.?|[a-zđ]\)|[A-HĐ]\.|[IVXL]{1,6}\.)\s", RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns the bullet plus the whitespace after it, so "-  x" gives 3. A bullet with no
        /// space or tab right after it, as in "-5", gives 0.
        /// </summary>
        public static int BulletLength(string text)
        {
            if (string.IsNullOrEmpty(text) || Array.IndexOf(BulletChars, text[0]) < 0)
            {
                return 0;
            }
            if (text.Length < 2 || (text[1] != ' ' && text[1] != '\t'))
            {
                return 0;
            }
            int i = 1;
            while (i < text.Length && (text[i] == ' ' || text[i] == '\t'))
            {
                i++;
            }
            return i;
        }

        private static readonly string[] HeadingWords = { "ĐIỀU ", "CHƯƠNG ", "PHẦN ", "MỤC " };

        /// <summary>
        /// Checks run in order. Text starting with a bullet is never a heading. A heading word or
        /// list number makes it one. Uppercase text of at most 120 characters with at least one
        /// cased letter also counts. Anything else passes only if bold, at most 150 characters, and
        /// not ending in '.', ';' or ','.
        /// </summary>
        public static bool IsHeading(string text, bool bold)
        {
            string t = (text ?? "").Trim();
            if (t.Length == 0 || BulletLength(t) > 0)
            {
                return false;
            }
            string up = t.ToUpperInvariant();
            if (HeadingWords.Any(w => up.StartsWith(w, StringComparison.Ordinal)))
            {
                return true;
            }
            if (Numbered.IsMatch(t))
            {
                return true;
            }
            char last = t[t.Length - 1];
            if (t.Length <= 120 && t == up && t != t.ToLowerInvariant())
            {
                return true;
            }
            return bold && t.Length <= 150 && last != '.' && last != ';' && last != ',';
        }

        /// <summary>
        /// Unlike Numbered, a dotted number here must end in a dot, digits may take ")", and all
        /// following whitespace is consumed.
        /// </summary>
        private static readonly Regex ItemNumber = new Regex(@"^(\d+(\.\d+)*\.|\d+\)|[a-zđ]\)|[A-HĐ]\.|[IVXL]{1,6}\.)\s+", RegexOptions.CultureInvariant);

        /// <summary>
        /// Skips leading whitespace, one bullet, one item number, and then any whitespace, quotes
        /// or opening brackets. For "- a) “xin" the position moves to 2, then 5, then 6, and 6 is
        /// returned because 'x' is a letter. Otherwise the result is -1.
        /// </summary>
        public static int FirstLetterIndex(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return -1;
            }
            int i = 0;
            while (i < text.Length && (text[i] == ' ' || text[i] == '\t'))
            {
                i++;
            }
            int b = BulletLength(text.Substring(i));
            if (b > 0)
            {
                i += b;
            }
            var match = ItemNumber.Match(text.Substring(i));
            if (match.Success)
            {
                i += match.Length;
            }
            while (i < text.Length && (text[i] == ' ' || text[i] == '\t' || "\"'“‘(«[".IndexOf(text[i]) >= 0))
            {
                i++;
            }
            return i < text.Length && char.IsLetter(text[i]) ? i : -1;
        }

        /// <summary>
        /// Returns null instead of the text when there is no first letter or it is already not
        /// lowercase.
        /// </summary>
        public static string CapitalizeStart(string text)
        {
            int i = FirstLetterIndex(text);
            if (i < 0 || !char.IsLower(text[i]))
            {
                return null;
            }
            return text.Substring(0, i) + char.ToUpper(text[i], System.Globalization.CultureInfo.InvariantCulture) + text.Substring(i + 1);
        }
    }
}
