using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Thao tác trên tài liệu Word.</summary>
    internal sealed partial class WordOps
    {
        public void InsertCopyBlock(int kind, AgencyProfile ag, SignerProfile signer)
        {
            dynamic d = Doc;
            Batch("Chèn bản sao", (Func<int>)(() =>
            {
                // kind must be 0 to 2, an index into CopyKinds; any other value throws before
                // anything is inserted.
                string title = CopyKinds[kind][0], abbr = CopyKinds[kind][1];
                // Selecting the last character places the new block at the end of the document.
                d.Characters.Last.Select();
                dynamic at = EmptyParagraphAtSelection(d);
                float w = ContentWidth(d);
                var th = Line.Rule("", pack.BodyFontPt, false, 1);
                th.FullRule = true; th.SpaceBefore = 12;
                at = AppendEmptyParagraph(d, InsertLines(d, at, new List<Line> { th }, w));
                string agencyName = Upper(ag.AgencyName);
                // A blank or missing prefix falls back to "...", so copy kind 0 prints "Số:
                // /SY-...".
                string prefix = string.IsNullOrWhiteSpace(ag.CodePrefix) ? "..." : ag.CodePrefix.Trim();
                var left = new List<Line> { Line.TextLine(agencyName, pack.AgencyPt, true, false, 1, 0), Line.Rule(agencyName, pack.AgencyPt, true, 0.4), Line.TextLine("Số:      /" + abbr + "-" + prefix, pack.NumberPt, false, false, 1, 6) };
                var right = new List<Line> { Line.TextLine(title, pack.TitlePt, true, false, 1, 0), Line.TextLine(DateLine(ag), pack.DatePt, false, true, 1, 6) };
                // The columns split the content width 45 to 55, so a width of 450 points gives
                // 202.5 and 247.5.
                dynamic ct = LayoutTable(d, at, w * 0.45f, w * 0.55f);
                FillCell(ct.Cell(1, 1), left);
                FillCell(ct.Cell(1, 2), right);
                InsertSignature(d, EmptyParagraphAfter(d, ct), signer);
                return 0;
            }));
        }
    }
}
