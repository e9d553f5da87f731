/*
 * Produces a one-line report of each Word section's page numbering. For each section it counts
 * fields across the three header and three footer kinds, reads the section's starting page and its
 * primary header's numbering settings, and joins the per-section entries with " | ".
 */
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private sealed partial class SectionNumberingReport
        {
            /// <summary>
            /// Must hold a Word document before Describe runs, because every member access on it is
            /// late-bound and resolved only at run time.
            /// </summary>
            public dynamic doc;

            internal string Describe()
            {
                // Word's "active end page number" information item.
                const int activeEndPageNumber = 3;

                var lines = new List<string>();
                // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
                for (int section = 1; section <= (int)doc.Sections.Count; section++)
                {
                    dynamic sec = doc.Sections.Item(section);
                    int headerFields = 0;
                    int footerFields = 0;
                    // Primary, first-page and even-page headers/footers.
                    for (int kind = 1; kind <= 3; kind++)
                    {
                        headerFields += (int)sec.Headers.Item(kind).Range.Fields.Count;
                        footerFields += (int)sec.Footers.Item(kind).Range.Fields.Count;
                    }
                    // Numbering style, restart and starting number are read from the primary
                    // header only.
                    dynamic pageNumbers = sec.Headers.Item(1).PageNumbers;
                    // The page of the section's first character is the page on which the section
                    // starts.
                    int startPage = (int)sec.Range.Characters.First.Information(activeEndPageNumber);
                    lines.Add(string.Format(
                        "phần {0} từ trang {1}: đầu {2}/chân {3} trường, kiểu {4}, đánh lại {5}/{6}, ẩn trang đầu {7}",
                        section,
                        startPage,
                        headerFields,
                        footerFields,
                        (int)pageNumbers.NumberStyle,
                        (bool)pageNumbers.RestartNumberingAtSection,
                        (int)pageNumbers.StartingNumber,
                        (int)sec.PageSetup.DifferentFirstPageHeaderFooter));
                }
                return string.Join(" | ", lines);
            }
        }
    }
}
