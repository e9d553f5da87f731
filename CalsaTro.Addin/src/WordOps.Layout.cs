/*
 * Lays out a Word document through late-bound COM calls, starting with the header block written at
 * the document start. Each later block goes in at the range returned by the previous step, with an
 * empty paragraph appended between blocks. The title and summary lines are inserted as one batch,
 * the addressees only when a label is set, then the body and finally the signature.
 */
using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // Header, title, addressees, body and signature, each placed after the previous block.
        private void Layout(dynamic doc, DocType type, DocInfo info, DocDraft d)
        {
            float cw = ContentWidth(doc);
            HeaderBlock(doc, doc.Range(0, 0), info.ParentAgency, info.AgencyName, d.NumberLine, d.DateLine, d.CongVanSummary);
            // The insertion point collapses to the start of the last paragraph, so every later
            // block is placed before that paragraph.
            dynamic first = doc.Paragraphs.Last;
            dynamic insertAt = doc.Range((int)first.Range.Start, (int)first.Range.Start);

            var lines = new List<Line>();
            if (d.Title != null)
            {
                lines.Add(Line.TextLine(d.Title, pack.TitlePt, true, false, AlignCenter, 18d));
                if (d.Summary != null)
                {
                    lines.Add(Line.TextLine(d.Summary, pack.SummaryPt, true, false, AlignCenter, 0d));
                    // Party packs separate the summary with a dashed text line, and other packs
                    // use a rule line instead.
                    if (pack.IsParty)
                        lines.Add(Line.TextLine("-----", pack.SummaryPt, false, false, AlignCenter, 0d));
                    else
                        lines.Add(Line.Rule(d.Summary, pack.SummaryPt, true, 0.4));
                }
            }
            dynamic last;
            // With no title, no lines are inserted and no blank paragraph is added.
            if (lines.Count > 0)
            {
                last = InsertLines(doc, insertAt, lines, cw);
                insertAt = AppendEmptyParagraph(doc, last);
            }

            if (d.AddresseeLabel != null)
            {
                last = Addressees(doc, insertAt, d, cw);
                insertAt = AppendEmptyParagraph(doc, last);
            }

            last = BodyLines(doc, insertAt, d.Body);
            dynamic after = AppendEmptyParagraph(doc, last);

            var signer = new SignerProfile { Authority = d.Authority, Position = d.Position, FullName = d.FullName };
            // Any layout other than Single goes to TwoSigners, which reads the draft itself rather
            // than the signer profile.
            if (d.Signature == SignatureLayout.Single)
                InsertSignature(doc, after, signer, d.Recipients);
            else
                TwoSigners(doc, after, d, cw);
        }
    }
}
