using System.Collections.Generic;
using System.Management;
using Microsoft.Office.Interop.Word;

namespace CalsaTro.Addin
{
    // ===== Đánh số trang + bỏ đánh số trang =====
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Style 2 gives upper-case Roman, 1 gives lower-case Roman, and any other value falls back
        /// to Arabic.
        /// </summary>
        private static string StyleName(int style) =>
            style == 2 ? "I, II, III" : style == 1 ? "i, ii, iii" : "1, 2, 3";

        // ===== Bỏ đánh số trang =====
        public string RemovePageNumbers()
        {
            dynamic doc = Doc;
            return Batch("Bỏ đánh số trang", () =>
            {
                int n = ClearPageFields(doc);
                // A count of zero means no page-number fields were found.
                return n != 0 ? "Đã bỏ số trang (" + n + " chỗ)." : "Văn bản chưa có số trang.";
            });
        }

        // ===== Liên kết / ngắt liên kết tiêu đề-chân trang giữa các phần =====
        // true khi tiêu đề (position = 0) hoặc chân trang (position khác 0)
        // chính của phần này đang liên kết với phần trước; lỗi thì trả false.
        private static bool Linked(object sec, int position)
        {
            try
            {
                // Only the primary header or footer is read; first-page and even-page links do not
                // affect the result.
                dynamic hf = position != 0 ? ((dynamic)sec).Footers.Item((int)WdHeaderFooterIndex.wdHeaderFooterPrimary) : ((dynamic)sec).Headers.Item((int)WdHeaderFooterIndex.wdHeaderFooterPrimary);
                return (bool)hf.LinkToPrevious;
            }
            catch
            {
                return false;
            }
        }

        private static void Unlink(object sec)
        {
            // Tắt liên kết cả 3 vùng (chính/trang đầu/trang chẵn) của tiêu đề
            // và chân trang; vùng nào gán bị lỗi thì bỏ qua.
            foreach (int hft in new[] {
                (int)WdHeaderFooterIndex.wdHeaderFooterPrimary,
                (int)WdHeaderFooterIndex.wdHeaderFooterFirstPage,
                (int)WdHeaderFooterIndex.wdHeaderFooterEvenPages })
            {
                // Header and footer sit in separate try blocks so a failed header assignment still
                // unlinks the footer.
                try { ((dynamic)sec).Headers.Item(hft).LinkToPrevious = false; }
                catch { }
                try { ((dynamic)sec).Footers.Item(hft).LinkToPrevious = false; }
                catch { }
            }
        }

        /// <summary>
        /// Yields six objects lazily, header before footer for each type. Item errors are not
        /// caught and surface while the caller enumerates.
        /// </summary>
        private static IEnumerable<object> HeadersFooters(object sec)
        {
            foreach (int hft in new[] {
                (int)WdHeaderFooterIndex.wdHeaderFooterPrimary,
                (int)WdHeaderFooterIndex.wdHeaderFooterFirstPage,
                (int)WdHeaderFooterIndex.wdHeaderFooterEvenPages })
            {
                yield return ((dynamic)sec).Headers.Item(hft);
                yield return ((dynamic)sec).Footers.Item(hft);
            }
        }
    }
}
