using System;
using CalsaTro.Core;
using Core = CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>Đổi dấu toàn văn bản↔dấu mới. Trả về số mẫu thay thế.</summary>
        public int ConvertTone(bool toNew)
        {
            var doc = Doc;
            return Batch(toNew ? "Dấu kiểu mới" : "Dấu kiểu cũ", () =>
            {
                // The plan is built from one snapshot taken before any replacement, so earlier
                // replacements never feed later patterns.
                string text = (string)doc.Content.Text ?? "";
                var plan = ToneMarks.PlanReplacements(text, toNew);
                foreach (var kv in plan)
                {
                    FindReplace(doc.Content, kv.Key, kv.Value, matchCase: true, wholeWord: true);
                }
                // Counts the planned patterns, not the occurrences that Word actually replaced.
                return plan.Count;
            });
        }

        /// <summary>Chèn "(Bằng chữ: …)" sau vùng chọn. Không làm gì nếu vùng chọn không đếm được.</summary>
        public string InsertAmountForSelection(VndOptions options)
        {
            dynamic sel = app.Selection;
            string text = (string)sel.Text ?? "";
            int start = (int)sel.Start, end = (int)sel.End;
            // A caret with no selection or an unparsable amount returns null and inserts nothing.
            if (start == end || !VndReader.TryParse(text, out long amount)) return null;
            string spoken = VndReader.Read(amount, options);
            var rng = sel.Range;
            // Collapsing to the end keeps the selected figure and appends after it.
            rng.Collapse(CollapseEnd);
            rng.InsertAfter(" (Bằng chữ: " + spoken + ")");
            return spoken;
        }

        /// <summary>Chèn một đoạn văn bản thuần vào vị trí con trỏ, không giữ vùng bôi đen.</summary>
        public void InsertTextAtCursor(string text)
        {
            dynamic rng = app.Selection.Range;
            // Collapsing keeps any highlighted text and inserts at its end.
            rng.Collapse(CollapseEnd);
            rng.InsertAfter(text);
        }
    }
}
