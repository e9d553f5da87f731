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
                var addressee = d.Addressees[0].EndsWith("...", StringComparison.Ordinal) ? d.Addressees[0] : d.Addressees[0].TrimEnd(';', ',', '.');
                if (!addressee.EndsWith("...", StringComparison.Ordinal)) addressee += ".";
                var r = InsertLines(doc, at, new List<Line> { Line.TextLine(label + " " + addressee, pack.BodyFontPt, false, false, AlignCenter, 12d) }, cw);
                // The text begins at start, so this range covers only the label.
                if (pack.IsParty) doc.Range(start, start + label.Length).Font.Italic = 1;
                return r;
            }
            // two or more addressees → label on the first line, the rest hang under it
            var lines = DocTemplates.FormatList(d.Addressees);
            var entries = lines.Select((t, i) => Line.TextLine(i == 0 ? label + " " + t : t, pack.BodyFontPt, false, false, AlignLeft, i == 0 ? 12 : 0))
                               .ToList();
            dynamic last = InsertLines(doc, at, entries, cw);
            float labelWidth = Measure(label + " ", pack.BodyFontPt, false);
            float widest = lines.Max(t => Measure(t, pack.BodyFontPt, false));
            // Indent is half the spare width, clamped to Cm(1.5)..Cm(4); cw 400, labelWidth 40, widest 200
            // gives 80 before clamping.
            float indent = Math.Max(Cm(1.5), Math.Min((cw - labelWidth - widest) / 2f, Cm(4d)));

            foreach (var p in Paragraphs(doc.Range(start, (int)last.Range.End)))
            {
                p.LeftIndent = (float)(indent + labelWidth);
                // Only the first paragraph hangs back by the label width, so all entries' text
                // lines up at indent + labelWidth.
                p.FirstLineIndent = (int)p.Range.Start == start ? -labelWidth : 0f;
            }
            if (pack.IsParty) doc.Range(start, start + label.Length).Font.Italic = 1;
            return last;
        }
    }
}
