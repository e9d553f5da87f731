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
                dynamic r = d.Range(n + 1, n + 1); r.InsertBreak(SectionBreakNextPage);
                // Only this middle section gets the landscape setup; pages before and after keep
                // their own.
                dynamic s = d.Range(n + 1, n + 1).Sections.Item(1).PageSetup;
                s.Orientation = 1;            // WdOrientation: 1 = LandscapePrinting
                // Width is larger than height to match landscape A4.
                s.PageWidth = Mm(297);
                s.PageHeight = Mm(210);
                s.TopMargin = Mm(pack.MarginTopMm);
                s.BottomMargin = Mm(pack.MarginBottomMm);
                s.LeftMargin = Mm(pack.MarginLeftMm);
                s.RightMargin = Mm(pack.MarginRightMm);
                d.Range(n + 1, n + 1).Select();
                return 0;
            });
        }
    }
}
