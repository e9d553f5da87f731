/*
 * Removes horizontal rules in and just after the selected paragraphs of the Word document and
 * returns how many it removed. The span runs from the first selected paragraph's start to the end
 * of the paragraph after the selection, or the last selected paragraph's end if none follows.
 * Inside one Batch call, rule paragraphs are deleted or flattened, other paragraphs lose their
 * bottom border, and line shapes anchored in the span are deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        public int RemoveRules()
        {
            dynamic doc = Doc;
            dynamic sel = app.Selection;
            int start = (int)sel.Paragraphs.Item(1).Range.Start;
            int end = (int)sel.Paragraphs.Last.Range.End;
            // Taking in the following paragraph lets a rule sitting just below the selection be
            // removed too.
            dynamic next = sel.Paragraphs.Last.Next();
            if (next != null)
            {
                end = (int)next.Range.End;
            }
            return Batch("Xóa đường kẻ", delegate
            {
                int removed = 0;
                // The range follows the deletions below, so its end still marks the selection's
                // end when shapes are checked.
                dynamic span = doc.Range(start, end);
                IEnumerable<object> paragraphs = Paragraphs(span);
                List<object> items = Enumerable.ToList(paragraphs);
                // Walking backward means each deletion only touches paragraphs already handled.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    dynamic para = items[i];
                    if (IsRuleParagraph(para))
                    {
                        // The neighbour and spacing are read first, because the paragraph may be
                        // gone after the delete.
                        dynamic previous = para.Previous();
                        float spaceAfter = (float)para.SpaceAfter;
                        // A cell's last paragraph is not deleted; it keeps no border, no spacing
                        // and an exact 1-pt line.
                        if (LastInCell(para.Range))
                        {
                            para.Borders.Enable = 0;
                            para.Range.Font.Size = 1;
                            para.SpaceBefore = 0;
                            para.SpaceAfter = 0;
                            para.LineSpacingRule = LineSpaceExactly;
                            para.LineSpacing = 1f;
                        }
                        else
                        {
                            para.Range.Delete();
                        }
                        // Khoảng cách sau đoạn nên được giữ nguyên để tránh thay
                        // đổi toàn bộ độ dày giữa các dòng/đoạn chỉ vì xóa đường kẻ.
                        if (previous != null)
                        {
                            previous.SpaceAfter = spaceAfter;
                            previous.KeepWithNext = 0;
                        }
                        // Skipping the border check keeps a rule paragraph from being counted
                        // twice.
                        removed++;
                        continue;
                    }
                    if ((int)para.Borders.Item(BorderBottom).LineStyle != 0)
                    {
                        para.Borders.Item(BorderBottom).LineStyle = 0;
                        removed++;
                    }
                }
                // Shapes are indexed from 1 and walked downward, so a deletion never shifts an
                // index still to be visited.
                for (int si = (int)doc.Shapes.Count; si >= 1; si--)
                {
                    dynamic shape = doc.Shapes.Item(si);
                    // A shape whose type or anchor cannot be read is skipped without stopping the
                    // loop.
                    try
                    {
                        if ((int)shape.Type != ShapeLine)
                        {
                            continue;
                        }
                        int anchor = (int)shape.Anchor.Start;
                        if (anchor >= start && anchor <= (int)span.End)
                        {
                            shape.Delete();
                            removed++;
                        }
                    }
                    catch
                    {
                    }
                }
                // The count adds rule paragraphs, cleared bottom borders and deleted line shapes,
                // so two rules plus one line shape give 3.
                return removed;
            });
        }
    }
}
