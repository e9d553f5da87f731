using WinForms = System.Windows.Forms;
using CalsaTro.Core;


namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private float ContentWidth(dynamic doc)
        {
            dynamic ps = doc.Sections.Item(1).PageSetup;
            // Only the first section's setup counts. For example, 612 − 72 − 72 = 468 points.
            float pw = (float)ps.PageWidth, l = (float)ps.LeftMargin, r = (float)ps.RightMargin;
            return pw - l - r;
        }

        private int FindReplace(dynamic range, string find, string with,
                                bool matchCase = false, bool wholeWord = false)
        {
            int n = 0;
            // Capped at 20 passes. Each pass replaces every match in the range, so n counts passes
            // that found something, not single replacements. A replacement that holds the search
            // text gets one pass, since a second would match inside it again.
            for (int k = 0; k < 20; k++)
            {
                // Find moves a range onto its match, so each pass searches a fresh copy of the
                // whole range.
                dynamic r = range.Duplicate;
                dynamic f = r.Find;
                f.ClearFormatting();
                f.Replacement.ClearFormatting();
                if (!f.Execute(FindText: find,
                               MatchCase: matchCase,
                               MatchWholeWord: wholeWord,
                               MatchWildcards: false,
                               MatchSoundsLike: false,
                               MatchAllWordForms: false,
                               Forward: true,
                               Wrap: FindStop,
                               Format: false,
                               ReplaceWith: with,
                               Replace: ReplaceAll))
                    break;
                n++;
                if (with.IndexOf(find, matchCase ? System.StringComparison.Ordinal : System.StringComparison.OrdinalIgnoreCase) >= 0) break;
            }
            return n;
        }


        // Measures the width of the text in Times New Roman at the given point size
        private static float Measure(string text, double size, bool bold)
        {
            using (var bmp = new System.Drawing.Bitmap(1, 1))
            using (var g = System.Drawing.Graphics.FromImage(bmp))
            using (var f = new System.Drawing.Font("Times New Roman",
                          (float)size, bold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular,
                          System.Drawing.GraphicsUnit.Point))
            {
                // Points match Word's units, and GenericTypographic leaves out GDI+ padding.
                g.PageUnit = System.Drawing.GraphicsUnit.Point;
                var sz = g.MeasureString(text ?? "", f, int.MaxValue,
                                         System.Drawing.StringFormat.GenericTypographic);
                return sz.Width;
            }
        }

    }

}
