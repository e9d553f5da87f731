using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaTro.Core {
    // Thông tin người soạn — lưu bền trong hồ sơ cơ quan, tự điền vào văn bản.
    [System.Runtime.Serialization.DataContract]
    public sealed class DocInfo {
        /// <summary>
        /// Under DataContract serialization only members marked DataMember are written, so these
        /// nine fields persist with the agency profile; PackId starts as "ND30" until a profile
        /// overrides it.
        /// </summary>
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
        /// <summary>
        /// Left empty means Build prints a blank handwritten date (BlankDate) instead; Location
        /// likewise falls back to "...".
        /// </summary>
        public string DateText        { get; set; } = "";
        public string Summary         { get; set; } = "";     // trích yếu
        public string Addressees      { get; set; } = "";     // kính gửi
        /// <summary>
        /// When non-blank this replaces the authority that DeriveAuthority would compute from
        /// Authority, Position and AgencyName.
        /// </summary>
        public string IssuingAuthority { get; set; } = "";    // thẩm quyền ban hành

        /// <summary>
        /// Every member is a string and strings are immutable, so this shallow clone gives a copy
        /// whose edits do not affect the original.
        /// </summary>
        public DocInfo Copy() => (DocInfo)MemberwiseClone();
    }

    // Một dòng trong thân văn bản. Kind = khoảng cách và căn chỉnh; BoldPrefix =
    // số ký tự đầu in đậm (dạng "Điều 1." trong "Điều 1. Nội dung ...").
    public sealed class BodyLine {
        /// <summary>
        /// Filled from one of the T/B/C/H/N/A factory helpers in DocTemplates; the layout step uses
        /// it for spacing and alignment.
        /// </summary>
        public BodyKind Kind;
        public string Text;
        /// <summary>
        /// Zero means no bold run. For "Điều 1. ..." built by A(1, ...), the value is 7, the length
        /// of "Điều 1.".
        /// </summary>
        public int    BoldPrefix;
        public BodyLine(BodyKind kind, string text, int boldPrefix = 0) {
            Kind = kind; Text = text; BoldPrefix = boldPrefix;
        }
        public override string ToString() => Kind + ": " + Text;
    }

    // Bản thảo khung văn bản — trung gian giữa bộ sinh và bộ dựng.
    public sealed class DocDraft {
        /// <summary>
        /// Copied from the rule pack; downstream code uses it to choose party or state layout.
        /// </summary>
        public bool   Party;
        public string NumberLine;                          // "Số: 01/QĐ-UBND" | "Số ../BC-..."
        public string DateLine;                            // "địa danh, ngày ... tháng ... năm ..."
        public string Title;                               // tên loại VB viết hoa (QĐ, HN, NQ...)
        public string Summary;                             // trích yếu
        /// <summary>
        /// Set only for dispatch types (IsCongVan); Title and Summary stay null then, and the
        /// reverse holds for other types.
        /// </summary>
        public string CongVanSummary;                      // CV: dòng trích yếu thay tên loại
        public string AddresseeLabel;                      // Kính gửi / Kính trình
        /// <summary>
        /// Stays an empty list when the type gets no addressee block, and Build relies on Count ==
        /// 0 to skip inserting "Như trên".
        /// </summary>
        public List<string> Addressees = new List<string>();
        public List<BodyLine> Body = new List<BodyLine>();
        public List<string> Recipients = new List<string>();
        /// <summary>
        /// Set only for the minutes (BB) and authorization (GUQ) keys; other types keep the enum's
        /// default value.
        /// </summary>
        public SignatureLayout Signature;
        /// <summary>
        /// LeftHead, RightHead and LeftName are filled only together with a Minutes or TwoParties
        /// signature.
        /// </summary>
        public string LeftHead;                            // biên bản/ủy quyền
        public string RightHead;
        public string LeftName;
        public string Authority, Position, FullName;       // NĐ30
    }

    /// <summary>
    /// Pure static helpers with no shared mutable state; the string arrays below are read-only
    /// lookup tables.
    /// </summary>
    public static class DocTemplates {
        /// <summary>
        /// Day is always two digits; month is padded only below 3, so month 2 gives "02" while
        /// month 7 gives "7" and month 11 gives "11".
        /// </summary>
        public static string DateText(DateTime d) =>
            "ngày " + d.Day.ToString("00", CultureInfo.InvariantCulture) +
            " tháng " + (d.Month < 3 ? d.Month.ToString("00", CultureInfo.InvariantCulture)
                                     : d.Month.ToString(CultureInfo.InvariantCulture)) +
            " năm " + d.Year.ToString(CultureInfo.InvariantCulture);

        // Chỗ trống ngày tháng để người ký ghi tay khi in.
        public static string BlankDate(int year) =>
            "ngày      tháng      năm " + year.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Whitespace-only input counts as missing and yields the fallback; otherwise the value
        /// comes back trimmed.
        /// </summary>
        static string Or(string v, string fallback) => string.IsNullOrWhiteSpace(v) ? fallback : v.Trim();

        // Số văn bản: Số: 01/QĐ-UBND | Số: ..../BC-... | Số 03-TB/...
        // Văn bản Đảng: số có 1 chữ số được thêm 0 phía trước.
        public static string NumberLine(DocType type, bool party, string number, string codePrefix) {
            // A blank code prefix becomes "...", so the line still shows where the prefix belongs.
            string mid = Or(codePrefix, "...");
            string num = (number ?? "").Trim();
            // Party style is "Số NN-ABBR/PREFIX". A single digit is zero-padded: number "3", Abbr
            // "TB", prefix "ĐU" gives "Số 03-TB/ĐU". An empty Abbr falls back to "CV".
            if (party) {
                if (Regex.IsMatch(num, @"^\d$")) num = "0" + num;
                return "Số " + (num.Length == 0 ? "      " : num) + "-" +
                    (string.IsNullOrEmpty(type.Abbr) ? "CV" : type.Abbr) + "/" + mid;
            }
            // State style is "Số: N/ABBR-PREFIX" with no padding: "1", "QĐ", "UBND" gives "Số:
            // 1/QĐ-UBND". Dispatch types drop the abbreviation and give "Số: 1/UBND". An empty
            // number leaves six spaces for handwriting.
            return "Số: " + (num.Length == 0 ? "      " : num) + "/" +
                (type.IsCongVan ? mid : type.Abbr + "-" + mid);
        }

        /// <summary>
        /// Null and whitespace-only input become "". Only the first character changes, and the
        /// invariant culture keeps the result independent of the machine locale.
        /// </summary>
        public static string UpperFirst(string s) {
            s = (s ?? "").Trim();
            return s.Length == 0 ? s : char.ToUpper(s[0], CultureInfo.InvariantCulture) + s.Substring(1);
        }

        // Từ đầu là chữ viết tắt in hoa (UBND, HĐND...) thì giữ nguyên.
        public static string LowerFirst(string s) {
            s = (s ?? "").Trim();
            if (s.Length == 0) return s;
            // Only the text before the first space is checked; a one-letter first word is always
            // lowered.
            string first = s.Split(' ')[0];
            if (first.Length > 1 && first.All(c => !char.IsLetter(c) || char.IsUpper(c))) return s;
            return char.ToLower(s[0], CultureInfo.InvariantCulture) + s.Substring(1);
        }

        // Tiền tố thẩm quyền ký, bỏ đi khi suy chức danh.
        static readonly string[] SignPrefixes = { "TM.", "T/M", "KT.", "K/T", "TL.", "T/L", "TUQ.", "Q." };

        // Cấp hành chính: tên riêng theo sau viết hoa.
        static readonly string[] PlaceLevels = { "tỉnh", "huyện", "quận", "xã", "phường", "phố", "trấn" };
        /// <summary>
        /// Each entry is matched with a trailing space against the lower-cased name, so "cục" does
        /// not match inside "tổng cục ...".
        /// </summary>
        static readonly string[] AgencyKinds = { "học viện", "tổng cục", "chi cục", "trung tâm",
            "văn phòng", "sở", "bộ", "cục", "vụ", "ban", "phòng", "trường", "viện" };
        // Cơ quan nhân dân: không viết hoa từ sau loại cơ quan.
        static readonly string[] PeopleBodies = { "ủy ban nhân dân", "hội đồng nhân dân",
            "viện kiểm sát nhân dân", "tòa án nhân dân" };

        /// <summary>
        /// Has no null check; callers pass only words produced by splitting a non-empty,
        /// whitespace-collapsed name.
        /// </summary>
        static string Cap(string w) => w.Length == 0 ? w :
            char.ToUpper(w[0], CultureInfo.InvariantCulture) + w.Substring(1);

        // Tên cơ quan ban hành → lồng vào câu thân. Dòng đã có chữ thường giữ
        // nguyên; dòng toàn chữ in được đưa về chữ thường, viết hoa chữ đầu,
        // tên riêng sau loại cơ quan và sau cấp hành chính.
        public static string AgencyInSentence(string name) {
            // Collapsing runs of whitespace keeps Split(' ') from producing empty words.
            name = Regex.Replace((name ?? "").Trim(), @"\s+", " ");
            if (name.Length == 0) return "...";
            // Any lower-case letter means the user already cased the name, so it is returned as
            // typed; only all-capital input is rewritten.
            if (name.Any(char.IsLower)) return name;
            var w = name.ToLowerInvariant().Split(' ').ToList();
            // Computed before w[0] is capitalized, so the ordinal StartsWith checks below compare
            // against all-lower-case text.
            string joined = string.Join(" ", w);
            w[0] = Cap(w[0]);
            // For people's bodies the word after the body kind stays lower-case. For other kinds
            // the word right after the kind is capitalized: "SỞ TÀI CHÍNH" becomes "Sở Tài chính".
            if (!PeopleBodies.Any(p => joined.StartsWith(p, StringComparison.Ordinal))) {
                string kind = AgencyKinds.FirstOrDefault(k => joined.StartsWith(k + " ", StringComparison.Ordinal));
                int kindLen = kind == null ? 0 : kind.Split(' ').Length;
                if (kindLen > 0 && kindLen < w.Count) w[kindLen] = Cap(w[kindLen]);
            }
            // The level word must not be first or last. Every word after the first level word
            // found is capitalized, so "ỦY BAN NHÂN DÂN XÃ AN BÌNH" becomes "Ủy ban nhân dân xã An
            // Bình".
            for (int i = 1; i < w.Count - 1; i++)
                if (PlaceLevels.Contains(w[i])) {       // đơn vị hành chính: tên riêng tiếp theo viết hoa
                    for (int j = i + 1; j < w.Count; j++) w[j] = Cap(w[j]);
                    break;
                }
            return string.Join(" ", w);
        }

        // Thẩm quyền: chức danh (bỏ tiền tố TM., KT....) hoặc chức vụ, ghép
        // với tên cơ quan viết hoa — "CHỦ TỊCH ỦY BAN NHÂN DÂN ...".
        public static string DeriveAuthority(DocInfo info) {
            // Everything is upper-cased first so that prefix matching and the final StartsWith
            // compare in one case.
            string title = (info.Authority ?? "").Trim().ToUpperInvariant();
            // Only the first matching prefix is stripped: "KT. CHỦ TỊCH" becomes "CHỦ TỊCH".
            foreach (string prefix in SignPrefixes)
                if (title.StartsWith(prefix, StringComparison.Ordinal)) { title = title.Substring(prefix.Length).Trim(); break; }
            // Position is used only when Authority is blank or held nothing but a prefix.
            if (title.Length == 0) title = (info.Position ?? "").Trim().ToUpperInvariant();
            string agency = (info.AgencyName ?? "").Trim().ToUpperInvariant();
            if (title.Length == 0) return agency;
            if (agency.Length == 0) return title;
            // This avoids repeating the agency when the title already names it, as with "TM. ỦY
            // BAN NHÂN DÂN" and an agency "ỦY BAN NHÂN DÂN XÃ ...". Otherwise title and agency are
            // joined, giving "CHỦ TỊCH ỦY BAN NHÂN DÂN ...".
            return agency.StartsWith(title, StringComparison.Ordinal) ? agency : title + " " + agency;
        }

        // "...gồm dòng 1: ; dòng 2: ..." — chấm phẩy giữa, chấm cuối.
        public static List<string> FormatList(IEnumerable<string> items) {
            // Leading bullet characters and blank entries are dropped, so user lines typed with or
            // without dashes end up the same.
            var lines = items.Select(l => l.Trim().TrimStart('-', '–', '+', '•').Trim())
                .Where(l => l.Length > 0).ToList();
            // Non-final items end with ";" and the final one with "." unless it ends in an
            // ellipsis. ["Như trên", "Lưu: VT, ..."] gives "- Như trên;" and "- Lưu: VT, ...".
            for (int i = 0; i < lines.Count; i++) {
                bool last = i == lines.Count - 1;
                string core = lines[i].TrimEnd(';', ',', ' ');
                bool ellipsis = core.EndsWith("...", StringComparison.Ordinal) ||
                                core.EndsWith("…", StringComparison.Ordinal);
                // Trailing periods are stripped only when the line is not an ellipsis, so the
                // added "." never doubles up.
                if (!ellipsis) core = core.TrimEnd('.', ' ');
                lines[i] = "- " + core + (last ? (ellipsis ? "" : ".") : ";");
            }
            return lines;
        }

        // Nơi nhận mặc định: "Như trên;" cho VB có Kính gửi;
        // QĐ gửi cho các nơi tham chiếu Điều 3 → "Như Điều 3;" (NĐ 30).
        public static string DefaultRecipients(DocType type, bool party) {
            // Lines are separated by "\n" and are later split by Lines and punctuated by
            // FormatList, so they carry no list punctuation of their own.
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
        /// <summary>
        /// Build uses this to show a Kính gửi block for BC/KH/TB/CD only when the user actually
        /// entered addressees.
        /// </summary>
        public static bool AllowsAddressees(DocType type) =>
            NeedsAddressees(type) || type.Key == "BC" || type.Key == "KH" ||
            type.Key == "TB" || type.Key == "CD";

        // Thẩm quyền đứng trên tên loại: QĐ/CĐ mọi cơ quan; NQ chỉ khi không phải VB Đảng.
        public static bool UsesAuthority(DocType type, bool party) =>
            type.Key == "QD" || (type.Key == "NQ" && !party) || type.Key == "CD";

        // Giấy giới thiệu, Giấy nghỉ phép, Giấy ủy quyền, Phiếu gửi không có trích yếu.
        public static bool HasSummary(DocType type) =>
            type.Key != "GGT" && type.Key != "GNP" && type.Key != "GUQ" && type.Key != "PG";

        /// <summary>
        /// Handles CRLF, LF and lone CR alike, trims each line and drops empty ones. Null input
        /// gives an empty list.
        /// </summary>
        static List<string> Lines(string text) =>
            (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(l => l.Trim())
                .Where(l => l.Length > 0).ToList();

        // Dựng bản thảo khung văn bản theo loại văn bản và bộ quy tắc.
        public static DocDraft Build(DocType type, RulePack pack, DocInfo info, int year) {
            // Everything below reads only its arguments, so the same inputs always give an equal
            // draft.
            bool party = pack.IsParty;
            var draft = new DocDraft { Party = party };
            draft.NumberLine = NumberLine(type, party, info.Number, info.CodePrefix);
            // A blank DateText gives a blank date with spaces to fill in, with the year supplied
            // by the caller.
            draft.DateLine   = Or(info.Location, "...") + ", " +
                (string.IsNullOrWhiteSpace(info.DateText) ? BlankDate(year) : info.DateText.Trim());
            string s = (info.Summary ?? "").Trim();
            if (type.IsCongVan) {
                // Party dispatch summaries are lower-cased and prefixed with "về việc " unless
                // they already start with "về": "Tổ chức hội nghị" gives "về việc tổ chức hội
                // nghị".
                if (party) { string x = s.Length == 0 ? "..." : LowerFirst(s);
                    draft.CongVanSummary = x.StartsWith("về", StringComparison.OrdinalIgnoreCase) ? x : ("về việc " + x); }
                else draft.CongVanSummary = "V/v " + (Regex.Replace(s, @"^(V/v|về việc)\s*", "",
                    RegexOptions.IgnoreCase).Length == 0 ? "..." : Regex.Replace(s, @"^(V/v|về việc)\s*", "", RegexOptions.IgnoreCase));
            } else {
                draft.Title = type.Name.ToUpperInvariant();
                // For types without a summary, Summary stays null rather than "...".
                if (HasSummary(type)) draft.Summary = s.Length == 0 ? "..." : (party ? LowerFirst(s) : UpperFirst(s));
            }
            var addr = Lines(info.Addressees);
            // A required block with no input still shows one "..." placeholder.
            if (NeedsAddressees(type) || (AllowsAddressees(type) && addr.Count > 0)) {
                draft.AddresseeLabel = party && type.Key == "TTR" ? "Kính trình" : "Kính gửi";
                draft.Addressees = addr.Count > 0 ? addr : new List<string> { "..." };
            }
            // The authority is fixed before Body runs because the QD, NQ and CD bodies embed it in
            // their opening lines.
            string auth = Or(info.IssuingAuthority, DeriveAuthority(info));
            draft.Body = Body(type, party, auth, info);
            draft.Authority = (info.Authority ?? "").Trim();
            draft.Position  = (info.Position  ?? "").Trim();
            draft.FullName  = Or(info.FullName, "...");
            // Minutes place the secretary on the left and the chair on the right, and the wording
            // changes with party style.
            if (type.Key == "BB") { draft.Signature = SignatureLayout.Minutes;
                draft.LeftHead = party ? "NGƯỜI GHI BIÊN BẢN" : "THƯ KÝ";
                draft.RightHead = party ? "CHỦ TRÌ" : "CHỦ TỌA";
                draft.LeftName = "..."; }
            else if (type.Key == "GUQ") { draft.Signature = SignatureLayout.TwoParties;
                draft.LeftHead = "BÊN ĐƯỢC ỦY QUYỀN";
                draft.RightHead = "BÊN ỦY QUYỀN"; draft.LeftName = "..."; }
            // Nơi nhận: CV/TTr có Kính gửi thì "Như trên" đứng đầu (NĐ 30).
            var rcp = Lines(info.Recipients);
            // User-entered recipients replace the defaults completely; they are not merged.
            if (rcp.Count == 0) rcp = Lines(DefaultRecipients(type, party));
            // The "Như trên" check is a case-insensitive substring test, so a user line such as "-
            // Như trên;" counts. The inserted line is never last because rcp already holds at
            // least one line, so FormatList ends it with ";".
            if ((type.IsCongVan || type.Key == "TTR") && draft.Addressees.Count > 0 &&
                !rcp.Any(r => r.IndexOf("Như trên", StringComparison.OrdinalIgnoreCase) >= 0))
                rcp.Insert(0, "Như trên");
            draft.Recipients = FormatList(rcp);
            return draft;
        }

        // --- thân văn bản -------------------------------------------------
        static BodyLine T(string s) => new BodyLine(BodyKind.Text, s);
        /// <summary>
        /// Basis lines are the "Căn cứ ..." legal grounds before an operative heading.
        /// </summary>
        static BodyLine B(string s) => new BodyLine(BodyKind.Basis, s);
        static BodyLine C(string s) => new BodyLine(BodyKind.Center, s);
        static BodyLine H(string s) => new BodyLine(BodyKind.Heading, s);
        static BodyLine N(string s) => new BodyLine(BodyKind.Note, s);
        /// <summary>
        /// The text keeps a trailing space when s is empty, as every call here passes, and
        /// BoldPrefix covers only "Điều n.", which is 7 characters for one-digit n.
        /// </summary>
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
            // A fresh BodyLine is stored with the same kind and bold prefix, so only the text
            // changes.
            body[body.Count - 1] = new BodyLine(last.Kind, t, last.BoldPrefix);
            return body;
        }

        static List<BodyLine> BodyCore(DocType type, bool party, string authority, DocInfo info) {
            string title = type.Name, low = title.ToLowerInvariant();
            var body = new List<BodyLine>();
            switch (type.Key) {
                case "CV":
                    body.Add(T("...")); body.Add(T("...\u0001"));
                    break;
                case "QD":
                    if (party) {
                        body.Add(B("- Căn cứ Điều lệ Đảng Cộng sản Việt Nam;"));
                        body.Add(B("- Căn cứ ...;")); body.Add(B("- Xét đề nghị của ...,"));
                        // The party form puts the authority and "QUYẾT ĐỊNH" on one centered line
                        // after the grounds; the state form centers the authority first and "QUYẾT
                        // ĐỊNH:" after them.
                        body.Add(C(authority + " QUYẾT ĐỊNH"));
                    } else {
                        body.Add(C(authority));
                        body.Add(B("Căn cứ ...;")); body.Add(B("Căn cứ ...;"));
                        body.Add(B("Theo đề nghị của ...."));
                        body.Add(C("QUYẾT ĐỊNH:"));
                    }
                    body.Add(A(1, "")); body.Add(A(2, "")); body.Add(A(3, ""));
                    break;
                case "NQ":
                    if (party) {
                        body.Add(T("...")); body.Add(H("I. TÌNH HÌNH VÀ NGUYÊN NHÂN"));
                        body.Add(T("...")); body.Add(H("II. QUAN ĐIỂM, MỤC TIÊU"));
                        body.Add(T("...")); body.Add(H("III. NHIỆM VỤ, GIẢI PHÁP"));
                        body.Add(T("...")); body.Add(H("IV. TỔ CHỨC THỰC HIỆN"));
                        body.Add(T("...\u0001"));
                    } else {
                        body.Add(C(authority));
                        body.Add(B("Căn cứ ...;")); body.Add(B("Căn cứ ...;"));
                        body.Add(B("Theo đề nghị của ...."));
                        body.Add(C("QUYẾT NGHỊ:"));
                        body.Add(A(1, "")); body.Add(A(2, "")); body.Add(A(3, ""));
                    }
                    break;
                case "CT":
                    body.Add(T("..."));
                    body.Add(T("Để ..., ... yêu cầu:"));
                    body.Add(T("1. ...")); body.Add(T("2. ...")); body.Add(T(""));
                    break;
                case "KL":
                    body.Add(T("Ngày ... tháng ... năm ..., ... đã họp, nghe ... Sau khi thảo luận, ... kết luận như sau:"));
                    body.Add(T("1. ...")); body.Add(T("2. ...")); body.Add(T("3. ...\u0001"));
                    break;
                case "TT":
                    body.Add(T("..."));
                    body.Add(T("1. ...")); body.Add(T("2. ...")); body.Add(T("3. ...\u0001"));
                    break;
                // Both keys share one chapter and article skeleton; only the last article's
                // wording depends on whether type.Name is exactly "Quy chế".
                case "QC": case "QYD":
                    body.Add(N("(Kèm theo Quyết định số ... ngày ... tháng ... năm ... của ...)"));
                    if (party) body.Add(B("- Căn cứ Điều lệ Đảng Cộng sản Việt Nam;"));
                    body.Add(C("Chương I"));
                    body.Add(C(party ? "NHỮNG QUY ĐỊNH CHUNG" : "QUY ĐỊNH CHUNG"));
                    body.Add(A(1, "")); body.Add(T("..."));
                    body.Add(A(2, "")); body.Add(T("..."));
                    body.Add(C("Chương II")); body.Add(C("..."));
                    body.Add(A(3, "")); body.Add(T("..."));
                    body.Add(C("Chương III")); body.Add(C("TỔ CHỨC THỰC HIỆN"));
                    body.Add(A(4, "")); body.Add(T("..."));
                    body.Add(A(5, ""));
                    body.Add(T((title == "Quy chế" ? "Quy chế" : "Quy định") +
                        " này có hiệu lực kể từ ngày ký. Trong quá trình thực hiện, nếu có vướng mắc, ... phản ánh về ... để xem xét, sửa đổi, bổ sung cho phù hợp\u0001"));
                    break;
                case "TB":
                    body.Add(T("...")); body.Add(T("...")); body.Add(T("...\u0001"));
                    break;
                case "HD":
                    body.Add(H("I. MỤC ĐÍCH, YÊU CẦU"));
                    body.Add(H("1. Mục đích")); body.Add(T("..."));
                    body.Add(H("2. Yêu cầu")); body.Add(T("..."));
                    body.Add(H("II. NỘI DUNG HƯỚNG DẪN")); body.Add(T("..."));
                    body.Add(H("III. TỔ CHỨC THỰC HIỆN")); body.Add(T("...\u0001"));
                    break;
                case "CTR":
                    body.Add(H("I. MỤC ĐÍCH, YÊU CẦU")); body.Add(T("..."));
                    body.Add(H("II. NỘI DUNG CHƯƠNG TRÌNH")); body.Add(T("..."));
                    body.Add(H("III. TỔ CHỨC THỰC HIỆN")); body.Add(T("...\u0001"));
                    break;
                case "KH":
                    // The party form leaves the agency as "..."; the state form uses
                    // AgencyInSentence, so an all-capital agency name reads naturally
                    // mid-sentence.
                    body.Add(T("Thực hiện ..., " + (party ? "..." : AgencyInSentence(info.AgencyName)) +
                        " ban hành Kế hoạch ... như sau:"));
                    body.Add(H("I. MỤC ĐÍCH, YÊU CẦU"));
                    body.Add(H("1. Mục đích")); body.Add(T("..."));
                    body.Add(H("2. Yêu cầu")); body.Add(T("..."));
                    body.Add(H("II. NỘI DUNG")); body.Add(T("..."));
                    body.Add(H("III. TỔ CHỨC THỰC HIỆN")); body.Add(T("..."));
                    body.Add(T(""));
                    break;
                case "PA":
                    body.Add(H("I. SỰ CẦN THIẾT")); body.Add(T("..."));
                    body.Add(H("II. MỤC TIÊU")); body.Add(T("..."));
                    body.Add(H("III. NỘI DUNG PHƯƠNG ÁN")); body.Add(T("..."));
                    body.Add(H("IV. TỔ CHỨC THỰC HIỆN")); body.Add(T("...\u0001"));
                    break;
                case "DA":
                    body.Add(H("I. SỰ CẦN THIẾT XÂY DỰNG ĐỀ ÁN")); body.Add(T("..."));
                    body.Add(H("II. MỤC TIÊU")); body.Add(T("..."));
                    body.Add(H("III. NHIỆM VỤ, GIẢI PHÁP")); body.Add(T("..."));
                    body.Add(H("IV. KINH PHÍ THỰC HIỆN")); body.Add(T("..."));
                    body.Add(H("V. TỔ CHỨC THỰC HIỆN")); body.Add(T("...\u0001"));
                    break;
                case "BC":
                    body.Add(H("I. KẾT QUẢ THỰC HIỆN"));
                    body.Add(H("1. ...")); body.Add(T("...")); body.Add(H("II. TỒN TẠI, HẠN CHẾ VÀ NGUYÊN NHÂN"));
                    body.Add(T("...")); body.Add(H("III. PHƯƠNG HƯỚNG, NHIỆM VỤ THỜI GIAN TỚI"));
                    body.Add(T("...")); body.Add(H("IV. KIẾN NGHỊ, ĐỀ XUẤT")); body.Add(T("...\u0001"));
                    break;
                case "TTR":
                    body.Add(T("..."));
                    body.Add(H("I. SỰ CẦN THIẾT")); body.Add(T("..."));
                    body.Add(H("II. NỘI DUNG ĐỀ XUẤT")); body.Add(T("..."));
                    body.Add(T(""));
                    break;
                case "CD":
                    // The authority here is the value Build computed, either IssuingAuthority or
                    // the derived one, so it usually appears in capitals.
                    body.Add(T(authority + " điện:"));
                    body.Add(T("- ...;")); body.Add(T("- ..."));
                    body.Add(T("...")); body.Add(T("...\u0001"));
                    break;
                case "BB":
                    body.Add(T("Thời gian bắt đầu: ...")); body.Add(T("Địa điểm: ..."));
                    body.Add(T("Thành phần tham dự: ...")); body.Add(T(party ? "Chủ trì: ..." : "Chủ trì (chủ tọa): ..."));
                    body.Add(T(party ? "Người ghi biên bản: ..." : "Thư ký (người ghi biên bản): ..."));
                    body.Add(T("Nội dung (theo diễn biến cuộc họp, hội nghị): ..."));
                    body.Add(T(""));
                    break;
                case "GM":
                    // An empty AgencyName makes AgencyInSentence return "...", so the line still
                    // reads "... trân trọng kính mời: ...".
                    body.Add(T(AgencyInSentence(info.AgencyName) + " trân trọng kính mời: ..."));
                    body.Add(T("Tới dự: ...")); body.Add(T("Thời gian: ..."));
                    body.Add(T(""));
                    break;
                case "GGT":
                    body.Add(T(AgencyInSentence(info.AgencyName) + " trân trọng giới thiệu:"));
                    body.Add(T("Ông (bà): ...")); body.Add(T("Chức vụ: ...")); body.Add(T("Được cử đến: ...")); body.Add(T("Về việc: ..."));
                    body.Add(T("Đề nghị Quý cơ quan tạo điều kiện để ông (bà) có tên ở trên hoàn thành nhiệm vụ."));
                    body.Add(T(""));
                    break;
                case "GNP":
                    body.Add(T("Xét Đơn đề nghị nghỉ phép ngày ... của ông (bà) ...,"));
                    body.Add(T("... cấp cho:"));
                    body.Add(T("Ông (bà): ...")); body.Add(T("Chức vụ: ...")); body.Add(T("Đơn vị công tác: ..."));
                    body.Add(T("Được nghỉ phép ... ngày, kể từ ngày ... đến hết ngày ..., tại ..."));
                    body.Add(T(""));
                    break;
                case "GUQ":
                    body.Add(B("Căn cứ ...;"));
                    body.Add(T("Hôm nay, ngày ... tháng ... năm ..., tại ..., chúng tôi gồm:"));
                    body.Add(H("1. Bên ủy quyền"));
                    body.Add(T("Họ và tên: ...")); body.Add(T("Chức vụ: ..."));
                    body.Add(H("2. Bên được ủy quyền"));
                    body.Add(T("Họ và tên: ...")); body.Add(T("Chức vụ: ..."));
                    body.Add(H("3. Nội dung ủy quyền")); body.Add(T("..."));
                    body.Add(H("4. Thời hạn ủy quyền")); body.Add(T(""));
                    break;
                case "PG":
                    body.Add(T("Được gửi kèm theo phiếu này: ...")); body.Add(T(""));
                    break;
                default:
                    // Keys not listed above get a generic body named after the lower-cased type
                    // name, with the closing mark on its second line.
                    body.Add(T("Nội dung " + low + " ...")); body.Add(T("...\u0001"));
                    break;
            }
            return body;
        }
    }
}
