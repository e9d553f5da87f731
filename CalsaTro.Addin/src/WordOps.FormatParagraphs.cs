/*
 * Sets the Normal style's font from pack, then walks a range's paragraphs, fixing fonts everywhere
 * and body formatting only outside tables, counting results in FormatStats.
 */
using System;

using System.Collections.Generic;







using System.Windows.Forms;

using CalsaTro.Core;

namespace CalsaTro.Addin

{
    internal sealed partial class WordOps

    {
        private void SetNormalStyle(dynamic doc)

        {

            // Any exception is swallowed, so a missing style or rejected value leaves it partly or
            // wholly unchanged.
            try

            {

                dynamic normal = doc.Styles.Item(StyleNormal);

                normal.Font.Name = pack.FontName;



                normal.Font.Size = (float)pack.BodyFontPt;

            }

            catch { }

        }
        private FormatStats FormatParagraphs(dynamic range)

        {

            var stats = new FormatStats();

            foreach (dynamic para in Paragraphs(range))

            {

                dynamic r = para.Range;

                stats.Paragraphs++;



                FixFont(r, stats);

                // Table paragraphs get only the font fix.
                if (!InTable(r))

                {

                    FormatBody(para, r, stats);

                }

                // Reports after paragraphs 30, 60, 90 and so on.
                if (stats.Paragraphs % 30 == 0) Progress($"đã xử lý {stats.Paragraphs} đoạn");

            }

            return stats;

        }

    }

}
