using System.Collections.Generic;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>Two-party signature block rendered as a 2-column table: left party and right party.
        /// Each party block: header, 4 blank signature rows, name. The right party may also show
        /// its position under the header.</summary>
        private void TwoSigners(dynamic doc, dynamic at, DocDraft d, float cw)
        {
            var left = new List<Line>
            {
                Line.TextLine(d.LeftHead, pack.SignerPt, true, false, AlignCenter, 6),
            };
            for (int i = 0; i < 4; i++)
            {
                left.Add(Line.TextLine("", pack.SignerPt, false, false, AlignCenter));
            }
            left.Add(Line.TextLine(d.LeftName, pack.SignerPt, true, false, AlignCenter));

            var right = new List<Line>
            {
                Line.TextLine(d.RightHead, pack.SignerPt, true, false, AlignCenter, 6),
            };
            // The position row is added only for the WithPosition layout with a non-empty
            // position, so the right column can run one row longer than the left.
            if (d.Signature == SignatureLayout.WithPosition && d.Position.Length > 0)
            {
                // The position is bold only when pack.IsParty is false.
                right.Add(Line.TextLine(Upper(d.Position), pack.SignerPt, !pack.IsParty, false, AlignCenter));
            }
            for (int i = 0; i < 4; i++)
            {
                right.Add(Line.TextLine("", pack.SignerPt, false, false, AlignCenter));
            }
            right.Add(Line.TextLine(d.FullName, pack.SignerPt, true, false, AlignCenter));

            // Each column gets half of cw, so both parties have equal width.
            var table = LayoutTable(doc, at, cw * 0.5f, cw * 0.5f);
            // Word cell indexes are 1-based: (1,1) is the left party, (1,2) the right.
            FillCell(table.Cell(1, 1), left);
            FillCell(table.Cell(1, 2), right);

            // Recipients (people to forward to) live BELOW the parties table, as a separate block.
            if (d.Recipients.Count == 0)
            {
                // With no recipients, no spacer paragraph is added after the table.
                return;
            }
            // Standard empty body paragraph as a visual breath between parties and recipients.
            var bodyEmpty = EmptyParagraphAfter(doc, table);
            InsertLines(doc, doc.Range((int)bodyEmpty.Start, (int)bodyEmpty.Start), RecipientLines(d.Recipients), cw);
        }
    }
}
