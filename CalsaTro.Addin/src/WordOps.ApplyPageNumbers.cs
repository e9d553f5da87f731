/*
 * Numbers a Word document's pages through late-bound COM calls in one of three modes, and returns
 * a message describing the result. Old page fields are cleared first. Each mode then walks every
 * section, setting the number style and where numbering restarts, and calls PlaceNumber only for
 * selected sections. The two split modes first call EnsureSectionAtPage to get a section at the
 * cut page, then read the section count again.
 */
using System; using CalsaTro.Core; namespace CalsaTro.Addin { internal sealed partial class WordOps {

        public string ApplyPageNumbers(dynamic doc, PageNumberOptions o)
        {
            // Word statistic 2 is the page count; a document under two pages always takes the
            // plain mode.
            int pageCount = (int)doc.ComputeStatistics(2);
            string posName = o.Position == PageNumberOptions.TopCenter ? "giữa phía trên" : o.Position == PageNumberOptions.BottomCenter ? "giữa phía dưới" : "góc phải phía dưới";
            ClearPageFields(doc);
            int sectionCount = (int)doc.Sections.Count;

            if (o.Mode == PageNumberOptions.FromStart || pageCount < 2)
            {
                for (int i = 1; i <= sectionCount; i++)
                {
                    dynamic sec = doc.Sections.Item(i);
                    // -1 is Word's true, so only section 1 gets a separate first-page header, and
                    // only when ShowFirstPage is off.
                    sec.PageSetup.DifferentFirstPageHeaderFooter = (i == 1 && !o.ShowFirstPage) ? -1 : 0;
                    dynamic header = sec.Headers.Item(HfPrimary);
                    dynamic numbers = header.PageNumbers;
                    numbers.NumberStyle = WordNumberStyle(o.Style);
                    numbers.RestartNumberingAtSection = (i == 1);
                    if (i == 1) numbers.StartingNumber = 1;
                    // After section 1, a section gets a field only when Linked reports false for
                    // it.
                    if (!(i == 1 || !Linked(sec, o.Position)))
                        continue;
                    PlaceNumber(doc, sec, o.Position);
                }
                return "Đã đánh số trang ở " + posName + (o.ShowFirstPage ? ", hiện cả ở trang đầu." : ", trang đầu không hiện số.");
            }

            if (o.Mode == PageNumberOptions.SkipFirstPages)
            {
                // Clamps the first numbered page to 2..pageCount: StartPage 1 gives 2, and
                // StartPage 9 in a 6-page document gives 6.
                int cut = Math.Max(2, Math.Min(o.StartPage, pageCount));
                int startSection = EnsureSectionAtPage(doc, cut);
                // EnsureSectionAtPage may add a section, so the count is read again.
                sectionCount = (int)doc.Sections.Count;
                for (int i = 1; i <= sectionCount; i++)
                {
                    dynamic sec = doc.Sections.Item(i);
                    sec.PageSetup.DifferentFirstPageHeaderFooter = 0;
                    dynamic header = sec.Headers.Item(HfPrimary);
                    dynamic numbers = header.PageNumbers;
                    numbers.NumberStyle = WordNumberStyle(o.Style);
                    numbers.RestartNumberingAtSection = (i == startSection);
                    if (i == startSection) numbers.StartingNumber = Math.Max(1, o.StartNumber);
                    // The start section is always unlinked and numbered; sections before it get no
                    // field.
                    if (i == startSection)
                    {
                        Unlink(sec);
                        PlaceNumber(doc, sec, o.Position);
                        continue;
                    }
                    if (i > startSection && !Linked(sec, o.Position))
                        PlaceNumber(doc, sec, o.Position);
                }
                return string.Format("Đã đánh số trang ở {0}: các trang 1 đến {1} không hiện số; trang {2} in số {3}.", posName, cut - 1, cut, Math.Max(1, o.StartNumber));
            }

            // The back part begins after FrontEndPage, clamped to 2..pageCount: FrontEndPage 4 in
            // a 20-page document gives front 5.
            int front = Math.Max(2, Math.Min(o.FrontEndPage + 1, pageCount));
            int backSection = EnsureSectionAtPage(doc, front);
            // Unlinking copies the previous section's header and footer, so it comes before any number.
            Unlink(doc.Sections.Item(backSection));
            sectionCount = (int)doc.Sections.Count;
            for (int i = 1; i <= sectionCount; i++)
            {
                dynamic sec = doc.Sections.Item(i);
                sec.PageSetup.DifferentFirstPageHeaderFooter = 0;
                dynamic header = sec.Headers.Item(HfPrimary);
                dynamic numbers = header.PageNumbers;
                // Sections from backSection on use BackStyle; numbering restarts at 1 in section 1
                // and at BackStart, at least 1, in backSection.
                bool back = i >= backSection;
                numbers.NumberStyle = WordNumberStyle(back ? o.BackStyle : o.FrontStyle);
                numbers.RestartNumberingAtSection = (i == 1 || i == backSection);
                if (i == 1) numbers.StartingNumber = 1;
                if (i == backSection) numbers.StartingNumber = Math.Max(1, o.BackStart);
                if (i == 1 || i == backSection || !Linked(sec, o.Position))
                    PlaceNumber(doc, sec, o.Position);
            }
            // front - 1 is the last page of the front part.
            return string.Format("Đã đánh số trang ở {0}: phần đầu (trang 1 đến {1}) kiểu {2}, phần sau từ trang {3} kiểu {4} bắt đầu bằng {5}.",
                posName, front - 1, StyleName(o.FrontStyle), front, StyleName(o.BackStyle), Math.Max(1, o.BackStart));
        }
    }
}
