/*
 * Builds three parts of a Word document: a two-column header table, a centred title block and a
 * two-column signature table. Each method fills one List<Line> per column or block from the font
 * sizes and texts in pack. It then hands them to LayoutTable and FillCell, or to InsertLines, with
 * widths taken from ContentWidth(doc). pack.IsParty switches each part between two layouts, and
 * InsertSignature also reads the shared settings.Recipients list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// The left column stacks the optional parent agency, the agency, a separator, the number
        /// line and the optional summary. The right column holds the national text, the date and,
        /// outside the IsParty layout, the motto. The filled table is returned.
        /// </summary>
        private dynamic HeaderBlock(dynamic doc, dynamic at, string parentAgency, string agencyName, string numberLine, string dateLine, string congVanSummary)
        {
            float width = ContentWidth(doc);
            var left = new List<Line>();
            var right = new List<Line>();
            string agency = Upper(agencyName);
            // A blank agency becomes "..." so the agency line and the rule measured from it are
            // never empty.
            if (agency.Trim().Length == 0) agency = "...";
            if (pack.IsParty)
            {
                if (!string.IsNullOrWhiteSpace(parentAgency)) left.Add(Line.TextLine(Upper(parentAgency), pack.AgencyPt));
                left.Add(Line.TextLine(agency, pack.AgencyPt, true, false, AlignCenter, 0));
                // In the IsParty layout a literal "*" line separates the agency from the number
                // line, in place of the 0.40 rule used in the other branch.
                left.Add(Line.TextLine("*", pack.AgencyPt));
                left.Add(Line.TextLine(numberLine, pack.NumberPt));
                if (!string.IsNullOrWhiteSpace(congVanSummary)) left.Add(Line.TextLine(congVanSummary, pack.CongVanSummaryPt, false, true));
                right.Add(Line.TextLine(pack.NationalText, pack.NationalPt, true));
                right.Add(Line.Rule(pack.NationalText, pack.NationalPt, true, 1.0));
                right.Add(Line.TextLine(dateLine, pack.DatePt, false, true, AlignCenter, 6));
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(parentAgency)) left.Add(Line.TextLine(Upper(parentAgency), pack.AgencyPt));
                left.Add(Line.TextLine(agency, pack.AgencyPt, true, false, AlignCenter, 0));
                left.Add(Line.Rule(agency, pack.AgencyPt, true, 0.40));
                left.Add(Line.TextLine(numberLine, pack.NumberPt, false, false, AlignCenter, 6));
                if (!string.IsNullOrWhiteSpace(congVanSummary)) left.Add(Line.TextLine(congVanSummary, pack.CongVanSummaryPt, false, false, AlignCenter, 3));
                right.Add(Line.TextLine(pack.NationalText, pack.NationalPt, true));
                right.Add(Line.TextLine(pack.MottoText, pack.MottoPt, true));
                right.Add(Line.Rule(pack.MottoText, pack.MottoPt, true, 1.0));
                right.Add(Line.TextLine(dateLine, pack.DatePt, false, true, AlignCenter, 6));
            }

            // The right column fits the wider of the national text and the date plus 10, clamped
            // between 55% and 64% of the content width. For example, with width 450 the range is
            // 247.5 to 288: a measure of 200 gives 210, so 247.5 is used, and 300 gives 310, so
            // 288. The left column takes the rest.
            float rightWidth = Math.Min(Math.Max(Math.Max(Measure(pack.NationalText, pack.NationalPt, true), Measure(dateLine, pack.DatePt, false)) + 10, width * 0.55f), width * 0.64f);
            dynamic table = LayoutTable(doc, at, width - rightWidth, rightWidth);
            FillCell(table.Cell(1, 1), left);
            FillCell(table.Cell(1, 2), right);
            return table;
        }

        public dynamic InsertTitle(dynamic doc, dynamic at, DocType type, string summary, string recipient)
        {
            float width = ContentWidth(doc);
            var items = new List<Line>();
            // Documents of the IsCongVan kind get only a "Kính gửi:" line, with "..." standing in
            // for a blank recipient; other types get the upper-cased type name, the summary and a
            // separator.
            if (type.IsCongVan)
                items.Add(Line.TextLine("Kính gửi: " + (string.IsNullOrWhiteSpace(recipient) ? "..." : recipient.Trim()), pack.BodyFontPt, false, false, AlignCenter, 12));
            else
            {
                string summaryText = string.IsNullOrWhiteSpace(summary) ? "..." : summary.Trim();
                items.Add(Line.TextLine(Upper(type.Name), pack.TitlePt, true, false, AlignCenter, 18));
                items.Add(Line.TextLine(summaryText, pack.SummaryPt, true, false, AlignCenter, 0));
                if (pack.IsParty)
                    items.Add(Line.TextLine("-----", pack.SummaryPt));
                else
                    items.Add(Line.Rule(summaryText, pack.SummaryPt, true, 0.40));
            }
            // The result is whatever InsertLines returns for the inserted block.
            return InsertLines(doc, at, items, width);
        }

        public void InsertSignature(dynamic doc, dynamic at, SignerProfile signer, IList<string> recipients = null)
        {
            float width = ContentWidth(doc);
            IList<string> actual = recipients;
            // Only a null list falls back: first to the signer's own recipients, then to the saved
            // shared list, then to the two default entries. A list passed in, even an empty one, is
            // used as given.
            if (recipients == null)
            {
                if (signer.Recipients.Count == 0 && settings.Recipients.Count == 0)
                {
                    actual = new List<string>();
                    actual.Add("- Như trên;");
                    actual.Add("- Lưu: VT.");
                }
                else
                {
                    actual = signer.Recipients.Count > 0 ? signer.Recipients : settings.Recipients;
                }
            }

            // If actual is empty, the left column holds only the "Nơi nhận:" label.
            var left = RecipientLines(actual);
            var right = new List<Line>();
            if (!string.IsNullOrWhiteSpace(signer.Authority)) right.Add(Line.TextLine(Upper(signer.Authority), pack.SignerPt, true, false, AlignCenter, 6));
            // The position line gets the 6-point spacing only when no authority line precedes it,
            // so the first signer line always has it. It is bold except in the IsParty layout.
            right.Add(Line.TextLine(Upper(signer.Position), pack.SignerPt, !pack.IsParty, false, AlignCenter, string.IsNullOrWhiteSpace(signer.Authority) ? 6 : 0));
            // Four empty lines leave vertical room for the handwritten signature above the full
            // name.
            for (int i = 0; i < 4; i++) right.Add(Line.TextLine("", pack.SignerPt));
            right.Add(Line.TextLine(signer.FullName, pack.SignerPt, true));
            // Unlike the header, the signature table uses a fixed 45/55 split of the content
            // width.
            dynamic table = LayoutTable(doc, at, width * 0.45f, width * 0.55f);
            FillCell(table.Cell(1, 1), left);
            FillCell(table.Cell(1, 2), right);
        }

        private List<Line> RecipientLines(IEnumerable<string> items)
        {
            // The label is bold and italic outside the IsParty layout; in that layout it is plain
            // and underlined instead.
            var result = new List<Line> { Line.TextLine("Nơi nhận:", pack.RecipientLabelPt, !pack.IsParty, !pack.IsParty, AlignLeft, 6) };
            result[0].Underline = pack.IsParty;
            foreach (string item in items) result.Add(Line.TextLine(item, pack.RecipientItemPt, false, false, AlignLeft, 0));
            return result;
        }
    }
}
