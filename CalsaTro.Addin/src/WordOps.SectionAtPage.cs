/*
 * Makes sure a Word section begins at the given page, reusing an existing section start or
 * inserting a next-page section break. It then returns that section's index.
 */
using System;
using System.IO.Compression;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    sealed partial class WordOps
    {

        int EnsureSectionAtPage(dynamic doc, int page)
        {
            dynamic rng = doc.GoTo(GoToPage, GoToAbsolute, page);
            int start = (int)rng.Start;
            int idx = SectionStartingAt(doc, start);
            // A positive index means a section already starts here, so the document is returned
            // unchanged.
            if (idx > 0) return idx;

            string prev = start > 0 ? (string)doc.Range(start - 1, start).Text : "";
            // A manual page break just before the page is replaced in place by a section break.
            if (prev == "\f")
            {
                doc.Range(start - 1, start).Delete();
                doc.Range(start - 1, start - 1).InsertBreak(SectionBreakNextPage);
            }
            else if (prev == "\r" && !InTable(doc.Range(start - 1, start - 1)))
            {
                doc.Range(start - 1, start - 1).InsertBreak(SectionBreakNextPage);
                dynamic mark = doc.Range(start, start + 1);
                if ((string)mark.Text == "\r") mark.Delete();
            }
            else
            {
                dynamic first = rng.Paragraphs.Item(1);
                // A page that opens inside a table cannot take a section break at its first
                // paragraph, so the user is asked to add a page break instead.
                if (InTable(first.Range))
                    throw new UserMessage(string.Format("Trang {0} bắt đầu giữa một bảng nên không chia phần được. Hãy chèn ngắt trang trước trang {1} rồi thử lại.", page, page));
                int firstStart = (int)first.Range.Start;
                doc.Range(firstStart, firstStart).InsertBreak(SectionBreakNextPage);
                // The inserted break takes one character, so the page's text now begins just after
                // it.
                start = firstStart + 1;
            }
            idx = SectionStartingAt(doc, start);
            if (idx == 0)
            {
                // Inserting a break can shift where the page begins, so the page is located again.
                rng = doc.GoTo(GoToPage, GoToAbsolute, page);
                idx = SectionStartingAt(doc, (int)rng.Start);
            }
            if (idx == 0)
                idx = (int)doc.Range(start, start).Sections.Item(1).Index;
            return idx;
        }
    }
}
