using System;

namespace CalsaTro.Addin
{
    // Late-bound operations on the Word object model (no PIA needed).
    internal sealed partial class WordOps
    {
        // Đặt cấp đề mục cho các đoạn trong vùng chọn (1–9, hoặc 10 = Phần thân/bỏ khỏi mục lục).
        public int SetHeadingLevel(int level)
        {
            dynamic doc = Doc;
            dynamic sel = app.Selection.Range;
            // Khi chỉ đặt con trỏ (không bôi đen), lấy nguyên đoạn chứa con trỏ.
            int selStart = (int)sel.Start, selEnd = (int)sel.End;
            if (selStart == selEnd)
            {
                // An insertion point spans no text, so widen it to the whole paragraph at the
                // cursor.
                sel = sel.Paragraphs.First.Range;
            }
            return Batch(level == OutlineBody ? "Bỏ khỏi mục lục" : "Đặt đề mục cấp " + level, () =>
            {
                int count = 0;
                foreach (dynamic p in Paragraphs(sel))
                {
                    // Bỏ qua đoạn trống và đoạn nằm trong bảng.
                    if (CleanText(p.Range).Trim().Length == 0 || InTable(p.Range)) continue;
                    // Only paragraphs SetOutline reports as changed are counted; skipped
                    // paragraphs add nothing to the returned total.
                    if (SetOutline(p, level)) count++;
                }
                // Cập nhật tất cả mục lục để số trang phản ánh các đề mục hiện tại.
                {
                    int tocCount = (int)doc.TablesOfContents.Count;
                    // Word collections are 1-based, so the loop runs from 1 through Count
                    // inclusive.
                    for (int i = 1; i <= tocCount; i++)
                        Refresh(doc.TablesOfContents.Item(i));
                }
                return count;
            });
        }
    }
}
