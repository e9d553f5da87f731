/*
 * Cleans and compacts each Word table passed in, all inside one Batch call. In every cell it
 * removes trailing empty paragraphs and leading spaces or tabs, then resets paragraph spacing,
 * indents and line spacing. After that it applies row, padding, alignment and autofit settings to
 * the whole table.
 */
namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        public int TablesFitContent(System.Collections.Generic.List<object> tables)
        {
            dynamic doc = this.Doc;
            return Batch("Bảng khít nội dung", () =>
            {
                foreach (dynamic tab in tables)
                {
                    dynamic cells = tab.Range.Cells;
                    int cellCount = (int)cells.Count;
                    // Word collections are 1-based, so c runs from 1 to the count, which is read
                    // once before any edits.
                    for (int c = 1; c <= cellCount; c++)
                    {
                        dynamic cell = cells.Item(c);
                        int guard = 0;
                        // Deleting the character just before an empty last paragraph merges it
                        // into the previous one. The loop stops when the last paragraph has text,
                        // and guard caps it at 20 deletions per cell.
                        while (guard < 20 && (int)cell.Range.Paragraphs.Count > 1)
                        {
                            dynamic last = cell.Range.Paragraphs.Last;
                            if (CleanText(last.Range).Trim().Length > 0) break;
                            int start = (int)last.Range.Start;
                            doc.Range(start - 1, start).Delete();
                            guard++;
                        }
                        foreach (dynamic p in Paragraphs(cell.Range)) {
                            string t = (string)p.Range.Text ?? "";
                            int i = 0;
                            while (i < t.Length && (t[i] == ' ' || t[i] == '\t')) i++;
                            if (i > 0) {
                                int s = (int)p.Range.Start;
                                doc.Range(s, s + i).Delete();
                            }
                            p.SpaceBefore = 1;
                            p.SpaceAfter = 1;
                            p.FirstLineIndent = 0;
                            p.LeftIndent = 0;
                            p.RightIndent = 0;
                            p.LineSpacingRule = LineSpaceSingle;
                        }
                    }
                    // Each setting has its own try, so one failing setting does not skip the rest.
                    try { tab.Rows.HeightRule = RowHeightAuto; } catch { }
                    try { tab.TopPadding = 1; tab.BottomPadding = 1; tab.LeftPadding = 4; tab.RightPadding = 4; } catch { }
                    try { tab.Range.Cells.VerticalAlignment = 1; } catch { }
                    try { tab.Rows.WrapAroundText = 0; tab.Rows.LeftIndent = 0; } catch { }
                    // Columns are first sized to their content, then the table is fitted to the
                    // window width.
                    try { tab.AllowAutoFit = true; tab.AutoFitBehavior(AutoFitContent); tab.AutoFitBehavior(AutoFitWindow); } catch { }
                    try { tab.Rows.Alignment = 1; } catch { }
                }
                // Returns the number of tables given, even if some settings failed.
                return tables.Count;
            });
        }
    }
}
