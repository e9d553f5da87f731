/*
 * Checks Vietnamese text offline and returns issues whose Start and Length point into the text
 * passed to Check. Check runs four independent passes (per-token typing and syllable checks, a
 * fixed table of confusable phrases, spacing patterns and repeated words) and then sorts all
 * issues by Start, so issues from different passes can overlap. A syllable is valid when its
 * toneless lowercase form splits into an onset from Onsets and a rhyme from Rhymes that pass the
 * c/k, g/gh, ng/ngh and stop-ending rules. Words added through AddUserWord or Ignore live only in
 * this instance's sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CalsaTro.Core
{
    /// <summary>
    /// Offline Vietnamese spell/grammar checker.
    /// </summary>
    public sealed class SpellChecker
    {
        /// <summary>Thêm từ vào từ điển riêng (bỏ qua kiểm tra).</summary>
        public void AddUserWord(string w) { if (!string.IsNullOrWhiteSpace(w)) userWords.Add(w.Trim()); }

        // ── Valid onset → rhyme inventory ────────────────────────────────────
        static readonly string[] Onsets = {
            "ngh","ng","nh","ch","gh","gi","kh","ph","th","tr","qu",
            "b","c","d","đ","g","h","k","l","m","n","p","r","s","t","v","x", ""
        };

        /// <summary>
        /// Toneless rhymes that may follow an onset; IsValidSyllable looks up the whole rest of the
        /// body here, so any rhyme not listed makes the token invalid.
        /// </summary>
        static readonly HashSet<string> Rhymes = new HashSet<string>(
            ("a ac ach ai am an ang anh ao ap at au ay " +
             "ăc ăm ăn ăng ăp ăt " +
             "âc âm ân âng âp ât âu ây " +
             "e ec em en eng eo ep et ê êch êm ên ênh êp êt êu " +
             "i ia ich im in inh ip it iu iêc iêm iên iêng iêp iêt iêu " +
             "o oc oi om on ong op ot oong ooc ô ôc ôi ôm ôn ông ôp ôt " +
             "ơ ơi ơm ơn ơp ơt " +
             "u ua uc ui um un ung up ut uôc uôi uôm uôn uông uôt " +
             "ư ưa ưc ưi ưng ưt ưu ươc ươi ươm ươn ương ươp ươt ươu " +
             "y yêm yên yêt yêu " +
             "oa oac oach oai oam oan oang oanh oao oap oat oay oăc oăm oăn oăng oăt oe oen oeo oet " +
             "uân uâng uât uây uê uêch uênh uơ uy uya uych uyn uynh uyp uyt uyên uyêt uyu")
            .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));

        // Lỗi chính tả phổ biến trong văn bản hành chính.
        public static readonly IReadOnlyDictionary<string, string> Confusables =
            new Dictionary<string, string>
        {
            ["sử lý"] = "xử lý", ["sử lí"] = "xử lí",
            ["chuẩn đoán"] = "chẩn đoán",
            ["sáng lạn"] = "xán lạn", ["xáng lạn"] = "xán lạn",
            ["chau chuốt"] = "trau chuốt",
            ["trí mạng"] = "chí mạng",
            ["đường xá"] = "đường sá",
            ["suất sắc"] = "xuất sắc", ["suất xứ"] = "xuất xứ",
            ["sơ xuất"] = "sơ suất", ["đề suất"] = "đề xuất",
            ["năng xuất"] = "năng suất",
            ["giải bày"] = "giãi bày",
            ["bổ xung"] = "bổ sung",
            ["dấu diếm"] = "giấu giếm", ["giấu diếm"] = "giấu giếm",
            ["chia sẽ"] = "chia sẻ",
            ["cũng cố"] = "củng cố",
            ["xắp xếp"] = "sắp xếp", ["sát nhập"] = "sáp nhập",
            ["lảng phí"] = "lãng phí",
            ["cọ sát"] = "cọ xát", ["kiểm xoát"] = "kiểm soát",
            ["xoát xét"] = "soát xét", ["chiển khai"] = "triển khai",
            ["giữ liệu"] = "dữ liệu", ["dải quyết"] = "giải quyết",
            ["xuất xắc"] = "xuất sắc", ["chính sát"] = "chính xác",
            ["chuyền thống"] = "truyền thống", ["tuyên chuyền"] = "tuyên truyền",
            ["xinh hoạt"] = "sinh hoạt",
            ["dục dã"] = "giục giã", ["giành dụm"] = "dành dụm", ["tham khảo ý kiếng"] = "tham khảo ý kiến", ["kiếng nghị"] = "kiến nghị", ["chẩn bị"] = "chuẩn bị", ["sứ lý"] = "xử lý", ["trương trình"] = "chương trình", ["chương chình"] = "chương trình", ["xâu sắc"] = "sâu sắc", ["sâu chuỗi"] = "xâu chuỗi", ["vô hình chung"] = "vô hình trung", ["mục đít"] = "mục đích", ["hách dịch"] = "hách dịch", ["dàng buộc"] = "ràng buộc", ["dàn buộc"] = "ràng buộc",
        };

        /// <summary>
        /// Runs of letters, combining marks and digits; punctuation and hyphens split tokens, so
        /// "3.5" yields "3" and "5".
        /// </summary>
        static readonly Regex Token = new Regex(@"[\p{L}\p{M}\d]+", RegexOptions.Compiled);
        /// <summary>
        /// Two or more spaces between non-space characters, so leading indentation and trailing
        /// spaces are not matched, and tabs are not counted.
        /// </summary>
        static readonly Regex MultiSpace = new Regex(@"(?<=\S) {2,}(?=\S)", RegexOptions.Compiled);
        /// <summary>
        /// Spaces after a non-space character and before , ; : ! ? ) or ]; a period is not in this
        /// set.
        /// </summary>
        static readonly Regex SpaceBeforePunct = new Regex(@"(?<=\S) +(?=[,;:!?)\]])", RegexOptions.Compiled);
        /// <summary>
        /// A comma or semicolon with a letter on both sides, as in "a,b"; the match is the
        /// punctuation mark itself.
        /// </summary>
        static readonly Regex NoSpaceAfterPunct = new Regex(@"(?<=\p{L})[,;](?=\p{L})", RegexOptions.Compiled);
        static readonly Regex SpaceAfterOpen = new Regex(@"(?<=[(\[]) +", RegexOptions.Compiled);
        // Only flag repetition of alphabetic words (not list items like "- Như trên;\n- ...").
        static readonly Regex Repeat = new Regex(
            @"(?<![\p{L}])([\p{L}]+)( +)\1(?![\p{L}])", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Words whose doubling is accepted, such as "từ từ" or "ngày ngày"; compared
        /// case-insensitively.
        /// </summary>
        static readonly HashSet<string> AllowedRepeats = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "từ", "dần", "đều", "ngày", "năm", "tháng", "lần", "người", "nhà", "đâu", "ai",
          "gì", "mãi", "xa", "rất", "càng", "vừa" };

        // Người dùng đã chọn "Bỏ qua" — không cảnh báo nữa trong phiên này.
        readonly HashSet<string> userWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Consulted by both the syllable pass and the confusable pass, while userWords is
        /// consulted only by the syllable pass.
        /// </summary>
        readonly HashSet<string> ignoredWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public void Ignore(string w) { if (!string.IsNullOrWhiteSpace(w)) ignoredWords.Add(w.Trim()); }

        public IEnumerable<string> UserWords => userWords;

        /// <summary>
        /// Null or empty text gives an empty list. List.Sort is not stable, so issues that share a
        /// Start may come back in any order.
        /// </summary>
        public List<Issue> Check(string text)
        {
            var issues = new List<Issue>();
            if (string.IsNullOrEmpty(text)) return issues;

            CheckSyllables(text, issues);
            CheckConfusables(text, issues);
            CheckSpacing(text, issues);
            CheckRepeats(text, issues);

            issues.Sort((a, b) => a.Start.CompareTo(b.Start));
            return issues;
        }

        void CheckSyllables(string text, List<Issue> issues)
        {
            foreach (Match m in Token.Matches(text))
            {
                string tok = m.Value;
                if (userWords.Contains(tok) || ignoredWords.Contains(tok)) continue;

                // Typing detection runs before SkipToken, so tokens that would be skipped for
                // digits or f/j/w/z still reach TypingFix.Decode; a non-null result ends all
                // checks for that token.
                string fixedTok = TypingFix.Decode(tok, out TypingFix.Method method);
                if (fixedTok != null)
                {
                    issues.Add(new Issue
                    {
                        Start = m.Index, Length = m.Length, Text = tok,
                        Kind = IssueKind.Typing, Suggestion = fixedTok,
                        Message = "Gõ " + (method == TypingFix.Method.Vni ? "VNI" : "Telex")
                                + " chưa thành chữ Việt (bộ gõ tắt hoặc gõ nhầm), nên là \"" + fixedTok + "\""
                    });
                    continue;
                }

                if (SkipToken(tok)) continue;

                // FormC composes base letters and combining marks into single characters before
                // validation, while Start and Length keep the offsets of the original match.
                string norm = tok.Normalize(NormalizationForm.FormC);
                string lower = norm.ToLowerInvariant();
                string reason, fix;
                if (IsValidSyllable(lower, out reason, out fix)) continue;

                // Capitalised with no diacritics is most likely a place/proper name.
                if (char.IsUpper(norm[0]) && !Viet.HasDiacritics(norm)) continue;
                // A split is only tried when no onset-spelling fix was found; the split keeps the
                // token's own casing, while a rule fix goes through MatchCase.
                string split = fix == null ? SplitJoined(norm) : null;
                if (split != null) { reason = "Hai chữ dính liền (thiếu dấu cách), nên là \"" + split + "\""; fix = split; }

                issues.Add(new Issue
                {
                    Start = m.Index, Length = m.Length, Text = tok,
                    Kind = IssueKind.Spelling, Message = reason,
                    Suggestion = fix == null ? null : split != null ? split : MatchCase(tok, fix)
                });
            }
        }

        /// <summary>
        /// Returns true for tokens the syllable check should not judge: any digit, any of f, j, w,
        /// z, qualifying all-uppercase forms and mixed-case words.
        /// </summary>
        static bool SkipToken(string tok)
        {
            if (tok.Any(char.IsDigit)) return true;                        // 2023, 3.5
            if (tok.ToLowerInvariant().IndexOfAny(new[] { 'f', 'j', 'w', 'z' }) >= 0)
                return true;                                               // foreign letters
            if (tok.All(c => !char.IsLetter(c) || char.IsUpper(c)) && tok.Length > 1)
            {                                                             // UPPERCASE abbreviations (UBND, CHXHCN...)
                // An all-uppercase token is skipped when it has no non-ASCII character other than
                // Đ, so "UBND" and "ĐU" pass unchecked; an uppercase word with other Vietnamese
                // letters is skipped only when Viet.IsVowel finds no vowel in it.
                if (!tok.Any(Viet.IsVowel) || !tok.Any(c => c > 127 && c != 'Đ'))
                    return true;
            }
            if (tok.Skip(1).Any(char.IsUpper) && tok.Skip(1).Any(char.IsLower))
                return true;                                              // CamelCase / mixed (pH)
            return false;
        }

        // ── Core validity check ──────────────────────────────────────────────

        public static bool IsValidSyllable(string lower)
        {
            return IsValidSyllable(lower, out _, out _);
        }

        /// <summary>Tách hai chữ dính liền (thiếu dấu cách): "cảdo" → "cả do".
        /// Chỉ trả về khi cả hai nửa hợp lệ; tách ở ranh giới có thể.</summary>
        public static string SplitJoined(string word)
        {
            // Only words of 4 to 16 characters, all letters, with diacritics and not already one
            // valid syllable, are split.
            if (string.IsNullOrEmpty(word) || word.Length < 4 || word.Length > 16) return null;
            if (!word.All(char.IsLetter) || !Viet.HasDiacritics(word)) return null;   // chỉ chữ Việt rõ ràng
            var low = word.ToLowerInvariant();
            if (IsValidSyllable(low)) return null;   // cả chữ đã hợp lệ thì thôi
            string best = null;
            int bestScore = -1;
            // k runs from 2 to Length-2, so each half has at least two characters; both halves
            // must contain a vowel and be valid syllables.
            for (int k = 2; k <= word.Length - 2; k++)
            {
                string x = low.Substring(0, k), y = low.Substring(k);
                if (!x.Any(Viet.IsVowel) || !y.Any(Viet.IsVowel)) continue;
                if (!IsValidSyllable(x) || !IsValidSyllable(y)) continue;
                // Ưu tiên y bắt đầu bằng phụ âm (cả + do/và), rồi tách muộn hơn.
                int score = (Viet.IsVowel(y[0]) ? 0 : 1000) + k;
                // For example, in a six-letter word a split at k=3 with a consonant-led second
                // half scores 1003 and beats k=4 with a vowel-led one, which scores 4. The result
                // is cut from word, so it keeps the original casing.
                if (score > bestScore) { bestScore = score; best = word.Substring(0, k) + " " + word.Substring(k); }
            }
            return best;
        }

        /// <summary>
        /// Expects lowercase input; Viet.StripTone yields the toneless body, a tone code and the
        /// count of tone marks. Every onset that prefixes the body is tried, with the empty onset
        /// last, and the first onset/rhyme pair passing both rules returns true. Otherwise reason
        /// is the last rule break found, or the generic message. Example: "cí" matches onset "c"
        /// with rhyme "i", breaks the c/k rule, and returns false with fix "kí".
        /// </summary>
        public static bool IsValidSyllable(string lower, out string reason, out string fix)
        {
            fix = null;
            int tone; int markCount;
            string body = Viet.StripTone(lower, out tone, out markCount);

            if (markCount > 1) { reason = "Có nhiều hơn một dấu thanh"; return false; }
            if (body.Any(c => (c < 'a' || c > 'z') && "ăâêôơưđ".IndexOf(c) < 0))
            { reason = "Ký tự không thuộc chữ Việt"; return false; }

            reason = "Không phải âm tiết tiếng Việt";
            string ruleReason = null;
            foreach (var onset in Onsets)
            {
                if (!body.StartsWith(onset, StringComparison.Ordinal)) continue;
                string rest = body.Substring(onset.Length);
                // Bare "gi" is a valid syllable on its own: "gì"
                if (onset == "gi" && rest.Length == 0) return true;
                // "gi" có thể nuốt chữ "i" của vần: "gìn" = gi + in
                var restCandidates = new List<string> { rest };
                if (onset == "gi") restCandidates.Add("i" + rest);

                foreach (var r in restCandidates)
                {
                    if (r.Length == 0 || !Rhymes.Contains(r)) continue;
                    if (onset == "qu" && (r[0] == 'u' || r[0] == 'o')) continue; // "quua", "quoa"
                    string better;
                    string rule = OnsetRule(onset, r, out better);
                    if (rule != null)
                    {
                        // A rule break does not end the search: the remaining candidates and
                        // onsets are still tried, and one that passes returns true.
                        ruleReason = rule; fix = Recompose(lower, onset.Length, better);
                        continue;
                    }
                    // Rhymes ending in c, ch, p or t are accepted only with tone codes 0, 4 or 5
                    // from Viet.StripTone.
                    if (IsStopRhyme(r) && tone != 0 && tone != 4 && tone != 5)
                    { ruleReason = "Vần tắc (c, ch, p, t) chỉ đi với dấu sắc hoặc nặng"; continue; }
                    return true;
                }
            }
            if (ruleReason != null) reason = ruleReason;
            return false;
        }

        static bool IsFront(string rh) { char c = rh[0]; return c == 'i' || c == 'e' || c == 'ê' || c == 'y'; }

        /// <summary>
        /// Enforces the paired spellings c/k, g/gh and ng/ngh by the first letter of the rhyme; g
        /// may stand before i, and ng before y, without the h form. Returns the message and sets
        /// better to the correct onset, or returns null.
        /// </summary>
        static string OnsetRule(string on, string rh, out string better)
        {
            better = null;
            bool front = IsFront(rh);
            switch (on)
            {
                case "c": if (front) { better = "k"; return "Trước i, e, ê, y phải viết \"k\""; } break;
                case "k": if (!front) { better = "c"; return "\"k\" chỉ đứng trước i, e, ê, y"; } break;
                case "g": if (front && rh[0] != 'i') { better = "gh"; return "Trước e, ê phải viết \"gh\""; } break;
                case "gh": if (!front) { better = "g"; return "\"gh\" chỉ đứng trước i, e, ê"; } break;
                case "ng": if (front && rh[0] != 'y') { better = "ngh"; return "Trước i, e, ê phải viết \"ngh\""; } break;
                case "ngh": if (!front) { better = "ng"; return "\"ngh\" chỉ đứng trước i, e, ê"; } break;
            }
            return null;
        }

        /// <summary>
        /// "ch" needs its own test because it ends in h; other endings such as nh or ng are not
        /// stops.
        /// </summary>
        static bool IsStopRhyme(string rh) =>
            rh.EndsWith("c", StringComparison.Ordinal) || rh.EndsWith("ch", StringComparison.Ordinal)
            || rh.EndsWith("p", StringComparison.Ordinal) || rh.EndsWith("t", StringComparison.Ordinal);

        /// <summary>
        /// Replaces only the first onsetLen characters of the toned lowercase word, so a tone mark
        /// on the rhyme survives; e.g. ("cí", 1, "k") gives "kí".
        /// </summary>
        static string Recompose(string lower, int onsetLen, string newOnset)
        {
            if (newOnset == null) return null;
            return newOnset + lower.Substring(onsetLen);
        }

        /// <summary>
        /// An all-uppercase original gets an uppercase fix, and a capitalised one gets its first
        /// letter raised, e.g. "Sử lý" with "xử lý" gives "Xử lý". fix must not be empty.
        /// </summary>
        static string MatchCase(string original, string fix)
        {
            if (original.All(c => !char.IsLetter(c) || char.IsUpper(c)))
                return fix.ToUpperInvariant();
            if (char.IsUpper(original[0]))
                return char.ToUpperInvariant(fix[0]) + fix.Substring(1);
            return fix;
        }

        void CheckConfusables(string text, List<Issue> issues)
        {
            // ToLowerInvariant maps one character at a time, so offsets found in the lowered copy
            // are valid in the original text; matching is ordinal, without the FormC step used for
            // syllables.
            string lower = text.ToLowerInvariant();
            foreach (var kv in Confusables)
            {
                int i = 0;
                while ((i = lower.IndexOf(kv.Key, i, StringComparison.Ordinal)) >= 0)
                {
                    int end = i + kv.Key.Length;
                    // The phrase must not touch a letter on either side, so a key that sits inside
                    // a longer word is not reported.
                    bool before = i == 0 || !char.IsLetter(lower[i - 1]);
                    bool after = end >= lower.Length || !char.IsLetter(lower[end]);
                    if (before && after && kv.Key != kv.Value)
                    {
                        string orig = text.Substring(i, kv.Key.Length);
                        // Ignored phrases are looked up as written in the text, against the
                        // case-insensitive set.
                        if (ignoredWords.Contains(orig)) { i = end; continue; }
                        issues.Add(new Issue
                        {
                            Start = i, Length = kv.Key.Length, Text = orig,
                            Kind = IssueKind.Confusable,
                            Suggestion = MatchCase(orig, kv.Value),
                            Message = "Dễ nhầm, nên viết \"" + kv.Value + "\""
                        });
                    }
                    i = end;
                }
            }
        }

        /// <summary>
        /// Each pattern is reported separately with the replacement FixSpacing would apply: one
        /// space, nothing, the mark plus a space, or nothing.
        /// </summary>
        void CheckSpacing(string text, List<Issue> issues)
        {
            foreach (Match m in MultiSpace.Matches(text))
                issues.Add(new Issue { Start = m.Index, Length = m.Length, Text = m.Value,
                    Suggestion = " ", Kind = IssueKind.Spacing, Message = "Thừa khoảng trắng" });

            foreach (Match m in SpaceBeforePunct.Matches(text))
                issues.Add(new Issue { Start = m.Index, Length = m.Length, Text = m.Value,
                    Suggestion = "", Kind = IssueKind.Spacing, Message = "Không đặt khoảng trắng trước dấu câu" });

            foreach (Match m in NoSpaceAfterPunct.Matches(text))
                issues.Add(new Issue { Start = m.Index, Length = m.Length, Text = m.Value,
                    Suggestion = m.Value + " ", Kind = IssueKind.Spacing, Message = "Thiếu khoảng trắng sau dấu câu" });

            foreach (Match m in SpaceAfterOpen.Matches(text))
                issues.Add(new Issue { Start = m.Index, Length = m.Length, Text = m.Value,
                    Suggestion = "", Kind = IssueKind.Spacing, Message = "Không đặt khoảng trắng sau dấu mở ngoặc" });
        }

        /// <summary>
        /// The back-reference ignores case, so "Các các" matches, and the suggestion replaces the
        /// whole span with the first occurrence. Matches do not overlap, so "là là là" gives one
        /// issue for the first pair. Single-letter words are skipped.
        /// </summary>
        void CheckRepeats(string text, List<Issue> issues)
        {
            foreach (Match m in Repeat.Matches(text))
            {
                string w = m.Groups[1].Value;
                if (AllowedRepeats.Contains(w) || w.Length < 2) continue;
                issues.Add(new Issue { Start = m.Index, Length = m.Length, Text = m.Value,
                    Suggestion = w, Kind = IssueKind.Repeat, Message = "Lặp từ \"" + w + "\"" });
            }
        }

        /// <summary>Apply deterministic spacing fixes to text (dấu chấm phẩy, ngoặc, khoảng trắng).</summary>
        public static string FixSpacing(string text)
        {
            // Order matters: "a  ,b" collapses to "a ,b", loses the space before the comma to
            // become "a,b", then gains a space after it as "a, b".
            string r = MultiSpace.Replace(text, " ");
            r = SpaceBeforePunct.Replace(r, "");
            r = NoSpaceAfterPunct.Replace(r, m => m.Value + " ");
            r = SpaceAfterOpen.Replace(r, "");
            return r;
        }

        /// <summary>
        /// True exactly when at least one of FixSpacing's four replacements would find a match.
        /// </summary>
        public static bool HasSpacingIssues(string text) =>
            MultiSpace.IsMatch(text) || SpaceBeforePunct.IsMatch(text)
            || NoSpaceAfterPunct.IsMatch(text) || SpaceAfterOpen.IsMatch(text);
    }
}
