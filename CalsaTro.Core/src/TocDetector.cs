/*
 * Finds table-of-contents headings among paragraphs and gives each a level. Detect classifies each
 * non-table paragraph with Classify, checks that letter labels run in order, and filters
 * candidates with LooksLikeHeading. It also joins a bare label such as "CHƯƠNG 1" with a title on
 * the next paragraph, then nests levels by the rank of each kind. Levels from the document's own
 * outline, read through FromOutline, then override or add to the detected ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaTro.Core
{
    public sealed class TocParagraph
    {
        public int Index { get; set; }
        public string Text { get; set; } = "";
        public bool Bold { get; set; }
        public bool Centered { get; set; }
        public bool InTable { get; set; }
        /// <summary>
        /// FromOutline reads only values 1 to 9, so the default 10 means no outline level.
        /// </summary>
        public int OutlineLevel { get; set; } = 10;
    }

    public sealed class TocEntry
    {
        public int Index { get; set; }
        public string Text { get; set; } = "";
        public int Level { get; set; }
        public string Kind { get; set; } = "";
        /// <summary>
        /// Position of the next paragraph that Detect merged in as this entry's title, or -1 when
        /// no paragraph was merged.
        /// </summary>
        public int TitleIndex { get; set; } = -1;
        public bool FromDocument { get; set; }
        public bool Include { get; set; } = true;

        public override string ToString()
        {
            return $"{Level}: {Text}";
        }
    }

    public static class TocDetector
    {
        private const RegexOptions CI = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        /// <summary>
        /// Lookahead that ends a keyword's number at the end of the text, at whitespace or at
        /// punctuation, so "CHƯƠNG 12A" does not match at all.
        /// </summary>
        private const string After = @"(?=$|[\s.:\-–—)])";
        private static readonly Regex Part = new Regex(@"^PHẦN\s+(THỨ\s+(NHẤT|HAI|BA|TƯ|BỐN|NĂM|SÁU|BẢY|TÁM|CHÍN|MƯỜI)|[IVXLC]+|\d{1,2})" + After, CI);
        private static readonly Regex Chapter = new Regex(@"^CHƯƠNG\s+([IVXLC]+|\d{1,2})" + After, CI);
        private static readonly Regex Section = new Regex(@"^MỤC\s+(\d{1,2}|[IVXLC]+)" + After, CI);
        /// <summary>
        /// A dot or colon is required after the number, as in "Điều 5." or "ĐIỀU 12a:", so a
        /// sentence that only starts with the word is not taken.
        /// </summary>
        private static readonly Regex Article = new Regex(@"^ĐIỀU\s+\d{1,3}[a-zđ]?\s*[.:]", CI);
        /// <summary>
        /// Accepts any run of up to six of I, V, X, L and C. Classify then checks the run against
        /// RomanValue, which rejects a run such as "IIII".
        /// </summary>
        private static readonly Regex Roman = new Regex(@"^([IVXLC]{1,6})\s*[.)\-–—:]\s*(?=\S)", RegexOptions.CultureInvariant);
        private static readonly Regex Letter = new Regex(@"^([A-ZĐ])\s*[.)\-–—:]\s*(?=\S)", RegexOptions.CultureInvariant);
        /// <summary>
        /// Group 1 holds one to four dot-separated numbers of one or two digits. Group 2 is either
        /// punctuation or whitespace only, and Classify uses that difference.
        /// </summary>
        private static readonly Regex Numbered = new Regex(@"^(\d{1,2}(?:\.\d{1,2}){0,3})(\s*[.)\-–—:]\s*|\s+)(?=\S)", RegexOptions.CultureInvariant);
        private static readonly Regex RomanValue = new Regex(@"^M{0,3}(CM|CD|D?C{0,3})(XC|XL|L?X{0,3})(IX|IV|V?I{0,3})$", RegexOptions.CultureInvariant);

        private static readonly HashSet<string> Special = new HashSet<string>(StringComparer.Ordinal)
        {
            "MỞ ĐẦU", "LỜI MỞ ĐẦU", "PHẦN MỞ ĐẦU", "LỜI NÓI ĐẦU", "LỜI GIỚI THIỆU", "LỜI CAM ĐOAN", "LỜI CẢM ƠN",
            "LỜI TỰA", "ĐẶT VẤN ĐỀ", "TÓM TẮT", "TỔNG QUAN", "NỘI DUNG", "PHẦN NỘI DUNG",
            "KẾT LUẬN", "PHẦN KẾT LUẬN", "KẾT LUẬN VÀ KIẾN NGHỊ", "KẾT LUẬN VÀ ĐỀ XUẤT", "KẾT LUẬN CHUNG",
            "KIẾN NGHỊ", "ĐỀ XUẤT", "ĐỀ XUẤT, KIẾN NGHỊ", "KIẾN NGHỊ, ĐỀ XUẤT", "LỜI KẾT", "KẾT LUẬN CHƯƠNG",
            "TÀI LIỆU THAM KHẢO", "DANH MỤC TÀI LIỆU THAM KHẢO",
            "PHỤ LỤC", "CÁC PHỤ LỤC",
            "DANH MỤC CÁC CHỮ VIẾT TẮT", "DANH MỤC CHỮ VIẾT TẮT", "BẢNG CHỮ VIẾT TẮT", "CHỮ VIẾT TẮT",
            "DANH MỤC BẢNG", "DANH MỤC BẢNG BIỂU", "DANH MỤC CÁC BẢNG",
            "DANH MỤC HÌNH", "DANH MỤC CÁC HÌNH", "DANH MỤC SƠ ĐỒ", "DANH MỤC HÌNH VẼ", "DANH MỤC BIỂU ĐỒ",
            "DANH MỤC CÔNG TRÌNH CỦA TÁC GIẢ", "DANH MỤC CÁC CÔNG TRÌNH ĐÃ CÔNG BỐ"
        };

        private static readonly Regex Appendix = new Regex(
            @"^PHỤ\s+LỤC(\s+(SỐ\s+)?([IVXLC]+|\d{1,2}|[A-Z]))?\s*[.:\-–—]?\s*", CI);

        /// <summary>
        /// A smaller rank means an outer heading. The kinds "special" and "outline" have no rank
        /// here.
        /// </summary>
        private static readonly Dictionary<string, int> Rank = new Dictionary<string, int>
        {
            { "part", 0 }, { "letter", 1 }, { "chapter", 2 }, { "section", 3 }, { "article", 4 },
            { "roman", 5 }, { "num1", 6 }, { "num2", 7 }, { "num3", 8 }, { "num4", 9 }
        };

        /// <summary>
        /// Case and trailing dots or colons are ignored, so "Mục lục:" matches.
        /// </summary>
        public static bool IsTocTitle(string text)
        {
            return Upper(Norm(text)).TrimEnd('.', ':') == "MỤC LỤC";
        }

        public static string KindName(string kind)
        {
            switch (kind)
            {
                case "part": return "Phần";
                case "letter": return "A, B, C";
                case "chapter": return "Chương";
                case "section": return "Mục";
                case "article": return "Điều";
                case "roman": return "I, II, III";
                case "num1": return "1, 2, 3";
                case "num2": return "1.1";
                case "num3": return "1.1.1";
                case "num4": return "1.1.1.1";
                case "special": return "Không số";
                default: return "Có sẵn";
            }
        }

        public static string Norm(string s)
        {
            return Regex.Replace(s ?? "", @"[\s\u00A0]+", " ").Trim();
        }

        private static string Upper(string s)
        {
            return (s ?? "").ToUpperInvariant();
        }

        /// <summary>
        /// True only when the text has at least two letters and none of them is lowercase, so "A1"
        /// gives false.
        /// </summary>
        public static bool IsAllCaps(string s)
        {
            int letters = 0;
            foreach (char c in s ?? "")
            {
                if (char.IsLetter(c))
                {
                    letters++;
                    if (char.IsLower(c))
                    {
                        return false;
                    }
                }
            }
            return letters >= 2;
        }

        /// <summary>
        /// Tries the patterns in a fixed order and returns the first kind that matches, or null.
        /// Roman is tried before Letter, so "C." is classed as roman while "A." and "D." are
        /// letter; the letter pass in Detect sorts C back out. label receives the marker and rest
        /// the title after it.
        /// </summary>
        public static string Classify(string text, out string label, out string rest)
        {
            string t = Norm(text);
            label = "";
            rest = t;
            Match m;
            if ((m = Part.Match(t)).Success)
            {
                return Cut(t, m, "part", out label, out rest);
            }
            if ((m = Chapter.Match(t)).Success)
            {
                return Cut(t, m, "chapter", out label, out rest);
            }
            if ((m = Section.Match(t)).Success)
            {
                return Cut(t, m, "section", out label, out rest);
            }
            if ((m = Article.Match(t)).Success)
            {
                return Cut(t, m, "article", out label, out rest);
            }
            if ((m = Roman.Match(t)).Success && RomanValue.IsMatch(m.Groups[1].Value))
            {
                return Cut(t, m, "roman", out label, out rest);
            }
            if ((m = Letter.Match(t)).Success)
            {
                return Cut(t, m, "letter", out label, out rest);
            }
            if ((m = Numbered.Match(t)).Success)
            {
                // Depth is the number of dotted parts, so "1.2.3 Tiêu đề" becomes num3.
                int depth = m.Groups[1].Value.Split('.').Length;
                // A digit right after the match means the number was cut short. For "10.000 người"
                // the pattern reaches only "10." and the next character is 0, so no kind is
                // returned.
                if (m.Length < t.Length && char.IsDigit(t[m.Length]))
                {
                    return null;
                }
                // A single number followed only by whitespace, as in "3 người", is plain text and
                // is not classified.
                if (depth == 1 && m.Groups[2].Value.Trim().Length == 0)
                {
                    return null;
                }
                return Cut(t, m, "num" + depth, out label, out rest);
            }
            // Unnumbered headings are compared in uppercase with trailing colons and dots removed.
            // An appendix line counts only up to 80 characters. The whole text becomes the label,
            // and rest is empty.
            string key = Upper(t).TrimEnd(':', '.').Trim();
            if (Special.Contains(key) || (Appendix.IsMatch(t) && t.Length <= 80))
            {
                label = t;
                rest = "";
                return "special";
            }
            return null;
        }

        private static string Cut(string t, Match m, string kind, out string label, out string rest)
        {
            label = t.Substring(0, m.Length).Trim();
            // Leading dots, colons and dashes are removed from rest, so "Chương 1 - Mở đầu" gives
            // rest "Mở đầu".
            rest = t.Substring(m.Length).Trim().TrimStart('.', ':', '-', '–', '—').Trim();
            return kind;
        }

        private static bool EndsWithAny(string s, string chars)
        {
            return s.Length > 0 && chars.IndexOf(s[s.Length - 1]) >= 0;
        }

        /// <summary>
        /// Applies length and end-punctuation limits that depend on the kind. Part, chapter and
        /// section headings need at most 220 characters and no final ';' or ','. An article needs a
        /// title of 1 to 120 characters that does not end in '.', ';' or ','.
        /// </summary>
        private static bool LooksLikeHeading(string kind, string text, string rest, bool bold, bool caps, bool listNeighbour)
        {
            int len = text.Length;
            switch (kind)
            {
                case "special":
                    return caps || bold;
                case "chapter":
                case "section":
                case "part":
                    return len <= 220 && !EndsWithAny(text, ";,");
                case "article":
                    return rest.Length > 0 && rest.Length <= 120 && !EndsWithAny(rest, ".;,");
                // A roman or letter heading that ends in '.' fails above 80 characters. Otherwise
                // it passes if bold, if caps, or if it is at most 100 characters without a final
                // '.' or ':'.
                case "roman":
                case "letter":
                    if (len > 220 || EndsWithAny(text, ";,"))
                    {
                        return false;
                    }
                    if (EndsWithAny(text, ".") && len > 80)
                    {
                        return false;
                    }
                    return bold || caps || (len <= 100 && !EndsWithAny(text, ".:"));
                // A bold or caps num1 line fails only when it ends in '.' and is over 100
                // characters. A plain one must also stay clear of neighbouring plain num1 lines.
                case "num1":
                    if (len > 200 || EndsWithAny(text, ";,"))
                    {
                        return false;
                    }
                    if (bold || caps)
                    {
                        return !EndsWithAny(text, ".") || len <= 100;
                    }
                    return len <= 100 && !EndsWithAny(text, ".:;,") && !listNeighbour;
                default:
                    if (len > 220 || EndsWithAny(text, ";,"))
                    {
                        return false;
                    }
                    if (EndsWithAny(text, ".") && len > 120)
                    {
                        return false;
                    }
                    return bold || caps || len <= 150;
            }
        }

        public static List<TocEntry> Detect(IList<TocParagraph> paras)
        {
            // kinds, labels and rests run parallel to body, so k is a position in body, while
            // TocEntry.Index keeps the paragraph's own Index.
            List<TocParagraph> body = paras.Where(p => !p.InTable && Norm(p.Text).Length > 0).ToList();
            var result = new List<TocEntry>();
            string[] kinds = new string[body.Count];
            string[] labels = new string[body.Count];
            string[] rests = new string[body.Count];
            for (int i = 0; i < body.Count; i++)
            {
                kinds[i] = Classify(body[i].Text, out labels[i], out rests[i]);
            }
            // A letter heading is kept only if it is 'A' or the letter right after the last
            // accepted one. Otherwise its kind is cleared. seen carries across other paragraphs. A
            // one-letter roman label that continues the run, such as "C." after "B", becomes a
            // letter.
            char seen = '\0';
            for (int i = 0; i < body.Count; i++)
            {
                char raw = labels[i].Length > 0 ? labels[i][0] : '\0';
                bool ok = raw == 'A' || (seen != '\0' && raw == seen + 1);
                if (kinds[i] == "letter")
                {
                    if (ok)
                    {
                        seen = raw;
                    }
                    else
                    {
                        kinds[i] = null;
                    }
                }
                else if (kinds[i] == "roman" && ok && raw != 'A' &&
                         labels[i].TrimEnd(new[] { '.', ')', '-', '–', '—', ':', ' ' }).Length == 1)
                {
                    kinds[i] = "letter";
                    seen = raw;
                }
            }
            // Body positions already merged in as a title; they are skipped so that no paragraph
            // is listed twice.
            var merged = new HashSet<int>();
            for (int k = 0; k < body.Count; k++)
            {
                if (merged.Contains(k) || kinds[k] == null)
                {
                    continue;
                }
                TocParagraph p = body[k];
                string own = Norm(p.Text);
                if (IsTocTitle(own))
                {
                    continue;
                }
                // Caps is judged on the title after the marker when there is one, so "Chương 1:
                // TỔNG QUAN" counts as caps.
                bool caps = IsAllCaps(rests[k].Length > 0 ? rests[k] : own);
                // A plain num1 line next to another plain num1 line is treated as a list item
                // rather than a heading.
                bool listNeighbour = kinds[k] == "num1" && !p.Bold &&
                                     ((k > 0 && kinds[k - 1] == "num1" && !body[k - 1].Bold) ||
                                      (k + 1 < body.Count && kinds[k + 1] == "num1" && !body[k + 1].Bold));
                if (!LooksLikeHeading(kinds[k], own, rests[k], p.Bold, caps, listNeighbour))
                {
                    continue;
                }
                var entry = new TocEntry { Index = p.Index, Kind = kinds[k], Text = own };
                // A bare part, chapter, section or letter label takes the next paragraph as its
                // title when that paragraph has no kind, is at most 220 characters, does not end
                // in ';' or ',', and is caps, bold or centred. "CHƯƠNG 1" plus "TỔNG QUAN" becomes
                // "CHƯƠNG 1. TỔNG QUAN". A part uses ": " as the separator.
                if (rests[k].Length == 0 &&
                    (kinds[k] == "part" || kinds[k] == "chapter" || kinds[k] == "section" || kinds[k] == "letter") &&
                    k + 1 < body.Count)
                {
                    TocParagraph nextp = body[k + 1];
                    string next = Norm(nextp.Text);
                    if (kinds[k + 1] == null && next.Length <= 220 && !EndsWithAny(next, ";,") &&
                        (IsAllCaps(next) || nextp.Bold || nextp.Centered) && !IsTocTitle(next))
                    {
                        string sep = EndsWithAny(own, ".:") ? " " : (kinds[k] == "part" ? ": " : ". ");
                        entry.Text = own + sep + next;
                        entry.TitleIndex = nextp.Index;
                        merged.Add(k + 1);
                    }
                }
                result.Add(entry);
            }
            // Special headings take the smallest rank found among the ranked entries. Every open
            // rank is equal or deeper, so each special heading pops the whole stack and lands at
            // level 1.
            List<int> ranks = result.Where(e => e.Kind != "special").Select(e => Rank[e.Kind]).ToList();
            int outerRank = ranks.Count > 0 ? ranks.Min() : 0;
            // The stack holds the ranks of the open ancestors. Each entry pops equal or deeper
            // ranks, and its level is the remaining depth plus one, capped at 9. The sequence
            // chapter, num2, num3, chapter gives levels 1, 2, 3, 1.
            var stack = new List<int>();
            foreach (TocEntry e in result)
            {
                int r = e.Kind == "special" ? outerRank : Rank[e.Kind];
                while (stack.Count > 0 && stack[stack.Count - 1] >= r)
                {
                    stack.RemoveAt(stack.Count - 1);
                }
                e.Level = Math.Min(9, stack.Count + 1);
                stack.Add(r);
            }
            // Where the document has outline levels, a matching entry takes the outline level. An
            // outline paragraph merged in as a title passes its level to the host entry. Any other
            // outline paragraph is added as a new entry, and the result is sorted by Index.
            var outline = FromOutline(paras);
            if (outline.Count > 0)
            {
                var byIndex = outline.ToDictionary(e => e.Index);
                var byTitle = result.Where(e => e.TitleIndex >= 0).ToDictionary(e => e.TitleIndex);
                foreach (TocEntry e in result)
                {
                    TocEntry outlined;
                    if (byIndex.TryGetValue(e.Index, out outlined))
                    {
                        e.Level = outlined.Level;
                        e.FromDocument = true;
                        byIndex.Remove(e.Index);
                    }
                }
                foreach (TocEntry e in byIndex.Values)
                {
                    TocEntry host;
                    if (byTitle.TryGetValue(e.Index, out host))
                    {
                        host.Level = e.Level;
                        host.FromDocument = true;
                    }
                    else
                    {
                        result.Add(e);
                    }
                }
                result = result.OrderBy(e => e.Index).ToList();
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list when more than 200 paragraphs qualify, or when more than 60% of at
        /// least 10 non-empty paragraphs do. With 20 non-empty paragraphs, 12 is allowed and 13 is
        /// too many.
        /// </summary>
        public static List<TocEntry> FromOutline(IList<TocParagraph> paras)
        {
            List<TocParagraph> hits = paras.Where(p => !p.InTable && p.OutlineLevel >= 1 && p.OutlineLevel <= 9 &&
                                                       Norm(p.Text).Length > 0 && !IsTocTitle(p.Text)).ToList();
            int total = paras.Count(p => Norm(p.Text).Length > 0);
            if (hits.Count > 200 || (total >= 10 && hits.Count > total * 0.6))
            {
                return new List<TocEntry>();
            }
            return hits.Select(p => new TocEntry
            {
                Index = p.Index,
                Level = p.OutlineLevel,
                Text = Norm(p.Text),
                Kind = "outline",
                FromDocument = true
            }).ToList();
        }
    }
}
