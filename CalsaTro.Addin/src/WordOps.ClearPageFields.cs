/*
 * Deletes PAGE fields from the headers and footers that HeadersFooters yields for each section,
 * counts every deletion, and removes a paragraph left blank by one.
 */
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Document-level Word operations.
    /// </summary>
    internal sealed partial class WordOps
    {
        /// <summary>Xoá PAGE field trong footer; trả về số field đã xoá.</summary>
        private int ClearPageFields(dynamic doc)
        {
            int deleted = 0;
            int sectionCount = (int)doc.Sections.Count;
            for (int s = 1; s <= sectionCount; s++)
            {
                foreach (dynamic footer in HeadersFooters(doc.Sections.Item(s)))
                {
                    // In later sections a linked footer shares the previous section's content, so
                    // it is skipped to avoid handling the same fields twice.
                    if (s > 1 && (bool)footer.LinkToPrevious) continue;
                    dynamic range = footer.Range;
                    // Runs backwards because each Delete shifts the indexes of the fields after
                    // it.
                    for (int i = (int)range.Fields.Count; i >= 1; i--)
                    {
                        dynamic field = range.Fields.Item(i);
                        if ((int)field.Type != FieldPage) continue;
                        // Taken before Delete, since the field's Result is gone afterwards.
                        dynamic paragraph = field.Result.Paragraphs.Item(1);
                        field.Delete();
                        deleted++;
                        string text = CleanText(paragraph.Range).Trim();
                        if (text.Length == 0)
                        {
                            // The last paragraph is kept, so a footer with one blank paragraph
                            // stays.
                            if ((int)footer.Range.Paragraphs.Count > 1) paragraph.Range.Delete();
                        }
                    }
                }
            }
            return deleted;
        }
    }
}
