using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private object Addressees(dynamic doc, dynamic at, DocDraft d, float cw)
        {
            var label = d.AddresseeLabel + ":";
            int start = (int)at.Start;
            if (d.Addressees.Count == 1)
            {
                var t1 = d.Addressees[0].EndsWith("...", StringComparison.Ordinal) ? d.Addressees[0] : d.Addressees[0].TrimEnd(';', ',', '.');
                if (!t1.EndsWith("...", StringComparison.Ordinal)) t1 += ".";
                var r = InsertLines(doc, at, new List<Line> { Line.TextLine(label + " " + t1, pack.BodyFontPt, false, false, 1, 12d) }, cw);
                // The text begins at start, so this range covers only the label.
                if (pack.IsParty) doc.Range(start, start + label.Length).Font.Italic = 1;
                return r;
            }
            // two or more addressees → label on the first line, the rest hang under it
            var lines = DocTemplates.FormatList(d.Addressees);
            var entries = lines.Select((t, i) => Line.TextLine(i == 0 ? label + " " + t : t, pack.BodyFontPt, false, false, 0, i == 0 ? WithInTable : 0))
                               .ToList();
            dynamic res = InsertLines(doc, at, entries, cw);
            float lg = Measure(label + " ", pack.BodyFontPt, false);
            float widest = lines.Max(t => Measure(t, pack.BodyFontPt, false));
            // Indent is half the spare width, clamped to Cm(1.5)..Cm(4); cw 400, lg 40, widest 200
            // gives 80 before clamping.
            float lindent = Math.Max(Cm(1.5), Math.Min((cw - lg - widest) / 2f, Cm(4d)));

            foreach (var p in Paragraphs(doc.Range(start, (int)res.Range.End)))
            {
                p.LeftIndent = (float)(lindent + lg);
                // Only the first paragraph hangs back by the label width, so all entries' text
                // lines up at lindent + lg.
                p.FirstLineIndent = (int)p.Range.Start == start ? -lg : 0f;
            }
            if (pack.IsParty) doc.Range(start, start + label.Length).Font.Italic = 1;
            return res;
        }
    }
}
