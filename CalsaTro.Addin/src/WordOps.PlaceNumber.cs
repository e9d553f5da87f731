using System;
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        void PlaceNumber(dynamic doc, dynamic sec, int position)
        {
            // Position 0 means header; any other value means footer.
            bool bottom = position != 0;
            List<int> targets = new List<int> { 1 };
            // Word reports true as -1; with odd and even pages set, index 1 covers odd pages only,
            // so the even-page area (3) is numbered too.
            if ((int)sec.PageSetup.OddAndEvenPagesHeaderFooter == -1) targets.Add(3);

            foreach (int idx in targets)
            {
                dynamic head = !bottom ? sec.Headers.Item(idx) : sec.Footers.Item(idx);

                dynamic pr;
                if (CleanText(head.Range).Trim().Length == 0)
                {
                    // Clearing whitespace-only text leaves a single empty paragraph to hold the
                    // number.
                    head.Range.Text = "";
                    pr = head.Range.Paragraphs.Item(1).Range;
                }
                else if (bottom)
                {
                    head.Range.InsertParagraphAfter();
                    pr = head.Range.Paragraphs.Last.Range;
                }
                else
                {
                    head.Range.InsertParagraphBefore();
                    pr = head.Range.Paragraphs.First.Range;
                }

                dynamic pg = pr.Duplicate;
                // Collapsing to the start keeps the field from replacing the paragraph's range.
                pg.Collapse(1);
                head.Range.Fields.Add(pg, FieldPage);
                dynamic pp = pr.Paragraphs.Item(1);

                pp.Range.Font.Name = pack.FontName;
                pp.Range.Font.Size = (float)pack.PageNumberPt;
                pp.Range.Font.Bold = 0;
                // right-aligned or centred
                pp.Alignment = position == 2 ? 2 : 1;
                pp.FirstLineIndent = 0; pp.LeftIndent = 0; pp.RightIndent = 0;
                pp.SpaceBefore = 0; pp.SpaceAfter = 0;
            }
        }
    }
}
