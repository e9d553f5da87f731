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

    public static class VndReader
    {
        public static bool TryParse(string text, out long amount) { amount = 0; return false; }
        public static string Read(long amount, VndOptions o) => "";
    }
}
