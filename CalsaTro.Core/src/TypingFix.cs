using System.Collections.Generic;
using System.Linq;

namespace CalsaTro.Core
{
    /// <summary>
    /// Telex or VNI keystrokes left in the text when the input method was off: "coong", "co6ng"
    /// → "công", "Vieetj", "Vie65t" → "Việt".
    /// </summary>
    public static class TypingFix
    {
        public enum Method { Vni, Telex }

        // Real words that are spelled with "oo" and so are not Telex leftovers.
        static readonly HashSet<string> RealOoWords = new HashSet<string> { "boong", "xoong" };

        /// <summary>
        /// Returns the word the keystrokes spell, or null when the token is not such a leftover:
        /// only plain ASCII tokens with a lowercase letter are read (so "UBND", "CO2" and "A4"
        /// stay), and only a result that is a Vietnamese syllable counts.
        /// </summary>
        public static string Decode(string token, out Method method)
        {
            method = token.Any(char.IsDigit) ? Method.Vni : Method.Telex;
            if (token.Length < 2 || token.Any(c => c > 127) || !token.Any(char.IsLower)
                || !char.IsLetter(token[0]) || RealOoWords.Contains(token.ToLowerInvariant()))
                return null;
            if (method == Method.Vni && token.Count(char.IsLetter) < 2) return null;

            var buf = new List<char>();
            int tone = 0;
            bool changed = false;
            foreach (char k in token)
            {
                char c = char.ToLowerInvariant(k);
                int last = buf.Count - 1;
                char prev = last >= 0 ? char.ToLowerInvariant(buf[last]) : '\0';
                if (method == Method.Vni && char.IsDigit(k))
                {
                    int at;
                    switch (k)
                    {
                        case '1': case '2': case '3': case '4': case '5':
                            if (tone != 0 || !buf.Any(Viet.IsVowel)) return null;
                            tone = new[] { 0, 4, 1, 2, 3, 5 }[k - '0'];
                            break;
                        case '6':
                            at = buf.FindLastIndex(x => "aeo".IndexOf(char.ToLowerInvariant(x)) >= 0);
                            if (at < 0) return null;
                            Set(buf, at, "âêô"["aeo".IndexOf(char.ToLowerInvariant(buf[at]))]);
                            break;
                        case '7':
                            if (!Horn(buf)) return null;
                            break;
                        case '8':
                            at = buf.FindLastIndex(x => char.ToLowerInvariant(x) == 'a');
                            if (at < 0) return null;
                            Set(buf, at, 'ă');
                            break;
                        case '9':
                            at = buf.FindIndex(x => char.ToLowerInvariant(x) == 'd');
                            if (at < 0) return null;
                            Set(buf, at, 'đ');
                            break;
                        default:
                            return null;
                    }
                    changed = true;
                }
                else if (method == Method.Telex && "sfrxj".IndexOf(c) >= 0 && tone == 0 && buf.Any(Viet.IsVowel))
                {
                    tone = new[] { 4, 1, 2, 3, 5 }["sfrxj".IndexOf(c)];
                    changed = true;
                }
                else if (method == Method.Telex && c == 'd' && prev == 'd')
                {
                    Set(buf, last, 'đ');
                    changed = true;
                }
                else if (method == Method.Telex && "aeo".IndexOf(c) >= 0 && prev == c)
                {
                    Set(buf, last, "âêô"["aeo".IndexOf(c)]);
                    changed = true;
                }
                else if (method == Method.Telex && c == 'w')
                {
                    if (!Horn(buf)) return null;
                    changed = true;
                }
                else buf.Add(k);
            }
            if (!changed) return null;

            if (tone != 0)
            {
                int at = ToneIndex(buf);
                Viet.Decompose(buf[at], out char b, out _);
                buf[at] = Viet.Compose(b, tone, char.IsUpper(buf[at]));
            }
            string word = new string(buf.ToArray());
            return SpellChecker.IsValidSyllable(word.ToLowerInvariant()) ? word : null;
        }

        // Keeps the letter's case.
        static void Set(List<char> buf, int i, char lower) =>
            buf[i] = char.IsUpper(buf[i]) ? char.ToUpperInvariant(lower) : lower;

        // Telex w / VNI 7: "uo" → "ươ", otherwise the last a, o or u gets its breve or horn.
        static bool Horn(List<char> buf)
        {
            string low = new string(buf.ToArray()).ToLowerInvariant();
            int uo = low.LastIndexOf("uo", System.StringComparison.Ordinal);
            if (uo >= 0) { Set(buf, uo, 'ư'); Set(buf, uo + 1, 'ơ'); return true; }
            int at = low.LastIndexOfAny(new[] { 'a', 'o', 'u' });
            if (at < 0) return false;
            Set(buf, at, "ăơư"["aou".IndexOf(low[at])]);
            return true;
        }

        /// <summary>
        /// Where the tone mark goes (as ToneMarks.ToNewStyle has it: "hòa", "thủy"): on the last of ă â ê ô ơ ư
        /// if any; else, after the u of "qu" and the i of "gi", on the last vowel before a final
        /// consonant, the first of two vowels or the middle of three.
        /// </summary>
        static int ToneIndex(List<char> buf)
        {
            string low = new string(buf.ToArray()).ToLowerInvariant();
            int hat = low.LastIndexOfAny("ăâêôơư".ToCharArray());
            if (hat >= 0) return hat;
            int end = low.Length - 1;
            while (!Viet.IsVowel(low[end])) end--;
            int start = end;
            while (start > 0 && Viet.IsVowel(low[start - 1])) start--;
            if (start > 0 && start < end && (low[start - 1] == 'q' && low[start] == 'u' || low[start - 1] == 'g' && low[start] == 'i'))
                start++;
            if (end < low.Length - 1) return end;
            int n = end - start + 1;
            return n == 1 ? start : n == 2 ? start : start + 1;
        }
    }
}
