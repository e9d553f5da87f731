/*
 * Runs a self-test that renders the message, update and about dialogs to PNG files in the given
 * folder, calls the other dialog and page self-tests, and logs checks of the version, the ribbon
 * and the template menu. It then builds two sample Word documents from plain text, runs automatic
 * standardization on each and logs the resulting formatting. The first sample uses whatever rule
 * pack `s` already holds, and the second uses HD36. `s` is shared and changed along the way, and
 * `RulePackId` is set to "ND30" only when the method reaches its end without throwing. Each test
 * document is closed in a `finally` block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect
    {
        /// <summary>Tự kiểm tra: hộp thoại, ribbon và chuẩn hóa văn bản mẫu.</summary>
        private void SelfTestSamples(string folder, StringBuilder log, Settings s)
        {
            log.AppendLine("===== CALSATRO =====");
            // The probe carries the output folder, so every snapshot lands there, and its `doc` is
            // assigned later so `DescribeParagraph` reads the test document.
            var probe = new SelfTestProbe { folder = folder };

            // Hộp thông báo
            var m = (Form)typeof(MessageForm)
                .GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic)[0]
                .Invoke(new object[] { "Đã chèn tiêu đề cơ quan và khối chữ ký theo Nghị định 30/2020/NĐ-CP.\r\nBấm \"Hoàn tác\" để quay lại.", false, false });
            // `MessageForm` is built by reflection from its first non-public instance constructor,
            // so the three arguments must match that constructor's parameter order.
            probe.SnapFormTo(m, "hop_thong_bao.png");
            log.AppendLine("Logo nhúng: " + Brand.Logo.Width + "px; icon cửa sổ " + Brand.AppIcon.Width + "px");

            // Hộp thoại cập nhật (có nút bấm)
            var u = UpdateManifest.Parse("1.0.1\n- Sửa lỗi chèn chữ ký\n- Thêm biểu mẫu tờ trình");
            // The parsed manifest `u` is reused in the version log line to compare the sample
            // version with the running one.
            probe.SnapFormTo(new UpdateReadyForm(u), "hop_cap_nhat.png");

            // Hộp thoại Giới thiệu
            probe.SnapFormTo(new AboutForm(true, null, null), "hop_gioi_thieu.png");

            SelfTestDialogs(folder, log, s);
            SelfTestPages(folder, log, s);

            // This logs whether the sample manifest counts as newer than `AutoUpdate.Current`.
            log.AppendLine("Phiên bản: " + AutoUpdate.Current + "; ver.txt mẫu mới hơn: " + u.IsNewerThan(AutoUpdate.Current));
            log.AppendLine("Ribbon XML: " + GetCustomUI("Microsoft.Word.Document").Length + " ký tự; logo " + (Brand.RibbonLogo() != null ? "OK" : "LỖI"));

            // This passes null and only checks that the returned markup contains "<menu".
            log.AppendLine("Thư viện của tôi: " + (GetMyTemplates(null).Contains("<menu") ? "OK" : "LỖI"));

            // ===== Test 1: quyết định, chuẩn hóa tự động =====
            var ops0 = new WordOps(app, s);
            dynamic doc = app.Documents.Add();
            int roleCount;
            try
            {
                probe.doc = doc;
                // Word splits text at "\r", so each segment becomes one paragraph, and the indices
                // logged below refer to these segments.
                doc.Content.Text = "ủy ban nhân dân tỉnh a\rsở nội vụ\rSố: 12/QĐ-SNV\rCộng hòa xã hội chủ nghĩa Việt Nam\rĐộc lập - Tự do - Hạnh phúc\rHà Nội, ngày 05 tháng 3 năm 2026\rquyết định\rVề việc ban hành quy chế làm việc\rCăn cứ Luật Tổ chức chính quyền địa phương ngày 19 tháng 6 năm 2015;\rĐiều 1. Ban hành kèm theo Quyết định này Quy chế làm việc.\rQuyết định này có hiệu lực kể từ ngày ký và được sủa đổi khi cần.\rNơi nhận:\r- Như Điều 3;\r- Lưu: VT.\rKT. GIÁM ĐỐC\rPHÓ GIÁM ĐỐC\rNguyễn Văn An";
                // Setting Arial 11 gives `AutoStandardize` formatting to change, so the
                // per-paragraph log shows what it altered.
                doc.Content.Font.Name = "Arial"; doc.Content.Font.Size = 11;
                var stats = ops0.AutoStandardize(out roleCount);
                log.AppendLine(string.Format("Chuẩn hóa tự động: {0} đoạn, {1} đoạn thể thức", stats.Paragraphs, roleCount));
                // Chuẩn hóa tự động có can thiệp gì không?
                foreach (int pc in new[] { 1, 2, 4, 5, 7, 8, 9, 10, 12, 15, 16, 17 })
                    log.AppendLine("  " + probe.DescribeParagraph(pc));

                // Độ khẩn (TT 02/2025)
                int urgencyAt = (int)doc.Paragraphs[3].Range.End - 1;
                // The caret goes just before the paragraph mark of paragraph 3, so the urgency
                // line is inserted after it and is then read back as paragraph 4.
                doc.Range(urgencyAt, urgencyAt).Select();
                ops0.InsertUrgency("THƯỢNG KHẨN");
                var urgencyPara = doc.Paragraphs[4];
                // `Borders[-1]` and `Borders[-2]` are logged as the top and left border line
                // styles.
                log.AppendLine(string.Format("Độ khẩn: '{0}' đậm {1} viền trên {2} viền trái {3}", ((string)urgencyPara.Range.Text).Trim(), (int)urgencyPara.Range.Font.Bold, (int)urgencyPara.Range.Borders[-1].LineStyle, (int)urgencyPara.Range.Borders[-2].LineStyle));
                // `TwoSided` is true only for a fresh `WordOps` built after the change, then set
                // back to false.
                s.TwoSided = true;
                new WordOps(app, s).ApplyPageSetupNow();
                log.AppendLine("In 2 mặt (MirrorMargins): " + (int)doc.Sections[1].PageSetup.MirrorMargins);
                s.TwoSided = false;

                // Khối "Sao lục"
                ops0.InsertCopyBlock(1, s.Agencies[1], s.Signers[1]);
                log.AppendLine("Sao lục: " + ((string)doc.Content.Text).Contains("SAO LỤC") +
                               " " + ((string)doc.Content.Text).Contains("/SL-SNV"));

                // Trang ngang
                doc.Characters.Last.Select();
                // The landscape section starts at the last character, the caret then jumps to the
                // end of the document, and the portrait section follows, so the log shows the
                // orientation of every section.
                ops0.InsertLandscapeSection();
                app.Selection.EndKey(6);        // wdStory
                ops0.InsertPortraitSection();
                int nSec = (int)doc.Sections.Count;
                int[] orients = Enumerable.Range(1, nSec).Select(si =>
                    (int)doc.Sections[si].PageSetup.Orientation).ToArray();
                log.AppendLine("Hướng các section: " + string.Join(",", orients) + " (0 dọc, 1 ngang)");

                // Lưu + PDF + Undo
                doc.SaveAs2(Path.Combine(folder, "ks_tu_dong.docx"));
                // The value 17 is Word's PDF export format.
                doc.ExportAsFixedFormat(Path.Combine(folder, "ks_tu_dong.pdf"), 17);
                // `Undo` runs after saving, so both files keep the inserted changes.
                ops0.Undo();
                log.AppendLine("Hoàn tác: OK");
            }
            finally
            {
                // Passing 0 closes the document without saving it.
                doc.Close(0);
            }

            // ===== Test 2: công văn Đảng ủy, HD36 =====
            s.RulePackId = "HD36";
            // A new `WordOps` is created after switching the rule pack to HD36.
            var ops = new WordOps(app, s);
            dynamic d2 = app.Documents.Add();
            try
            {
                d2.Content.Text = "ĐẢNG BỘ TỈNH B\rĐẢNG ỦY XÃ C\r*\rSố 15-CV/ĐU\rV/v triển khai nhiệm vụ\rĐẢNG CỘNG SẢN VIỆT NAM\rB, ngày 10 tháng 4 năm 2026\rKính gửi: Các chi bộ trực thuộc\rThực hiện chỉ đạo của cấp trên, Đảng ủy đề nghị các chi bộ triển khai.\rNơi nhận:\r- Như trên;\rT/M ĐẢNG ỦY\rBÍ THƯ\rTrần Thị Bình";
                ops.AutoStandardize(out roleCount);
                // Paragraph 6 is the party title line and paragraph 10 is "Nơi nhận:", which
                // assumes standardization leaves the paragraph count unchanged.
                float hdSize = (float)d2.Paragraphs[6].Range.Font.Size;
                log.AppendLine(string.Format("HD36 tự động: {0} đoạn thể thức; quốc hiệu cỡ {1}; 'Nơi nhận' gạch chân {2}",
                    roleCount, hdSize, (int)d2.Paragraphs[10].Range.Font.Underline));
            }
            finally
            {
                d2.Close(0);
            }
            s.RulePackId = "ND30";
        }

    }
}
