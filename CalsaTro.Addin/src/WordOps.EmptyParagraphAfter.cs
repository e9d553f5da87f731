/*
 * Inserts two paragraphs after a table through late-bound Word calls, resets their formatting and
 * returns the second paragraph's range.
 */
using System;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private object EmptyParagraphAfter(dynamic d, dynamic table)
        {
            int end = (int)table.Range.End;
            d.Range(end, end).InsertParagraphBefore();
            d.Range(end, end).Paragraphs.First.Reset();
            // Offset end+1 steps past the one-character paragraph mark inserted at end.
            d.Range(end + 1, end + 1).InsertParagraphBefore();
            var p = d.Range(end + 1, end + 1).Paragraphs.First;
            p.Reset();
            p.Range.Font.Reset();
            return d.Range((int)p.Range.Start, (int)p.Range.End);
        }
    }
}
