using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaTro.Core {
    // Thông tin người soạn — lưu bền trong hồ sơ cơ quan, tự điền vào văn bản.
    [System.Runtime.Serialization.DataContract]
    public sealed class DocInfo {
        [System.Runtime.Serialization.DataMember] public string PackId     { get; set; } = "ND30";
        [System.Runtime.Serialization.DataMember] public string ParentAgency { get; set; } = "";   // cơ quan chủ quản
        [System.Runtime.Serialization.DataMember] public string AgencyName { get; set; } = "";   // cơ quan ban hành
        [System.Runtime.Serialization.DataMember] public string CodePrefix { get; set; } = "";   // mã số 60-KH...
        [System.Runtime.Serialization.DataMember] public string Location   { get; set; } = "";   // địa danh
        [System.Runtime.Serialization.DataMember] public string Authority  { get; set; } = "";   // TM., KT., TL...
        [System.Runtime.Serialization.DataMember] public string Position   { get; set; } = "";   // chức vụ người ký
        [System.Runtime.Serialization.DataMember] public string FullName   { get; set; } = "";   // họ tên người ký
        [System.Runtime.Serialization.DataMember] public string Recipients { get; set; } = "";   // nơi nhận
        // Per-document values — not retained on save.
        public string Number          { get; set; } = "";
        public string DateText        { get; set; } = "";
        public string Summary         { get; set; } = "";     // trích yếu
        public string Addressees      { get; set; } = "";     // kính gửi
        public string IssuingAuthority { get; set; } = "";    // thẩm quyền ban hành

        public DocInfo Copy() => (DocInfo)MemberwiseClone();
    }

    // Một dòng trong thân văn bản. Kind = khoảng cách và căn chỉnh; BoldPrefix =
    // số ký tự đầu in đậm (dạng "Điều 1." trong "Điều 1. Nội dung ...").
    public sealed class BodyLine {
        public BodyKind Kind;
        public string Text;
        public int    BoldPrefix;
        public BodyLine(BodyKind kind, string text, int boldPrefix = 0) {
            Kind = kind; Text = text; BoldPrefix = boldPrefix;
        }
        public override string ToString() => Kind + ": " + Text;
    }

    // Bản thảo khung văn bản — trung gian giữa bộ sinh và bộ dựng.
    public sealed class DocDraft {
        public bool   Party;
        public string NumberLine;                          // "Số: 01/QĐ-UBND" | "Số ../BC-..."
        public string DateLine;                            // "địa danh, ngày ... tháng ... năm ..."
        public string Title;                               // tên loại VB viết hoa (QĐ, HN, NQ...)
        public string Summary;                             // trích yếu
        public string CongVanSummary;                      // CV: dòng trích yếu thay tên loại
        public string AddresseeLabel;                      // Kính gửi / Kính trình
        public List<string> Addressees = new List<string>();
        public List<BodyLine> Body = new List<BodyLine>();
        public List<string> Recipients = new List<string>();
        public SignatureLayout Signature;
        public string LeftHead;                            // biên bản/ủy quyền
        public string RightHead;
        public string LeftName;
        public string Authority, Position, FullName;       // NĐ30
    }

    public static class DocTemplates {
        public static string DateText(DateTime d) =>
            "ngày " + d.Day.ToString("00", CultureInfo.InvariantCulture) +
            " tháng " + (d.Month < 3 ? d.Month.ToString("00", CultureInfo.InvariantCulture)
                                     : d.Month.ToString(CultureInfo.InvariantCulture)) +
            " năm " + d.Year.ToString(CultureInfo.InvariantCulture);

        // Chỗ trống ngày tháng để người ký ghi tay khi in.
        public static string BlankDate(int year) =>
            "ngày      tháng      năm " + year.ToString(CultureInfo.InvariantCulture);

        static string Or(string v, string fallback) => string.IsNullOrWhiteSpace(v) ? fallback : v.Trim();

        // Số văn bản: Số: 01/QĐ-UBND | Số: ..../BC-... | Số 03-TB/...
        // Văn bản Đảng: số có 1 chữ số được thêm 0 phía trước.
        public static string NumberLine(DocType type, bool party, string number, string codePrefix) {
            string mid = Or(codePrefix, "...");
            string num = (number ?? "").Trim();
            if (party) {
                if (System.Text.RegularExpressions.Regex.IsMatch(num, @"^\d$")) num = "0" + num;
                return "Số " + (num.Length == 0 ? "      " : num) + "-" +
                    (string.IsNullOrEmpty(type.Abbr) ? "CV" : type.Abbr) + "/" + mid;
            }
            return "Số: " + (num.Length == 0 ? "      " : num) + "/" +
                (type.IsCongVan ? mid : type.Abbr + "-" + mid);
        }

        public static string UpperFirst(string s) {
            s = (s ?? "").Trim();
            return s.Length == 0 ? s : char.ToUpper(s[0], CultureInfo.InvariantCulture) + s.Substring(1);
        }

        // Từ đầu là chữ viết tắt in hoa (UBND, HĐND...) thì giữ nguyên.
        public static string LowerFirst(string s) {
            s = (s ?? "").Trim();
            if (s.Length == 0) return s;
            string first = s.Split(' ')[0];
            if (first.Length > 1 && first.All(c => !char.IsLetter(c) || char.IsUpper(c))) return s;
            return char.ToLower(s[0], CultureInfo.InvariantCulture) + s.Substring(1);
        }

        // Tiền tố thẩm quyền ký, bỏ đi khi suy chức danh.
        static readonly string[] SignPrefixes = { "TM.", "T/M", "KT.", "K/T", "TL.", "T/L", "TUQ.", "Q." };

        // Cấp hành chính: tên riêng theo sau viết hoa.
        static readonly string[] PlaceLevels = { "tỉnh", "huyện", "quận", "xã", "phường", "phố", "trấn" };
        static readonly string[] AgencyKinds = { "học viện", "tổng cục", "chi cục", "trung tâm",
            "văn phòng", "sở", "bộ", "cục", "vụ", "ban", "phòng", "trường", "viện" };
        // Cơ quan nhân dân: không viết hoa từ sau loại cơ quan.
        static readonly string[] PeopleBodies = { "ủy ban nhân dân", "hội đồng nhân dân",
            "viện kiểm sát nhân dân", "tòa án nhân dân" };

        static string Cap(string w) => w.Length == 0 ? w :
            char.ToUpper(w[0], CultureInfo.InvariantCulture) + w.Substring(1);

        // Tên cơ quan ban hành → lồng vào câu thân. Dòng đã có chữ thường giữ
        // nguyên; dòng toàn chữ in được đưa về chữ thường, viết hoa chữ đầu,
        // tên riêng sau loại cơ quan và sau cấp hành chính.
        public static string AgencyInSentence(string name) {
            name = System.Text.RegularExpressions.Regex.Replace((name ?? "").Trim(), @"\s+", " ");
            if (name.Length == 0) return "...";
            if (name.Any(char.IsLower)) return name;
            var w = name.ToLowerInvariant().Split(' ').ToList();
            string joined = string.Join(" ", w);
            w[0] = Cap(w[0]);
            if (!PeopleBodies.Any(p => joined.StartsWith(p, StringComparison.Ordinal))) {
                string kind = AgencyKinds.FirstOrDefault(k => joined.StartsWith(k + " ", StringComparison.Ordinal));
                int kindLen = kind == null ? 0 : kind.Split(' ').Length;
                if (kindLen > 0 && kindLen < w.Count) w[kindLen] = Cap(w[kindLen]);
            }
            for (int i = 1; i < w.Count - 1; i++)
                if (PlaceLevels.Contains(w[i])) {       // đơn vị hành chính: tên riêng tiếp theo viết hoa
                    for (int j = i + 1; j < w.Count; j++) w[j] = Cap(w[j]);
                    break;
                }
            return string.Join(" ", w);
        }

        // Thẩm quyền: chức danh (bỏ tiền tố TM., KT....) hoặc chức vụ, ghép
        // với tên cơ quan viết hoa — "CHỦ TỊCH ỦY BAN NHÂN DÂN ...".
        public static string DeriveAuthority(DocInfo i) {
            string p = (i.Authority ?? "").Trim().ToUpperInvariant();
            foreach (string x in SignPrefixes)
                if (p.StartsWith(x, StringComparison.Ordinal)) { p = p.Substring(x.Length).Trim(); break; }
            if (p.Length == 0) p = (i.Position ?? "").Trim().ToUpperInvariant();
            string a = (i.AgencyName ?? "").Trim().ToUpperInvariant();
            if (p.Length == 0) return a;
            if (a.Length == 0) return p;
            return a.StartsWith(p, StringComparison.Ordinal) ? a : p + " " + a;
        }

        // "...gồm dòng 1: ; dòng 2: ..." — chấm phẩy giữa, chấm cuối.
        public static List<string> FormatList(IEnumerable<string> items) {
            var lines = items.Select(l => l.Trim().TrimStart('-', '–', '+', '•').Trim())
                .Where(l => l.Length > 0).ToList();
            for (int i = 0; i < lines.Count; i++) {
                bool last = i == lines.Count - 1;
                string core = lines[i].TrimEnd(';', ',', ' ');
                bool ellipsis = core.EndsWith("...", StringComparison.Ordinal) ||
                                core.EndsWith("…", StringComparison.Ordinal);
                if (!ellipsis) core = core.TrimEnd('.', ' ');
                lines[i] = "- " + core + (last ? (ellipsis ? "" : ".") : ";");
            }
            return lines;
        }

        // Nơi nhận mặc định: "Như trên;" cho VB có Kính gửi;
        // QĐ gửi cho các nơi tham chiếu Điều 3 → "Như Điều 3;" (NĐ 30).
        public static string DefaultRecipients(DocType type, bool party) {
            if (type.Key == "BB") return party ? "Lưu Văn phòng ..." : "Lưu: VT, hồ sơ.";
            if (party) return type.IsCongVan || type.Key == "TTR"
                ? "Như trên;\n...;\nLưu Văn phòng ..." : "...;\nLưu Văn phòng ...";
            if (type.Key == "QD") return "Như Điều 3;\n...;\nLưu: VT, ...";
            return type.IsCongVan || type.Key == "TTR" || type.Key == "PG"
                ? "Như trên;\n...;\nLưu: VT, ..." : "...;\nLưu: VT, ...";
        }

        // VB bắt buộc có Kính gửi: CV, TTr, PG. BC/KH/TB/CD có thể tự khai.
        public static bool NeedsAddressees(DocType type) =>
            type.IsCongVan || type.Key == "TTR" || type.Key == "PG";
        public static bool AllowsAddressees(DocType type) =>
            NeedsAddressees(type) || type.Key == "BC" || type.Key == "KH" ||
            type.Key == "TB" || type.Key == "CD";

        // Thẩm quyền đứng trên tên loại: QĐ/CĐ mọi cơ quan; NQ chỉ khi không phải VB Đảng.
        public static bool UsesAuthority(DocType type, bool party) =>
            type.Key == "QD" || (type.Key == "NQ" && !party) || type.Key == "CD";

        // Giấy giới thiệu, Giấy nghỉ phép, Giấy ủy quyền, Phiếu gửi không có trích yếu.
        public static bool HasSummary(DocType type) =>
            type.Key != "GGT" && type.Key != "GNP" && type.Key != "GUQ" && type.Key != "PG";

        static List<string> Lines(string text) =>
            (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(l => l.Trim())
                .Where(l => l.Length > 0).ToList();

        // Dựng bản thảo khung văn bản theo loại văn bản và bộ quy tắc.
        public static DocDraft Build(DocType type, RulePack pack, DocInfo info, int year) {
            bool p = pack.IsParty;
            var d = new DocDraft { Party = p };
            d.NumberLine = NumberLine(type, p, info.Number, info.CodePrefix);
            d.DateLine   = Or(info.Location, "...") + ", " +
                (string.IsNullOrWhiteSpace(info.DateText) ? BlankDate(year) : info.DateText.Trim());
            string s = (info.Summary ?? "").Trim();
            if (type.IsCongVan) {
                if (p) { string x = s.Length == 0 ? "..." : LowerFirst(s);
                    d.CongVanSummary = x.StartsWith("về", StringComparison.OrdinalIgnoreCase) ? x : ("về việc " + x); }
                else d.CongVanSummary = "V/v " + (Regex.Replace(s, @"^(V/v|về việc)\s*", "",
                    RegexOptions.IgnoreCase).Length == 0 ? "..." : Regex.Replace(s, @"^(V/v|về việc)\s*", "", RegexOptions.IgnoreCase));
            } else {
                d.Title = type.Name.ToUpperInvariant();
                if (HasSummary(type)) d.Summary = s.Length == 0 ? "..." : (p ? LowerFirst(s) : UpperFirst(s));
            }
            var addr = Lines(info.Addressees);
            if (NeedsAddressees(type) || (AllowsAddressees(type) && addr.Count > 0)) {
                d.AddresseeLabel = p && type.Key == "TTR" ? "Kính trình" : "Kính gửi";
                d.Addressees = addr.Count > 0 ? addr : new List<string> { "..." };
            }
            string auth = Or(info.IssuingAuthority, DeriveAuthority(info));
            d.Body = Body(type, p, auth, info);
            d.Authority = (info.Authority ?? "").Trim();
            d.Position  = (info.Position  ?? "").Trim();
            d.FullName  = Or(info.FullName, "...");
            if (type.Key == "BB") { d.Signature = SignatureLayout.Minutes;
                d.LeftHead = p ? "NGƯỜI GHI BIÊN BẢN" : "THƯ KÝ";
                d.RightHead = p ? "CHỦ TRÌ" : "CHỦ TỌA";
                d.LeftName = "..."; }
            else if (type.Key == "GUQ") { d.Signature = SignatureLayout.TwoParties;
                d.LeftHead = "BÊN ĐƯỢC ỦY QUYỀN";
                d.RightHead = "BÊN ỦY QUYỀN"; d.LeftName = "..."; }
            // Nơi nhận: CV/TTr có Kính gửi thì "Như trên" đứng đầu (NĐ 30).
            var rcp = Lines(info.Recipients);
            if (rcp.Count == 0) rcp = Lines(DefaultRecipients(type, p));
            if ((type.IsCongVan || type.Key == "TTR") && d.Addressees.Count > 0 &&
                !rcp.Any(r => r.IndexOf("Như trên", StringComparison.OrdinalIgnoreCase) >= 0))
                rcp.Insert(0, "Như trên");
            d.Recipients = FormatList(rcp);
            return d;
        }

        // --- thân văn bản -------------------------------------------------
        static BodyLine T(string s) => new BodyLine(BodyKind.Text, s);
        static BodyLine B(string s) => new BodyLine(BodyKind.Basis, s);
        static BodyLine C(string s) => new BodyLine(BodyKind.Center, s);
        static BodyLine H(string s) => new BodyLine(BodyKind.Heading, s);
        static BodyLine N(string s) => new BodyLine(BodyKind.Note, s);
        static BodyLine A(int n, string s) {                 // Điều 1. ...
            string head = "Điều " + n + ".";
            return new BodyLine(BodyKind.Article, head + " " + s, head.Length);
        }

        // Thân lấy phần cốt; dòng cuối gắn \u0001 thì được thêm dấu kết thúc
        // văn bản ("./." hoặc "/." sau dấu chấm lửng, "." với VB Đảng).
        public static List<BodyLine> Body(DocType type, bool party, string authority, DocInfo info) {
            var body = BodyCore(type, party, authority, info);
            var last = body[body.Count - 1];
            string t = last.Text.Replace("\u0001", "");
            if (last.Text.EndsWith("\u0001", StringComparison.Ordinal))
                t = t.EndsWith("...", StringComparison.Ordinal) ? t + (party ? "" : "/.") : t + (party ? "." : "./.");
            body[body.Count - 1] = new BodyLine(last.Kind, t, last.BoldPrefix);
            return body;
        }

        static List<BodyLine> BodyCore(DocType type, bool party, string authority, DocInfo info) {
            string title = type.Name, low = title.ToLowerInvariant();
            var x = new List<BodyLine>();
            switch (type.Key) {
                case "CV":
                    x.Add(T("...")); x.Add(T("...\u0001"));
                    break;
                case "QD":
                    if (party) {
                        x.Add(B("- Căn cứ Điều lệ Đảng Cộng sản Việt Nam;"));
                        x.Add(B("- Căn cứ ...;")); x.Add(B("- Xét đề nghị của ...,"));
                        x.Add(C(authority + " QUYẾT ĐỊNH"));
                    } else {
                        x.Add(C(authority));
                        x.Add(B("Căn cứ ...;")); x.Add(B("Căn cứ ...;"));
                        x.Add(B("Theo đề nghị của ...."));
                        x.Add(C("QUYẾT ĐỊNH:"));
                    }
                    x.Add(A(1, "")); x.Add(A(2, "")); x.Add(A(3, ""));
                    break;
                case "NQ":
                    if (party) {
                        x.Add(T("...")); x.Add(H("I. TÌNH HÌNH VÀ NGUYÊN NHÂN"));
                        x.Add(T("...")); x.Add(H("II. QUAN ĐIỂM, MỤC TIÊU"));
                        x.Add(T("...")); x.Add(H("III. NHIỆM VỤ, GIẢI PHÁP"));
                        x.Add(T("...")); x.Add(H("IV. TỔ CHỨC THỰC HIỆN"));
                        x.Add(T("...\u0001"));
                    } else {
                        x.Add(C(authority));
                        x.Add(B("Căn cứ ...;")); x.Add(B("Căn cứ ...;"));
                        x.Add(B("Theo đề nghị của ...."));
                        x.Add(C("QUYẾT NGHỊ:"));
                        x.Add(A(1, "")); x.Add(A(2, "")); x.Add(A(3, ""));
                    }
                    break;
                case "CT":
                    x.Add(T("..."));
                    x.Add(T("Để ..., ... yêu cầu:"));
                    x.Add(T("1. ...")); x.Add(T("2. ...")); x.Add(T(""));
                    break;
                case "KL":
                    x.Add(T("Ngày ... tháng ... năm ..., ... đã họp, nghe ... Sau khi thảo luận, ... kết luận như sau:"));
                    x.Add(T("1. ...")); x.Add(T("2. ...")); x.Add(T("3. ...\u0001"));
                    break;
                case "TT":
                    x.Add(T("..."));
                    x.Add(T("1. ...")); x.Add(T("2. ...")); x.Add(T("3. ...\u0001"));
                    break;
                case "QC": case "QYD":
                    x.Add(N("(Kèm theo Quyết định số ... ngày ... tháng ... năm ... của ...)"));
                    if (party) x.Add(B("- Căn cứ Điều lệ Đảng Cộng sản Việt Nam;"));
                    x.Add(C("Chương I"));
                    x.Add(C(party ? "NHỮNG QUY ĐỊNH CHUNG" : "QUY ĐỊNH CHUNG"));
                    x.Add(A(1, "")); x.Add(T("..."));
                    x.Add(A(2, "")); x.Add(T("..."));
                    x.Add(C("Chương II")); x.Add(C("..."));
                    x.Add(A(3, "")); x.Add(T("..."));
                    x.Add(C("Chương III")); x.Add(C("TỔ CHỨC THỰC HIỆN"));
                    x.Add(A(4, "")); x.Add(T("..."));
                    x.Add(A(5, ""));
                    x.Add(T((title == "Quy chế" ? "Quy chế" : "Quy định") +
                        " này có hiệu lực kể từ ngày ký. Trong quá trình thực hiện, nếu có vướng mắc, ... phản ánh về ... để xem xét, sửa đổi, bổ sung cho phù hợp\u0001"));
                    break;
                case "TB":
                    x.Add(T("...")); x.Add(T("...")); x.Add(T("...\u0001"));
                    break;
                case "HD":
                    x.Add(H("I. MỤC ĐÍCH, YÊU CẦU"));
                    x.Add(H("1. Mục đích")); x.Add(T("..."));
                    x.Add(H("2. Yêu cầu")); x.Add(T("..."));
                    x.Add(H("II. NỘI DUNG HƯỚNG DẪN")); x.Add(T("..."));
                    x.Add(H("III. TỔ CHỨC THỰC HIỆN")); x.Add(T("...\u0001"));
                    break;
                case "CTR":
                    x.Add(H("I. MỤC ĐÍCH, YÊU CẦU")); x.Add(T("..."));
                    x.Add(H("II. NỘI DUNG CHƯƠNG TRÌNH")); x.Add(T("..."));
                    x.Add(H("III. TỔ CHỨC THỰC HIỆN")); x.Add(T("...\u0001"));
                    break;
                case "KH":
                    x.Add(T("Thực hiện ..., " + (party ? "..." : AgencyInSentence(info.AgencyName)) +
                        " ban hành Kế hoạch ... như sau:"));
                    x.Add(H("I. MỤC ĐÍCH, YÊU CẦU"));
                    x.Add(H("1. Mục đích")); x.Add(T("..."));
                    x.Add(H("2. Yêu cầu")); x.Add(T("..."));
                    x.Add(H("II. NỘI DUNG")); x.Add(T("..."));
                    x.Add(H("III. TỔ CHỨC THỰC HIỆN")); x.Add(T("..."));
                    x.Add(T(""));
                    break;
                case "PA":
                    x.Add(H("I. SỰ CẦN THIẾT")); x.Add(T("..."));
                    x.Add(H("II. MỤC TIÊU")); x.Add(T("..."));
                    x.Add(H("III. NỘI DUNG PHƯƠNG ÁN")); x.Add(T("..."));
                    x.Add(H("IV. TỔ CHỨC THỰC HIỆN")); x.Add(T("...\u0001"));
                    break;
                case "DA":
                    x.Add(H("I. SỰ CẦN THIẾT XÂY DỰNG ĐỀ ÁN")); x.Add(T("..."));
                    x.Add(H("II. MỤC TIÊU")); x.Add(T("..."));
                    x.Add(H("III. NHIỆM VỤ, GIẢI PHÁP")); x.Add(T("..."));
                    x.Add(H("IV. KINH PHÍ THỰC HIỆN")); x.Add(T("..."));
                    x.Add(H("V. TỔ CHỨC THỰC HIỆN")); x.Add(T("...\u0001"));
                    break;
                case "BC":
                    x.Add(H("I. KẾT QUẢ THỰC HIỆN"));
                    x.Add(H("1. ...")); x.Add(T("...")); x.Add(H("II. TỒN TẠI, HẠN CHẾ VÀ NGUYÊN NHÂN"));
                    x.Add(T("...")); x.Add(H("III. PHƯƠNG HƯỚNG, NHIỆM VỤ THỜI GIAN TỚI"));
                    x.Add(T("...")); x.Add(H("IV. KIẾN NGHỊ, ĐỀ XUẤT")); x.Add(T("...\u0001"));
                    break;
                case "TTR":
                    x.Add(T("..."));
                    x.Add(H("I. SỰ CẦN THIẾT")); x.Add(T("..."));
                    x.Add(H("II. NỘI DUNG ĐỀ XUẤT")); x.Add(T("..."));
                    x.Add(T(""));
                    break;
                case "CD":
                    x.Add(T(authority + " điện:"));
                    x.Add(T("- ...;")); x.Add(T("- ..."));
                    x.Add(T("...")); x.Add(T("...\u0001"));
                    break;
                case "BB":
                    x.Add(T("Thời gian bắt đầu: ...")); x.Add(T("Địa điểm: ..."));
                    x.Add(T("Thành phần tham dự: ...")); x.Add(T(party ? "Chủ trì: ..." : "Chủ trì (chủ tọa): ..."));
                    x.Add(T(party ? "Người ghi biên bản: ..." : "Thư ký (người ghi biên bản): ..."));
                    x.Add(T("Nội dung (theo diễn biến cuộc họp, hội nghị): ..."));
                    x.Add(T(""));
                    break;
                case "GM":
                    x.Add(T(AgencyInSentence(info.AgencyName) + " trân trọng kính mời: ..."));
                    x.Add(T("Tới dự: ...")); x.Add(T("Thời gian: ..."));
                    x.Add(T(""));
                    break;
                case "GGT":
                    x.Add(T(AgencyInSentence(info.AgencyName) + " trân trọng giới thiệu:"));
                    x.Add(T("Ông (bà): ...")); x.Add(T("Chức vụ: ...")); x.Add(T("Được cử đến: ...")); x.Add(T("Về việc: ..."));
                    x.Add(T("Đề nghị Quý cơ quan tạo điều kiện để ông (bà) có tên ở trên hoàn thành nhiệm vụ."));
                    x.Add(T(""));
                    break;
                case "GNP":
                    x.Add(T("Xét Đơn đề nghị nghỉ phép ngày ... của ông (bà) ...,"));
                    x.Add(T("... cấp cho:"));
                    x.Add(T("Ông (bà): ...")); x.Add(T("Chức vụ: ...")); x.Add(T("Đơn vị công tác: ..."));
                    x.Add(T("Được nghỉ phép ... ngày, kể từ ngày ... đến hết ngày ..., tại ..."));
                    x.Add(T(""));
                    break;
                case "GUQ":
                    x.Add(B("Căn cứ ...;"));
                    x.Add(T("Hôm nay, ngày ... tháng ... năm ..., tại ..., chúng tôi gồm:"));
                    x.Add(H("1. Bên ủy quyền"));
                    x.Add(T("Họ và tên: ...")); x.Add(T("Chức vụ: ..."));
                    x.Add(H("2. Bên được ủy quyền"));
                    x.Add(T("Họ và tên: ...")); x.Add(T("Chức vụ: ..."));
                    x.Add(H("3. Nội dung ủy quyền")); x.Add(T("..."));
                    x.Add(H("4. Thời hạn ủy quyền")); x.Add(T(""));
                    break;
                case "PG":
                    x.Add(T("Được gửi kèm theo phiếu này: ...")); x.Add(T(""));
                    break;
                default:
                    x.Add(T("Nội dung " + low + " ...")); x.Add(T("...\u0001"));
                    break;
            }
            return x;
        }
    }
}
