/*
 * Builds a document header and inserts it into a Word document. It formats a number line from the
 * type abbreviation and agency prefix, and a place-and-year date line. When the type is IsCongVan
 * and the summary is not blank, it also adds a summary line. These lines go to HeaderBlock at the
 * given range, or at a new empty first paragraph.
 */
using CalsaTro.Core;
using System;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private object EmptyParagraphAtStart(dynamic doc)
        {
            dynamic first = doc.Paragraphs.First;
            // Splitting the first table at row 1 places an empty paragraph above the table,
            // because the document's first paragraph cannot be inserted before from position 0
            // while it is in a cell.
            if (InTable(first.Range)) { doc.Tables.Item(1).Split(1); }
            else { doc.Range(0, 0).InsertParagraphBefore(); }
            dynamic top = doc.Paragraphs.First;
            // Resets paragraph and font formatting so the new top paragraph does not carry over
            // the formatting of the old first paragraph.
            top.Reset();
            top.Range.Font.Reset();
            return doc.Range(0, 0);
        }

        private static string Upper(string x) { return (x ?? "").ToUpperInvariant(); }

        private string NumberLine(DocType type, AgencyProfile ag)
        {
            // A blank prefix becomes "..."; for example, prefix " UB " with Abbr "QĐ" gives "Số:
            // /QĐ-UB" for a non-party, non-IsCongVan type.
            string code = string.IsNullOrWhiteSpace(ag.CodePrefix) ? "..." : ag.CodePrefix.Trim();
            if (pack.IsParty) return "Số      -" + (string.IsNullOrEmpty(type.Abbr) ? "CV" : type.Abbr) + "/" + code;
            if (!type.IsCongVan) return "Số:        /" + type.Abbr + "-" + code;
            return "Số:        /" + code + "-...";
        }

        private string DateLine(AgencyProfile ag) { return (string.IsNullOrWhiteSpace(ag.Location) ? "..." : ag.Location.Trim()) + ", ngày      tháng      năm " + DateTime.Now.Year; }

        public void InsertHeader(dynamic doc, DocType type, AgencyProfile ag, string summary, dynamic at = null)
        {
            string summaryLine = null;
            if (type.IsCongVan && !string.IsNullOrWhiteSpace(summary))
            {
                // For party packs, a summary already starting with "về" in any case is kept as-is;
                // other summaries are prefixed.
                summaryLine = pack.IsParty
                    ? (summary.Trim().StartsWith("về", StringComparison.OrdinalIgnoreCase) ? summary.Trim() : "về việc " + summary.Trim())
                    : "V/v " + summary.Trim();
            }
            HeaderBlock(doc, at ?? EmptyParagraphAtStart(doc), ag.ParentAgency, ag.AgencyName, NumberLine(type, ag), DateLine(ag), summaryLine);
        }
    }
}
