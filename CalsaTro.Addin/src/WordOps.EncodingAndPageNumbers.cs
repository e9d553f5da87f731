using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Chuyển đoạn đang chọn từ bảng mã cũ (VNI hoặc TCVN3) sang Unicode. Trả về số cặp ký tự đã thay.
        /// </summary>
        public int ConvertSelectionEncoding(bool vni)
        {
            dynamic doc = Doc;
            dynamic sel = app.Selection;
            int start = (int)sel.Start, end = (int)sel.End;
            if (start == end)
                throw new UserMessage("Hãy bôi đen đoạn chữ đang hiện sai dấu (ví dụ " + (vni ? "\"Coäng hoøa xaõ hoäi\"" : "\"Céng hoµ x· héi\"") + ") rồi bấm lại.");

            dynamic selected = doc.Range(start, end);
            string text = (string)selected.Text ?? "";
            // Only pairs whose key occurs in the text are kept, so earlier keys are always
            // replaced before later ones.
            var pairs = (vni ? Vni.Replacements : Tcvn3.Pairs.Select(kv => new System.Collections.Generic.KeyValuePair<string, string>(kv.Key.ToString(), kv.Value.ToString())))
                .Where(kv => text.Contains(kv.Key)).ToList();
            // Nothing matched, so no undo batch is opened.
            if (pairs.Count == 0) return 0;
            return Batch(vni ? "Chuyển chữ VNI sang Unicode" : "Chuyển chữ TCVN3 sang Unicode", () =>
            {
                // Hai bước qua vùng đệm giữ chỗ, để không giẫm chồng lên nhau
                // (ví dụ "Ão" biến thành "Ảo").
                for (int i = 0; i < pairs.Count; i++)
                    FindReplace(selected, pairs[i].Key, ((char)(0xE000 + i)).ToString(), matchCase: true);
                // Each placeholder is a private-use character, U+E000 plus the pair index (pair 2
                // becomes U+E002), so no replacement key can match a placeholder or a value.
                for (int i = 0; i < pairs.Count; i++)
                    FindReplace(selected, ((char)(0xE000 + i)).ToString(), pairs[i].Value, matchCase: true);
                return pairs.Count;
            });
        }

        /// <summary>Số trang đang chứa con trỏ.</summary>
        public int CursorPage
        {
            get
            {
                dynamic probe = app.Selection.Range.Duplicate;
                // Collapsing to the start of a duplicate reports the page where the selection
                // begins and leaves the selection itself unchanged.
                probe.Collapse(CollapseStart);
                return (int)probe.Information(ActiveEndPageNumber);
            }
        }

        /// <summary>Đánh số trang bắt đầu từ trang hiện tại.</summary>
        public string PageNumbersFromCursor(bool keepRealNumber)
        {
            dynamic doc = Doc;
            int page = CursorPage;
            var saved = settings.PageNumbering ?? new PageNumberOptions();
            // On page 1 the whole document is numbered. Otherwise numbering starts at the cursor
            // page; with keepRealNumber, page 4 shows 4, not 1.
            var opts = page > 1
                ? new PageNumberOptions
                {
                    Mode = PageNumberMode.From,
                    StartPage = page,
                    StartNumber = keepRealNumber ? page : 1,
                    Position = saved.Position,
                    Style = saved.Style,
                }
                : new PageNumberOptions
                {
                    Mode = PageNumberMode.All,
                    ShowFirstPage = true,
                    Position = saved.Position,
                    Style = saved.Style,
                };
            return Batch("Đánh số trang", () => ApplyPageNumbers(doc, opts));
        }

        /// <summary>Đánh số trang cho văn bản theo thiết lập mặc định.</summary>
        public string PageNumbersStandard()
        {
            dynamic doc = Doc;
            return Batch("Đánh số trang", () => ApplyPageNumbers(doc, new PageNumberOptions()));
        }
    }
}
