/*
 * Inserts a place-and-date line at the Word selection and maps page-number styles to Word
 * numbering codes; the insertion runs as one named Batch using pack's font settings.
 */
using System;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        public void InsertPlaceDate(AgencyProfile ag)
        {
            // A blank Location becomes "...", so " Huế " gives "Huế, " followed by the date text.
            var text = (string.IsNullOrWhiteSpace(ag.Location) ? "..." : ag.Location.Trim()) + ", " + DocTemplates.DateText(DateTime.Now);
            Batch("Chèn địa danh, ngày tháng", delegate
            {
                dynamic r = app.Selection.Range;
                r.Text = text;
                r.Font.Name = pack.FontName;
                r.Font.Size = (float)pack.DatePt;
                // Collapsing to the end leaves the cursor after the inserted text.
                r.Font.Italic = 1; r.Font.Bold = 0; r.Collapse(CollapseEnd); r.Select();
                return 0;
            });
        }

        public string ApplyPageNumbers(object doc) { return ApplyPageNumbers((dynamic)doc, settings.PageNumbering ?? new PageNumberOptions()); }

        private static int WordNumberStyle(int style)
        {
            // Any style other than the two Roman ones falls back to 0.
            switch (style) { case PageNumberOptions.LowerRoman: return 2; case PageNumberOptions.UpperRoman: return 1; default: return 0; } // ArabicNumerals=0, UppercaseRoman=1, LowercaseRoman=2
        }
    }
}
