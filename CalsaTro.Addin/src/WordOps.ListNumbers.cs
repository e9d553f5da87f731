using System.Collections.Generic;
using System.Linq;

namespace CalsaTro.Addin
{
    // ---------------------------------------------------------------
    //  Helper làm việc với đối tượng COM (dynamic)
    // ---------------------------------------------------------------
    sealed partial class WordOps
    {
        /// <summary>
        /// Đánh số tự động (list numbers) trong vùng đang chọn thành văn bản thường.
        /// Dùng đúng hàm của Word.
        /// </summary>
        public void ConvertListNumbersToText()
        {
            dynamic d = Doc;
            dynamic sel = app.Selection;
            Batch("Đánh số tự động thành chữ", () =>
            {
                if ((int)sel.Start == (int)sel.End) // chưa bôi đen thì áp dụng cho toàn tài liệu
                    d.ConvertNumbersToText();
                else
                    sel.Range.ListFormat.ConvertNumbersToText();
                return 0;
            });
        }

        // Các đoạn (paragraph) mà vùng chọn phủ qua
        List<dynamic> SelectionParagraphs()
        {
            var d = Doc;
            dynamic sel = app.Selection;
            var start = (int)sel.Start;
            var end = (int)sel.End;
            if (start == end)
            {
                var all = new List<dynamic>();
                // Word collections are 1-based, so Item(1) is the paragraph holding the insertion
                // point.
                all.Add(sel.Paragraphs.Item(1));
                return all;
            }
            // The call has a dynamic argument, so its result is dynamic, and extension methods
            // such as ToList cannot bind on dynamic; the cast is required.
            return ((IEnumerable<dynamic>)Paragraphs(d.Range(start, end))).ToList();
        }
    }
}
