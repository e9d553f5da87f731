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
            dynamic doc = Doc;
            Batch("Chèn " + label, delegate
            {
                // Trong bảng: thêm đoạn mới ở cuối ô đầu tiên của vùng chọn, đo theo bề rộng ô.
                dynamic at;
                float width;
                if (InTable(app.Selection.Range))
                {
                    dynamic cell = app.Selection.Cells.Item(1);
                    width = (float)cell.Width;
                    cell.Range.InsertParagraphAfter();
                    // Reads the cell again after the insert, so that Last is the new empty
                    // paragraph and the range collapses at its start.
                    dynamic last = app.Selection.Cells.Item(1).Range.Paragraphs.Last;
                    at = doc.Range((int)last.Range.Start, (int)last.Range.Start);
                }
                else
                {
                    at = EmptyParagraphAtSelection(doc);
                    width = ContentWidth(doc);
                }
                var line = Line.TextLine(label, pack.NumberPt, true, false, AlignCenter, 6);
                dynamic p = InsertLines(doc, at,
                    new List<Line> { line },
                    width);
                if (!boxed) { return 0; }
                float boxWidth = Measure(label, line.Size, true) + 16;
                // Centres the box by indenting both sides. For example, width 400 and boxWidth 100 give
                // 150 each. It clamps to 0 when the text is wider.
                float indent = Math.Max(0, (width - boxWidth) / 2);
                p.LeftIndent = indent; p.RightIndent = indent;
                // Sets all four paragraph sides: top, left, bottom and right.
                foreach (int side in new[] { BorderTop, BorderLeft, BorderBottom, BorderRight })
                {
                    dynamic border = p.Borders.Item(side);
                    border.LineStyle = LineStyleSingle; border.LineWidth = LineWidth050;
                }
                return 0;
            });
        }
    }
}
