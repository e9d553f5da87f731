/*
 * Standardizes the active Word document through late-bound calls: page setup, base style and
 * paragraph formatting, then role detection and role application, and optionally page numbers.
 * Each formatting entry point runs its work inside a labelled Batch.
 */
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Mọi thao tác trên tài liệu Word (Word.Application của MSO add-in).
    /// Dùng dynamic để không phải tham chiếu interop.
    /// </summary>
    internal sealed partial class WordOps
    {
        public FormatStats AutoStandardize(out int rolesApplied)
        {
            var doc = Doc;
            int applied = 0;
            // The role count goes through a local because a lambda cannot assign an out parameter.
            var result = Batch("Chuẩn hóa tự động", () =>
            {
                ApplyPageSetup(doc);
                SetNormalStyle(doc);
                var stats = FormatParagraphs(doc.Content);
                // Detection runs after formatting, so it reads the already standardized
                // paragraphs.
                var map = RoleDetector.Detect(CollectParagraphs(true));
                applied = ApplyRolesCore(doc, map);
                // Đánh số trang tự động vào cuối (tùy chọn trong Cài đặt).
                if (settings.PageNumbersOnStandardize)
                {
                    // Statistic 2 is Word's page count, so a one-page document gets no page
                    // numbers.
                    if ((int)doc.ComputeStatistics(2) > 1) stats.PageNumbers = ApplyPageNumbers(doc);
                }
                return stats;
            });
            rolesApplied = applied;
            return result;
        }

        public int ApplyDetectedRoles()
        {
            var map = RoleDetector.Detect(CollectParagraphs(true));
            return ApplyRoles(map);
        }

        public FormatStats StandardizeBodyOnly()
        {
            var doc = Doc;
            return Batch("Chuẩn hóa phông và đoạn", () => FormatParagraphs(doc.Content));
        }

        public void Undo()
        {
            var doc = Doc;
            // Undo returns false when nothing is left to undo, and that becomes a user message.
            if (!(bool)doc.Undo(1)) throw new UserMessage("Không còn thao tác nào để hoàn tác.");
        }

        public int DeleteAllComments()
        {
            var doc = Doc;
            int n = (int)doc.Comments.Count;
            if (n > 0) doc.DeleteAllComments();
            // Returns the count taken before deletion; with none, Word is not asked to delete.
            return n;
        }
    }
}
