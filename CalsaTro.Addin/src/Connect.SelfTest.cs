/*
 * Runs an end-to-end self-test of the Word operations and writes its results to the given log. It
 * builds a throwaway document from sample Vietnamese text with uneven spacing and punctuation, and
 * adds two paragraphs in TCVN3 encoding with the matching legacy fonts. It then runs each WordOps
 * step in turn, logging the text before and after. The result is saved as DOCX and PDF, and the
 * document is closed before the sample tests run.
 */
using System;
using System.Windows.Forms;
using Extensibility;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        void SelfTestCore(string folder, System.Text.StringBuilder log)
        {
            CalsaTro.Core.Settings set = CalsaTro.Core.Settings.CreateDefault();
            SelfTestCreate(folder, log, set);
            // This is set after SelfTestCreate gets the settings object and before WordOps is
            // built from it.
            set.RulePackId = "ND30";
            WordOps ops0 = new WordOps(app, set);
            dynamic doc = app.Documents.Add();
            try
            {
                dynamic all = doc.Content;
                // Word separates paragraphs with \r, so this gives five paragraphs, and the third
                // and fourth are overwritten below.
                all.Text = "Kính gửi : Sở  Nội vụ ,Sở Tài chính ( đề nghị) về việc sử lý hồ sơ nghành giáo dục.\rỦy ban hoà giải và thuỷ lợi của của xã.\rX3\rX4\rKinh phí thực hiện là 1.250.000 theo dự toán.";
                all.Font.Name = "Arial"; all.Font.Size = 11;
                dynamic para3 = doc.Paragraphs.Item(3).Range;
                // Moving the end back one character leaves out the paragraph mark, so setting Text
                // keeps the paragraph split.
                para3.MoveEnd(1, -1);
                // TCVN3-encoded text in a .VnTime font gives ConvertTcvn3 a legacy paragraph to
                // convert.
                para3.Text = CalsaTro.Core.Tcvn3.FromUnicode("Cộng hòa xã hội chủ nghĩa Việt Nam - đường lối");
                para3.Font.Name = ".VnTime"; para3.Font.Bold = 1;
                dynamic para4 = doc.Paragraphs.Item(4).Range;
                para4.MoveEnd(1, -1);
                para4.Text = CalsaTro.Core.Tcvn3.FromUnicode("ủy ban nhân dân");
                para4.Font.Name = ".VnTimeH";
                log.AppendLine("Trước: " + Flat((string)doc.Content.Text));
                log.AppendLine("Kiểm tra trước:\r\n" + ops0.Audit(new CalsaTro.Core.SpellChecker()));
                log.AppendLine("TCVN3 fonts: " + ops0.ConvertTcvn3().ToString());
                log.AppendLine("Dấu kiểu mới: " + ops0.ConvertTone(true).ToString());
                FormatStats stats = ops0.StandardizeDocument();
                log.AppendLine("Chuẩn hoá: " + stats.Paragraphs.ToString() + " đoạn, " + stats.Body.ToString() + " nội dung, phông " + stats.FontsFixed.ToString() + ", khoảng trắng " + stats.SpacingFixed.ToString());
                System.Collections.Generic.List<CalsaTro.Core.Issue> remaining = ops0.ScanSpelling(new CalsaTro.Core.SpellChecker());
                log.AppendLine("Lỗi chính tả còn lại: " + string.Join(" | ", System.Linq.Enumerable.Select(remaining, (CalsaTro.Core.Issue i) => i.ToString())));
                dynamic content = doc.Content;
                // A successful Find.Execute narrows the range to the match, so Select then
                // highlights only the amount.
                content.Find.Execute("1.250.000");
                content.Select();
                log.AppendLine("Số tiền: " + ops0.InsertAmountForSelection(new CalsaTro.Core.VndOptions()));
                ops0.InsertHeaderAtStart(RulePack.ND30.DocTypes[0], set.Agencies[1], "Đề nghị phối hợp");
                // The cursor goes to the end of the document, so the signature is inserted last.
                doc.Characters.Last.Select();
                ops0.InsertSignatureAtCursor(set.Signers[1]);
                log.AppendLine("Sau: " + Flat((string)doc.Content.Text));
                // Next(4, 1) is the paragraph that follows the first table's range.
                string fontcheck = (string)doc.Tables.Item(1).Range.Next(4, 1).Font.Name;
                log.AppendLine("Phông đoạn 1 sau bảng: " + fontcheck);
                log.AppendLine("Kiểm tra sau:\r\n" + ops0.Audit(new CalsaTro.Core.SpellChecker()));
                doc.SaveAs2(System.IO.Path.Combine(folder, "chuanhoa.docx"));
                doc.ExportAsFixedFormat(System.IO.Path.Combine(folder, "chuanhoa.pdf"), 17);
            }
            finally
            {
                // Passing 0 closes without saving, and the finally block runs even if an earlier
                // step throws.
                doc.Close(0);
            }
            SelfTestSamples(folder, log, set);
        }
    }
}
