/*
 * Exercises the formatting operations of WordOps on throwaway Word documents and writes each
 * result to the log. The first scratch document gets nine known paragraphs. Each step then selects
 * a paragraph or range, calls one WordOps method, and logs the returned count and the paragraph
 * text read back. All steps share that document and its paragraph numbering, so a step that
 * changes the paragraph count moves the indices later steps use. That document is saved to the
 * folder, and a second five-page document then tests page numbering from the cursor.
 */
#pragma warning disable CS8600, CS8602, CS8603
using System;
using System.IO;
using System.Linq;
using System.Text;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect
    {
        // ---- TỰ KIỂM TRA CÔNG CỤ ĐỊNH DẠNG trên bản nháp (có di chuyển con trỏ) ----
        private void SelfTestFormatTools(string folder, StringBuilder log, Settings s)
        {
            log.AppendLine("===== CÔNG CỤ ĐỊNH DẠNG =====");
            // One WordOps instance serves both scratch documents; its calls take no range
            // argument, which is why every step selects its target first.
            var ops = new WordOps(app, s);
            dynamic doc = app.Documents.Add();                           // bản nháp trống
            try
            {
                // Paragraph indices are 1-based; trimming drops the paragraph mark so log entries
                // stay on one line.
                Func<int, string> ParaText = i => doc.Paragraphs[i].Range.Text.Trim();
                // Each "\r" starts a new Word paragraph: 1–2 plain lines, 3 a Roman-numeral
                // heading, 4 an article heading, 5 a title, 6–8 text in legacy encodings (7 from
                // Tcvn3, 8 from Vni), 9 the closing line.
                doc.Content.Text =
                    "nội dung thứ nhất của văn bản.\r" +
                    "tăng cường kiểm tra, giám sát.\r" +
                    "I. KẾT QUẢ THỰC HIỆN\r" +
                    "Điều 1. Phạm vi điều chỉnh\r" +
                    "TRÍCH YẾU MẪU\r" +
                    "Coäng hoøa xaõ hoäi chuû nghóa Vieät Nam\r" +
                    Tcvn3.FromUnicode("Cộng hòa xã hội chủ nghĩa Việt Nam") + "\r" +
                    Vni.FromUnicode("Độc lập - Tự do - Hạnh phúc") + "\r" +
                    "kết thúc.";
                doc.Content.Font.Name = "Times New Roman";                   // đưa về chữ gần bình thường
                doc.Content.Font.Size = 14;
                // Paragraph 5 is the one reformatted later by role and checked for alignment.
                doc.Paragraphs[5].Alignment = WordOps.AlignCenter;           // căn giữa
                // Paragraph 8 gets the legacy font whose name is read back after ConvertTcvn3.
                doc.Paragraphs[8].Range.Font.Name = "VNI-Times";

                // --- Gạch đầu dòng: thêm vào 'nội dung thứ nhất…', bỏ qua dòng I./Điều ---
                doc.Range((int)doc.Paragraphs[1].Range.Start, (int)doc.Paragraphs[4].Range.End).Select();
                // The pair returned is logged as added count and skipped headings; the range 1–4
                // includes the two headings at 3 and 4.
                var bl = ops.Bullets("-");
                log.AppendLine($"Gạch đầu dòng: thêm {bl.Item1}, bỏ qua đề mục {bl.Item2}: " +
                    $"'{ParaText(1)}' | '{ParaText(2)}' | '{ParaText(3)}' | '{ParaText(4)}'; thụt {(float)doc.Paragraphs[1].FirstLineIndent:0.#} pt");
                doc.Paragraphs[2].Range.Select();
                // Paragraph 2 already has a "-" bullet, so this shows whether a different symbol
                // replaces the marker.
                ops.Bullets("+");                                            // dấu cộng: đổi ký tự
                log.AppendLine("Dấu cộng: '" + ParaText(2) + "'");

                // --- Viết hoa đầu đoạn ---
                log.AppendLine(string.Format("Viết hoa đầu đoạn: {0} đoạn: '{1}' | '{2}' | '{3}'",
                    ops.CapitalizeParagraphStarts(false), ParaText(1), ParaText(2), ParaText(9)));

                // --- Bỏ gạch đầu dòng ---
                doc.Range((int)doc.Paragraphs[1].Range.Start, (int)doc.Paragraphs[2].Range.End).Select();
                // An empty symbol removes the bullets from paragraphs 1 and 2.
                var unbl = ops.Bullets("");
                log.AppendLine(string.Format("Bỏ gạch đầu dòng: {0}: '{1}' | '{2}'", unbl.Item1, ParaText(1), ParaText(2)));

                // --- Kẻ dưới / xóa kẻ ---
                doc.Paragraphs[5].Range.Select();
                // Counted before and after to show how many paragraphs RuleUnder adds.
                int before = (int)doc.Paragraphs.Count;
                ops.RuleUnder(0.4);
                dynamic next = doc.Paragraphs[6];
                log.AppendLine(string.Format("Kẻ dưới: {0} → {1} đoạn; viền trên đoạn sau {2}, thụt trái {3:0} phải {4:0} pt",
                    before, (int)doc.Paragraphs.Count, (int)next.Borders[-1].LineStyle, (float)next.LeftIndent, (float)next.RightIndent));
                doc.Paragraphs[5].Range.Select();
                log.AppendLine(string.Format("Xóa kẻ: {0} → {1} đoạn", ops.RemoveRules(), (int)doc.Paragraphs.Count));

                // --- Định dạng nhanh tên loại ---
                doc.Paragraphs[5].Range.Select();
                // "ten_loai" selects the role whose size, bold and alignment are logged.
                ops.ApplyRoleToSelection("ten_loai");
                dynamic role = doc.Paragraphs[5].Range;
                log.AppendLine(string.Format("Định dạng nhanh tên loại: cỡ {0} đậm {1} căn {2}",
                    (float)role.Font.Size, (int)role.Font.Bold, (int)doc.Paragraphs[5].Alignment));

                // --- Đổi mã VNI/TCVN3 → Unicode ---
                doc.Paragraphs[6].Range.Select();
                // true converts VNI text, false converts TCVN3 text, matching paragraphs 6 and 7.
                log.AppendLine(string.Format("Chữ VNI lỗi dấu: {0} mã → '{1}'", ops.ConvertSelectionEncoding(true), ParaText(6)));
                doc.Paragraphs[7].Range.Select();
                log.AppendLine(string.Format("Chữ TCVN3 lỗi dấu: {0} mã → '{1}'", ops.ConvertSelectionEncoding(false), ParaText(7)));
                log.AppendLine(string.Format("Phông VNI-Times: {0} phông → '{1}' phông {2}",
                    ops.ConvertTcvn3(), ParaText(8), (string)doc.Paragraphs[8].Range.Font.Name));

                // --- Chèn địa danh, ngày tháng ---
                doc.Paragraphs[9].Range.Select();
                // Unit 5 is a line, so the cursor moves to the end of the line before the place
                // and date are inserted.
                app.Selection.EndKey(5);                                     // cuối dòng
                ops.InsertPlaceDate(new AgencyProfile { Location = "Hà Nội" });
                log.AppendLine("Chèn ngày tháng: '" + ParaText(9) + "'");

                // --- Đổi kiểu chữ ---
                doc.Paragraphs[1].Range.Words[1].Select();
                // Only the first word of paragraph 1 is selected, so only that word should change
                // case.
                ops.ChangeCase(WordOps.CaseUpper);                           //  VIẾT HOA
                log.AppendLine("CHỮ IN HOA: '" + ParaText(1) + "'");

                // --- Bảng ---
                dynamic tail = doc.Range((int)doc.Content.End - 1, (int)doc.Content.End - 1);
                tail.InsertParagraphAfter();
                dynamic tbl = doc.Tables.Add(doc.Paragraphs.Last.Range, 3, 3);
                tbl.Borders.Enable = 1;
                // Extra paragraphs, leading spaces and a trailing mark give TablesFitContent
                // something to tidy, and the log reads back the result.
                tbl.Cell(1, 1).Range.Text = "STT\r\r";
                tbl.Cell(1, 2).Range.Text = "  Nội dung công việc";
                tbl.Cell(2, 2).Range.Text = "Rà soát hồ sơ\r";
                int fits = ops.TablesFitContent(ops.TargetTables(true));
                // A cell's text ends with "\r\a", which is trimmed off before logging.
                log.AppendLine($"Bảng khít nội dung: {fits} bảng; ô (1,1) còn {(int)tbl.Cell(1, 1).Range.Paragraphs.Count} đoạn, ô (1,2) '{((string)tbl.Cell(1, 2).Range.Text).TrimEnd('\r', '\a')}'");
                tbl.Cell(1, 1).Range.Select();
                log.AppendLine($"Lặp hàng tiêu đề: {ops.RepeatHeaderRows()} hàng, cờ {(int)tbl.Rows[1].HeadingFormat}");
                // The file is saved under a fixed name before Close(0) discards the document.
                doc.SaveAs2(Path.Combine(folder, "cong_cu_dinh_dang.docx"));
            }
            finally
            {
                // 0 closes without saving; this is in finally so the scratch document closes even
                // if a step throws.
                doc.Close(0);
            }

            // --- Số trang trên bản nháp 5 trang ---
            dynamic pages = app.Documents.Add();
            try
            {
                // Form feeds become page breaks, giving pages "Trang 1." through "Trang 5.".
                pages.Content.Text = string.Join("\f", Enumerable.Range(1, 5).Select(i => "Trang " + i.ToString() + "."));
                // GoTo(1, 1, 3) jumps to absolute page 3, and selecting there puts the cursor on
                // that page.
                pages.GoTo(1, 1, 3).Select();                                // trang 3
                log.AppendLine(string.Format("Số trang từ trang con trỏ ({0}): ", ops.CursorPage) + ops.PageNumbersFromCursor(false));
                // The cursor is placed on page 3 again so the second call starts from the same
                // page as the first.
                pages.GoTo(1, 1, 3).Select();
                log.AppendLine("Giữ đúng số trang: " + ops.PageNumbersFromCursor(true));
                log.AppendLine("Theo thể thức: " + ops.PageNumbersStandard());
            }
            finally
            {
                // Closed without saving, as with the first document.
                pages.Close(0);
            }
        }
    }
}
#pragma warning restore CS8600, CS8602, CS8603
