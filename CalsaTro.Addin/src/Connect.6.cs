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
            set.RulePackId = "ND30";
            WordOps ops0 = new WordOps(app, set);
            dynamic d0 = app.Documents.Add();
            try
            {
                dynamic f10 = d0.Content;
                f10.Text = "Kính gửi : Sở  Nội vụ ,Sở Tài chính ( đề nghị) về việc sử lý hồ sơ nghành giáo dục.\rỦy ban hoà giải và thuỷ lợi của của xã.\rX3\rX4\rKinh phí thực hiện là 1.250.000 theo dự toán.";
                f10.Font.Name = "Arial"; f10.Font.Size = 11;
                dynamic f20 = d0.Paragraphs.Item(3).Range;
                // Unit 1 is a character, so this drops the paragraph mark from the range; setting Text
                // then replaces "X3" without merging it into paragraph 4.
                f20.MoveEnd(1, -1);
                // The text is stored TCVN3-encoded under a .VnTime font, so the conversion step has
                // legacy text to find.
                f20.Text = CalsaTro.Core.Tcvn3.FromUnicode("Cộng hòa xã hội chủ nghĩa Việt Nam - đường lối");
                f20.Font.Name = ".VnTime"; f20.Font.Bold = 1;
                dynamic f30 = d0.Paragraphs.Item(4).Range;
                f30.MoveEnd(1, -1);
                f30.Text = CalsaTro.Core.Tcvn3.FromUnicode("ủy ban nhân dân");
                f30.Font.Name = ".VnTimeH";
                log.AppendLine("Trước: " + Flat((string)d0.Content.Text));
                log.AppendLine("Kiểm tra trước:\r\n" + ops0.Audit(new CalsaTro.Core.SpellChecker()));
                log.AppendLine("TCVN3 fonts: " + ops0.ConvertTcvn3().ToString());
                log.AppendLine("Dấu kiểu mới: " + ops0.ConvertTone(true).ToString());
                FormatStats st0 = ops0.StandardizeDocument();
                log.AppendLine("Chuẩn hoá: " + st0.Paragraphs.ToString() + " đoạn, " + st0.Body.ToString() + " nội dung, phông " + st0.FontsFixed.ToString() + ", khoảng trắng " + st0.SpacingFixed.ToString());
                System.Collections.Generic.List<CalsaTro.Core.Issue> iss = ops0.ScanSpelling(new CalsaTro.Core.SpellChecker());
                log.AppendLine("Lỗi chính tả còn lại: " + string.Join(" | ", System.Linq.Enumerable.Select(iss, (CalsaTro.Core.Issue i) => i.ToString())));
                dynamic content = d0.Content;
                // A successful Find narrows content to the match, so Select picks only the amount;
                // without a match the whole body stays selected.
                content.Find.Execute("1.250.000");
                content.Select();
                log.AppendLine("Số tiền: " + ops0.InsertAmountForSelection(new CalsaTro.Core.VndOptions()));
                ops0.InsertHeaderAtStart(RulePack.ND30.DocTypes[0], set.Agencies[1], "Đề nghị phối hợp");
                // The last character is the final paragraph mark, so the signature goes at the end.
                d0.Characters.Last.Select();
                ops0.InsertSignatureAtCursor(set.Signers[1]);
                log.AppendLine("Sau: " + Flat((string)d0.Content.Text));
                // Unit 4 is a paragraph, giving the first paragraph after the inserted table.
                string fontcheck = (string)d0.Tables.Item(1).Range.Next(4, 1).Font.Name;
                log.AppendLine("Phông đoạn 1 sau bảng: " + fontcheck);
                log.AppendLine("Kiểm tra sau:\r\n" + ops0.Audit(new CalsaTro.Core.SpellChecker()));
                d0.SaveAs2(System.IO.Path.Combine(folder, "chuanhoa.docx"));
                // Format 17 is PDF.
                d0.ExportAsFixedFormat(System.IO.Path.Combine(folder, "chuanhoa.pdf"), 17);
            }
            finally
            {
                // 0 closes without saving; SaveAs2 already wrote the file.
                d0.Close(0);
            }
            SelfTestNew(folder, log, set);
        }
    }
}
