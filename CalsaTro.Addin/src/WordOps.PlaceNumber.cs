/*
 * Adds a page-number field to a Word section's headers or footers through late-bound COM calls,
 * then formats the paragraph holding it. The primary area is always handled, and the even-page
 * area is handled too when odd/even headers are on.
 */
using System;
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        void PlaceNumber(dynamic doc, dynamic sec, int position)
        {
            // Any position other than 0 puts the number in the footer; 2 also right-aligns it.
            bool bottom = position != 0;
            List<int> targets = new List<int> { HfPrimary };
            // Word reports true as -1 through COM.
            if ((int)sec.PageSetup.OddAndEvenPagesHeaderFooter == -1) targets.Add(HfEven);

            foreach (int idx in targets)
            {
                dynamic area = !bottom ? sec.Headers.Item(idx) : sec.Footers.Item(idx);

                dynamic pr;
                // A blank area is emptied so the field goes into its single paragraph. Otherwise a
                // new paragraph is added below footer text or above header text.
                if (CleanText(area.Range).Trim().Length == 0)
                {
                    area.Range.Text = "";
                    pr = area.Range.Paragraphs.Item(1).Range;
                }
                else if (bottom)
                {
                    area.Range.InsertParagraphAfter();
                    pr = area.Range.Paragraphs.Last.Range;
                }
                else
                {
                    area.Range.InsertParagraphBefore();
                    pr = area.Range.Paragraphs.First.Range;
                }

                dynamic at = pr.Duplicate;
                // Collapsing to the start inserts the field without replacing the paragraph's
                // text.
                at.Collapse(CollapseStart);
                area.Range.Fields.Add(at, FieldPage);
                dynamic para = pr.Paragraphs.Item(1);

                para.Range.Font.Name = pack.FontName;
                para.Range.Font.Size = (float)pack.PageNumberPt;
                para.Range.Font.Bold = 0;
                // right-aligned or centred
                para.Alignment = position == 2 ? AlignRight : AlignCenter;
                para.FirstLineIndent = 0; para.LeftIndent = 0; para.RightIndent = 0;
                para.SpaceBefore = 0; para.SpaceAfter = 0;
            }
        }
    }
}
