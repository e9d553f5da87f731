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
            var a = new List<Line>
            {
                Line.TextLine(d.LeftHead, pack.SignerPt, true, false, 1, 6),
            };
            for (int i = 0; i < 4; i++)
            {
                a.Add(Line.TextLine("", pack.SignerPt, false, false, 1));
            }
            a.Add(Line.TextLine(d.LeftName, pack.SignerPt, true, false, 1));

            var b = new List<Line>
            {
                Line.TextLine(d.RightHead, pack.SignerPt, true, false, 1, 6),
            };
            // The position row is added only for the WithPosition layout with a non-empty
            // position, so the right column can run one row longer than the left.
            if (d.Signature == SignatureLayout.WithPosition && d.Position.Length > 0)
            {
                // The position is bold only when pack.IsParty is false.
                b.Add(Line.TextLine(Upper(d.Position), pack.SignerPt, !pack.IsParty, false, 1));
            }
            for (int i = 0; i < 4; i++)
            {
                b.Add(Line.TextLine("", pack.SignerPt, false, false, 1));
            }
            b.Add(Line.TextLine(d.FullName, pack.SignerPt, true, false, 1));

            // Each column gets half of cw, so both parties have equal width.
            var t = LayoutTable(doc, at, cw * 0.5f, cw * 0.5f);
            // Word cell indexes are 1-based: (1,1) is the left party, (1,2) the right.
            FillCell(t.Cell(1, 1), a);
            FillCell(t.Cell(1, 2), b);

            // Recipients (people to forward to) live BELOW the parties table, as a separate block.
            if (d.Recipients.Count == 0)
            {
                // With no recipients, no spacer paragraph is added after the table.
                return;
            }
            // Standard empty body paragraph as a visual breath between parties and recipients.
            var bodyEmpty = EmptyParagraphAfter(doc, t);
            InsertLines(doc, doc.Range((int)bodyEmpty.Start, (int)bodyEmpty.Start), RecipientLines(d.Recipients), cw);
        }
    }
}
