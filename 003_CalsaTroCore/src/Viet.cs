namespace CalsaTro.Core
{
    public static class Viet
    {
        public static bool HasDiacritics(string s) => false;
        public static bool IsVowel(char c) => false;
        public static string StripTone(string lowerNfc, out int tone, out int markCount) { tone = 0; markCount = 0; return lowerNfc; }
        public static bool Decompose(char c, out char baseLower, out int tone) { baseLower = c; tone = 0; return false; }
        public static string Compose(char baseChar, int tone, bool upper) => baseChar.ToString();
        public static string Unsign(string s) => s;
    }

    public static class TypingFix
    {
        public enum Method { Vni, Telex }
        public static string Decode(string token, out Method method) { method = Method.Telex; return null; }
    }

    public static class Vni
    {
    }
}
