/*
 * Clears the settings that push each given Word table onto a new page: wrapping off, rows allowed
 * to split, keep and page-break flags off, and a manual page break in the paragraph just before
 * the table deleted unless it is a section break. All edits run inside one Batch call.
 */
using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // =======================================================
        //  SUA TRANG
        // =======================================================

        /// <summary>Bo wrap & cho phep ngat dong bang, bo ngat trang thua ngay truoc bang.</summary>
        public int FixTablePageJump(List<dynamic> tables)
        {
            dynamic doc = Doc;
            return Batch("Sửa bảng tràn trang", () => {
                foreach (var t in tables)
                {
                    // Each row setting has its own try so a table that rejects one still gets the
                    // rest; in Word, -1 means true and 0 means false.
                    try { t.Rows.WrapAroundText = 0; } catch { }
                    try { t.Rows.AllowBreakAcrossPages = -1; } catch { }

                    dynamic format = t.Range.ParagraphFormat;
                    format.KeepWithNext = 0;
                    format.KeepTogether = 0;
                    format.PageBreakBefore = 0;

                    int st = (int)t.Range.Start;
                    // A table starting at offset 0 has no paragraph before it.
                    if (st != 0)
                    {
                        dynamic pr = doc.Range(st - 1, st - 1).Paragraphs.Item(1);
                        if (!InTable(pr.Range))
                        {
                            pr.KeepWithNext = 0; pr.PageBreakBefore = 0;
                            // Character 12 is Word's page or section break; null text becomes
                            // empty, giving -1. Example: paragraph start 100, break at index 3,
                            // deletes the range 103 to 104.
                            int breakAt = ((string)pr.Range.Text ?? "").IndexOf((char)12);
                            if (breakAt >= 0 && !IsSectionBreak(doc, (int)pr.Range.Start + breakAt))
                            { doc.Range((int)pr.Range.Start + breakAt, (int)pr.Range.Start + breakAt + 1).Delete(); }
                        }
                    }
                }
                // This counts the tables passed in, not the breaks deleted.
                return tables.Count;
            });
        }
    }
}
