/*
 * Pins down the behaviour of the CalsaTro.Core helpers with xUnit facts and theories: spell
 * checking, keystroke decoding, tone and diacritic handling, two legacy encodings, paragraph-role
 * and heading detection, document templates and rule packs, settings storage, update-manifest
 * parsing, and reading money amounts as words. Each test builds its inputs inline and calls static
 * members or a freshly constructed object, so no state passes between tests. Only SettingsTests
 * touches disk, in a new temporary folder that it deletes afterwards. Several cases pair an
 * operation with its inverse (encode then decode, save then load), so both directions must agree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalsaTro.Core;
using Xunit;

namespace CalsaTro.Tests
{
    public class SpellCheckerTests
    {
        [Theory]
        [InlineData("công tác coong tác", IssueKind.Typing, "công")]
        [InlineData("co6ng tác", IssueKind.Typing, "công")]
        [InlineData("nge theo", IssueKind.Spelling, "nghe")]
        [InlineData("Cé", IssueKind.Spelling, "Ké")]
        [InlineData("việc sử lý hồ sơ", IssueKind.Confusable, "xử lý")]
        [InlineData("hai  ba", IssueKind.Spacing, " ")]
        [InlineData("hai , ba", IssueKind.Spacing, "")]
        [InlineData("hai,ba", IssueKind.Spacing, ", ")]
        [InlineData("các các đơn vị", IssueKind.Repeat, "các")]
        public void ReportsOneIssueOfItsKind(string text, IssueKind kind, string suggestion)
        {
            // Assert.Single fails unless Check returns exactly one issue, so each text must
            // trigger its own kind and nothing else. The Spacing rows show that a suggestion can
            // be a single space, an empty string (the space before the comma goes) or a comma plus
            // a space.
            var issue = Assert.Single(new SpellChecker().Check(text));
            Assert.Equal(kind, issue.Kind);
            Assert.Equal(suggestion, issue.Suggestion);
        }

        [Theory]
        [InlineData("Cộng hòa xã hội chủ nghĩa Việt Nam")]
        [InlineData("UBND tỉnh Hà Giang, giấy A4, khí CO2, nồi xoong")]
        [InlineData("ngày ngày đến trường")]
        [InlineData("giữ gìn, quý khách, nghiêng")]
        public void LeavesCorrectTextAlone(string text)
        {
            // Guards against false positives: capitals, letter-digit codes and the real word xoong
            // must pass. "ngày ngày" is allowed although "các các" is reported as Repeat above, so
            // Repeat depends on the word and not on duplication alone.
            Assert.Empty(new SpellChecker().Check(text));
        }

        [Theory]
        [InlineData("cấp", true)]
        [InlineData("cạp", true)]
        [InlineData("càp", false)]
        [InlineData("cảt", false)]
        [InlineData("ké", true)]
        [InlineData("kà", false)]
        public void StopRhymesTakeOnlySacOrNang(string syllable, bool valid)
        {
            // IsValidSyllable is static. Stop-ending syllables pass only with sắc or nặng (cấp,
            // cạp yes; càp, cảt no). The ké/kà pair shows it also rejects a spelling that differs
            // only in tone and vowel, so it checks more than tones.
            Assert.Equal(valid, SpellChecker.IsValidSyllable(syllable));
        }

        [Fact]
        public void IgnoredWordIsNotReported()
        {
            var c = new SpellChecker();
            // Both exemptions are made on the same instance that then checks, so the exempt words
            // are per-checker state; neither word may appear in the result.
            c.Ignore("Zalo");
            c.AddUserWord("Bkav");
            Assert.Empty(c.Check("Zalo Bkav"));
        }
    }

    public class TypingFixTests
    {
        [Theory]
        [InlineData("coong", "công", TypingFix.Method.Telex)]
        [InlineData("Vieetj", "Việt", TypingFix.Method.Telex)]
        [InlineData("nhaanj", "nhận", TypingFix.Method.Telex)]
        [InlineData("nguwowif", "người", TypingFix.Method.Telex)]
        [InlineData("ddi", "đi", TypingFix.Method.Telex)]
        [InlineData("hoaf", "hòa", TypingFix.Method.Telex)]
        [InlineData("quas", "quá", TypingFix.Method.Telex)]
        [InlineData("giuwx", "giữ", TypingFix.Method.Telex)]
        [InlineData("co6ng", "công", TypingFix.Method.Vni)]
        [InlineData("Vie65t", "Việt", TypingFix.Method.Vni)]
        [InlineData("d9a8ng", "đăng", TypingFix.Method.Vni)]
        public void DecodesKeystrokes(string token, string word, TypingFix.Method method)
        {
            // Decode returns the Unicode word and, through the out parameter, the method it
            // recognised. Capitals survive ("Vieetj" gives "Việt"). "ddi" becomes "đi" by the
            // doubled d, while "co6ng" is taken as VNI because of the digit 6.
            Assert.Equal(word, TypingFix.Decode(token, out TypingFix.Method m));
            Assert.Equal(method, m);
        }

        [Theory]
        [InlineData("cong")]
        [InlineData("UBND")]
        [InlineData("A4")]
        [InlineData("CO2")]
        [InlineData("xoong")]
        [InlineData("email")]
        [InlineData("2024")]
        [InlineData("công")]
        [InlineData("liệu1")]
        public void LeavesOtherTokens(string token)
        {
            // Null means the token is left alone. Plain words, acronyms, letter-digit codes, real
            // words with doubled letters (xoong, email), numbers, already accented words and an
            // accented word with a trailing digit must not be decoded.
            Assert.Null(TypingFix.Decode(token, out _));
        }
    }

    public class VietTests
    {
        [Theory]
        [InlineData("Cộng hòa", "Cong hoa")]
        [InlineData("ĐƯỜNG", "DUONG")]
        [InlineData("Hà Nội 2024", "Ha Noi 2024")]
        public void Unsign(string text, string plain)
        {
            // Unsign removes tones and hats, turning Đ into D, and keeps case, spaces and digits.
            // HasDiacritics must then be true before and false after, so the two functions must
            // agree on which letters count as marked.
            Assert.Equal(plain, Viet.Unsign(text));
            Assert.True(Viet.HasDiacritics(text));
            Assert.False(Viet.HasDiacritics(plain));
        }

        [Fact]
        public void StripToneKeepsHatsAndNumbersTones()
        {
            // StripTone removes only the tone and keeps the horn letters. The out values number
            // the tones, here 5 for the dot below; "marks" counts tone marks found, so "cáà" with
            // two gives 2. The lines below show sắc as 4 and hỏi as 2, that Decompose returns a
            // lower-case base, and that Compose's third argument asks for a capital.
            Assert.Equal("đươc", Viet.StripTone("được", out int tone, out int marks));
            Assert.Equal(5, tone);
            Assert.Equal(1, marks);
            Viet.StripTone("cáà", out _, out marks);
            Assert.Equal(2, marks);
            Assert.True(Viet.Decompose('Ấ', out char b, out tone) && b == 'â' && tone == 4);
            Assert.Equal('Ở', Viet.Compose('ơ', 2, true));
            Assert.False(Viet.IsVowel('đ'));
        }
    }

    public class LegacyEncodingTests
    {
        const string Text = "Cộng hòa xã hội chủ nghĩa Việt Nam - ĐỘC LẬP, Tự do, Hạnh phúc, quỹ, ỷ lại";

        [Fact]
        public void Tcvn3BothWays()
        {
            Assert.Equal("Céng hoµ x· héi", Tcvn3.FromUnicode("Cộng hoà xã hội"));
            Assert.Equal("cộng hoà xã hội", Tcvn3.ToUnicode("céng hoµ x· héi"));
            Assert.Equal("CỘNG HOÀ", Tcvn3.ToUnicode("Céng hoµ", upperFont: true));
            // The round trip runs on lower-cased text because ToUnicode yields capitals only when
            // upperFont is set, as the line above shows. Mixed-case text would otherwise come back
            // lowered.
            string lower = Text.ToLowerInvariant();
            Assert.Equal(lower, Tcvn3.ToUnicode(Tcvn3.FromUnicode(lower)));
            // The decision rests on the font name alone: the H-suffixed name counts as an
            // upper-case font and the plain one does not.
            Assert.True(Tcvn3.IsUpperFont(".VnTimeH"));
            Assert.False(Tcvn3.IsUpperFont(".VnTime"));
        }

        [Theory]
        [InlineData("Cộng hòa xã hội chủ nghĩa Việt Nam", "Coäng hoøa xaõ hoäi chuû nghóa Vieät Nam")]
        [InlineData("Độc lập - Tự do - Hạnh phúc", "Ñoäc laäp - Töï do - Haïnh phuùc")]
        [InlineData("ĐƯỜNG", "ÑÖÔØNG")]
        [InlineData("ắt hẳn, quỵ, ỉu", "aét haún, quyî, æu")]
        public void VniFromUnicode(string unicode, string vni)
        {
            // Encoding can widen a letter into two characters ("Cộng" has four, its VNI form
            // five). The check back goes through the local VniToUnicode helper below, not through
            // a method of Vni.
            Assert.Equal(vni, Vni.FromUnicode(unicode));
            Assert.Equal(unicode, VniToUnicode(vni));
        }

        [Fact]
        public void VniRoundTripAndFontNames()
        {
            // Unlike the TCVN3 round trip, this one runs on the mixed-case Text, so VNI must keep
            // case in both directions.
            Assert.Equal(Text, VniToUnicode(Vni.FromUnicode(Text)));
            Assert.True(Vni.IsVniFont("VNI-Times"));
            Assert.False(Vni.IsVniFont(".VnTime"));
            Assert.False(Vni.IsVniFont("Times New Roman"));
        }

        // As the add-in does it: every key to a placeholder first, then the placeholders to values.
        static string VniToUnicode(string s)
        {
            // Keys first become private-use placeholders from U+E000 up, so a value written in by
            // one replacement can never be matched by a later key. Keys act in the order
            // Vni.Replacements enumerates them, so a longer key must come before any key that is
            // its prefix, or the shorter one would split it. The input must not already contain
            // those placeholder characters.
            var pairs = Vni.Replacements.ToList();
            for (int i = 0; i < pairs.Count; i++) s = s.Replace(pairs[i].Key, ((char)(0xE000 + i)).ToString());
            for (int i = 0; i < pairs.Count; i++) s = s.Replace(((char)(0xE000 + i)).ToString(), pairs[i].Value);
            return s;
        }
    }

    public class ToneMarksTests
    {
        [Theory]
        [InlineData("hoà", true, "hòa")]
        [InlineData("hòa", false, "hoà")]
        [InlineData("thuỷ", true, "thủy")]
        [InlineData("KHOẺ", true, "KHỎE")]
        [InlineData("quý", true, "quý")]
        [InlineData("ngoài", true, "ngoài")]
        [InlineData("toán", false, "toán")]
        // New style puts the mark on the first of o+a, o+e, u+y; old style on the second.
        public void MovesMarkInOaOeUy(string word, bool toNew, string expected)
        {
            // Words without such a pair, or whose pair is followed by another vowel or a final
            // consonant, come back unchanged in both directions. Examples are quý, ngoài and toán.
            Assert.Equal(expected, toNew ? ToneMarks.ToNewStyle(word) : ToneMarks.ToOldStyle(word));
        }

        [Fact]
        public void ConvertsTextAndPlansDistinctWords()
        {
            // Convert works on running text, keeping punctuation and unaffected words. false asks
            // for old style.
            Assert.Equal("Cộng hoà, thuỷ lợi, hoà bình", ToneMarks.Convert("Cộng hòa, thủy lợi, hòa bình", false));
            // One entry per distinct spelling that needs changing, keyed case-sensitively. In "hoà
            // thuỷ hoà Hoà hòa" the repeated hoà counts once, Hoà gets its own entry, and hòa is
            // already new style, which gives 3.
            var plan = ToneMarks.PlanReplacements("hoà thuỷ hoà Hoà hòa", true);
            Assert.Equal(3, plan.Count);
            Assert.Equal("Hòa", plan["Hoà"]);
        }
    }

    public class DetectorTests
    {
        [Fact]
        public void RoleDetectorNamesTheParts()
        {
            string[] lines = {
                "ỦY BAN NHÂN DÂN TỈNH X", "SỞ NỘI VỤ", "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
                "Độc lập - Tự do - Hạnh phúc", "Số: 12/QĐ-SNV", "Hà Nội, ngày 05 tháng 3 năm 2024", "",
                "QUYẾT ĐỊNH", "Về việc ban hành quy chế", "Căn cứ Luật Tổ chức chính quyền địa phương;",
                "Điều 1. Ban hành kèm theo Quyết định này Quy chế.", "Quyết định có hiệu lực từ ngày ký.",
                "Nơi nhận:", "- Như Điều 3;", "- Lưu: VT.", "KT. GIÁM ĐỐC", "PHÓ GIÁM ĐỐC", "Nguyễn Văn An" };
            // Detect returns a map from paragraph index to role name. A paragraph with no role,
            // such as the blank one at index 6, has no key, hence TryGetValue and the null
            // expected entry.
            var roles = RoleDetector.Detect(lines.Select((t, i) => new DocParagraph { Index = i, Text = t }).ToList());
            string[] expected = {
                "co_quan_chu_quan", "co_quan_ban_hanh", "quoc_hieu", "tieu_ngu", "so_ky_hieu", "dia_danh_ngay", null,
                "ten_loai", "trich_yeu", "can_cu", "dieu", "noi_dung", "noi_nhan_tieu_de", "noi_nhan_muc",
                "noi_nhan_muc", "quyen_han_ky", "chuc_vu_ky", "ho_ten_ky" };
            for (int i = 0; i < lines.Length; i++)
                Assert.Equal(expected[i], roles.TryGetValue(i, out string r) ? r : null);
            // The check must tolerate a doubled space and the old-style hoà, so it cannot be a
            // plain string comparison.
            Assert.True(RoleDetector.IsNational("Cộng  hoà xã hội chủ nghĩa Việt Nam"));
        }

        [Theory]
        [InlineData("Chương II. Quy định chung", "chapter")]
        [InlineData("PHẦN THỨ NHẤT", "part")]
        [InlineData("Điều 5. Phạm vi", "article")]
        [InlineData("IV. TỔ CHỨC THỰC HIỆN", "roman")]
        [InlineData("1.2.3 Tiêu đề", "num3")]
        [InlineData("Phụ lục 1", "special")]
        [InlineData("3.145 là số pi", null)]
        [InlineData("2020 là năm", null)]
        [InlineData("Chương 12A", null)]
        public void TocClassify(string text, string kind)
        {
            // Classify returns the heading kind or null. The null rows require a real heading
            // pattern: a decimal such as 3.145, a bare year and a chapter number with a letter
            // suffix are rejected.
            Assert.Equal(kind, TocDetector.Classify(text, out _, out _));
        }

        [Fact]
        public void TocDetectLevelsAndMergesTitles()
        {
            var paras = new[] {
                P("MỤC LỤC"), P("MỞ ĐẦU", bold: true), P("CHƯƠNG 1"), P("TỔNG QUAN VỀ ĐỀ TÀI", bold: true),
                P("1.1. Khái niệm"), P("1.1.1. Định nghĩa"), P("Đây là một đoạn văn dài, kết thúc bằng dấu chấm và có nhiều chữ."),
                P("1. Thu thập số liệu"), P("2. Xử lý số liệu"), P("CHƯƠNG 2. KẾT QUẢ"), P("KẾT LUẬN") };
            for (int i = 0; i < paras.Length; i++) paras[i].Index = i;
            // Detect leaves out the table-of-contents title, body text ending in a period and the
            // short numbered list items. It sets the level from the numbering depth and merges a
            // bare "CHƯƠNG 1" with the bold title after it. ToString gives "level: text", and
            // TitleIndex 3 points at the merged title paragraph.
            var toc = TocDetector.Detect(paras);
            Assert.Equal(new[] { "1: MỞ ĐẦU", "1: CHƯƠNG 1. TỔNG QUAN VỀ ĐỀ TÀI", "2: 1.1. Khái niệm",
                "3: 1.1.1. Định nghĩa", "1: CHƯƠNG 2. KẾT QUẢ", "1: KẾT LUẬN" }, toc.Select(e => e.ToString()));
            Assert.Equal(3, toc[1].TitleIndex);
        }

        static TocParagraph P(string t, bool bold = false) => new TocParagraph { Text = t, Bold = bold };
    }

    public class TemplateAndPackTests
    {
        static DocType Type(IList<DocType> list, string key) => list.First(t => t.Key == key);

        [Fact]
        public void BuildsNd30Decision()
        {
            var info = new DocInfo { AgencyName = "SỞ NỘI VỤ", CodePrefix = "SNV", Location = "Hà Nội",
                Authority = "KT. GIÁM ĐỐC", Position = "PHÓ GIÁM ĐỐC", FullName = "Trần Thị B", Number = "5",
                Summary = "ban hành quy chế" };
            // Build takes a type, a rule pack, the filled DocInfo and the year. With no DateText,
            // the date line leaves blanks for day and month. The number 5 and prefix SNV give "Số:
            // 5/QĐ-SNV". The summary is capitalised. The first body item names the head of the
            // agency: the position from Authority without its "KT. " followed by AgencyName.
            var d = DocTemplates.Build(Type(DocType.Administrative, "QD"), RulePack.ND30, info, 2024);
            Assert.Equal("Số: 5/QĐ-SNV", d.NumberLine);
            Assert.Equal("Hà Nội, ngày      tháng      năm 2024", d.DateLine);
            Assert.Equal("QUYẾT ĐỊNH", d.Title);
            Assert.Equal("Ban hành quy chế", d.Summary);
            Assert.Equal(BodyKind.SignName, d.Body[0].Kind);
            Assert.Equal("GIÁM ĐỐC SỞ NỘI VỤ", d.Body[0].Text);
            Assert.Equal(BodyKind.Body, d.Body[1].Kind);
            var art = d.Body.First(b => b.Kind == BodyKind.Article);
            // BoldPrefix counts the characters to bold at the start of the article, here the 7 of
            // "Điều 1.".
            Assert.Equal("Điều 1.".Length, art.BoldPrefix);
            Assert.Equal(SignatureLayout.Single, d.Signature);
            Assert.Equal(new[] { "- Như Điều 3;", "- ...;", "- Lưu: VT, ..." }, d.Recipients);
            var qc = DocTemplates.Build(Type(DocType.Administrative, "QC"), RulePack.ND30, info, 2024);
            Assert.Equal(BodyKind.ClauseTitle, qc.Body[0].Kind);   // "(Kèm theo Quyết định ...)"
        }

        [Fact]
        public void BuildsHd36MinutesAndGuide()
        {
            var info = new DocInfo { PackId = "HD36", CodePrefix = "ĐU", Location = "Hà Giang", Number = "5",
                Summary = "Hội nghị Ban Chấp hành", DateText = "ngày 02 tháng 01 năm 2025" };
            var bb = DocTemplates.Build(Type(DocType.Party, "BB"), RulePack.HD36, info, 2025);
            // Under HD36 the same number 5 is padded to two digits and joined with a hyphen and a
            // slash. The supplied DateText is used as given, and the summary's first letter is
            // lowered, not raised as under ND30.
            Assert.Equal("Số 05-BB/ĐU", bb.NumberLine);
            Assert.Equal("Hà Giang, ngày 02 tháng 01 năm 2025", bb.DateLine);
            Assert.Equal("hội nghị Ban Chấp hành", bb.Summary);
            Assert.Equal(SignatureLayout.Minutes, bb.Signature);
            Assert.Equal("CHỦ TRÌ", bb.RightHead);
            Assert.Equal(new[] { "- Lưu Văn phòng ..." }, bb.Recipients);

            var hd = DocTemplates.Build(Type(DocType.Party, "HD"), RulePack.HD36, info, 2025);
            Assert.Equal(BodyKind.Name, hd.Body[0].Kind);
            // Both types have key HD, yet the party one ends with "..." and the administrative one
            // with ".../.", so the type's group decides the ending.
            Assert.Equal("...", hd.Body.Last().Text);
            var nd = DocTemplates.Build(Type(DocType.Administrative, "HD"), RulePack.ND30, info, 2025);
            Assert.Equal(".../.", nd.Body.Last().Text);
            var guq = DocTemplates.Build(Type(DocType.Administrative, "GUQ"), RulePack.ND30, info, 2025);
            Assert.Equal(SignatureLayout.WithPosition, guq.Signature);
        }

        [Fact]
        public void OverridesCopyThePack()
        {
            var o = new FormatOverrides { BodyFontPt = 13, LineSpacing = 1.2, UseSpacing = true,
                SpaceBeforePt = 0, SpaceAfterPt = -3, MarginLeftMm = 35 };
            // WithOverrides returns a new pack and leaves HD36 at 14 pt with an 18 pt exact line.
            // Setting LineSpacing zeroes LineExactPt. With UseSpacing on, a negative SpaceAfterPt
            // is clamped to 0. Margins not set keep the pack's value, so MarginRightMm stays 15.
            var p = RulePack.HD36.WithOverrides(o);
            Assert.Equal(13, p.BodyFontPt);
            Assert.Equal(0, p.LineExactPt);
            Assert.Equal(0, p.SpaceBeforePt);
            Assert.Equal(0, p.SpaceAfterPt);
            Assert.Equal(35, p.MarginLeftMm);
            Assert.Equal(15, p.MarginRightMm);
            Assert.Equal(14, RulePack.HD36.BodyFontPt);
            Assert.Equal(18, RulePack.HD36.LineExactPt);
            o.UseSpacing = false;
            // With UseSpacing off, the spacing overrides are ignored and ND30 keeps its own 6 pt
            // before.
            Assert.Equal(6, RulePack.ND30.WithOverrides(o).SpaceBeforePt);
        }

        [Theory]
        [InlineData("ĐẢNG CỘNG SẢN VIỆT NAM\nĐẢNG ỦY XÃ", "HD36")]
        [InlineData("Số 15-NQ/TW", "HD36")]
        [InlineData("Số: 12/QĐ-UBND", "ND30")]
        [InlineData(null, "ND30")]
        public void DetectsPack(string text, string id)
        {
            // The party pack is recognised from its header line or its number format; other text
            // and null fall back to ND30. ById accepts the lower-cased id and returns the very
            // instance Detect gave, which Assert.Same checks.
            Assert.Equal(id, RulePack.Detect(text).Id);
            Assert.Same(RulePack.Detect(text), RulePack.ById(id.ToLowerInvariant()));
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void RoundTripsThroughTheStore()
        {
            // A fresh GUID-named folder keeps runs apart, and the finally block deletes it even
            // when an assert fails.
            string dir = Path.Combine(Path.GetTempPath(), "calsatro-" + Guid.NewGuid().ToString("N"));
            try
            {
                var store = new SettingsStore(dir);
                // Loading from an empty folder gives defaults with three signers. Signers[1]'s
                // full name checked after the round trip is never set by the test, so it comes
                // from CreateDefault.
                Assert.Equal(3, store.Load().Signers.Count);
                var s = Settings.CreateDefault();
                s.RulePackId = "HD36";
                s.Vnd.ThousandAsNgan = true;
                s.Vnd.Suffix = "";
                s.Overrides.BodyFontPt = 13;
                s.Signers[1].Recipients.Add("- Sở Tài chính;");
                // RememberDoc keeps the last DocInfo per pack, but the later checks show that
                // Number is not kept after Load.
                s.RememberDoc(new DocInfo { PackId = "HD36", AgencyName = "ĐẢNG ỦY", Number = "7" });
                store.Save(s);
                var back = store.Load();
                Assert.Equal("HD36", back.RulePackId);
                Assert.True(back.Vnd.ThousandAsNgan);
                Assert.Equal("", back.Vnd.Suffix);
                Assert.Equal(13, back.Pack.BodyFontPt);
                Assert.Equal("Trần Thị B", back.Signers[1].FullName);
                Assert.Equal(new[] { "- Sở Tài chính;" }, back.Signers[1].Recipients);
                Assert.Empty(back.Signers[0].Recipients);
                Assert.Equal("ĐẢNG ỦY", back.LastDoc("HD36").AgencyName);
                Assert.True(string.IsNullOrEmpty(back.LastDoc("HD36").Number));

                // A corrupt file makes Load fall back to defaults (pack ND30) instead of throwing.
                File.WriteAllText(store.SettingsPath, "{ not json");
                Assert.Equal("ND30", store.Load().RulePackId);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void OldJsonGetsDefaultsForMissingMembers()
        {
            // Members missing from older JSON get defaults: an empty RulePackId becomes ND30, Vnd
            // is created, and Recipients is an empty list rather than null. With one signer,
            // Signer resolves to it.
            var s = Settings.FromJson("{\"RulePackId\":\"\",\"Signers\":[{\"FullName\":\"A\"}]}");
            Assert.Equal("ND30", s.RulePackId);
            Assert.NotNull(s.Vnd);
            Assert.Empty(s.Signers[0].Recipients);
            Assert.Equal("A", s.Signer.FullName);
        }
    }

    public class UpdateManifestTests
    {
        [Fact]
        public void ParsesVersionAndNotes()
        {
            // Parse drops a leading byte order mark and reads the first line as the version. Later
            // lines starting with "- " become notes without the dash, and blank lines are skipped.
            var m = UpdateManifest.Parse("\uFEFF1.4.0\r\n- Sửa lỗi add-in bị bỏ tick\r\n\r\n- Giao diện mới\r\n");
            Assert.Equal("1.4.0", m.VersionText);
            Assert.Equal(new[] { "Sửa lỗi add-in bị bỏ tick", "Giao diện mới" }, m.Notes);
        }

        [Theory]
        [InlineData("1.4.1", "1.4.0.0", true)]
        [InlineData("1.4.0", "1.4.0.0", false)]
        [InlineData("1.4.0", "1.4.0.9", false)]
        [InlineData("1.4.0", "1.10.0", false)]
        [InlineData("1.10", "1.9.9", true)]
        [InlineData("1.0.1", null, true)]
        public void IsNewerThanComparesThreeParts(string manifest, string running, bool newer)
        {
            // Only three parts count, so a fourth part in the running version changes nothing.
            // Parts compare as numbers, so 1.10 is newer than 1.9.9. A null running version makes
            // any manifest newer.
            Assert.Equal(newer, UpdateManifest.Parse(manifest).IsNewerThan(running == null ? null : new Version(running)));
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        [InlineData("<html>Not found</html>")]
        [InlineData("- chỉ có ghi chú")]
        public void MalformedThrowsFormatException(string text)
        {
            // Empty text, null, an HTML error page and notes without a version line must all throw
            // FormatException rather than yield a manifest.
            Assert.Throws<FormatException>(() => UpdateManifest.Parse(text));
        }
    }

    public class VndReaderTests
    {
        [Theory]
        [InlineData(0, "Không đồng")]
        [InlineData(1250000, "Một triệu hai trăm năm mươi nghìn đồng")]
        [InlineData(105, "Một trăm linh năm đồng")]
        [InlineData(24, "Hai mươi bốn đồng")]
        [InlineData(14, "Mười bốn đồng")]
        [InlineData(21, "Hai mươi mốt đồng")]
        [InlineData(11, "Mười một đồng")]
        [InlineData(15, "Mười lăm đồng")]
        [InlineData(1005000, "Một triệu không trăm linh năm nghìn đồng")]
        [InlineData(2000050, "Hai triệu không trăm năm mươi đồng")]
        [InlineData(1000000000000, "Một nghìn tỷ đồng")]
        [InlineData(3200000000, "Ba tỷ hai trăm triệu đồng")]
        public void ReadsWithDefaults(long amount, string words)
        {
            // Zero reads as a word. 105 uses "linh" for an empty tens digit. A middle group with
            // zero hundreds still says "không trăm" (1005000), while an all-zero group is skipped
            // (2000050 has no nghìn). One after twenty reads "mốt" and five after ten reads "lăm".
            Assert.Equal(words, VndReader.Read(amount, new VndOptions()));
        }

        [Theory]
        [InlineData(105, false, true, false, "Một trăm lẻ năm đồng")]
        [InlineData(24, false, false, true, "Hai mươi tư đồng")]
        [InlineData(14, false, false, true, "Mười bốn đồng")]
        [InlineData(2000, true, false, false, "Hai ngàn đồng")]
        public void ReadsWithChoices(long amount, bool ngan, bool le, bool tu, string words)
        {
            // The options choose "ngàn" for thousand, "lẻ" for an empty tens digit, and "tư" for
            // four. "tư" applies only after twenty and above, so 14 keeps "bốn".
            var o = new VndOptions { ThousandAsNgan = ngan, ZeroTensAsLe = le, FourAsTu = tu };
            Assert.Equal(words, VndReader.Read(amount, o));
        }

        [Fact]
        public void NoCapitalAndNoSuffix()
        {
            // Turning off CapitalizeFirst and emptying Suffix drop both the capital and the
            // currency word.
            Assert.Equal("ba nghìn một trăm", VndReader.Read(3100, new VndOptions { CapitalizeFirst = false, Suffix = "" }));
        }

        [Theory]
        [InlineData("1.250.000", true, 1250000)]
        [InlineData("1,250,000", true, 1250000)]
        [InlineData(" 2.345.000 đ ", true, 2345000)]
        [InlineData("500000\r", true, 500000)]
        [InlineData("abc", false, 0)]
        [InlineData("", false, 0)]
        [InlineData("1.2a", false, 0)]
        [InlineData("2.500.000,50 đồng", false, 0)]
        [InlineData("1,5", false, 0)]
        [InlineData("1.234,567", false, 0)]
        public void TryParse(string text, bool ok, long amount)
        {
            // TryParse accepts dot or comma thousands grouping, surrounding spaces, a trailing đ
            // and a trailing carriage return. It rejects letters, decimal parts, a group of the
            // wrong length ("1,5") and mixed separators. v is 0 whenever it fails.
            Assert.Equal(ok, VndReader.TryParse(text, out long v));
            Assert.Equal(amount, v);
        }
    }
}
