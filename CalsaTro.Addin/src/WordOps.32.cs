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
                dynamic a = EmptyParagraphAtSelection(d);
                // Start is read before the break is inserted, because inserting the break changes
                // what a covers.
                int after = (int)a.Start; // điểm bắt đầu của dòng trống tại vị trí chọn
                a.InsertBreak(7); // 7 = wdPageBreak → phụ lục sang trang mới
                // The page break takes one character at after, so this collapsed range at after +
                // 1 puts the appendix lines on the new page.
                a = d.Range(after + 1, after + 1);
                // A blank title or agency name falls back to placeholder text, so the heading and
                // reference lines are never empty.
                string pays = string.IsNullOrWhiteSpace(title) ? "TÊN PHỤ LỤC" : Upper(title.Trim());
                string dvt = string.IsNullOrWhiteSpace(ag.AgencyName) ? "..." : ag.AgencyName.Trim();
                var lines = new List<Line>
                {
                    Line.TextLine("Phụ lục " + (string.IsNullOrWhiteSpace(number) ? "I" : number.Trim()), pt: pack.TitlePt, bold: true),
                    Line.TextLine(pays, pt: pack.TitlePt, bold: true),
                    Line.TextLine("(Kèm theo Văn bản số      /      ngày      tháng      năm " + DateTime.Now.Year.ToString() + " của " + dvt + ")", pt: pack.BodyFontPt, italic: true),
                    Line.Rule(pays, pack.TitlePt, true, 0.4)
                };
                InsertLines(d, a, lines, ContentWidth(d));
                return 0;
            });
        }
    }
}
