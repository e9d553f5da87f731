/*
 * Implements the add-in's table-of-contents commands and a self-test that creates documents.
 * TableOfContents gathers candidate paragraphs through WordOps, runs TocDetector on them, lets the
 * user adjust entries and options in TocForm, saves the chosen options into settings, and asks
 * WordOps to build the table. UpdateToc and SetHeading report the counts WordOps returns. Busy
 * wraps long Word calls in a busy indicator. SelfTestCreate creates every document type of two
 * rule packs, logs their statistics, and saves selected ones as DOCX and PDF. SnapForm renders a
 * form off-screen to a PNG file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // =============================================================================== flatten text
        private static string Flat(string t)
        {
            return (t ?? "").Replace("\r\u0007", " ¦ ").Replace("\r", " ⏎ ")
                .Replace("\u0007", " ¦ ").Replace("\u000C", "[ngắt trang]");
        }

        /// <summary>
        /// The indicator is disposed when work returns or throws, so it closes on exceptions too,
        /// and the result is passed through unchanged.
        /// </summary>
        private T Busy<T>(IWin32Window owner, string what, Func<T> work)
        {
            using (BusyIndicator.Show(owner, what, 400)) return work();
        }

        private void Busy(IWin32Window owner, string what, Action work)
        {
            using (BusyIndicator.Show(owner, what, 400)) work();
        }

        // =============================================================================== mục lục
        private void TableOfContents(WordOps ops, IWin32Window owner)
        {
            // Only paragraph collection runs under the indicator; detection on the collected list
            // happens after it closes.
            var paras = Busy(owner, "Tìm đề mục trong văn bản", () => ops.CollectTocParagraphs());
            var entries = TocDetector.Detect(paras);
            // With no detected headings, a help message explains the numbering styles it
            // recognizes and how to mark headings manually, and no dialog is shown.
            if (entries.Count == 0)
            {
                Ui.Info(owner, "Không nhận diện được đề mục nào. Đề mục cần đánh số theo một kiểu quen dùng "
                               + "(Chương I, Mục 1, Điều 1., I., 1., 1.1...) hoặc là MỞ ĐẦU, KẾT LUẬN, TÀI LIỆU THAM KHẢO...\r\n"
                               + "Cũng có thể chọn từng dòng đề mục rồi dùng Mục lục → Đặt làm đề mục cấp 1, 2, 3, sau đó bấm Mục lục tự động.");
                return;
            }

            bool inTable = false;
            // Information(12) is wdWithInTable. Any failure of this query, including a non-bool
            // result, leaves inTable false.
            try { inTable = (bool)app.Selection.Information(12); }
            catch { }

            // A null saved Toc falls back to default options. The form is also told whether the
            // document already has a table of contents and whether the cursor is inside a table.
            var opts = settings.Toc ?? new TocOptions();
            using (var f = new TocForm(entries, opts, ops.TocCount > 0, inTable))
            {
                if (f.ShowDialog(owner) != DialogResult.OK) return;
                // Options are stored and saved only after OK, and before the build, so they
                // persist even if BuildToc throws.
                settings.Toc = f.Options;
                SaveSettings();
                string msg = Busy(owner, "Tạo mục lục", () => ops.BuildToc(f.Entries, f.Options));
                Ui.Info(owner, msg);
            }
        }

        private void UpdateToc(WordOps ops, IWin32Window owner)
        {
            int n = Busy(owner, "Cập nhật mục lục", () => ops.UpdateTocs());
            // A count of zero means the document had no table of contents to update.
            Ui.Info(owner, n == 0 ? "Văn bản chưa có mục lục. Bấm Mục lục tự động để tạo."
                                  : "Đã cập nhật đề mục và số trang của mục lục.");
        }

        private void SetHeading(WordOps ops, IWin32Window owner, int level)
        {
            int n = Busy(owner, "Đặt cấp đề mục", () => ops.SetHeadingLevel(level));
            // Zero changed paragraphs ends the command with an explanation and no
            // table-of-contents hint.
            if (n == 0)
            {
                Ui.Info(owner, "Không đổi được đoạn nào (đoạn trống, trong bảng hoặc đang dùng kiểu Heading của Word).");
                return;
            }
            // TocCount is read after the heading change and only selects which hint is appended to
            // the message.
            bool hasToc = ops.TocCount > 0;
            // WdHeading.NotHeading selects the removal wording; any other level reports the count
            // and that level.
            Ui.Info(owner, (level == WdHeading.NotHeading ? $"Đã bỏ {n} đoạn khỏi mục lục." : $"Đã đặt {n} đoạn làm đề mục cấp {level}.")
                + (hasToc ? " Mục lục đã được cập nhật." : " Bấm Mục lục tự động để tạo mục lục."));
        }

        // =================================================================================== self test
        private static void SnapForm(Form f, string path)
        {
            // The using block disposes the form after it is captured and closed.
            using (f)
            {
                f.StartPosition = FormStartPosition.Manual;
                // The far negative location keeps the form off-screen while it is still shown and
                // painted.
                f.Location = new Point(-4000, -3000);
                f.Show();
                // Five message-pump rounds with 30 ms pauses, about 150 ms in all, give layout and
                // painting time to finish before DrawToBitmap.
                for (int i = 0; i < 5; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(30); }
                using (var bmp = new Bitmap(f.Width, f.Height))
                {
                    f.DrawToBitmap(bmp, new Rectangle(0, 0, f.Width, f.Height));
                    bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                }
                f.Close();
            }
        }

        private void SelfTestCreate(string folder, StringBuilder log, Settings s)
        {
            log.AppendLine("===== TẠO VĂN BẢN =====");
            var packInfos = new Dictionary<string, DocInfo>
            {
                ["ND30"] = new DocInfo
                {
                    PackId = "ND30",
                    ParentAgency = "VIỆN KIỂM SÁT NHÂN DÂN TỐI CAO",
                    AgencyName = "TRƯỜNG ĐẠI HỌC KIỂM SÁT",
                    CodePrefix = "T2", Location = "Hà Nội",
                    Number = "123", DateText = DocTemplates.DateText(DateTime.Now),
                    Authority = "KT. HIỆU TRƯỞNG", Position = "PHÓ HIỆU TRƯỞNG", FullName = "Nguyễn Văn An"
                },
                ["HD36"] = new DocInfo
                {
                    PackId = "HD36",
                    ParentAgency = "ĐẢNG BỘ THÀNH PHỐ HÀ NỘI", AgencyName = "ĐẢNG ỦY PHƯỜNG BA ĐÌNH",
                    CodePrefix = "ĐU", Location = "Ba Đình",
                    Number = "5", DateText = DocTemplates.DateText(DateTime.Now),
                    Authority = "T/M ĐẢNG ỦY", Position = "BÍ THƯ", FullName = "Trần Văn Bình"
                }
            };
            // Keys use the same "pack|name" form built in the check below; only these types are
            // dumped and saved to files.
            var typesForPdf = new HashSet<string> { "ND30|Quyết định", "ND30|Công văn", "ND30|Thông báo", "ND30|Tờ trình", "ND30|Biên bản", "ND30|Kế hoạch", "ND30|Giấy mời", "HD36|Quyết định", "HD36|Công văn", "HD36|Nghị quyết", "HD36|Tờ trình", "HD36|Biên bản" };

            foreach (string pid in new[] { "ND30", "HD36" })
            {
                // The RulePackId change is made on a clone, so the caller's Settings object s is
                // not modified.
                var ss = s.Clone();
                ss.RulePackId = pid;
                WordOps ops = new WordOps(app, ss);
                foreach (var dt in ops.Pack.DocTypes)
                {
                    // A fresh copy per document type keeps the Summary and Addressees set below
                    // from carrying over into the next type.
                    var info = packInfos[pid].Copy();
                    // Official letters (IsCongVan) get a request summary, key "QD" gets a
                    // regulation summary, and every other type gets a year-end review summary.
                    info.Summary = dt.IsCongVan ? "Đề nghị phối hợp tổ chức hội nghị" : (dt.Key == "QD" ? "Về việc ban hành Quy chế làm việc" : "Tổng kết công tác năm 2026");
                    // Official letters get a newline-separated list of three recipients, "TTR"
                    // gets one recipient, and all other types get none.
                    info.Addressees = dt.IsCongVan ? "Sở Nội vụ\nSở Tài chính\nỦy ban nhân dân các huyện" : (dt.Key == "TTR" ? "Viện trưởng Viện kiểm sát nhân dân tối cao" : "");
                    var sw = Stopwatch.StartNew();
                    dynamic doc = ops.CreateDocument(dt, info);
                    try
                    {
                        // The selection text records where CreateDocument left the cursor.
                        string txt = ((string)app.Selection.Text ?? "").Trim();
                        string flat = Flat((string)doc.Content.Text);
                        int tables = (int)doc.Tables.Count;
                        int paragraphs = (int)doc.Paragraphs.Count;
                        // 2 is wdStatisticPages.
                        int pages = (int)doc.ComputeStatistics(2);
                        log.AppendLine($"[{pid}] {dt.Name}: {tables} bảng, {paragraphs} đoạn, {pages} trang, {sw.ElapsedMilliseconds} ms; con trỏ ở '{txt}'");
                        if (typesForPdf.Contains(pid + "|" + dt.Name))
                        {
                            // The file name is built from the pack id and the unsigned type name,
                            // with spaces turned into underscores.
                            string fileBase = "tao_" + pid + "_" + Viet.Unsign(dt.Name).Replace(' ', '_');
                            // The flattened text is logged, cut to 700 characters plus an ellipsis
                            // when longer.
                            log.AppendLine("  " + (flat.Length > 700 ? flat.Substring(0, 700) + "…" : flat));
                            doc.SaveAs2(Path.Combine(folder, fileBase + ".docx"));
                            // 17 is wdExportFormatPDF.
                            doc.ExportAsFixedFormat(Path.Combine(folder, fileBase + ".pdf"), 17);
                        }
                    }
                    finally
                    {
                        // Close(0) discards changes. It sits in finally, so every created document
                        // is closed even if logging or saving throws.
                        doc.Close(0);
                    }
                }
            }
        }
    }
}
