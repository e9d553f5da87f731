/*
 * Describes one finding in checked text: the span Start/Length, its text, an optional suggestion,
 * a message and a kind; ToString shows "?" when there is no suggestion.
 */
namespace CalsaTro.Core
{
    /// <summary>Một lỗi tìm thấy trong văn bản.</summary>
    public sealed class Issue
    {
        public int Start { get; set; }
        public int Length { get; set; }
        public string Text { get; set; }
        public string Suggestion { get; set; }
        public string Message { get; set; }
        public IssueKind Kind { get; set; }

        public override string ToString()
            => Text + " → " + (Suggestion ?? "?") + " (" + Message + ")";
    }
}
