/*
 * Inserts a list of body entries into a Word document at a given range, then sets each resulting
 * paragraph's indent, spacing, keep-with-next and leading bold run by hand. Entries and paragraphs
 * are matched by index, and the last inserted element is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private object BodyLines(dynamic doc, dynamic at, List<BodyLine> body)
        {
            float cw = ContentWidth(doc);
            // InsertLines text inherits the template's formatting (even when the active body
            // text style has been cleared), so each paragraph is set by hand below:
            // font + font size + line spacing.
            int mark = (int)at.Start;
            List<Line> lines = body.Select(b => Line.TextLine(
                b.Text, pack.BodyFontPt,
                b.Kind == BodyKind.SignName || b.Kind == BodyKind.Name,
                b.Kind == BodyKind.ClauseTitle || (b.Kind == BodyKind.Body && !pack.IsParty),
                b.Kind == BodyKind.SignName || b.Kind == BodyKind.ClauseTitle ? AlignCenter : AlignJustify))
                .ToList();
            dynamic last = InsertLines(doc, at, lines, cw);
            IEnumerable<object> paragraphSeq = Paragraphs(doc.Range(mark, (int)last.Range.End));
            var paragraphs = paragraphSeq.ToList();
            // Pairs paragraphs and body entries by position; if the counts differ, the surplus on
            // either side is left unformatted.
            for (int i = 0; i < paragraphs.Count && i < body.Count; i++)
            {
                dynamic para = paragraphs[i];
                var line = body[i];
                bool unindented = line.Kind == BodyKind.SignName || line.Kind == BodyKind.ClauseTitle;
                para.FirstLineIndent = unindented ? 0f : Cm(pack.FirstLineIndentCm);
                // The first paragraph always gets 12pt before, even a clause title; later clause
                // titles get none.
                para.SpaceBefore = (float)(i == 0 ? 12d : line.Kind == BodyKind.ClauseTitle ? 0d : pack.SpaceBeforePt);
                para.SpaceAfter = (float)pack.SpaceAfterPt;
                SetBodyLineSpacing(para);
                if (line.Kind == BodyKind.SignName) para.KeepWithNext = -1;
                if (line.BoldPrefix > 0)
                {
                    int start = (int)para.Range.Start;
                    // Bolds the first BoldPrefix characters, counted from the paragraph's start.
                    doc.Range(start, start + line.BoldPrefix).Font.Bold = 1;
                }
            }
            return last;
        }
    }
}
