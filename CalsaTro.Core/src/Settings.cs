/*
 * Holds the user's configuration: agency and signer profiles with the chosen index of each,
 * default recipients, format and currency options, and remembered document details per rule pack.
 * Only [DataMember] properties travel through ToJson and FromJson, while the ComponentModel
 * attributes decide how a property grid groups, labels or hides each one. Agency, Signer and Pack
 * are worked out on every read from the stored lists, indexes and id, so they are never
 * serialized. FromJson recreates any member left null after reading, so callers can use the lists
 * and option objects without null checks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CalsaTro.Core
{
    /// <summary>
    /// As a data contract, DataContractJsonSerializer writes only members tagged [DataMember] and
    /// does not run the property initializers when reading; FromJson makes up for that.
    /// </summary>
    [DataContract]
    public sealed class Settings
    {
        /// <summary>
        /// Hidden from the property grid; FromJson restores "ND30" when the stored id is null or
        /// empty.
        /// </summary>
        [DataMember, Category("1. Quy chuẩn"), DisplayName("Quy chuẩn đang dùng"),
         Description("ND30 hoặc HD36"), Browsable(false)]
        public string RulePackId { get; set; } = "ND30";

        [DataMember, Category("2. Cơ quan"), DisplayName("Danh sách cơ quan")]
        public List<AgencyProfile> Agencies { get; set; } = new List<AgencyProfile>();

        /// <summary>
        /// Zero-based and not checked when set; the Agency property clamps it, so a stale index
        /// left after entries are deleted still resolves to an entry.
        /// </summary>
        [DataMember, Category("2. Cơ quan"), DisplayName("Cơ quan mặc định (số thứ tự từ 0)")]
        public int ActiveAgency { get; set; }

        [DataMember, Category("3. Người ký"), DisplayName("Danh sách người ký")]
        public List<SignerProfile> Signers { get; set; } = new List<SignerProfile>();

        [DataMember, Category("3. Người ký"), DisplayName("Người ký mặc định (số thứ tự từ 0)")]
        public int ActiveSigner { get; set; }

        [DataMember, Category("4. Nơi nhận"), DisplayName("Nơi nhận mặc định")]
        public List<string> Recipients { get; set; } = new List<string>();

        [DataMember, Category("5. Định dạng"), DisplayName("Ghi đè định dạng")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public FormatOverrides Overrides { get; set; } = new FormatOverrides();

        [DataMember, Category("5. Định dạng"), DisplayName("Đánh số trang khi chuẩn hoá")]
        public bool PageNumbersOnStandardize { get; set; } = true;

        [DataMember, Browsable(false)]
        public PageNumberOptions PageNumbering { get; set; } = new PageNumberOptions();

        [DataMember, Category("6. Số tiền"), DisplayName("Đọc số tiền")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public VndOptions Vnd { get; set; } = new VndOptions();

        [DataMember, Browsable(false)]
        public bool FirstRunShown { get; set; }

        public DocInfo LastDoc(string packId)
        {
            // Null when LastDocs is null or no entry has exactly this PackId.
            return LastDocs?.FirstOrDefault(d => d.PackId == packId);
        }

        /// <summary>
        /// Keeps at most one remembered entry per rule pack: any earlier entry for d.PackId is
        /// removed, and the copy is added with its number, summary, addressees, issuing authority
        /// and date emptied, so only fields meant for reuse carry over.
        /// </summary>
        public void RememberDoc(DocInfo d)
        {
            LastDocs = LastDocs ?? new List<DocInfo>();
            LastDocs.RemoveAll(x => x.PackId == d.PackId);
            var c = d.Copy();
            c.Number = "";
            c.Summary = "";
            c.Addressees = "";
            c.IssuingAuthority = "";
            c.DateText = "";
            LastDocs.Add(c);
        }

        [DataMember, Browsable(false)]
        public TocOptions Toc { get; set; } = new TocOptions();

        /// <summary>In hai mặt giấy.</summary>
        [DataMember, Browsable(false)]
        public bool TwoSided { get; set; }

        [DataMember, Browsable(false)]
        public List<DocInfo> LastDocs { get; set; } = new List<DocInfo>();

        /// <summary>Tắt tự kiểm tra cập nhật khi mở.</summary>
        [DataMember, Browsable(false)]
        public bool DisableAutoUpdate { get; set; }

        [DataMember, Browsable(false)]
        public string LastRunVersion { get; set; }

        /// <summary>
        /// Each read calls RulePack.ById and WithOverrides again, so a change to RulePackId or
        /// Overrides shows up on the next access.
        /// </summary>
        public RulePack Pack => RulePack.ById(RulePackId).WithOverrides(Overrides);

        /// <summary>
        /// With no agencies a new empty profile is returned instead of throwing; otherwise
        /// ActiveAgency is clamped, e.g. 5 with three agencies picks index 2 and -1 picks index 0.
        /// </summary>
        public AgencyProfile Agency
            => Agencies.Count == 0 ? new AgencyProfile() : Agencies[Clamp(ActiveAgency, Agencies.Count)];

        public SignerProfile Signer
            => Signers.Count == 0 ? new SignerProfile() : Signers[Clamp(ActiveSigner, Signers.Count)];

        /// <summary>
        /// Requires n &gt; 0, which both callers ensure by checking Count first; the result lies in
        /// 0..n-1.
        /// </summary>
        static int Clamp(int i, int n) => i < 0 ? 0 : (i >= n ? n - 1 : i);

        /// <summary>
        /// Builds placeholder agencies, signers and recipients for a first run; ActiveAgency and
        /// ActiveSigner stay 0, so the first entry of each list becomes the default.
        /// </summary>
        public static Settings CreateDefault()
        {
            var s = new Settings();
            s.Agencies.Add(new AgencyProfile
            {
                Alias = "UBND xã/phường",
                ParentAgency = "ỦY BAN NHÂN DÂN TỈNH ...",
                AgencyName = "ỦY BAN NHÂN DÂN XÃ ...",
                Location = "...",
                CodePrefix = "UBND"
            });
            s.Agencies.Add(new AgencyProfile
            {
                Alias = "Sở thuộc tỉnh",
                ParentAgency = "ỦY BAN NHÂN DÂN TỈNH ...",
                AgencyName = "SỞ NỘI VỤ",
                Location = "...",
                CodePrefix = "SNV"
            });
            s.Agencies.Add(new AgencyProfile
            {
                Alias = "Đảng ủy (văn bản Đảng)",
                ParentAgency = "ĐẢNG BỘ TỈNH ...",
                AgencyName = "ĐẢNG ỦY ...",
                Location = "...",
                CodePrefix = "ĐU"
            });

            s.Signers.Add(new SignerProfile
            {
                Alias = "Chủ tịch (TM.)",
                Authority = "TM. ỦY BAN NHÂN DÂN",
                Position = "CHỦ TỊCH",
                FullName = "Nguyễn Văn A"
            });
            s.Signers.Add(new SignerProfile
            {
                Alias = "Phó Giám đốc (KT.)",
                Authority = "KT. GIÁM ĐỐC",
                Position = "PHÓ GIÁM ĐỐC",
                FullName = "Trần Thị B"
            });
            s.Signers.Add(new SignerProfile
            {
                Alias = "Bí thư (T/M)",
                Authority = "T/M BAN THƯỜNG VỤ",
                Position = "BÍ THƯ",
                FullName = "Lê Văn C"
            });

            s.Recipients.AddRange(new[] { "- Như trên;", "- ...;", "- Lưu: VT, ..." });
            return s;
        }

        // ── JSON ────────────────────────────────────────────────────────────

        public Settings Clone() => FromJson(ToJson());

        /// <summary>
        /// Serializes to UTF-8 JSON bytes in memory and returns them as a string; computed
        /// properties such as Pack, Agency and Signer are not written.
        /// </summary>
        public string ToJson()
        {
            var ser = new DataContractJsonSerializer(typeof(Settings));
            using (var ms = new MemoryStream())
            {
                ser.WriteObject(ms, this);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Throws when the text is not valid JSON for this contract; SettingsStore.Load catches
        /// that and falls back to defaults.
        /// </summary>
        public static Settings FromJson(string json)
        {
            var ser = new DataContractJsonSerializer(typeof(Settings));
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                var s = (Settings)ser.ReadObject(ms);
                // Members missing from the JSON come back null because the property initializers
                // did not run, so each list and option object is recreated here.
                s.Agencies = s.Agencies ?? new List<AgencyProfile>();
                s.Signers = s.Signers ?? new List<SignerProfile>();
                s.Recipients = s.Recipients ?? new List<string>();
                s.Overrides = s.Overrides ?? new FormatOverrides();
                s.Vnd = s.Vnd ?? new VndOptions();
                s.PageNumbering = s.PageNumbering ?? new PageNumberOptions();
                if (string.IsNullOrEmpty(s.RulePackId)) s.RulePackId = "ND30";
                s.Toc = s.Toc ?? new TocOptions();
                s.LastDocs = s.LastDocs ?? new List<DocInfo>();
                return s;
            }
        }
    }
}
