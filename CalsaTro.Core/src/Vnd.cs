/*
 * Parses Vietnamese money text into a long and reads a long amount aloud as Vietnamese words.
 * TryParse strips a trailing unit, checks the digit grouping and parses at most 18 digits. Read
 * passes the amount to Words, which splits off billions recursively and reads each three-digit
 * group below a billion through Group, while VndOptions picks word variants, the suffix and
 * capitalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CalsaTro.Core
{
    /// <summary>Cách đọc số tiền thành chữ.</summary>
    [DataContract]
    public sealed class VndOptions
    {
        [DataMember] public bool ThousandAsNgan { get; set; }
        [DataMember] public bool ZeroTensAsLe { get; set; }
        [DataMember] public bool FourAsTu { get; set; }
        [DataMember] public bool CapitalizeFirst { get; set; } = true;
        [DataMember] public string Suffix { get; set; } = "đồng";
    }

    /// <summary>Số tiền thành chữ: 1.250.000 → "Một triệu hai trăm năm mươi nghìn đồng".</summary>
    public static class VndReader
    {
        static readonly string[] Digits = { "không", "một", "hai", "ba", "bốn", "năm", "sáu", "bảy", "tám", "chín" };

        /// <summary>Digits with "." "," or spaces between groups, and an optional "đ"/"đồng" after.</summary>
        public static bool TryParse(string text, out long amount)
        {
            amount = 0;
            string s = (text ?? "").Trim();
            foreach (string unit in new[] { "đồng", "đ" })
                if (s.EndsWith(unit, StringComparison.OrdinalIgnoreCase)) { s = s.Substring(0, s.Length - unit.Length); break; }
            // The backreference \2 makes every separator match the first one, so "1.250.000" and
            // "1250000" pass but "1.250,000" fails.
            if (!System.Text.RegularExpressions.Regex.IsMatch(s = s.Trim(), @"^(\d+|\d{1,3}([., ])\d{3}(\2\d{3})*)$")) return false;
            s = s.Replace(".", "").Replace(",", "").Replace(" ", "");
            // The 18-digit cap keeps the value inside the range of a long.
            return s.Length > 0 && s.Length <= 18 && s.All(c => c >= '0' && c <= '9') && long.TryParse(s, out amount);
        }

        public static string Read(long amount, VndOptions o)
        {
            // Only zero reads the bare digit word "không"; Words itself skips zero groups.
            string words = amount == 0 ? Digits[0] : Words(amount, true, o);
            if (!string.IsNullOrEmpty(o.Suffix)) words += " " + o.Suffix;
            return o.CapitalizeFirst ? char.ToUpperInvariant(words[0]) + words.Substring(1) : words;
        }

        // Above a billion the reading repeats: 1.000.000.000.000 = "một nghìn tỷ".
        static string Words(long n, bool leading, VndOptions o)
        {
            if (n >= 1000000000)
            {
                long rest = n % 1000000000;
                // Trace for 1.000.000.000.000: the head is Words(1000) = "một nghìn" plus "tỷ",
                // and the rest is 0, so nothing follows.
                string head = Words(n / 1000000000, leading, o) + " tỷ";
                return rest == 0 ? head : head + " " + Words(rest, false, o);
            }
            string[] units = { "", o.ThousandAsNgan ? "ngàn" : "nghìn", "triệu" };
            var parts = new List<string>();
            int top = n >= 1000000 ? 2 : n >= 1000 ? 1 : 0;
            for (int g = top; g >= 0; g--)
            {
                // For 1.250.000, top is 2, so the groups read 1, then 250, then 0, and the 0 group
                // is skipped.
                int group = (int)(n / (long)Math.Pow(1000, g) % 1000);
                if (group == 0) continue;
                // Only the number's first group skips its zero hundreds, so 1.005.000 reads "một
                // triệu không trăm linh năm nghìn".
                parts.Add(Group(group, !(leading && g == top), o) + (units[g].Length > 0 ? " " + units[g] : ""));
            }
            return string.Join(" ", parts);
        }

        // full: a group after a higher one reads its hundreds even when zero ("không trăm").
        static string Group(int n, bool full, VndOptions o)
        {
            int h = n / 100, t = n / 10 % 10, u = n % 10;
            var w = new List<string>();
            if (full || h > 0) w.Add(Digits[h] + " trăm");
            // "linh" or "lẻ" needs the hundreds word before it, so a leading 5 reads plain "năm".
            if (t == 0 && u > 0 && w.Count > 0) w.Add(o.ZeroTensAsLe ? "lẻ" : "linh");
            if (t == 1) w.Add("mười");
            if (t > 1) w.Add(Digits[t] + " mươi");
            // 21 reads "hai mươi mốt" and 15 reads "mười lăm", but 14 stays "mười bốn" because
            // "tư" needs tens above one.
            if (u == 1 && t > 1) w.Add("mốt");
            else if (u == 4 && t > 1) w.Add(o.FourAsTu ? "tư" : "bốn");
            else if (u == 5 && t > 0) w.Add("lăm");
            else if (u > 0) w.Add(Digits[u]);
            return string.Join(" ", w);
        }
    }
}
