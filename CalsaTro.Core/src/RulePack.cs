/*
 * Holds formatting rule packs (margins in mm, font sizes in pt, line and paragraph spacing, indent
 * in cm) and the document-type catalogs they use. There are two built-in packs, one for
 * administrative documents and one for party documents. Detect picks a pack by scanning document
 * text, and ById picks one from a stored id; both fall back to ND30. WithOverrides returns a clone
 * with the user's FormatOverrides applied, leaving the shared static packs unchanged. The DocType
 * lists also feed RoleDetector's set of document-type names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaTro.Core
{
    /// <summary>
    /// Bộ quy tắc định dạng — thông số theo Nghị định 30/2020/NĐ-CP
    /// (hành chính) và Hướng dẫn 05-HD/VPTW (văn bản của Đảng).
    /// </summary>
    public sealed class RulePack
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public bool IsParty { get; set; }
        public double MarginTopMm { get; set; }
        public double MarginBottomMm { get; set; }
        public double MarginLeftMm { get; set; }
        public double MarginRightMm { get; set; }
        public double BodyFontPt { get; set; }
        public double LineSpacing { get; set; }
        /// <summary>
        /// Only HD36 sets this, to 18. WithOverrides resets it to 0 whenever a line-spacing
        /// multiple is overridden, so the two never both come from different sources.
        /// </summary>
        public double LineExactPt { get; set; }
        public double SpaceBeforePt { get; set; }
        public double SpaceAfterPt { get; set; }
        public double FirstLineIndentCm { get; set; }
        public double PageNumberPt { get; set; }
        public double NationalPt { get; set; }
        public double MottoPt { get; set; }
        public double AgencyPt { get; set; }
        public double NumberPt { get; set; }
        public double DatePt { get; set; }
        public double TitlePt { get; set; }
        public double SummaryPt { get; set; }
        public double CongVanSummaryPt { get; set; }
        public double RecipientLabelPt { get; set; }
        public double RecipientItemPt { get; set; }
        public double SignerPt { get; set; }
        public string NationalText { get; set; }
        public string MottoText { get; set; }
        public IList<DocType> DocTypes { get; set; }

        /// <summary>
        /// This is a single shared instance with public setters, so changing it directly would
        /// change every later use; per-document changes go through WithOverrides.
        /// </summary>
        public static readonly RulePack ND30 = new RulePack
        {
            Id = "ND30",
            Name = "Nghị định 30/2020/NĐ-CP (văn bản hành chính)",
            ShortName = "NĐ 30/2020/NĐ-CP",
            // Lề trái 3cm – phải 1.5cm
            MarginTopMm = 20, MarginBottomMm = 20, MarginLeftMm = 30, MarginRightMm = 15,
            BodyFontPt = 14, LineSpacing = 1.0, SpaceBeforePt = 6, SpaceAfterPt = 0, FirstLineIndentCm = 1.27,
            PageNumberPt = 13,
            NationalPt = 13, MottoPt = 14, AgencyPt = 13, NumberPt = 13, DatePt = 14,
            TitlePt = 14, SummaryPt = 14, CongVanSummaryPt = 12, RecipientLabelPt = 12,
            RecipientItemPt = 11, SignerPt = 14,
            NationalText = "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM",
            MottoText = "Độc lập - Tự do - Hạnh phúc",
            DocTypes = DocType.Administrative
        };

        /// <summary>
        /// Compared with ND30, this pack adds an exact line height and a 1.0 cm indent and uses
        /// larger national, motto and title sizes. Because MottoText is null, any code that uses it
        /// must handle null.
        /// </summary>
        public static readonly RulePack HD36 = new RulePack
        {
            Id = "HD36",
            Name = "Hướng dẫn 05-HD/VPTW (văn bản của Đảng)",
            ShortName = "HD 05-HD/VPTW",
            IsParty = true,
            MarginTopMm = 20, MarginBottomMm = 20, MarginLeftMm = 30, MarginRightMm = 15,
            BodyFontPt = 14, LineSpacing = 1.0, LineExactPt = 18, SpaceBeforePt = 6, SpaceAfterPt = 0, FirstLineIndentCm = 1.0,
            PageNumberPt = 14,
            NationalPt = 15, MottoPt = 15, AgencyPt = 14, NumberPt = 14, DatePt = 14,
            TitlePt = 16, SummaryPt = 14, CongVanSummaryPt = 12, RecipientLabelPt = 14,
            RecipientItemPt = 12, SignerPt = 14,
            NationalText = "ĐẢNG CỘNG SẢN VIỆT NAM",
            MottoText = null, // Văn bản của Đảng không có tiêu ngữ
            DocTypes = DocType.Party
        };

        /// <summary>
        /// ND30 comes first, and it is also the fallback used by ById and Detect.
        /// </summary>
        public static IReadOnlyList<RulePack> All { get; } = new[] { ND30, HD36 };

        /// <summary>
        /// The id is matched case-insensitively, so "hd36" gives HD36. A null or unknown id matches
        /// nothing and yields ND30.
        /// </summary>
        public static RulePack ById(string id) =>
            All.FirstOrDefault(p => string.Equals(p.Id, id, System.StringComparison.OrdinalIgnoreCase)) ?? ND30;

        /// <summary>
        /// Null text is treated as empty and yields ND30. Only the first 3000 characters are
        /// scanned, because the markers sit in the page header. The regex has no IgnoreCase, so the
        /// abbreviations must be uppercase. "Số 12-NQ/TW" matches, giving HD36, while "Số:
        /// 12/QĐ-UBND" does not, because the colon cannot be consumed after "Số".
        /// </summary>
        public static RulePack Detect(string text)
        {
            var t = text ?? "";
            if (t.Length > 3000) t = t.Substring(0, 3000);
            if (t.ToUpperInvariant().Contains("ĐẢNG CỘNG SẢN VIỆT NAM") ||
                Regex.IsMatch(t, @"Số\s*\d*\s*-\s*[A-ZĐ]+/[A-ZĐ]+"))
                return HD36;
            return ND30;
        }

        public RulePack WithOverrides(FormatOverrides o)
        {
            // The clone is shallow, so DocTypes still refers to the same list as the source pack.
            var p = (RulePack)MemberwiseClone();
            if (o == null) return p;

            if (o.BodyFontPt > 0) p.BodyFontPt = o.BodyFontPt;
            // For example, overriding LineSpacing with 1.5 on HD36 gives LineSpacing 1.5 and
            // LineExactPt 0.
            if (o.LineSpacing > 0) { p.LineSpacing = o.LineSpacing; p.LineExactPt = 0; }
            // Unlike the other fields, 0 here is a real value meaning no space. Nothing changes
            // unless UseSpacing is set, and a negative SpaceBeforePt skips both spacing values.
            if (o.SpaceBeforePt >= 0 && o.UseSpacing)
            {
                p.SpaceBeforePt = o.SpaceBeforePt;
                p.SpaceAfterPt = System.Math.Max(0, o.SpaceAfterPt);
            }
            // A zero or negative value leaves the pack's own value in place, as with each margin
            // below.
            if (o.FirstLineIndentCm > 0) p.FirstLineIndentCm = o.FirstLineIndentCm;
            if (o.MarginTopMm > 0) p.MarginTopMm = o.MarginTopMm;
            if (o.MarginBottomMm > 0) p.MarginBottomMm = o.MarginBottomMm;
            if (o.MarginLeftMm > 0) p.MarginLeftMm = o.MarginLeftMm;
            if (o.MarginRightMm > 0) p.MarginRightMm = o.MarginRightMm;
            return p;
        }
        /// <summary>
        /// Both built-in packs use this default, and clones made by WithOverrides keep it.
        /// </summary>
        public string FontName { get; set; } = "Times New Roman";
    }

    public sealed class DocType
    {
        public string Name { get; set; }
        public string Abbr { get; set; }
        /// <summary>0=không mã; 1=văn bản quy phạm/cá biệt; 2=hành chính; 3=chuyên dụng.</summary>
        public int Group { get; set; }
        /// <summary>Khóa ổn định lưu trong cấu hình — không đổi khi đổi tên hiển thị.</summary>
        public string Key { get; set; }

        /// <summary>
        /// This covers both catalogs: the administrative Công văn has an empty Abbr, and the party
        /// Công văn has "CV".
        /// </summary>
        public bool IsCongVan => string.IsNullOrEmpty(Abbr) || Abbr == "CV";

        /// <summary>
        /// Key defaults to Abbr. Entries whose Abbr has Vietnamese letters pass an ASCII key, and
        /// the party Quy định shares Abbr "QĐ" with Quyết định, so its distinct key "QYD" is the
        /// only way to tell the two apart in saved settings.
        /// </summary>
        public DocType(string name, string abbr, int group = 2, string key = null)
        { Name = name; Abbr = abbr; Group = group; Key = key ?? abbr; }

        public override string ToString() => Name;

        /// <summary>
        /// Danh mục loại văn bản hành chính.
        /// </summary>
        public static readonly IList<DocType> Administrative = new List<DocType>
        {
            new DocType("Công văn","",0,"CV"), new DocType("Quyết định","QĐ",1,"QD"),
            new DocType("Nghị quyết","NQ",1), new DocType("Chỉ thị","CT",1),
            new DocType("Quy chế","QC",1), new DocType("Quy định","QyĐ",1,"QYD"),
            new DocType("Thông báo","TB",2), new DocType("Hướng dẫn","HD",2),
            new DocType("Chương trình","CTr",2,"CTR"), new DocType("Kế hoạch","KH",2),
            new DocType("Phương án","PA",2), new DocType("Đề án","ĐA",2,"DA"),
            new DocType("Báo cáo","BC",2), new DocType("Tờ trình","TTr",2,"TTR"),
            new DocType("Công điện","CĐ",2,"CD"), new DocType("Biên bản","BB",3),
            new DocType("Giấy mời","GM",3), new DocType("Giấy giới thiệu","GGT",3),
            new DocType("Giấy nghỉ phép","GNP",3), new DocType("Giấy ủy quyền","GUQ",3),
            new DocType("Phiếu gửi","PG",3)
        };

        /// <summary>
        /// Names here overlap with Administrative, but Abbr and Group can differ; for example, Công
        /// văn uses "CV" here instead of an empty Abbr.
        /// </summary>
        public static readonly IList<DocType> Party = new List<DocType>
        {
            new DocType("Công văn","CV",0,"CV"), new DocType("Nghị quyết","NQ",1),
            new DocType("Quyết định","QĐ",1,"QD"), new DocType("Chỉ thị","CT",1),
            new DocType("Kết luận","KL",1), new DocType("Quy chế","QC",1),
            new DocType("Quy định","QĐ",1,"QYD"), new DocType("Thông tri","TT",1),
            new DocType("Hướng dẫn","HD",2), new DocType("Báo cáo","BC",2),
            new DocType("Kế hoạch","KH",2), new DocType("Chương trình","CTr",2,"CTR"),
            new DocType("Thông báo","TB",2), new DocType("Tờ trình","TTr",2,"TTR"),
            new DocType("Biên bản","BB",3), new DocType("Giấy mời","GM",3),
            new DocType("Giấy giới thiệu","GGT",3)
        };
    }
}
