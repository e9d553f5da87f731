/*
 * Applies a standard layout to a Word document through late-bound calls. Every section gets A4
 * paper in its current orientation, with margins from the pack. Whole-document standardization
 * runs page setup, the Normal style and paragraph formatting inside one named Batch, while
 * selection standardization formats only the selected range.
 */
using System;

namespace CalsaTro.Addin
{
    /// <summary>Mọi thao tác Word (late-bound). Không tham chiếu Office PIA.</summary>
    internal sealed partial class WordOps
    {
        // ---------- Trang ----------
        public void ApplyPageSetup(dynamic doc)
        {
            int sections = (int)doc.Sections.Count;
            // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= sections; i++)
            {
                dynamic ps = doc.Sections.Item(i).PageSetup;
                bool landscape = (int)ps.Orientation == 1;   // 1 = khổ ngang
                float a4Short = Mm(210d);
                float a4Long = Mm(297d);
                // Swapping the two sides keeps each section's orientation, so a landscape section
                // gets 297 mm across.
                ps.PageWidth  = landscape ? a4Long : a4Short;
                ps.PageHeight = landscape ? a4Short : a4Long;
                ps.TopMargin    = Mm(pack.MarginTopMm);
                ps.BottomMargin = Mm(pack.MarginBottomMm);
                ps.LeftMargin   = Mm(pack.MarginLeftMm);
                ps.RightMargin  = Mm(pack.MarginRightMm);
                ps.MirrorMargins = settings.TwoSided ? -1 : 0;   // -1 = True, 0 = False
            }
        }

        // ---------- Chuẩn hoá ----------
        public FormatStats StandardizeDocument()
        {
            dynamic doc = Doc;
            return Batch("Chuẩn hoá văn bản", delegate
            {
                ApplyPageSetup(doc);
                SetNormalStyle(doc);
                FormatStats stats = FormatParagraphs(doc.Content);
                // Statistic 2 is the page count, so a one-page document never gets page numbers.
                if (settings.PageNumbersOnStandardize && (int)doc.ComputeStatistics(2) > 1)
                {
                    stats.PageNumbers = ApplyPageNumbers(doc);
                }
                return stats;
            });
        }

        public FormatStats StandardizeSelection()
        {
            dynamic doc = Doc;
            dynamic rng = app.Selection.Range;
            return Batch<FormatStats>("Chuẩn hoá vùng chọn",
                delegate { return FormatParagraphs(rng); });
        }
    }
}
