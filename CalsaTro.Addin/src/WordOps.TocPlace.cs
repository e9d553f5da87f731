/*
 * Finds or creates an empty paragraph for a table of contents, resets its formatting and returns a
 * collapsed range at its start; replace mode uses the given offset, AtEnd the last paragraph,
 * other positions helper methods.
 */
using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Word COM operations.
    /// Uses dynamic to avoid a compile-time dependency on a particular Word Interop version.
    /// </summary>
    internal sealed partial class WordOps
    {
        private object TocPlace(dynamic doc, TocOptions o, int replaceAt)
        {
            // A negative replaceAt skips this branch, so ReplaceExisting then reaches the default
            // case.
            if (replaceAt >= 0 && o.Position == TocOptions.ReplaceExisting)
            {
                dynamic para = doc.Range(replaceAt, replaceAt).Paragraphs.First;
                bool hasText = CleanText(para.Range).Trim().Length > 0;
                // A paragraph with visible text, or one starting before the offset, gets a new
                // paragraph inserted ahead of it, which is then re-read.
                if (hasText || (int)para.Range.Start != replaceAt)
                {
                    doc.Range(replaceAt, replaceAt).InsertParagraphBefore();
                    para = doc.Range(replaceAt, replaceAt).Paragraphs.First;
                }
                para.Reset();
                para.Range.Font.Reset();
                return doc.Range((int)para.Range.Start, (int)para.Range.Start);
            }

            switch (o.Position)
            {
                case TocOptions.AtStart:
                    return EmptyParagraphAtStart(doc);
                case TocOptions.AtEnd:
                    dynamic last = doc.Paragraphs.Last;
                    bool lastHasText = CleanText(last.Range).Trim().Length > 0;
                    // A last paragraph inside a table is not reused, keeping the contents outside
                    // it.
                    if (lastHasText || InTable(last.Range))
                    {
                        doc.Content.InsertParagraphAfter();
                        last = doc.Paragraphs.Last;
                    }
                    last.Reset();
                    last.Range.Font.Reset();
                    return doc.Range((int)last.Range.Start, (int)last.Range.Start);
                default:
                    return EmptyParagraphAtSelection(doc);
            }
        }
    }
}
