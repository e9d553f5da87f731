/*
 * Deletes the bookmarked TOC block and every table of contents from a late-bound Word document,
 * together with up to two heading paragraphs above each table, and returns the earliest start
 * position of removed content, or -1 if nothing was removed.
 */
using CalsaTro.Core;
using System;
using System.Linq;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private int RemoveTocs(dynamic doc)
        {
            int removedAt = -1;
            if (BookmarkExists(doc, TocBlock))
            {
                dynamic blockRange = doc.Bookmarks.Item(TocBlock).Range;
                removedAt = (int)blockRange.Start;
                blockRange.Delete();
            }
            // Counts down through the 1-based collection, because each deletion shifts the indexes
            // of later tables.
            for (int i = (int)doc.TablesOfContents.Count; i >= 1; i--)
            {
                dynamic toc = doc.TablesOfContents.Item(i);
                int tocStart = (int)toc.Range.Start;
                int blockStart = tocStart;

                object p = doc.Range(tocStart, tocStart).Paragraphs.First.Previous();
                // Stops at the first paragraph that is neither a TOC title nor the literal
                // "Trang".
                for (int k = 0; k < 2 && p != null; k++)
                {
                    dynamic para = p;
                    string t = CleanText(para.Range).Trim();
                    if (!TocDetector.IsTocTitle(t) && !t.Equals("Trang", StringComparison.OrdinalIgnoreCase)) break;
                    blockStart = (int)para.Range.Start;
                    p = para.Previous();
                }

                // The table goes first; the heading text before tocStart keeps its positions, so
                // the second delete still hits it.
                toc.Delete();
                if (blockStart < tocStart) doc.Range(blockStart, tocStart).Delete();

                // For example, a bookmark at 40 and headings at 12 give 12.
                removedAt = removedAt < 0 ? blockStart : Math.Min(removedAt, blockStart);
            }
            return removedAt;
        }
    }
}
