/*
 * Sets page size, orientation, margins and header and footer distances on the selection's section
 * or on every section, all inside one Batch call; a helper reports whether a table has any of
 * three borders drawn.
 */
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>Applies the page setup from MarginOptions. With "current section" only the section at the cursor changes; the others keep their layout.</summary>
        public void ApplyMargins(MarginOptions m)
        {
            dynamic doc = Doc;
            Batch("Căn lề trang", () =>
            {
                // The sections are gathered first so that both modes share one update loop.
                var targets = new List<object>();
                if (m.CurrentSectionOnly)
                {
                    targets.Add(app.Selection.Sections[1]);
                }
                else
                {
                    // Word collections start at 1, so the loop runs up to and including Count.
                    for (int i = 1; i <= (int)doc.Sections.Count; i++) targets.Add(doc.Sections[i]);
                }
                foreach (dynamic s in targets)
                {
                    dynamic ps = s.PageSetup;
                    ps.Orientation    = m.Landscape ? 1 : 0;          // wdOrientLandscape=1 / wdOrientPortrait=0
                    // Width and height swap with Landscape, so a landscape page is 297 by 210
                    // before the Mm conversion.
                    ps.PageWidth      = m.Landscape ? Mm(297) : Mm(210);
                    ps.PageHeight     = m.Landscape ? Mm(210) : Mm(297);
                    ps.TopMargin      = Mm(m.Top);
                    ps.BottomMargin   = Mm(m.Bottom);
                    ps.LeftMargin     = Mm(m.Left);
                    ps.RightMargin    = Mm(m.Right);
                    ps.HeaderDistance = Mm(m.Header);
                    ps.FooterDistance = Mm(m.Footer);
                    // COM booleans use -1 for true.
                    ps.MirrorMargins  = m.Mirror ? -1 : 0;
                }
                return 0;
            });
        }

        /// <summary>Whether the table has borders</summary>
        private static bool HasGrid(dynamic t)
        {
            try
            {
                foreach (int b in new[] { -1, -6, -5 })
                {
                    // The first border with a nonzero LineStyle ends the check.
                    if ((int)t.Borders[b].LineStyle != 0) return true;
                }
            }
            catch { }
            // This is also reached when a border read throws, so an error counts as no grid.
            return false;
        }
    }
}
