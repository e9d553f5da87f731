/*
 * Restyles the nine table-of-contents levels to the pack's font, with a right page-number tab at
 * the content width.
 */
using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private void StyleTocLevels(dynamic doc, bool dots)
        {
            // Size is capped at 14 pt, so a 16 pt body gives 14 pt entries.
            float tabPos = ContentWidth(doc); double fontSize = Math.Min(pack.BodyFontPt, 14);
            // Indent grows 0.6 cm per level (level 3: 1.2 cm); a failing level is skipped without
            // stopping the others.
            for (int lv = 1; lv <= 9; lv++) { try { dynamic s = doc.Styles.Item(StyleToc1 - (lv - 1)); s.Font.Name = pack.FontName; s.Font.Size = (float)fontSize; s.Font.Bold = lv == 1 ? 1 : 0; s.Font.Italic = 0; s.Font.AllCaps = 0; dynamic pf = s.ParagraphFormat; pf.Alignment = AlignLeft; pf.LeftIndent = Cm(0.6 * (lv - 1)); pf.FirstLineIndent = 0; pf.RightIndent = Cm(1.0); pf.SpaceBefore = lv == 1 ? 6f : 2f; pf.SpaceAfter = 2f; pf.LineSpacingRule = LineSpaceSingle; pf.TabStops.ClearAll(); pf.TabStops.Add(tabPos, TabRight, dots ? LeaderDots : LeaderNone); } catch { } }
        }
    }
}
