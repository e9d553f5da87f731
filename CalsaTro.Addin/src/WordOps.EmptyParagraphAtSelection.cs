using System;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private object EmptyParagraphAtSelection(dynamic doc)
        {
            // Paragraph tại vị trí con trỏ
            var para = app.Selection.Paragraphs.Item(1);

            var rng = para.Range;

            // Đừng chèn trong bảng (để không phá layout)
            if (InTable(rng))
                throw new UserMessage("Hãy đặt con trỏ ra ngoài bảng rồi thử lại.");

            // A paragraph holding only whitespace counts as empty and is reused.
            var clean = CleanText(rng).Trim();

            // Nếu paragraph không trống thì chèn paragraph mới
            if (clean.Length > 0)
            {
                // Thêm một paragraph trống ngay sau paragraph hiện tại
                int insertPos = (int)rng.End;

                // Read End before this call, since the call extends rng over the new paragraph;
                // the old End is the new paragraph's start.
                rng.InsertParagraphAfter();

                // Sau khi chèn, lấy paragraph vừa được tạo (nằm ngay sau para)
                para = doc.Range(insertPos, insertPos).Paragraphs.First;
            }

            // Reset định dạng paragraph
            para.Reset();

            // Reset font
            para.Range.Font.Reset();

            // Start equals end, so the returned range is empty.
            return doc.Range(
                (int)para.Range.Start,
                (int)para.Range.Start
            );
        }
    }
}
