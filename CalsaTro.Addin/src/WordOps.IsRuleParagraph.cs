namespace CalsaTro.Addin
{
    using System;
    using System.IO.Compression;

    internal sealed partial class WordOps
    {
        private bool IsRuleParagraph(dynamic p)
        {
            try
            {
                dynamic r = p.Range;
                // A whitespace-only paragraph can still qualify; any visible text rules it out.
                if (CleanText(r).Trim().Length > 0) return false;

                // Outer border (top/bottom) line style
                bool top = (int)p.Borders.Item(BorderTop).LineStyle != 0;
                bool bottom = (int)p.Borders.Item(BorderBottom).LineStyle != 0;
                if (!top && !bottom)
                    return false;

                // Exact line spacing of 4pt or less, or a font size of 3pt or less
                return ((int)p.LineSpacingRule == LineSpaceExactly && (float)p.LineSpacing <= 4f)
                       || (float)r.Font.Size <= 3f;
            }
            catch
            {
                // Any COM or cast failure counts as not a rule, so an unreadable paragraph is left
                // alone.
                return false;
            }
        }
    }
}
