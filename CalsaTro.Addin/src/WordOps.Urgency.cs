using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>Độ khẩn — chèn 1 dòng CĂN GIỮA + ĐẬM (boxed=false: chèn, =true: chèn + viền hộp quanh dòng)</summary>
        public void InsertUrgency(string label)
        {
            // A leading "~" means no box, and all leading "~" are then stripped. A null label
            // throws here.
            bool boxed = !label.StartsWith("~");
            label = label.TrimStart('~');
            dynamic d = Doc;
            Batch("Chèn " + label, delegate
            {
                // Trong bảng: thêm đoạn mới ở cuối ô đầu tiên của vùng chọn, đo theo bề rộng ô.
                dynamic r;
                float width;
                if (InTable(app.Selection.Range))
                {
                    dynamic cell = app.Selection.Cells.Item(1);
                    width = (float)cell.Width;
                    cell.Range.InsertParagraphAfter();
                    // Reads the cell again after the insert, so that Last is the new empty
                    // paragraph and the range collapses at its start.
                    dynamic last = app.Selection.Cells.Item(1).Range.Paragraphs.Last;
                    r = d.Range((int)last.Range.Start, (int)last.Range.Start);
                }
                else
                {
                    r = EmptyParagraphAtSelection(d);
                    width = ContentWidth(d);
                }
                var L = Line.T(label, pack.NumberPt, true, false, 1, 6);
                dynamic p = InsertLines(d, r,
                    new List<Line> { L },
                    width);
                if (!boxed) { return 0; }
                float tw = Measure(label, L.Size, true) + 16;
                // Centres the box by indenting both sides. For example, width 400 and tw 100 give
                // 150 each. It clamps to 0 when the text is wider.
                float white = Math.Max(0, (width - tw) / 2);
                p.LeftIndent = white; p.RightIndent = white;
                // Sets all four paragraph sides: top, left, bottom and right.
                foreach (int side in new[] { -1, -2, -3, -4 })
                {
                    dynamic border = p.Borders.Item(side);
                    border.LineStyle = 1; border.LineWidth = 4;
                }
                return 0;
            });
        }
    }
}
