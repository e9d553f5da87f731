/*
 * Draws a short horizontal line under each non-empty selected paragraph in the Word document, with
 * the line's width based on the measured width of the paragraph's text. RuleUnder walks the
 * selected paragraphs inside one Batch call. If a rule paragraph already follows one of them, it
 * is removed first. A new tiny paragraph is then split off after the text, and its bottom border
 * draws the line while its indents set the line's width and position. The method returns how many
 * rules were added.
 */
using System;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        public int RuleUnder(double ratio)
        {
            dynamic doc = Doc;
            var paras = SelectionParagraphs();
            return Batch("Kẻ đường dưới dòng chữ", () =>
            {
                int n = 0;
                // Walking from last to first means each insertion only shifts text after the
                // paragraphs still to be processed.
                for (var i = paras.Count - 1; i >= 0; i--)
                {
                    dynamic p = paras[i];
                    dynamic range = p.Range;
                    string t = CleanText(range).Trim();
                    if (t.Length == 0) continue;
                    if (IsRuleParagraph(p)) continue;
                    dynamic next = p.Next();
                    // A rule already following the paragraph is deleted and its SpaceAfter is
                    // copied back, so running this again replaces the line instead of stacking a
                    // second one.
                    if (next != null && IsRuleParagraph(next) && !LastInCell(next.Range)) { p.SpaceAfter = next.SpaceAfter; next.Range.Delete(); }
                    float fontPt = (float)p.Range.Font.Size;
                    // Out-of-range sizes, such as the undefined value Word reports for mixed
                    // sizes, fall back to pack.BodyFontPt.
                    if (fontPt <= 0 || fontPt > 200) fontPt = (float)pack.BodyFontPt;
                    double widthUnit = Measure(t, fontPt, (int)p.Range.Font.Bold == -1);
                    float boxWidth = InTable(range) ? (float)range.Cells.Item(1).Width : ContentWidth(doc);
                    float indentLeft = (float)p.LeftIndent;
                    float indentRight = (float)p.RightIndent;
                    float available = Math.Max(10f, boxWidth - indentLeft - indentRight);
                    float measured = (float)Math.Min(widthUnit, available);
                    // For example, with available 400 and measured 200, ratio 0.5 gives 100 and
                    // ratio 0.1 gives the 36 minimum; a ratio of 1 or more gives the full measured
                    // width.
                    float lineWidth = Math.Min(available, ratio < 1 ? Math.Max(36f, measured * (float)ratio) : measured);
                    int alignment = (int)p.Alignment;
                    float ruleLeft;
                    // The rule is centred under the text. Right-aligned text starts at indentLeft
                    // + available - measured, and other non-centred text starts at the left indent
                    // plus any positive first-line indent.
                    if (alignment == AlignRight)
                        ruleLeft = indentLeft + available - measured + (measured - lineWidth) / 2f;
                    else if (alignment != AlignCenter)
                        ruleLeft = indentLeft + Math.Max(0f, (float)p.FirstLineIndent) + (measured - lineWidth) / 2f;
                    else
                        ruleLeft = indentLeft + (available - lineWidth) / 2f;
                    ruleLeft = Math.Max(0f, ruleLeft);
                    float spaceAfter = (float)p.SpaceAfter;
                    int start = (int)p.Range.Start;
                    int length = (int)CleanText(range).Length;
                    int end = start + length;
                    // The inserted mark splits off an empty paragraph at end+1, which becomes the
                    // rule. The text paragraph then gets no space after and keeps with next, so
                    // the line stays with its text.
                    doc.Range(end, end).InsertAfter("\r");
                    dynamic textPara = doc.Range(end - 1, end - 1).Paragraphs.Item(1);
                    textPara.SpaceAfter = 0;
                    textPara.KeepWithNext = -1;
                    dynamic rule = doc.Range(end + 1, end + 1).Paragraphs.Item(1);
                    rule.Reset();
                    rule.Range.Font.Reset();
                    rule.Range.Font.Size = 2;
                    rule.Alignment = AlignLeft;
                    rule.FirstLineIndent = 0;
                    rule.LeftIndent = ruleLeft;
                    // For example, boxWidth 450, ruleLeft 100 and lineWidth 150 give a right
                    // indent of 200, leaving a 150-wide border.
                    rule.RightIndent = Math.Max(0f, boxWidth - ruleLeft - lineWidth);
                    rule.SpaceBefore = 3f;
                    rule.SpaceAfter = spaceAfter;
                    // An exact 2 pt line with 2 pt text keeps the rule paragraph almost flat, so
                    // little shows except its border.
                    rule.LineSpacingRule = LineSpaceExactly;
                    rule.LineSpacing = 2f;
                    rule.KeepWithNext = 0;
                    rule.Borders.Enable = 0;
                    dynamic bottom = rule.Borders.Item(BorderBottom);
                    bottom.LineStyle = LineStyleSingle;
                    bottom.LineWidth = LineWidth050;
                    n++;
                }
                return n;
            });
        }
    }
}
