/*
 * Removes every table of contents, the blank paragraph left at its position, and TC fields as one
 * batch, reporting whether anything was removed.
 */
using CalsaTro.Core;
using System;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // Xóa toàn bộ mục lục, đoạn trống còn sót lại và các trường TC.
        public bool RemoveAllTocs()
        {
            dynamic doc = Doc;
            return Batch<dynamic>("Xóa mục lục", () =>
            {
                // Checked before removal, because removing tables afterwards would hide that one
                // existed.
                bool hadToc = (int)doc.TablesOfContents.Count > 0 || BookmarkExists(doc, TocBlock);
                int pos = RemoveTocs(doc);
                if (pos >= 0)
                {
                    dynamic para = doc.Range(pos, pos).Paragraphs.First;
                    // Deletes only a blank paragraph that is neither last in the document nor
                    // inside a table.
                    if (CleanText(para.Range).Trim().Length == 0 && para.Next() != null && !InTable(para.Range))
                        para.Range.Delete();
                }
                // RemoveTcFields sits first so it always runs despite short-circuiting.
                return RemoveTcFields(doc) > 0 || hadToc;
            });
        }
    }
}
