/*
 * Collapses each run of blank paragraphs in the document body down to its first one, inside one
 * named batch that returns how many were deleted.
 */
using System;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        public int RemoveExtraEmptyParagraphs()
        {
            dynamic doc = Doc;
            return Batch("Xoá dòng trống", () =>
            {
                System.Collections.Generic.List<dynamic> toDelete = new System.Collections.Generic.List<dynamic>();
                bool prevEmpty = false;
                foreach (dynamic p in Paragraphs(doc.Content))
                {
                    dynamic r = p.Range;
                    // Table paragraphs, inline shapes and form-feed characters make a paragraph
                    // non-empty, so it is kept and ends the run; for three blanks in a row, the
                    // second and third are deleted.
                    bool empty = !InTable(r)
                        && CleanText(r).Trim().Length == 0
                        && (int)r.InlineShapes.Count == 0
                        && !((string)r.Text).Contains("\f");
                    if (empty & prevEmpty) toDelete.Add(r);
                    prevEmpty = empty;
                }
                // Deletion waits until the scan ends so that the paragraphs are not changed while
                // they are being enumerated.
                foreach (dynamic r in toDelete) r.Delete();
                return toDelete.Count;
            });
        }
    }
}
