using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // ---------- Phụ lục ----------
        /// <summary>Chèn phụ lục mới trong một thao tác gộp (Batch).</summary>
        public void InsertAppendix(string number, string title, AgencyProfile ag)
        {
            dynamic d = Doc;
            Batch("Chèn phụ lục", () =>
            {
                dynamic at = EmptyParagraphAtSelection(d);
                // Start is read before the break is inserted, because inserting the break changes
                // what at covers.
                int after = (int)at.Start; // điểm bắt đầu của dòng trống tại vị trí chọn
                at.InsertBreak(PageBreak); // phụ lục sang trang mới
                // The page break takes one character at after, so this collapsed range at after +
                // 1 puts the appendix lines on the new page.
                at = d.Range(after + 1, after + 1);
                // A blank title or agency name falls back to placeholder text, so the heading and
                // reference lines are never empty.
                string heading = string.IsNullOrWhiteSpace(title) ? "TÊN PHỤ LỤC" : Upper(title.Trim());
                string agency = string.IsNullOrWhiteSpace(ag.AgencyName) ? "..." : ag.AgencyName.Trim();
                var lines = new List<Line>
                {
                    Line.TextLine("Phụ lục " + (string.IsNullOrWhiteSpace(number) ? "I" : number.Trim()), pt: pack.TitlePt, bold: true),
                    Line.TextLine(heading, pt: pack.TitlePt, bold: true),
                    Line.TextLine("(Kèm theo Văn bản số      /      ngày      tháng      năm " + DateTime.Now.Year + " của " + agency + ")", pt: pack.BodyFontPt, italic: true),
                    Line.Rule(heading, pack.TitlePt, true, 0.4)
                };
                InsertLines(d, at, lines, ContentWidth(d));
                return 0;
            });
        }
    }
}
