using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Late-bound thao tác trên COM object Word.Application (dùng dynamic).
    /// </summary>
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Chèn trang NGANG: section break (next page) → khối mới, rồi break thứ hai
        /// ĐẦU khối đó, đổi orientation về Ngang (ở đúng trang trống ấy, nên không
        /// sinh trang trống thừa). Dùng khi trang đang là dọc mà gặp hình ngang.
        /// </summary>
        public void InsertLandscapeSection()
        {
            dynamic d = Doc;
            Batch("Chèn trang ngang", () =>
            {
                int n = (int)app.Selection.Start;
                d.Range(n, n).InsertBreak(SectionBreakNextPage);
                // The first break takes position n, so n + 1 is the start of the new section;
                // breaking there leaves an empty section between two breaks.
                d.Range(n + 1, n + 1).InsertBreak(SectionBreakNextPage);
                // Only this middle section gets the landscape setup; pages before and after keep
                // their own.
                dynamic ps = d.Range(n + 1, n + 1).Sections.Item(1).PageSetup;
                ps.Orientation = 1;            // WdOrientation: 1 = LandscapePrinting
                // Width is larger than height to match landscape A4.
                ps.PageWidth = Mm(297);
                ps.PageHeight = Mm(210);
                ps.TopMargin = Mm(pack.MarginTopMm);
                ps.BottomMargin = Mm(pack.MarginBottomMm);
                ps.LeftMargin = Mm(pack.MarginLeftMm);
                ps.RightMargin = Mm(pack.MarginRightMm);
                d.Range(n + 1, n + 1).Select();
                return 0;
            });
        }
    }
}
