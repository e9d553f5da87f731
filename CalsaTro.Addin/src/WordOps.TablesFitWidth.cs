/*
 * Applies table layout changes to Word tables through late-bound calls, each run inside Batch
 * under a label. TablesFitWidth loops over the given tables, and RepeatHeaderRows marks rows at
 * the top of the table holding the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>Resets the row indent, sets the preferred width to 100% of the text width,
        /// auto-fits to the window and centres the rows. Returns the number of tables given.</summary>
        public int TablesFitWidth(List<object> tables) => Batch("Bảng vừa lề trang", () =>
        {
            foreach (dynamic t in tables)
            {
                // Each setting has its own try, so a failure on one property or table does not
                // stop the later steps or tables.
                try { t.Rows.LeftIndent = 0; }
                catch { }
                try
                {
                    t.PreferredWidthType = 2;
                    t.PreferredWidth = 100;
                }
                catch { }
                try { t.AutoFitBehavior(AutoFitWindow); } catch { }
                try
                {
                    t.Rows.Alignment = 1;
                }
                catch { }
            }
            // The count is of tables given, not tables changed.
            return tables.Count;
        });

        public int RepeatHeaderRows()
        {
            if (!CursorInTable) throw new UserMessage("Hãy đặt con trỏ (hoặc bôi đen) ở hàng tiêu đề của bảng rồi bấm lại.");
            dynamic origin = app.Selection.Tables.Item(1);
            // Math.Max keeps at least row 1 marked if the end row comes back as 0. A selection
            // ending in row 3 marks rows 1 to 3.
            int last   = Math.Max(1, (int)app.Selection.Information(EndOfRangeRowNumber));
            return Batch("Lặp hàng tiêu đề", () =>
            {
                int marked = 0;
                for (int r = 1; r <= last; r++)
                {
                    try
                    {
                        dynamic row = origin.Rows.Item(r);
                        row.HeadingFormat = -1;
                        row.AllowBreakAcrossPages = 0;
                        marked++;
                    }
                    catch { }
                }
                // Counts only rows where both settings succeeded.
                return marked;
            });
        }
    }
}
