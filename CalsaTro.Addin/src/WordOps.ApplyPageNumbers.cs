using System; using CalsaTro.Core; namespace CalsaTro.Addin { internal sealed partial class WordOps {

        public string ApplyPageNumbers(dynamic doc, PageNumberOptions o)
        {
            // ComputeStatistics(2) asks Word for the page count. The value stays unchanged after
            // sections are inserted below.
            int linked = (int)doc.ComputeStatistics(2);
            string posName = o.Position == 0 ? "giữa phía trên" : o.Position == 1 ? "giữa phía dưới" : "góc phải phía dưới";
            ClearPageFields(doc);
            int sectionCount = (int)doc.Sections.Count;

            // Mode 0, or any document under 2 pages, numbers every page, since a one-page document
            // has no later page to split at.
            if (o.Mode == 0 || linked < 2)
            {
                for (int i = 1; i <= sectionCount; i++)
                {
                    dynamic sec = doc.Sections.Item(i);
                    // In Word's COM interface -1 means true. Only section 1 gets a separate first
                    // page, to hide its number.
                    sec.PageSetup.DifferentFirstPageHeaderFooter = (i == 1 && !o.ShowFirstPage) ? -1 : 0;
                    dynamic pn = sec.Headers.Item(1);
                    dynamic hdr = pn.PageNumbers;
                    hdr.NumberStyle = WordNumberStyle(o.Style);
                    hdr.RestartNumberingAtSection = (i == 1);
                    if (i == 1) hdr.StartingNumber = 1;
                    // Sections after the first get a number only where Linked returns false.
                    if (!(i == 1 || !Linked(sec, o.Position)))
                        continue;
                    PlaceNumber(doc, sec, o.Position);
                }
                return "Đã đánh số trang ở " + posName + (o.ShowFirstPage ? ", hiện cả ở trang đầu." : ", trang đầu không hiện số.");
            }

            if (o.Mode == 1)
            {
                // Clamped to 2..page count, e.g. StartPage 1 gives 2, and StartPage 50 on 10 pages
                // gives 10. Pages before cut stay unnumbered.
                int cut = Math.Max(2, Math.Min(o.StartPage, linked));
                int si1 = EnsureSectionAtPage(doc, cut);
                // Read again so the loop covers the sections left after EnsureSectionAtPage.
                sectionCount = (int)doc.Sections.Count;
                for (int i = 1; i <= sectionCount; i++)
                {
                    dynamic sec = doc.Sections.Item(i);
                    sec.PageSetup.DifferentFirstPageHeaderFooter = 0;
                    dynamic pn = sec.Headers.Item(1);
                    dynamic hdr = pn.PageNumbers;
                    hdr.NumberStyle = WordNumberStyle(o.Style);
                    hdr.RestartNumberingAtSection = (i == si1);
                    if (i == si1) hdr.StartingNumber = Math.Max(1, o.StartNumber);
                    if (i == si1)
                    {
                        Unlink(sec);
                        PlaceNumber(doc, sec, o.Position);
                        continue;
                    }
                    if (i > si1 && !Linked(sec, o.Position))
                        PlaceNumber(doc, sec, o.Position);
                }
                return string.Format("Đã đánh số trang ở {0}: các trang 1 đến {1} không hiện số; trang {2} in số {3}.", posName, cut - 1, cut, Math.Max(1, o.StartNumber));
            }

            // Example: FrontEndPage 4 on 20 pages gives front 5, so pages 1–4 are front matter and
            // the body starts at page 5.
            int front = Math.Max(2, Math.Min(o.FrontEndPage + 1, linked));
            int siF = EnsureSectionAtPage(doc, front);
            sectionCount = (int)doc.Sections.Count;
            for (int i = 1; i <= sectionCount; i++)
            {
                dynamic sec = doc.Sections.Item(i);
                sec.PageSetup.DifferentFirstPageHeaderFooter = 0;
                dynamic pn = sec.Headers.Item(1);
                dynamic hdr = pn.PageNumbers;
                bool back = i >= siF;
                hdr.NumberStyle = WordNumberStyle(back ? o.BackStyle : o.FrontStyle);
                hdr.RestartNumberingAtSection = (i == 1 || i == siF);
                if (i == 1) hdr.StartingNumber = 1;
                // Math.Max turns a zero or negative BackStart into 1.
                if (i == siF) hdr.StartingNumber = Math.Max(1, o.BackStart);
                if (i == siF)
                {
                    Unlink(sec);
                    PlaceNumber(doc, sec, o.Position);
                }
                else if (i == 1 || !Linked(sec, o.Position))
                    PlaceNumber(doc, sec, o.Position);
            }
            return string.Format("Đã đánh số trang ở {0}: phần đầu (trang 1 đến {1}) kiểu {2}, phần sau từ trang {3} kiểu {4} bắt đầu bằng {5}.",
                posName, front - 1, StyleName(o.FrontStyle), front, StyleName(o.BackStyle), Math.Max(1, o.BackStart));
        }
    }
}
