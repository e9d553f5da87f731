/*
 * Formats one Word paragraph from a Line: it clears old formatting, then applies font, alignment
 * and spacing, and when RuleRatio is positive it turns the paragraph into a centred horizontal
 * rule drawn as a top border.
 */
using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private void FormatLine(dynamic p, Line line, float width)
        {
            dynamic r = p.Range;
            // Resetting first keeps formatting left over from earlier content from carrying into
            // this paragraph.
            p.Reset();
            r.Font.Reset();
            r.Font.Name = pack.FontName;
            r.Font.Size = (float)line.Size;
            r.Font.Bold = line.Bold ? 1 : 0;
            r.Font.Italic = line.Italic ? 1 : 0;
            r.Font.Underline = line.Underline ? 1 : 0;
            p.Alignment = line.Align;
            p.FirstLineIndent = 0;
            p.LeftIndent = 0;
            p.RightIndent = 0;
            p.SpaceBefore = (float)line.SpaceBefore;
            p.SpaceAfter = 0;
            p.LineSpacingRule = LineSpaceSingle;

            if (line.RuleRatio > 0)
            {
                // For example, with width 400, a measured RuleOf width of 100 and a ratio of 1.5,
                // the rule is 150 wide and the indent is 125 on each side.
                float ruleWidth = line.FullRule ? width - 4f : Math.Min(Measure(line.RuleOf, line.RuleOfSize, line.RuleOfBold) * (float)line.RuleRatio, width - 4f);
                float indent = Math.Max(0f, (width - ruleWidth) / 2f);
                p.LeftIndent = indent;
                p.RightIndent = indent;
                p.SpaceBefore = 3f;
                // The exact 2-point line height keeps the paragraph thin, so it shows as little
                // more than its top border.
                p.LineSpacingRule = LineSpaceExactly;
                p.LineSpacing = 2f;
                dynamic border = p.Borders.Item(BorderTop);
                border.LineStyle = LineStyleSingle;
                border.LineWidth = LineWidth050;
            }
        }
    }
}
