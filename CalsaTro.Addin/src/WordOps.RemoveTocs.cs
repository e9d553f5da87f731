using CalsaTro.Core;
using System;
using System.Linq;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private int RemoveTocs(dynamic doc)
        {
            int tocRangeEnd = -1;
            if (Exists(doc, TocBlock))
            {
                dynamic blockRange = doc.Bookmarks.Item(TocBlock).Range;
                tocRangeEnd = (int)blockRange.Start;
                blockRange.Delete();
            }
            // Counts down so each deletion leaves lower, unvisited indexes unchanged.
            for (int ti = (int)doc.TablesOfContents.Count; ti >= 1; ti--)
            {
                dynamic toc = doc.TablesOfContents.Item(ti);
                int ts = (int)toc.Range.Start;
                int te = ts;

                object p = doc.Range(ts, ts).Paragraphs.First.Previous();
                // Checks at most two paragraphs above, stopping at the first that is neither a
                // contents title nor "Trang".
                for (int i = 0; i < 2 && p != null; i++)
                {
                    dynamic para = p;
                    string t = CleanText(para.Range).Trim();
                    if (!TocDetector.IsTocTitle(t) && !t.Equals("Trang", StringComparison.OrdinalIgnoreCase)) break;
                    te = (int)para.Range.Start;
                    p = para.Previous();
                }

                toc.Delete();
                if (te < ts) doc.Range(te, ts).Delete();

                // Keeps the earliest start; -1 means nothing was removed.
                tocRangeEnd = tocRangeEnd < 0 ? te : Math.Min(tocRangeEnd, te);
            }
            return tocRangeEnd;
        }
    }
}
