/*
 * Holds the settings objects that are entered once and reused: issuing-agency and signer details,
 * formatting overrides, and page-numbering and table-of-contents options. DataMember marks what is
 * persisted through data-contract serialization. DisplayName and Description supply the labels and
 * hints shown when a property editor displays these objects. The Copy methods make memberwise
 * clones so an editor can change a copy, and ToString gives a list caption that falls back to the
 * real name when the alias is blank.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace CalsaTro.Core
{
    /// <summary>
    /// Thông tin cơ quan ban hành — điền một lần, dùng cho mọi văn bản.
    /// </summary>
    [DataContract]
    public sealed class AgencyProfile
    {
        [DataMember, DisplayName("Tên gợi nhớ")] public string Alias { get; set; } = "Cơ quan mới";
        [DataMember, DisplayName("Cơ quan chủ quản (cấp trên)")] public string ParentAgency { get; set; } = "";
        [DataMember, DisplayName("Tên cơ quan ban hành")] public string AgencyName { get; set; } = "";
        [DataMember, DisplayName("Địa danh")] public string Location { get; set; } = "";
        [DataMember, DisplayName("Chữ viết tắt cơ quan (ký hiệu)")] public string CodePrefix { get; set; } = "";
        [DataMember] public string Address { get; set; } = "";
        [DataMember] public string Phone { get; set; } = "";
        [DataMember] public string Email { get; set; } = "";
        [DataMember] public string Website { get; set; } = "";

        /// <summary>
        /// All members are strings, which are immutable, so the memberwise clone can be edited
        /// without touching the original.
        /// </summary>
        public AgencyProfile Copy() => (AgencyProfile)MemberwiseClone();
        /// <summary>
        /// A null, empty or whitespace-only Alias falls back to AgencyName, so the caption is never
        /// just blank padding.
        /// </summary>
        public override string ToString() => string.IsNullOrWhiteSpace(Alias) ? AgencyName : Alias;
    }

    [DataContract]
    public sealed class SignerProfile
    {
        [DataMember, DisplayName("Tên gợi nhớ")] public string Alias { get; set; } = "Người ký mới";
        [DataMember, DisplayName("Quyền hạn (TM., KT., Q., TL., TUQ.)"), Description("Ví dụ: TM. ỦY BAN NHÂN DÂN, KT. GIÁM ĐỐC. Để trống nếu ký trực tiếp.")]
        public string Authority { get; set; } = "";
        [DataMember, DisplayName("Chức vụ")] public string Position { get; set; } = "";
        [DataMember, DisplayName("Họ và tên")] public string FullName { get; set; } = "";
        /// <summary>
        /// The getter creates this field on first read, so Recipients never returns null, even
        /// after deserialization leaves the field unset.
        /// </summary>
        System.Collections.Generic.List<string> recipients;
        /// <summary>Nơi nhận riêng của người ký; empty means the shared list in Settings.Recipients.</summary>
        [DataMember, DisplayName("Nơi nhận")] public System.Collections.Generic.List<string> Recipients { get => recipients ?? (recipients = new System.Collections.Generic.List<string>()); set => recipients = value; }

        /// <summary>
        /// The clone shares the Recipients list instance with the original if the list already
        /// exists, so adding or removing recipients on one also changes the other.
        /// </summary>
        public SignerProfile Copy() => (SignerProfile)MemberwiseClone();
        public override string ToString() => string.IsNullOrWhiteSpace(Alias) ? FullName : Alias;
    }

    /// <summary>
    /// Ghi đè định dạng trước khi áp dụng; mọi giá trị 0 = theo đúng quy chuẩn.
    /// </summary>
    [DataContract]
    public sealed class FormatOverrides
    {
        [DataMember, DisplayName("Cỡ chữ nội dung (pt)"), Description("0 = theo quy chuẩn")] public double BodyFontPt { get; set; }
        [DataMember, DisplayName("Giãn dòng (lần)"), Description("0 = theo quy chuẩn. Ví dụ 1; 1,15; 1,5")] public double LineSpacing { get; set; }
        [DataMember, DisplayName("Tự đặt khoảng cách đoạn")] public bool UseSpacing { get; set; }
        /// <summary>
        /// This value is only copied into a rule pack when UseSpacing is true, so the default of 6
        /// has no effect on its own.
        /// </summary>
        [DataMember, DisplayName("Cách đoạn trước (pt)")] public double SpaceBeforePt { get; set; } = 6;
        /// <summary>
        /// A negative value is clamped to 0 by RulePack.WithOverrides when UseSpacing is on.
        /// </summary>
        [DataMember, DisplayName("Cách đoạn sau (pt)")] public double SpaceAfterPt { get; set; }
        [DataMember, DisplayName("Thụt đầu dòng (cm)"), Description("0 = theo quy chuẩn")] public double FirstLineIndentCm { get; set; }
        [DataMember, DisplayName("Lề trên (mm)")] public double MarginTopMm { get; set; }
        [DataMember, DisplayName("Lề dưới (mm)")] public double MarginBottomMm { get; set; }
        [DataMember, DisplayName("Lề trái (mm)")] public double MarginLeftMm { get; set; }
        [DataMember, DisplayName("Lề phải (mm)")] public double MarginRightMm { get; set; }
        public override string ToString() => "Ghi đè định dạng (0 = mặc định)";
    }

    /// <summary>
    /// Tùy chọn đánh số trang.
    /// </summary>
    [DataContract]
    public sealed class PageNumberOptions
    {
        /// <summary>
        /// The three constant groups reuse the values 0 to 2. Mode takes FromStart, SkipFirstPages
        /// or TwoParts, the style properties take Arabic or a Roman style, and Position takes a
        /// placement. Nothing here checks that a stored int belongs to the right group.
        /// </summary>
        public const int FromStart = 0, SkipFirstPages = 1, TwoParts = 2;
        public const int Arabic = 0, LowerRoman = 1, UpperRoman = 2;
        public const int TopCenter = 0, BottomCenter = 1, BottomRight = 2;

        /// <summary>
        /// Every property is stored whatever Mode is chosen, so switching modes keeps the values
        /// entered for the others.
        /// </summary>
        [DataMember] public int Mode { get; set; } = FromStart;
        [DataMember] public int StartPage { get; set; } = 3;
        [DataMember] public int StartNumber { get; set; } = 1;
        [DataMember] public int FrontEndPage { get; set; } = 5;
        [DataMember] public int FrontStyle { get; set; } = LowerRoman;
        [DataMember] public bool ShowFirstPage { get; set; } = false;  // lần vào / trang bìa
        [DataMember] public int BackStyle { get; set; } = Arabic;
        [DataMember] public int BackStart { get; set; } = 1;
        [DataMember] public int Style { get; set; } = Arabic;
        [DataMember] public int Position { get; set; } = TopCenter;

        /// <summary>
        /// Every member is an int or bool, so the clone is fully independent of the original.
        /// </summary>
        public PageNumberOptions Copy() => (PageNumberOptions)MemberwiseClone();
    }

    /// <summary>Tùy chọn tạo mục lục.</summary>
    [DataContract]
    public sealed class TocOptions
    {
        /// <summary>
        /// Position takes one of these four values. Levels and the flags below are stored as given,
        /// with no range check here.
        /// </summary>
        public const int AtCursor = 0, AtStart = 1, AtEnd = 2, ReplaceExisting = 3;
        [DataMember] public int Position { get; set; } = AtCursor;
        [DataMember] public int Levels { get; set; } = 3;
        [DataMember] public string Title { get; set; } = "MỤC LỤC";
        [DataMember] public bool OwnPage { get; set; } = true;
        [DataMember] public bool PageHeader { get; set; } = true;
        [DataMember] public bool DotLeader { get; set; } = true;
        [DataMember] public bool Links { get; set; } = true;
        /// <summary>
        /// The members are ints, bools and one string, so the clone can be edited without affecting
        /// the original.
        /// </summary>
        public TocOptions Copy() => (TocOptions)MemberwiseClone();
    }
}
