/*
 * Runs a Word self-test of page numbering, margins, tables, section styling, footer, notices and
 * typo fixing, and appends one result line per scenario to the shared log. Each scenario creates
 * its own document through the late-bound Word application, drives a WordOps instance against it,
 * and reads properties back to record what actually changed. Every document is closed in a finally
 * block so a failing step does not leave it open. After these scenarios the method hands the same
 * folder, log and settings to the feature and format-tool self-tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CalsaTro.Core;
using Microsoft.CSharp.RuntimeBinder;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using Core = CalsaTro.Core;

namespace CalsaTro.Addin
{
    // IDTExtensibility2 + IRibbonExtensibility implemented with late binding so the add-in
    // compiles against a plain .NET assembly (no Office PIAs required at build time); types
    // are resolved at run time via dynamic dispatch.
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Writes its files into folder and only appends to log; the settings object is passed
        /// unchanged to every WordOps it builds.
        /// </summary>
        private void SelfTestPages(string folder, StringBuilder log, Settings s)
        {
            var ops = new WordOps(app, s);
            dynamic doc = app.Documents.Add();
            var o = new PageNumberOptions();
            try
            {
                // Six short pages joined by form-feed characters, which Word treats as manual page
                // breaks, so the numbering scenarios start with six existing pages.
                doc.Content.Text = string.Join("\u000C", Enumerable.Range(1, 6).Select(i => "Nội dung trang " + i + "."));
                // The statistic is read before numbering so later log lines can show whether
                // applying numbering changed it.
                int n = (int)doc.ComputeStatistics(2);

                // The lambda captures the variable o rather than its current value, so reassigning
                // o before each Batch call is what changes the options the numbering routine sees.
                log.AppendLine("Số trang từ đầu: " + ops.Batch("t", () => ApplyPageNumbersDynamic(ops, doc, o)) + " → " + new SectionNumberingReport { doc = doc }.Describe());

                // Numbering starts on page 3 at 1, so the first two pages should be left
                // unnumbered.
                o = new PageNumberOptions { Mode = PageNumberMode.FromPage, StartPage = 3, StartNumber = 1, Position = NumberPosition.BottomRight };
                log.AppendLine("Bỏ qua 2 trang đầu: " + ops.Batch("t", () => ApplyPageNumbersDynamic(ops, doc, o)) + " → " + new SectionNumberingReport { doc = doc }.Describe()
                    + string.Format("; số trang {0} → {1}", n, (int)doc.ComputeStatistics(2)));

                // Splits the document after page 2, with lower-case roman numbers in front and
                // arabic numbers from 1 after.
                o = new PageNumberOptions { Mode = PageNumberMode.TwoSections, FrontEndPage = 2, FrontStyle = PageNumberStyle.RomanLower, BackStyle = PageNumberStyle.Arabic, BackStart = 1, Position = NumberPosition.BottomCenter };
                string twoParts = ops.Batch("t", () => ApplyPageNumbersDynamic(ops, doc, o)) + " → " + new SectionNumberingReport { doc = doc }.Describe();
                log.AppendLine("Hai phần (i, ii | 1, 2...): " + twoParts + string.Format("; số trang {0}", (int)doc.ComputeStatistics(2)));
                doc.SaveAs2(Path.Combine(folder, "so_trang_hai_phan.docx"));
                doc.ExportAsFixedFormat(Path.Combine(folder, "so_trang_hai_phan.pdf"), 17);
                // Runs on the document already saved with two-part numbering, so the report shows
                // whether removal cleared every section.
                log.AppendLine("Bỏ đánh số: " + ops.RemovePageNumbers() + " → " + new SectionNumberingReport { doc = doc }.Describe());
            }
            finally
            {
                doc.Close(0);
            }

            doc = app.Documents.Add();
            try
            {
                // 160 paragraphs with no manual breaks, so the "from page 3" split has to be
                // placed by the numbering code itself.
                doc.Content.Text = string.Join("\r", Enumerable.Range(1, 160).Select(i => "Đoạn văn số " + i + " của văn bản thử nghiệm đánh số trang khi bỏ qua trang bìa và mục lục."));
                int n2 = (int)doc.ComputeStatistics(2);
                ops = new WordOps(app, s);
                o = new PageNumberOptions { Mode = PageNumberMode.FromPage, StartPage = 3, StartNumber = 1 };
                string basePage = ops.Batch("t", () => ApplyPageNumbersDynamic(ops, doc, o));
                // The last section's first character is queried so the log shows where that
                // section actually begins.
                var last = doc.Sections[(int)doc.Sections.Count];
                log.AppendLine(string.Format("Không ngắt trang sẵn: {0} Số phần {1}, phần cuối bắt đầu ở trang {2}, số trang {3} → {4}",
                    basePage,
                    (int)doc.Sections.Count,
                    (int)last.Range.Characters.First.Information(3),
                    n2,
                    (int)doc.ComputeStatistics(2)));
            }
            finally
            {
                doc.Close(0);
            }

            doc = app.Documents.Add();
            try
            {
                doc.Content.Text = "ỦY BAN NHÂN DÂN TỈNH A\rSỞ NỘI VỤ\rSố: 12/QĐ-SNV\rCỘNG HÒA XÃ HỘI CHỦ NGHĨA VIỆT NAM\rĐộc lập - Tự do - Hạnh phúc\rHà Nội, ngày 05 tháng 3 năm 2026\rQUYẾT ĐỊNH\rVề việc ban hành quy chế\rNội dung.\rBảng:\r";
                doc.Content.Font.Name = "Arial";
                var t = doc.Tables.Add(doc.Paragraphs.Last.Range, 3, 3);
                t.Borders.Enable = 1; t.Range.ParagraphFormat.FirstLineIndent = 20;
                ops = new WordOps(app, s);
                ops.ApplyMargins(new MarginOptions { Top = 25, Bottom = 20, Left = 35, Right = 15, Header = 10, Footer = 12, Mirror = true });
                var sec2 = doc.Sections[1];
                log.AppendLine(string.Format("Căn lề: trên {0:0.#}, trái {1:0.#}, đầu trang {2:0.#} mm, đối xứng {3}",
                    (float)sec2.PageSetup.TopMargin * 25.4 / 72d,
                    (float)sec2.PageSetup.LeftMargin * 25.4 / 72d,
                    (float)sec2.PageSetup.HeaderDistance * 25.4 / 72d,
                    (int)sec2.PageSetup.MirrorMargins));
                // FormatTables runs before HeadingFormat and the indent are read, so the logged
                // values show its effect on the table built above.
                log.AppendLine(string.Format("Bảng: {0} bảng; lặp tiêu đề {1}, thụt ô {2}",
                    ops.FormatTables(),
                    (int)t.Rows[1].HeadingFormat,
                    (float)t.Range.ParagraphFormat.FirstLineIndent));
                log.AppendLine(string.Format("Từng phần: đầu trang {0}, tên loại {1}, chữ ký {2}; quốc hiệu cỡ {3} đậm {4}; loại đoán: {5}",
                    ops.StandardizeGroup("header"),
                    ops.StandardizeGroup("title"),
                    ops.StandardizeGroup("signature"),
                    (float)doc.Paragraphs[4].Range.Font.Size,
                    (int)doc.Paragraphs[4].Range.Font.Bold,
                    ops.GuessDocType()));
                ops.InsertFooterInfo(new AgencyProfile { Address = "Số 1 đường A", Phone = "0123 456 789", Email = "vt@agency.example" });
                log.AppendLine("Chân trang: " + ((string)doc.Sections[1].Footers[1].Range.Text).Trim());
                // The cursor is placed at the end of paragraph 3, so the notice is expected to
                // land as paragraph 4, which is what the next lines read back.
                doc.Paragraphs[3].Range.Select();
                app.Selection.EndKey(5);
                ops.InsertUrgency("~LƯU HÀNH NỘI BỘ");
                var urgencyPara = doc.Paragraphs[4];
                string urgencyText = ((string)urgencyPara.Range.Text).Trim();
                log.AppendLine(string.Format("Chỉ dẫn: '{0}' đậm {1} khung {2}",
                    urgencyText,
                    (int)urgencyPara.Range.Font.Bold,
                    (int)urgencyPara.Borders[-1].LineStyle));
                // Moving the selection to the very start makes the motto the first paragraph,
                // which is read back as Paragraphs[1].
                doc.Range(0, 0).Select();
                ops.InsertPersonalMotto();
                var motto = doc.Paragraphs[1];
                string mottoText = ((string)motto.Range.Text).Trim();
                log.AppendLine("Tiêu ngữ đơn từ: '" + mottoText + "' căn " + (int)motto.Alignment);
                doc.SaveAs2(Path.Combine(folder, "trang_bang_chan_trang.docx"));
            }
            finally
            {
                doc.Close(0);
            }

            doc = app.Documents.Add();
            try
            {
                doc.Content.Text = "Đề nghị coong nhaanj kết quả của Vieejt Nam theo NQ-TW, Tài liệu1 và co6ng văn số 12.";
                // The third word is bolded so the log can show whether replacing typos keeps
                // character formatting.
                doc.Paragraphs[1].Range.Words[3].Font.Bold = 1;
                // Issues are sorted by descending Start so that replacing later text first leaves
                // the offsets of earlier issues valid; a replacement one character shorter, done
                // first at the front, would shift every later Start by one.
                var issues = new WordOps(app, s).ScanSpelling(new SpellChecker()).Where(i => i.Kind == IssueKind.Typo).OrderByDescending(i => i.Start).ToList();
                // A separate ascending order is used for the log so corrections read in text
                // order.
                string joined = string.Join(", ", issues.OrderBy(i => i.Start).Select(i => i.Text + "→" + i.Suggestion));
                foreach (var issue in issues)
                {
                    var r = doc.Range(issue.Start, issue.Start + issue.Length);
                    // A replacement is applied only while the range still holds the flagged text,
                    // so an offset that no longer matches is skipped instead of overwriting the
                    // wrong characters.
                    if ((string)r.Text == issue.Text) r.Text = issue.Suggestion;
                }
                log.AppendLine(string.Format("Lỗi gõ phím: {0}; sau sửa: '{1}'; chữ đậm giữ: {2}",
                    joined, ((string)doc.Content.Text).Trim(), (int)doc.Paragraphs[1].Range.Words[3].Font.Bold));
            }
            finally
            {
                doc.Close(0);
            }

            // The remaining self-tests run after all documents here are closed and append to the
            // same log.
            SelfTestFeatures(folder, log, s);
            SelfTestFormatTools(folder, log, s);
        }
    }
}
