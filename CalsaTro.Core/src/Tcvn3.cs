/*
 * Converts text between Unicode and a single-byte Vietnamese encoding used by fonts whose names
 * start with ".Vn". Build pairs each number in a code table with the Unicode lowercase letter at
 * the same position and adds seven uppercase codes, and Map keeps that result for the class.
 * ToUnicode runs ConvertChar on each character. FromUnicode inverts Map on every call to convert
 * the other way.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CalsaTro.Core
{
    public static class Tcvn3
    {
        private static Dictionary<char, char> Build()
        {
            // Codes and the letters of unicodeLower are paired by position, so both must keep the
            // same order and length. The check below turns any drift into an error the first time
            // the class is used.
            int[] lowerCodes = { 181,182,183,184,185, 168,187,188,189,190, 198,169,199,200,201,202,203, 174,204,206,207,208,209,
                170,210,211,212,213,214,215,216,220,221,222,223, 225,226,227,228,171,
                229,230,231,232,233,172, 234,235,236,237,238,239, 241,242,243,244,173,
                245,246,247,248,249,250,251,252,253,254 };
            string unicodeLower = "àảãáạăằẳẵắặâầẩẫấậđèẻẽéẹêềểễếệìỉĩíịòỏõóọôồổỗốộơờởỡớợùủũúụưừửữứựỳỷỹýỵ";
            if (unicodeLower.Length != lowerCodes.Length)
            {
                throw new InvalidOperationException("TCVN3 table mismatch");
            }
            var map = new Dictionary<char, char>();
            for (int i = 0; i < lowerCodes.Length; i++)
            {
                map[(char)lowerCodes[i]] = unicodeLower[i];
            }
            // These seven are the only uppercase entries. Other capitals come from uppercasing in
            // ConvertChar or from the lowercase retry in FromUnicode.
            map['\u00A1'] = 'Ă';
            map['\u00A2'] = 'Â';
            map['\u00A3'] = 'Ê';
            map['\u00A4'] = 'Ô';
            map['\u00A5'] = 'Ơ';
            map['\u00A6'] = 'Ư';
            map['\u00A7'] = 'Đ';
            return map;
        }

        private static readonly Dictionary<char, char> Map = Build();

        public static IEnumerable<KeyValuePair<char, char>> Pairs => Map;

        public static bool IsTcvn3Font(string fontName)
        {
            return !string.IsNullOrEmpty(fontName) && fontName.StartsWith(".Vn", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A font counts as capital-only when its name has the ".Vn" prefix and ends in a capital
        /// H; the check is case-sensitive, so a trailing lowercase h does not count.
        /// </summary>
        public static bool IsUpperFont(string fontName)
        {
            return IsTcvn3Font(fontName) && fontName.EndsWith("H", StringComparison.Ordinal);
        }

        /// <summary>
        /// Characters from 0xF020 to 0xF0FF are first shifted down by 0xF000, so 0xF0B5 is looked
        /// up as 0xB5. A mapped code becomes its Unicode letter, and anything else passes through.
        /// When upper is set, either result is uppercased with invariant rules.
        /// </summary>
        public static char ConvertChar(char c, bool upper)
        {
            if (c >= 0xF020 && c <= 0xF0FF)
            {
                c = (char)(c - 0xF000);
            }
            if (Map.TryGetValue(c, out char u))
            {
                return upper ? char.ToUpperInvariant(u) : u;
            }
            return upper ? char.ToUpperInvariant(c) : c;
        }

        public static string ToUnicode(string text, bool upperFont = false)
        {
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                sb.Append(ConvertChar(c, upperFont));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The reverse map is rebuilt on every call. A character with no entry is retried in
        /// lowercase, so a capital without its own code, such as Á, comes back as the code for á.
        /// Characters found in neither form are copied unchanged.
        /// </summary>
        public static string FromUnicode(string text)
        {
            var back = new Dictionary<char, char>();
            foreach (var pair in Map)
            {
                back[pair.Value] = pair.Key;
            }
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (back.TryGetValue(c, out char t))
                {
                    sb.Append(t);
                }
                else if (back.TryGetValue(char.ToLowerInvariant(c), out char tl))
                {
                    sb.Append(tl);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
