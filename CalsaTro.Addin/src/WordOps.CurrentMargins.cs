/*
 * Reads Word page setup through late-bound COM calls, converting the margins of the selection's
 * first section to millimetres and locating a section by its start position.
 */
using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Late-bound Word object model access (no word.tlb reference).</summary>
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Returns the 1-based index of the section, from the second on, that starts exactly at
        /// pos, or 0 when none does, so the first section never matches.
        /// </summary>
        private static int SectionStartingAt(dynamic doc, int pos)
        {
            int n = (int)doc.Sections.Count;
            for (int i = 2; i <= n; i++)
                if ((int)doc.Sections[i].Range.Start == pos) return i;
            return 0;
        }

        /// <summary>Margins/orientation of the selection's first section, for the margin dialog default.</summary>
        public MarginOptions CurrentMargins()
        {
            var doc = Doc;
            dynamic ps = app.Selection.Sections[1].PageSetup;
            // Converts points to millimetres, rounded to one decimal: 72 pt is 25.4 mm.
            double ToMm(object pt) => Math.Round((float)pt * 25.4 / 72.0, 1);
            // MirrorMargins is compared with -1 because COM reports True as -1; Orientation 1 is
            // Word's landscape value.
            return new MarginOptions
            {
                Top = ToMm(ps.TopMargin),
                Bottom = ToMm(ps.BottomMargin),
                Left = ToMm(ps.LeftMargin),
                Right = ToMm(ps.RightMargin),
                Header = ToMm(ps.HeaderDistance),
                Footer = ToMm(ps.FooterDistance),
                Mirror = (int)ps.MirrorMargins == -1,
                Landscape = (int)ps.Orientation == 1
            };
        }
    }
}
