namespace CalsaTro.Addin {
    internal sealed partial class WordOps {
        // Chuẩn hóa bảng Word có khung: vừa khổ trang, căn giữa, không tách hàng
        // sang trang sau, đặt lề ô, chuẩn hóa đoạn trong ô; hàng đầu in đậm,
        // căn giữa và lặp lại làm tiêu đề ở mỗi trang.
        public int FormatTables() {
            dynamic doc = Doc;
            return Batch("Chuẩn hóa bảng", () => {
                int n = 0;
                // The count is read once, and Word collections are 1-based, so i runs from 1 to
                // count inclusive.
                int count = (int)doc.Tables.Count;
                for (int i = 1; i <= count; i++) {
                    var t = doc.Tables.Item(i);
                    if (!HasGrid(t)) continue;          // bỏ qua bảng không có khung
                    n++;
                    // 1) bảng vừa chiều rộng trang (wdAutoFitWindow)
                    try { t.AutoFitBehavior(AutoFitWindow); } catch { }
                    // 2) căn giữa bảng (wdAlignRowCenter)
                    try { t.Rows.Alignment = 1; } catch { }
                    // 3) không cho hàng tách sang trang khác
                    try { t.Rows.AllowBreakAcrossPages = 0; } catch { }
                    // 4) lề ô: trên/dưới 1, trái/phải 4
                    try { t.TopPadding = 1; t.BottomPadding = 1; t.LeftPadding = 4; t.RightPadding = 4; } catch { }
                    // 5) thụt lề về 0, giãn đoạn 2pt, dòng đơn, phông chung
                    var pf = t.Range.ParagraphFormat;
                    // These paragraph and font settings run outside any try, so a failure here is
                    // not swallowed and leaves the loop.
                    pf.FirstLineIndent = 0;
                    pf.LeftIndent = 0;
                    pf.RightIndent = 0;
                    pf.SpaceBefore = 2; pf.SpaceAfter = 2;
                    pf.LineSpacingRule = LineSpaceSingle;
                    t.Range.Font.Name = pack.FontName;
                    // 6) ô căn giữa theo chiều dọc (wdCellAlignVerticalCenter)
                    try { t.Range.Cells.VerticalAlignment = 1; } catch { }
                    // 7) hàng đầu: lặp lại làm tiêu đề, in đậm, căn giữa
                    try {
                        // The heading settings share one try, so if one of them fails, the ones
                        // after it are skipped.
                        var head = t.Rows.Item(1);
                        head.HeadingFormat = -1;     // True
                        head.Range.Font.Bold = 1;
                        head.Range.ParagraphFormat.Alignment = AlignCenter;
                    } catch { }
                }
                // Counts every bordered table, even where some steps failed silently.
                return n;
            });
        }
    }
}
