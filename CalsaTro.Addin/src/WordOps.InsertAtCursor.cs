using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Toàn bộ thao tác trên tài liệu: định dạng thể thức NĐ 30/2020 + chèn phần đầu / tên loại văn bản / chữ ký / biểu trưng.
    /// Dùng late binding (dynamic) — không add reference Microsoft.Office.Interop.Word.
    /// </summary>
    internal sealed partial class WordOps
    {
        // ───────── Chèn khối PHẦN ĐẦU (quốc hiệu / tiêu ngữ / đơn vị / số KH / địa điểm ngày tháng) ─────────
        public void InsertHeaderAtStart(DocType type, AgencyProfile ag, string summary)
        {
            dynamic doc = Doc;
            Batch("Chèn phần đầu", () =>
            {
                InsertHeader(doc, type, ag, summary);
                return 0;
            });
        }

        // ───────── Chèn TÊN LOẠI VĂN BẢN ở con trỏ ─────────
        public void InsertTitleAtCursor(DocType type, string summary, string recipient)
        {
            dynamic doc = Doc;
            Batch("Chèn tên loại", () =>
            {
                InsertTitle(doc, EmptyParagraphAtSelection(doc), type, summary, recipient);
                return 0;
            });
        }

        // ───────── Chèn CHỮ KÝ ở con trỏ ─────────
        public void InsertSignatureAtCursor(SignerProfile signer)
        {
            dynamic doc = Doc;
            Batch("Chèn chữ ký", () =>
            {
                InsertSignature(doc, EmptyParagraphAtSelection(doc), signer);
                return 0;
            });
        }

        private dynamic AppendEmptyParagraph(dynamic doc, dynamic after)
        {
            // The end is read before inserting, because the new paragraph begins at this old end
            // offset, which the insertion does not move.
            int afterEnd = (int)after.Range.End;
            after.Range.InsertParagraphAfter();
            // A collapsed range at the old end falls inside the new paragraph, so First picks that
            // paragraph and not the one after.
            dynamic p = doc.Range(afterEnd, afterEnd).Paragraphs.First;
            // The new paragraph inherits the formatting of the previous one; both resets clear it.
            p.Reset();
            p.Range.Font.Reset();
            // Collapsed to the paragraph start, so callers insert text without replacing the
            // paragraph mark.
            return doc.Range((int)p.Range.Start, (int)p.Range.Start);
        }
    }
}
