using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaTro.Core
{
    /// <summary>
    /// Đoán VAI TRÒ (ý nghĩa) của từng đoạn trong tài liệu dựa trên hình dạng
    /// của nội dung — Quốc hiệu, Số/ký hiệu, trích yếu, căn cứ, Nơi nhận...
    ///
    /// Dùng để: (a) sửa định dạng đúng quy chuẩn KỂ CẢ khi không có style;
    /// (b) biết "ai là Quốc hiệu" để không tự chèn thêm Quốc hiệu.
    /// </summary>
    public static class RoleDetector
    {
        /// <summary>Các vai trò kiểu văn bản hỗ trợ.</summary>
        public static readonly string[] Roles = new[] {
            "co_quan_chu_quan", "co_quan_ban_hanh", "quoc_hieu", "tieu_ngu",
            "so_ky_hieu", "dia_danh_ngay", "ten_loai", "trich_yeu",
            "trich_yeu_cong_van", "kinh_gui", "can_cu", "chuong_muc", "dieu", "noi_dung",
            "noi_nhan_tieu_de", "noi_nhan_muc", "quyen_han_ky", "chuc_vu_ky", "ho_ten_ky", "khac"
        };

        private static readonly Regex Motto = new Regex(@"^Độc\s+lập\s*[-–—]\s*Tự\s+do\s*[-–—]\s*Hạnh\s+phúc\.?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// A dash or slash must follow the digits, so "Số: 12/QĐ-UBND" and "Số: .../QĐ" match but
        /// "Số lượng" does not.
        /// </summary>
        private static readonly Regex Number = new Regex(@"^Số\s*:?\s*[\d\s.…]*\s*[-/]", RegexOptions.IgnoreCase);
        /// <summary>
        /// Anchored only at the end, so "Hà Nội, ngày 05 tháng 3 năm 2024" matches but any text
        /// after the year does not.
        /// </summary>
        private static readonly Regex Date = new Regex(@"ngày\s+[\d.…\s]*tháng\s+[\d.…\s]*năm\s*[\d.…\s]*$", RegexOptions.IgnoreCase);
        private static readonly Regex Vv = new Regex(@"^V/v\b", RegexOptions.IgnoreCase);
        private static readonly Regex Dear = new Regex(@"^Kính\s+gửi\b", RegexOptions.IgnoreCase);
        private static readonly Regex Ground = new Regex(@"^(Căn\s+cứ|Theo\s+đề\s+nghị|Xét\s+đề\s+nghị|Thực\s+hiện)\b", RegexOptions.IgnoreCase);
        private static readonly Regex Chapter = new Regex(@"^(Chương|Mục|Phần)\s+([IVXLC]+|\d+)\b", RegexOptions.IgnoreCase);
        private static readonly Regex Article = new Regex(@"^Điều\s+\d+", RegexOptions.IgnoreCase);
        private static readonly Regex Recipients = new Regex(@"^Nơi\s+nhận\s*:?$", RegexOptions.IgnoreCase);
        private static readonly Regex RecipientItem = new Regex(@"^[-+•–]\s*\S");
        private static readonly Regex Authority = new Regex(
            @"^(TM|T/M|KT|K/T|Q|TL|T/L|TUQ|T/UQ)\s*[./]?\s+\S", RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches two to six words, each an upper-case letter followed only by lower-case ones,
        /// with an optional rank or degree prefix. "Nguyễn Văn An" matches; "NGUYỄN VĂN AN" does
        /// not.
        /// </summary>
        private static readonly Regex NameLike = new Regex(
            @"^((Đại|Thượng|Trung|Thiếu)\s+(tướng|tá|úy|uý)\s+|TS\.\s*|ThS\.\s*|PGS\.\s*|GS\.\s*)?"
            + @"(\p{Lu}\p{Ll}*\s+){1,5}\p{Lu}\p{Ll}*$");

        private static readonly HashSet<string> TypeNames = new HashSet<string>(
            DocType.Administrative.Concat(DocType.Party).Select(d => Norm(d.Name))
                   .Concat(new[] { "THÔNG TƯ", "NGHỊ ĐỊNH", "LUẬT", "TỜ TRÌNH" }));

        /// <summary>
        /// Maps both tone placements (HOÀ/HÒA, UỶ/ỦY) to one spelling so either form compares
        /// equal.
        /// </summary>
        private static string Norm(string s) => (s ?? "").Trim().ToUpperInvariant()
            .Replace("HOÀ", "HÒA").Replace("UỶ", "ỦY").Replace("THUỶ", "THỦY");

        public static bool IsNational(string t)
        {
            // Whitespace runs collapse to one space, so titles with extra spaces or line breaks
            // still match.
            var x = Regex.Replace(Norm(t), @"\s+", " ");
            return x == "CỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM" || x == "ĐẢNG CỘNG SẢN VIỆT NAM";
        }

        /// <summary>
        /// Returns roles keyed by DocParagraph.Index, not by list position. Blank paragraphs and
        /// lines that match no rule get no entry, and empty input gives an empty map.
        /// </summary>
        public static Dictionary<int, string> Detect(IList<DocParagraph> paras)
        {
            var roles = new Dictionary<int, string>();
            // Positions in this list skip blank paragraphs, so the limits 25 and 10 below count
            // non-blank paragraphs only.
            var lines = paras.Where(p => !string.IsNullOrWhiteSpace(p.Text))
                                .Select(p => (p.Index, T: p.Text.Trim(), p.InTable)).ToList();
            if (lines.Count == 0) return roles;

            // Đoạn mang tên loại văn bản (THÔNG TƯ, QUYẾT ĐỊNH...) → vai "ten_loai";
            // ngay sau nó thường là trích yếu
            int typeAt = -1;
            // Tests run in a fixed order and the first match wins, so "Căn cứ Điều 5..." becomes
            // can_cu, not dieu. Only the first type title within the first 25 non-blank paragraphs
            // counts.
            for (int i = 0; i < lines.Count; i++)
            {
                var (idx, t, _) = lines[i];
                string role = null;
                if (IsNational(t)) role = "quoc_hieu";
                else if (Motto.IsMatch(t)) role = "tieu_ngu";
                else if (Number.IsMatch(t) && t.Length < 60) role = "so_ky_hieu";
                else if (Date.IsMatch(t) && t.Length < 90 && t.Contains(",")) role = "dia_danh_ngay";
                else if (Vv.IsMatch(t)) role = "trich_yeu_cong_van";
                else if (Dear.IsMatch(t)) role = "kinh_gui";
                else if (Recipients.IsMatch(t)) role = "noi_nhan_tieu_de";
                else if (Ground.IsMatch(t)) role = "can_cu";
                else if (Article.IsMatch(t)) role = "dieu";
                else if (Chapter.IsMatch(t) && t.Length < 120) role = "chuong_muc";
                else if (typeAt < 0 && i < 25 && TypeNames.Contains(Norm(t))) { role = "ten_loai"; typeAt = i; }

                if (role != null) roles[idx] = role;
            }

            // Nhóm đầu tài liệu (trước "Số:"): cơ quan chủ quản + cơ quan ban hành
            var head = new List<int>();
            // The header scan stops at the type title, or covers the first 10 non-blank paragraphs
            // when none was found.
            int headEnd = typeAt >= 0 ? typeAt : Math.Min(lines.Count, 10);
            // Dòng "Số:" — ranh giới của khối tiêu đề đầu trang
            int numberAt = lines.FindIndex(p => roles.TryGetValue(p.Index, out var r) && r == "so_ky_hieu");
            for (int i = 0; i < headEnd; i++)
            {
                var (idx, t, inTable) = lines[i];
                if (roles.ContainsKey(idx)) continue;
                if (t == "*" || Regex.IsMatch(t, @"^[-_–—\s]+$")) continue; // dòng phân cách CƠ QUAN
                // Khối tiêu đề đầu trang nằm TRƯỚC dòng Số hoặc viết hoa toàn bộ,
                // và phải là đoạn NGẮN.
                bool beforeNumber = numberAt >= 0 && i < numberAt;
                // A line with no letters equals its upper-case form, so the letter check keeps
                // digit-only lines from counting as agency names.
                bool looksLikeAgency = t == t.ToUpperInvariant() && t.Any(char.IsLetter);
                if (t.Length <= 90 && (beforeNumber || looksLikeAgency)) head.Add(idx);
            }
            // Header lines keep document order: the last is the issuing agency and any earlier
            // ones are parent agencies. For example, three lines give two co_quan_chu_quan and one
            // co_quan_ban_hanh.
            if (head.Count == 1) roles[head[0]] = "co_quan_ban_hanh";
            else if (head.Count >= 2)
            {
                for (int k = 0; k < head.Count - 1; k++) roles[head[k]] = "co_quan_chu_quan";
                roles[head[head.Count - 1]] = "co_quan_ban_hanh";
            }

            // Trích yếu: đoạn ngay sau dòng tên loại văn bản
            if (typeAt >= 0 && typeAt + 1 < lines.Count)
            {
                var after = lines[typeAt + 1];
                if (!roles.ContainsKey(after.Index) && after.T.Length < 300)
                    roles[after.Index] = "trich_yeu";
            }

            // Phần cuối văn bản
            int recipAt = lines.FindIndex(p => roles.TryGetValue(p.Index, out var r) && r == "noi_nhan_tieu_de");
            // Không có tiêu đề "Nơi nhận": lấy dòng quyền hạn ký đầu tiên làm mốc.
            int authorityAt = lines.FindIndex(Math.Max(0, recipAt), p =>
                !roles.ContainsKey(p.Index) && Authority.IsMatch(p.T) && p.T.Length < 80);
            // Without a "Nơi nhận" title, the tail starts at the first unassigned authority line
            // such as "KT. GIÁM ĐỐC". Without either, no signer roles are assigned.
            if (recipAt < 0) recipAt = authorityAt;
            if (recipAt >= 0)
            {
                bool inList = false, signerDone = false;
                for (int i = recipAt; i < lines.Count; i++)
                {
                    var (idx, t, _) = lines[i];
                    // Lines that already have a role are skipped. The list stays open only right
                    // after the "Nơi nhận" title, and any other known role closes it.
                    if (roles.TryGetValue(idx, out var r)) { inList = r == "noi_nhan_tieu_de"; continue; }
                    if (inList)
                    {
                        if (RecipientItem.IsMatch(t)) { roles[idx] = "noi_nhan_muc"; continue; }
                        inList = false;
                    }
                    if (Authority.IsMatch(t) && t.Length < 80) { roles[idx] = "quyen_han_ky"; continue; }
                    bool allCaps = t == t.ToUpperInvariant() && t.Any(char.IsLetter);
                    // The first short all-caps line becomes the position. After that, a line is
                    // tried as a name before it can become another position.
                    if (allCaps && t.Length < 70 && !signerDone) { roles[idx] = "chuc_vu_ky"; signerDone = true; continue; }
                    if (NameLike.IsMatch(t) && t.Length < 60) { roles[idx] = "ho_ten_ky"; continue; }
                    if (allCaps && t.Length < 70) { roles[idx] = "chuc_vu_ky"; continue; }
                }
            }

            // Còn lại: nội dung chính — chỉ những đoạn NẰM SAU tiêu đề văn bản.
            // Đoạn trước đó là khối tiêu đề đầu trang (tên cơ quan, Số, ngày) chưa
            // được nhận ra nên không gán "nội dung".
            int bodyAt = typeAt >= 0 ? typeAt + 1 : headEnd;
            // The body runs up to the tail marker, or to the end if there is none. When no type
            // title was found, the first 10 non-blank paragraphs never become noi_dung. Table
            // paragraphs are always left out.
            int bodyEnd = recipAt >= 0 ? recipAt : lines.Count;
            for (int i = bodyAt; i < bodyEnd; i++)
            {
                var (idx, t, inTable) = lines[i];
                if (!roles.ContainsKey(idx) && !inTable) roles[idx] = "noi_dung";
            }
            return roles;
        }
    }
}
