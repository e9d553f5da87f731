/*
 * Runs a self-test of the 1.1.0 features and appends a readable report to the shared log. It first
 * times the busy box with one long task and one short task. Then it builds a report-style Word
 * document and uses WordOps and TocDetector to detect headings, build, rebuild and remove a table
 * of contents, and to set a heading by hand. A second, regulation-style document with chapter and
 * section lines is tested with the table of contents placed at the end. Both documents are saved
 * and exported to the given folder before being closed without saving.
 */
using Extensibility;
using CalsaTro.Core;
using Microsoft.Office.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // === Tự kiểm chức năng 1.1.0 ===
        private void SelfTestFeatures(string folder, System.Text.StringBuilder log, Settings s)
        {
            log.AppendLine("===== 1.1.0 =====");
            // 1) Hộp Đang thực hiện (BusyIndicator): việc lâu hiện, việc nhanh thì không
            int before = BusyIndicator.ShownCount;
            // The box is shown only once its 400 ms delay passes, so the 1200 ms sleep must raise
            // ShownCount while the 50 ms sleep below must leave it unchanged.
            using (BusyIndicator.Show(null, "Thử hộp Đang thực hiện", delayMs: 400))
                System.Threading.Thread.Sleep(1200);
            bool longShows = BusyIndicator.ShownCount > before;
            before = BusyIndicator.ShownCount;
            using (BusyIndicator.Show(null, "Việc nhanh", delayMs: 400))
                System.Threading.Thread.Sleep(50);
            // shortHides is true when the count did not move, so the log prints its negation:
            // "false" is the expected result for the quick task.
            bool shortHides = BusyIndicator.ShownCount == before;
            log.AppendLine($"Hộp Đang thực hiện: việc lâu hiện {longShows}, việc nhanh hiện {!shortHides}");

            // 2) Mục lục 3 cấp
            var ops = new WordOps(app, s);
            // WordOps receives only app and s, not doc, so every ops call below relies on acting
            // on the document just added.
            dynamic doc = app.Documents.Add();
            string body = "Nội dung chi tiết của phần này được trình bày đầy đủ, rõ ràng để kiểm tra việc đánh số trang trong mục lục tự động của phần mềm.";
            try
            {
                var paras = new List<string>();
                paras.Add("BÁO CÁO");
                paras.Add("Tổng kết công tác năm 2025");
                paras.Add("MỞ ĐẦU");
                paras.Add(body);
                paras.Add("I. ĐẶC ĐIỂM TÌNH HÌNH");
                paras.Add(body);
                paras.Add("1. Thuận lợi");
                paras.Add(body);
                paras.Add("2. Khó khăn");
                paras.Add(body);
                paras.Add("II. KẾT QUẢ THỰC HIỆN NHIỆM VỤ");
                paras.Add("1. Công tác chuyên môn");
                paras.Add("1.1. Thực hành quyền công tố");
                // Forty copies of the body text under each subheading spread the later headings
                // across more pages, so the table of contents shows different page numbers.
                paras.AddRange(System.Linq.Enumerable.Repeat(body, 40));
                paras.Add("1.2. Kiểm sát hoạt động tư pháp");
                paras.AddRange(System.Linq.Enumerable.Repeat(body, 40));
                paras.Add("2. Công tác xây dựng ngành");
                paras.Add(body);
                // These numbered lines end in ';' or '.', as does the numbered reference entry, so
                // the detector sees list lines shaped like headings; the log below shows which
                // ones it picks.
                paras.Add("1. Ý kiến thứ nhất;");
                paras.Add("2. Ý kiến thứ hai.");
                paras.Add("III. PHƯƠNG HƯỚNG, NHIỆM VỤ NĂM 2026");
                paras.Add(body);
                paras.Add("KẾT LUẬN");
                paras.Add(body);
                paras.Add("TÀI LIỆU THAM KHẢO");
                paras.Add("1. Luật Tổ chức Viện kiểm sát nhân dân năm 2014.");
                WriteBodyDocument(doc, paras, body);

                // Detection reads the paragraphs through ops rather than from paras, so it sees
                // the text as WriteBodyDocument actually laid it out.
                var dets = TocDetector.Detect(ops.CollectTocParagraphs());
                log.AppendLine("Đề mục nhận diện: " + string.Join(" | ", dets.Select(e => e.Level + ":" + e.Text)));
                // Đặt con trỏ ở đầu văn bản rồi tạo mục lục 3 cấp
                doc.Range(0, 0).Select();
                string tocMessage = ops.BuildToc(dets, new TocOptions { Position = TocOptions.AtStart, Levels = 3 });
                // Word collections are 1-based, so index 1 is the first table of contents in the
                // document.
                dynamic toc = doc.TablesOfContents[1];
                // Paragraph marks and tabs are swapped for visible arrows so the whole table of
                // contents fits on one log line.
                string tocText2 = ((string)toc.Range.Text).Replace("\r", " ⏎ ").Replace("\t", " → ");
                log.AppendLine("Mục lục: " + tocMessage.Replace("\r\n", " / "));
                log.AppendLine($"  Số mục lục {(int)doc.TablesOfContents.Count}, dòng {(int)toc.Range.Paragraphs.Count}, liên kết {(int)toc.Range.Hyperlinks.Count}, trang {(int)doc.ComputeStatistics(2)}");
                // The text is capped at 900 characters, with an ellipsis marking the cut.
                log.AppendLine("  Nội dung: " + (tocText2.Length > 900 ? tocText2.Substring(0, 900) + "…" : tocText2));

                // Định dạng hai đoạn đầu văn bản
                dynamic p1 = doc.Paragraphs[1];
                // After the table of contents is inserted at the start, these first two paragraphs
                // show how the title lines' alignment and bold are logged.
                dynamic p2 = doc.Paragraphs[2];
                log.AppendLine($"  Đoạn 1: '{((string)p1.Range.Text).Trim()}' căn {(int)p1.Alignment} đậm {(int)p1.Range.Font.Bold}; đoạn 2: '{((string)p2.Range.Text).Trim()}' căn {(int)p2.Alignment}");
                doc.SaveAs2(Path.Combine(folder, "muc_luc.docx"));
                doc.ExportAsFixedFormat(Path.Combine(folder, "muc_luc.pdf"), 17);

                // Tạo lại (thay)
                int parasBefore = (int)doc.Paragraphs.Count;
                // This call uses ReplaceExisting with two levels, so the expected result is still
                // one table of contents and a different paragraph count.
                ops.BuildToc(TocDetector.Detect(ops.CollectTocParagraphs()), new TocOptions { Position = TocOptions.ReplaceExisting, Levels = 2 });
                log.AppendLine($"Tạo lại (thay mục lục cũ, 2 cấp): số mục lục {(int)doc.TablesOfContents.Count}, số đoạn {parasBefore} → {(int)doc.Paragraphs.Count}, dòng mục lục {(int)doc.TablesOfContents[1].Range.Paragraphs.Count}");

                // 3) Đặt đề mục cấp 1 bằng tay: bôi một đoạn, áp đề mục 1, xem mục lục ngay
                int para = System.Linq.Enumerable.First(System.Linq.Enumerable.Range(1, (int)doc.Paragraphs.Count), i => ((string)doc.Paragraphs[i].Range.Text).StartsWith("Tổng kết công tác"));
                // The search just above uses First, which throws if no paragraph starts with the
                // subtitle. The selection made here is what SetHeadingLevel acts on, since it is
                // given no range.
                doc.Paragraphs[para].Range.Select();
                log.AppendLine($"Đặt đề mục cấp 1 bằng tay: {ops.SetHeadingLevel(WdHeading.Level1)} đoạn; mục lục có dòng 'Tổng kết': "
                    + ((string)doc.TablesOfContents[1].Range.Text).Contains("Tổng kết công tác"));

                // 4) Xóa tất cả mục lục
                bool removed = ops.RemoveAllTocs();
                // After removal, the first paragraph is logged to show what the document now
                // starts with.
                log.AppendLine($"Xóa mục lục: {removed}; còn {(int)doc.TablesOfContents.Count} mục lục; đoạn đầu: '{((string)doc.Paragraphs[1].Range.Text).Trim()}'");
            }
            finally
            {
                // Closing in finally discards the test document even when a check throws. Because
                // there is no catch, such an exception still skips the second test.
                doc.Close(0);
            }

            // === Quy chế có phần Chương/Mục ===
            dynamic doc2 = app.Documents.Add();
            try
            {
                var qp = new List<string>();
                qp.Add("QUY CHẾ");
                qp.Add("Làm việc của Viện kiểm sát nhân dân tỉnh");
                qp.Add("Chương I");
                qp.Add("NHỮNG QUY ĐỊNH CHUNG");
                qp.Add("Điều 1. Phạm vi điều chỉnh");
                qp.Add(body);
                qp.Add("Điều 2. Đối tượng áp dụng");
                qp.Add(body);
                qp.Add("1. Lãnh đạo Viện;");
                qp.Add("2. Công chức, người lao động.");
                // Chapter lines appear both split over two paragraphs and joined with a colon on
                // one line, so both forms go through detection.
                qp.Add("Chương II: TRÁCH NHIỆM, QUYỀN HẠN");
                qp.Add("Mục 1");
                qp.Add("TRÁCH NHIỆM CỦA VIỆN TRƯỞNG");
                qp.Add("Điều 3. Trách nhiệm chung");
                qp.AddRange(System.Linq.Enumerable.Repeat(body, 30));
                qp.Add("Mục 2");
                qp.Add("TRÁCH NHIỆM CỦA PHÓ VIỆN TRƯỞNG");
                qp.Add("Điều 4. Phân công nhiệm vụ");
                qp.Add(body);
                // An article line that is really a full sentence is placed last to see whether it
                // is detected as a heading.
                qp.Add("Điều 5. Quy chế này có hiệu lực kể từ ngày ký.");
                WriteBodyDocument(doc2, qp, body);
                var ops2 = new WordOps(app, s);
                var dets2 = TocDetector.Detect(ops2.CollectTocParagraphs());
                log.AppendLine("Quy chế, đề mục: " + string.Join(" | ", dets2.Select(e => e.Level + ":" + e.Text)));
                // Here the table of contents goes at the end of the document, so
                // doc2.TablesOfContents[1] below is the one just built.
                ops2.BuildToc(dets2, new TocOptions { Position = TocOptions.AtEnd, Levels = 3 });
                dynamic toc2 = doc2.TablesOfContents[1];
                log.AppendLine("  Mục lục cuối văn bản: " + ((string)toc2.Range.Text).Replace("\r", " ⏎ ").Replace("\t", " → "));
                // Counts the fields whose code contains "TOC ", as a check that only one such
                // field was inserted.
                log.AppendLine($"  Trường TC: {System.Linq.Enumerable.Count(System.Linq.Enumerable.Range(1, (int)doc2.Fields.Count), i => ((string)doc2.Fields[i].Code.Text).Contains("TOC "))}; liên kết {(int)toc2.Range.Hyperlinks.Count}; trang {(int)doc2.ComputeStatistics(2)}");
                doc2.SaveAs2(Path.Combine(folder, "muc_luc_quy_che.docx"));
                doc2.ExportAsFixedFormat(Path.Combine(folder, "muc_luc_quy_che.pdf"), 17);
            }
            finally
            {
                // doc2 is closed in its own finally, so it is discarded even if a check above
                // fails.
                doc2.Close(0);
            }
        }
    }
}
