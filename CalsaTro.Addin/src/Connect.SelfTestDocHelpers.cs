using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // Gọi đánh số trang qua dynamic: tài liệu Word chỉ là object COM.
        private static object ApplyPageNumbersDynamic(WordOps ops, dynamic doc, PageNumberOptions options)
        {
            return ops.ApplyPageNumbers(doc, options);
        }

        // Ghi nội dung vào tài liệu rồi định dạng từng đoạn:
        // dòng không phải câu (không kết thúc bằng "." hoặc ";") được in đậm,
        // dòng "Chương ..." hoặc dòng viết hoa toàn bộ được căn giữa.
        private static void WriteBodyDocument(dynamic doc, List<string> text, string body)
        {
            // Word uses "\r" as the paragraph mark, so each list entry becomes one paragraph.
            doc.Content.Text = string.Join("\r", text);
            doc.Content.Font.Name = "Times New Roman";
            doc.Content.Font.Size = 14;
            // Word collections start at 1.
            for (int i = 1; i <= (int)doc.Paragraphs.Count; i++)
            {
                dynamic paragraph = doc.Paragraphs.Item(i);
                // Range.Text ends with the paragraph mark, so trimming is needed before the
                // EndsWith checks.
                string line = ((string)paragraph.Range.Text).Trim();
                if (line != body && !line.EndsWith(".") && !line.EndsWith(";"))
                {
                    paragraph.Range.Font.Bold = 1;
                }
                // && binds tighter than ||, so "Chương" lines are always centred. Empty lines and
                // lines without letters also equal their uppercase form and get centred.
                if (line.StartsWith("Chương") || line == line.ToUpperInvariant() && !line.Contains("."))
                {
                    paragraph.Alignment = WordOps.AlignCenter;
                }
            }
        }
    }
}
