/*
 * Renders a fixed set of the add-in's dialogs, filled with sample data, to PNG files in a folder,
 * then appends a summary to a log. The local Shot helper styles each form, draws it off-screen to
 * a bitmap, saves it and disposes it. After the screenshots, the method counts the hop_*.png
 * files, checks that each ribbon and menu XML string parses, and lists how many document-ribbon
 * elements carry imageMso along with the group labels. The screenshots must come before the count,
 * because the count reads the folder.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// The folder must already exist, since both the image saves and Directory.GetFiles use it
        /// directly. CreateDocForm and FirstRunForm get clones of s, while the other forms receive
        /// s or its parts as they are.
        /// </summary>
        void SelfTestDialogs(string folder, StringBuilder log, Settings s)
        {
            // Shot takes ownership of f and disposes it after capture, so every call must pass a
            // newly created form that is not used again. The form is drawn without ever being
            // shown.
            void Shot(Form f, string name)
            {
                // The fallback font, colours and press handlers apply only when ApplyIfSupported
                // returns false.
                if (!DarkTheme.ApplyIfSupported(f))
                {
                    f.BackColor = SystemColors.Window;
                    f.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
                    f.ForeColor = Color.FromArgb(32, 49, 102);
                    f.StartPosition = FormStartPosition.CenterScreen;
                    // walk starts as null so the lambda can refer to itself and recurse into
                    // nested controls.
                    Action<Control> walk = null;
                    // Each handler is removed before it is added, so walking a control twice never
                    // attaches it twice. MouseLeave is wired to the same Up handler as MouseUp.
                    walk = (c) => { foreach (Control ch in c.Controls) { ch.Click -= PressEffect.Press; ch.Click += PressEffect.Press; ch.MouseDown -= PressEffect.Down; ch.MouseDown += PressEffect.Down; ch.MouseUp -= PressEffect.Up; ch.MouseUp += PressEffect.Up; ch.MouseLeave -= PressEffect.Up; ch.MouseLeave += PressEffect.Up; walk(ch); } };
                    walk(f);
                }
                // The bitmap matches the form's full outer size, so an 800×600 form yields an
                // 800×600 image.
                using (f) using (var bmp = new Bitmap(f.Width, f.Height)) { f.DrawToBitmap(bmp, new Rectangle(0, 0, f.Width, f.Height)); bmp.Save(Path.Combine(folder, name)); }
            }
            Shot(new CreateDocForm(s.Clone(), "ND30", "Thông báo"), "hop_tao_van_ban.png");
            Shot(new CreateDocForm(s.Clone(), "HD36", "Quyết định"), "hop_tao_van_ban_dang.png");
            Shot(new PageNumberForm(s.PageNumbering, 12), "hop_danh_so_trang.png");
            Shot(new MarginForm(RulePack.ND30, new MarginOptions { Top = 20, Bottom = 20, Left = 30, Right = 15, Header = 12.7, Footer = 12.7 }, false), "hop_can_le.png");
            // Indexes 0 to 3 produce files numbered 1 to 4.
            for (int i = 0; i < 4; i++) Shot(new PersonalizeForm(s, i), $"hop_ca_nhan_hoa_{i + 1}.png");
            // The empty second list gives the result form only the four summary lines.
            Shot(new ResultForm(RulePack.ND30.Name, new List<string> {
                "Khổ A4, lề trên 20, dưới 20, trái 30, phải 15 mm",
                "Phông Times New Roman, cỡ 14 pt, giãn dòng 1, thụt đầu dòng 1,27 cm, căn đều hai lề cho 12 đoạn nội dung",
                "Nhận diện và định dạng 15 đoạn thể thức (quốc hiệu, cơ quan, số ký hiệu, tên loại, trích yếu, căn cứ, điều, nơi nhận, chữ ký)",
                "Đã đánh số trang ở giữa phía trên, trang đầu không hiện số."}, new List<string>()),
                "hop_ket_qua.png");
            Shot(new DetectForm(RulePack.ND30, new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Cơ quan ban hành:", "SỞ NỘI VỤ"),
                new KeyValuePair<string, string>("Số ký hiệu:", "Số: 12/QĐ-SNV"),
                new KeyValuePair<string, string>("Tên loại văn bản:", "QUYẾT ĐỊNH"),
                new KeyValuePair<string, string>("Cỡ chữ và giãn dòng:", "Phông Times New Roman 14 pt, giãn dòng 1, cách đoạn 6 pt"),
                new KeyValuePair<string, string>("Căn lề khổ A4:", "Trên 20, dưới 20, trái 30, phải 15 mm")
            }), "hop_nhan_dien.png");
            Shot(new ReportForm("Báo cáo rà soát thể thức", "BÁO CÁO KIỂM TRA THỂ THỨC\nQuy chuẩn: " + RulePack.ND30.Name + "\nVăn bản: Tài liệu1\n\n✗ Lề trái: 25 mm (quy chuẩn 30 mm)\n✗ 3 đoạn dùng phông Arial\n✗ Không thấy dòng số, ký hiệu văn bản\n\nTổng cộng 3 nhóm vấn đề. Phần lớn sửa được bằng \"Chuẩn hoá văn bản\".\n(12 đoạn nội dung, 2 trang)", "Báo cáo rà soát thể thức", "Kết quả kiểm tra khổ giấy, lề, phông chữ, cỡ chữ và các thành phần thể thức theo quy chuẩn đang chọn."), "hop_ra_soat.png");
            Shot(new InsertForm(s, RulePack.ND30, InsertMode.All, "Chèn"), "hop_chen.png");
            Shot(new AmountForm(new VndOptions()), "hop_so_tien.png");
            Shot(new TemplateLibraryForm(store, "ND30"), "hop_thu_vien.png");
            Shot(new MyTemplatesForm(store, false), "hop_thu_vien_cua_toi.png");
            Shot(new FirstRunForm(s.Clone()), "hop_thiet_lap_nhanh.png");
            // Mục lục: phát hiện trên 1 danh sách tiêu đề mẫu rồi chụp
            var tocFound = CalsaTro.Core.TocDetector.Detect(new[] { "MỞ ĐẦU", "1. Tính cấp thiết", "Chương I", "NHỮNG QUY ĐỊNH CHUNG", "Điều 1. Phạm vi điều chỉnh", "Điều 2. Đối tượng áp dụng", "Chương II: TỔ CHỨC THỰC HIỆN", "Mục 1", "TRÁCH NHIỆM CỦA LÃNH ĐẠO", "Điều 3. Trách nhiệm của Viện trưởng", "KẾT LUẬN", "TÀI LIỆU THAM KHẢO" }.Select((t, i) => new CalsaTro.Core.TocParagraph { Index = i, Text = t, Bold = true }).ToList());
            // tocFound is what TocDetector returns for twelve sample headings, each marked bold
            // with Index equal to its position, starting at 0.
            Shot(new TocForm(tocFound, new CalsaTro.Core.TocOptions(), false, false), "hop_muc_luc.png");
            // Hộp "Đang thực hiện" (hình ảnh)
            BusyIndicator.Snapshot(Path.Combine(folder, "hop_dang_thuc_hien.png"), "Chuẩn hóa tự động theo Nghị định 30/2020/NĐ-CP", "đã xử lý 120 đoạn");
            // Icons are written into the same folder as the screenshots.
            Brand.SaveIcons(folder);
            // Chính tả + chụp danh sách sửa
            var sample = new CalsaTro.Core.SpellChecker().Check("Đề nghị sử lý hồ sơ nghành giáo dục  theo quy định của của Sở; coong nhaanj kết quả, ddeef nghị Vieejt.");
            // SpellScan returns the same precomputed list on every call, so the form always shows
            // the issues found in the sample sentence.
            List<CalsaTro.Core.Issue> SpellScan() => sample;
            // The remaining callbacks do nothing, always return true, or return a fixed context
            // snippet, so no live document is needed.
            Shot(new SpellForm(new CalsaTro.Core.SpellChecker(), SpellScan, (i) => { }, (i, w) => true, (i, on) => { }, (w) => { }, (i) => "…Đề nghị sử lý hồ sơ nghành giáo dục…"), "hop_chinh_ta.png");

            // The XML is parsed only to validate it. An exception from make() or from the parser
            // is caught and turned into "name LỖI message"; otherwise the result is "name OK".
            string Xml(string what, Func<string> make) { try { XDocument.Parse(make()); return what + " OK"; } catch (Exception ex) { return what + " LỖI " + ex.Message; } }
            // The image count includes any hop_*.png files already in the folder from earlier
            // runs.
            log.AppendLine("Chụp hộp thoại: " + Directory.GetFiles(folder, "hop_*.png").Length + " ảnh; mẫu chính tả: " + sample.Count + " lỗi");
            // Passing the Scenario's methods as Func<string> defers each XML build into Xml's try
            // block.
            var scenario = new Scenario { addin = this };
            log.AppendLine(string.Join("; ", new[] { Xml("Ribbon", scenario.CustomUI), Xml("Thư viện", scenario.LibraryMenu), Xml("Của tôi", scenario.MyTemplates), Xml("Tạo văn bản", scenario.CreateMenu), Xml("Tạo văn bản (Home)", scenario.HeaderCreateMenu), Xml("Cơ quan", scenario.AgenciesMenu), Xml("Người ký", scenario.SignersMenu), Xml("Tên loại", scenario.TitleMenu) }));

            // Unlike the checks above, this parse is not guarded, so malformed ribbon XML throws
            // out of the method.
            var docRibbon = XDocument.Parse(GetCustomUI("Microsoft.Word.Document"));
            // This counts imageMso attributes on elements at every depth, not only top-level
            // buttons.
            int iconned = docRibbon.Descendants().Count(e => e.Attribute("imageMso") != null);
            // A group without a label attribute yields null, which string.Join writes as an empty
            // entry.
            log.AppendLine("Nút dùng icon Office (imageMso): " + iconned + "; nhóm: " + string.Join(", ", docRibbon.Descendants().Where(e => e.Name.LocalName == "group").Select(g => (string)g.Attribute("label"))));
        }
    }
}
