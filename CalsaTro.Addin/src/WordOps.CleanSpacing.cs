using System; using System.Globalization; using System.Text.RegularExpressions;
using CalsaTro.Core;
namespace CalsaTro.Addin
{
    /// <summary>
    /// Các thao tác trên tài liệu Word thông qua COM.
    /// </summary>
    internal sealed partial class WordOps
    {
        /// <summary>Dọn khoảng trắng dư toàn tài liệu (không nhảy trang). Trả về số chỗ đã sửa.</summary>
        public int CleanSpacing() => Batch("Dọn khoảng trắng", () =>
        {
            int n = 0;
            // Table paragraphs and paragraphs the checker finds clean are skipped, so only flagged
            // paragraphs are edited and counted.
            foreach (dynamic p in Paragraphs(Doc.Content))
            { dynamic r = p.Range; if (InTable(r) || !SpellChecker.HasSpacingIssues(CleanText(r))) continue; n += FixSpacing(r); }
            return n;
        });
    }
}
