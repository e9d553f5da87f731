/*
 * Reads the active Word document's paragraphs into TocParagraph entries for table-of-contents
 * detection, skipping empty paragraphs and any that start inside a native TOC field or the
 * bookmarked plain-text TOC block. Each entry keeps its paragraph position, its text with list
 * numbering prepended, and its outline level. Table, centering, bold and all-caps are read only
 * for candidate paragraphs and the paragraph right after one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Word automation for the selected document (late-bound VSTO/OLE).</summary>
    internal sealed partial class WordOps
    {
        
public List<TocParagraph> CollectTocParagraphs()
        {
            dynamic doc = Doc;

            // Ranges of every native TOC field — kept in the document but not edited/counted
            var tocSpans = new List<Tuple<int, int>>();
            int tocCount = (int)doc.TablesOfContents.Count;
            for (int i = 1; i <= tocCount; i++)
            {
                dynamic range = doc.TablesOfContents.Item(i).Range;
                tocSpans.Add(Tuple.Create((int)range.Start, (int)range.End));
            }

            // ...and of the bookmarked plain-text TOC
            if (BookmarkExists(doc, TocBlock))
            {
                dynamic range = doc.Bookmarks.Item(TocBlock).Range;
                tocSpans.Add(Tuple.Create((int)range.Start, (int)range.End));
            }

            var paras = new List<TocParagraph>();
            int index = 0;
            bool prevCandidate = false;   // previous paragraph was a heading/TOC candidate?
            foreach (dynamic p in Paragraphs(doc.Content))
            {
                // Index counts every paragraph, including skipped ones, so entries keep their
                // document position; if paragraph 2 is empty, the next kept entry still gets Index
                // 3.
                int paraIndex = index++;
                dynamic range = p.Range;
                string text = CleanText(range).Trim();
                if (text.Length == 0)
                    continue;                       // empty
                int start = (int)range.Start;
                // Only the paragraph's start is tested, against the half-open span from Start up
                // to but not including End.
                if (tocSpans.Any(s => start >= s.Item1 && start < s.Item2))
                    continue;                       // belongs to a TOC block

                int level = OutlineBody;
                try { level = (int)p.OutlineLevel; } catch { }   // some paragraphs reject the read; treat as body

                // Word list numbering is not part of Range.Text; prepend it (bullets excluded).
                string prefix = "";
                try
                {
                    if ((int)range.ListFormat.ListType != 0)
                        prefix = ((string)range.ListFormat.ListString ?? "").Trim();
                }
                catch { }

                // A numbered prefix such as "2." yields "2. Intro"; a bullet prefix is dropped and
                // the text stays as it was.
                bool hasNumber = prefix.Length > 0 && !IsBulletText(prefix);
                string fullText = hasNumber ? prefix + " " + text : text;

                bool candidate = level < OutlineBody
                    || TocDetector.Classify(fullText, out _, out _) != null;   // cheap text regex

                var entry = new TocParagraph {
                    Index = paraIndex,
                    Text = fullText,
                    OutlineLevel = level,
                };
                // The paragraph after a candidate also gets its formatting read, even when it is
                // not a candidate itself.
                if (candidate | prevCandidate)
                {
                    entry.InTable = InTable(range);
                    entry.Centered = ((int)p.Alignment) == AlignCenter;
                    int bold = (int)range.Font.Bold;
                    int end = (int)range.End;
                    // Bold -1 means the whole range is bold and 0 means none; any other value is
                    // mixed, and then the character two before the range end decides.
                    entry.Bold = bold == -1
                        || (bold != 0
                            && end - 2 > start
                            && (int)doc.Range(end - 2, end - 1).Font.Bold == -1);
                    try
                    {
                        if (((int)range.Font.AllCaps) == -1) entry.Text = entry.Text.ToUpperInvariant();
                    }
                    catch { }
                }
                // Only kept paragraphs update this flag, so skipped empty or TOC paragraphs do not
                // break the chain.
                prevCandidate = candidate;
                paras.Add(entry);

                // Progress fires on every 40th paragraph index, but not when that paragraph was
                // skipped.
                if (paraIndex % 40 == 0) Progress("đã đọc " + paraIndex + " đoạn");
            }
            return paras;
        }
}
}
