namespace CalsaTro.Core {
    // Một dòng đã trích từ văn bản.
    public sealed class DocParagraph {
        public int Index { get; set; }
        public string Text { get; set; } = "";
        public bool InTable { get; set; }
    }
}
