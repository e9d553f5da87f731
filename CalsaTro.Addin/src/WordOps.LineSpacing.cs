namespace CalsaTro.Addin
{
    /// Wrapper over Word.Application through dynamic, with no compile-time references to
    /// Microsoft.Office.Interop.
    internal sealed partial class WordOps
    {
        /// <summary>Line spacing: a fixed value → wdLineSpaceExactly;
        /// otherwise a line multiple.</summary>
        private void SetBodyLineSpacing(dynamic p)
        {
            // Zero or a negative exact value counts as not configured, so the line multiple
            // applies instead.
            if (pack.LineExactPt > 0)
            {
                p.LineSpacingRule = LineSpaceExactly;
                p.LineSpacing = (float)pack.LineExactPt;
            }
            else
            {
                SetLineSpacing(p, pack.LineSpacing);
            }
        }

        private void SetLineSpacing(dynamic p, double multiple)
        {
            // Near 1.0 → wdLineSpaceSingle; otherwise wdLineSpaceMultiple,
            // with the multiple converted from lines to points by Word.
            if (System.Math.Abs(multiple - 1.0) < 0.01) p.LineSpacingRule = LineSpaceSingle;
            else
            {
                p.LineSpacingRule = LineSpaceMultiple;
                // LineSpacing under wdLineSpaceMultiple takes points, so a multiple of 1.5 lines
                // becomes 18 pt.
                p.LineSpacing = (float)app.LinesToPoints((float)multiple);
            }
        }
    }
}
