namespace CalsaTro.Addin
{
    /// <summary>
    /// One laid-out line of a block (header, title, signature...): its text and format, or a
    /// short rule drawn under the text it measures (RuleRatio > 0).
    /// </summary>
    internal sealed class Line
    {
        public string Text = "";
        public double Size;
        public bool Bold;
        public bool Italic;
        public bool Underline;
        public int Align;
        public double SpaceBefore;
        // Rule lines: width = RuleRatio × the width of RuleOf at RuleOfSize/RuleOfBold,
        // or the full width when FullRule is set.
        public double RuleRatio;
        public bool FullRule;
        public string RuleOf = "";
        public double RuleOfSize;
        public bool RuleOfBold;

        /// <summary>A text line; align is Word's paragraph alignment (0 left, 1 centre, 2 right, 3 justify).</summary>
        public static Line TextLine(string text, double pt, bool bold = false, bool italic = false, int align = 1, double spaceBefore = 0)
        {
            return new Line { Text = text ?? "", Size = pt, Bold = bold, Italic = italic, Align = align, SpaceBefore = spaceBefore };
        }

        /// <summary>A centred rule, ratio × as wide as measureText set at size (bold or not).</summary>
        public static Line Rule(string measureText, double size, bool bold, double ratio)
        {
            return new Line { Size = size, Align = 1, RuleOf = measureText ?? "", RuleOfSize = size, RuleOfBold = bold, RuleRatio = ratio };
        }
    }
}
