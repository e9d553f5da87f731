/*
 * Appends a copy block at the end of the document as one batch named "Chèn bản sao". The block is
 * a full-width rule, then a two-column table with the agency name, its underline and the number
 * line on the left and the copy title and date on the right, then the signer's signature below.
 * kind indexes CopyKinds, whose entries supply the title and the abbreviation.
 */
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
            Batch("Chèn bản sao", () =>
            {
                string title = CopyKinds[kind][0], abbr = CopyKinds[kind][1];
                // Selecting the last character makes the block start at the document end.
                d.Characters.Last.Select();
                dynamic at = EmptyParagraphAtSelection(d);
                float width = ContentWidth(d);
                var rule = Line.Rule("", pack.BodyFontPt, false, 1);
                rule.FullRule = true; rule.SpaceBefore = 12;
                // The rule goes in first, and the empty paragraph after it becomes the table's
                // anchor.
                at = AppendEmptyParagraph(d, InsertLines(d, at, new List<Line> { rule }, width));
                string agencyName = Upper(ag.AgencyName);
                // A blank or missing prefix falls back to "...", so copy kind 0 prints "Số:
                // /SY-...".
                string prefix = string.IsNullOrWhiteSpace(ag.CodePrefix) ? "..." : ag.CodePrefix.Trim();
                var left = new List<Line> { Line.TextLine(agencyName, pack.AgencyPt, true, false, AlignCenter, 0), Line.Rule(agencyName, pack.AgencyPt, true, 0.4), Line.TextLine("Số:      /" + abbr + "-" + prefix, pack.NumberPt, false, false, AlignCenter, 6) };
                var right = new List<Line> { Line.TextLine(title, pack.TitlePt, true, false, AlignCenter, 0), Line.TextLine(DateLine(ag), pack.DatePt, false, true, AlignCenter, 6) };
                // Columns split the content width 45/55, so 450 points gives 202.5 and 247.5.
                dynamic table = LayoutTable(d, at, width * 0.45f, width * 0.55f);
                FillCell(table.Cell(1, 1), left);
                FillCell(table.Cell(1, 2), right);
                // The signature goes into an empty paragraph following the table, keeping it
                // outside the cells.
                InsertSignature(d, EmptyParagraphAfter(d, table), signer);
                return 0;
            });
        }
    }
}
