using System;
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    // Lớp tầm thấp gọi Word qua late-binding — KHÔNG tham chiếu Word PIA.
    internal sealed partial class WordOps
    {
        // Font KÝ TỰ được giữ nguyên. Symbol/Wingdings/Marlett là các font BIỂU TƯỢNG:
        // dấu tích, mũi tên bằng các font này phải giữ, đổi sang font thường thì hỏng ký tự.
        private static readonly HashSet<string> KeepFonts = new HashSet<string>(
            StringComparer.OrdinalIgnoreCase)
        { "Symbol", "Wingdings", "Wingdings 2", "Wingdings 3", "Webdings", "Marlett", "MT Extra", "Cambria Math" };

        // Loại bản sao: nhãn kèm hậu tố.
        public static readonly string[][] CopyKinds = new string[][]
        {
            new string[] { "SAO Y", "SY" }, new string[] { "SAO LỤC", "SL" }, new string[] { "TRÍCH SAO", "TS" },
        };

        // Các vai thuộc phần nội dung văn bản.
        private static readonly HashSet<string> BodyRoles = new HashSet<string>() { "can_cu", "dieu", "noi_dung" };

        // Nhóm vai trò của template → danh sách vai.
        public static readonly Dictionary<string, string[]> RoleGroups = new Dictionary<string, string[]>()
        {
            { "header",    new string[] { "co_quan_chu_quan", "co_quan_ban_hanh", "quoc_hieu", "tieu_ngu", "so_ky_hieu", "dia_danh_ngay", "trich_yeu_cong_van" } },
            { "title",     new string[] { "ten_loai", "trich_yeu", "kinh_gui" } },
            { "body",      new string[] { "can_cu", "chuong_muc", "dieu", "noi_dung" } },
            { "signature", new string[] { "noi_nhan_tieu_de", "noi_nhan_muc", "quyen_han_ky", "chuc_vu_ky", "ho_ten_ky" } },
        };

        public void InsertPortraitSection()
        {
            dynamic doc = Doc;
            Batch<int>("Chèn trang dọc", () =>
            {
                // The break goes at the start of the selection; the empty range start..start keeps any
                // selected text from being replaced.
                int start = (int)app.Selection.Start;
                // 2 = ngắt section sang trang mới
                doc.Range(start, start).InsertBreak(SectionBreakNextPage);
                // The break character sits at start, so start + 1 is the first position of the new
                // section, and Item(1) there is that new section, not the one before the break.
                dynamic setup = doc.Range(start + 1, start + 1).Sections.Item(1).PageSetup;
                // 0 = trang dọc
                setup.Orientation = 0;
                // Size and orientation are set explicitly so the new section does not keep the
                // previous section's layout, such as landscape.
                setup.PageWidth = Mm(210.0);
                setup.PageHeight = Mm(297.0);
                setup.TopMargin = Mm(pack.MarginTopMm);
                setup.BottomMargin = Mm(pack.MarginBottomMm);
                setup.LeftMargin = Mm(pack.MarginLeftMm);
                setup.RightMargin = Mm(pack.MarginRightMm);
                // This leaves the cursor inside the new portrait section.
                doc.Range(start + 1, start + 1).Select();
                return 0;
            });
        }

        // Áp lề theo quy cách, gộp trong một khối lệnh.
        public void ApplyPageSetupNow()
        {
            dynamic doc = Doc;
            Batch<int>("Căn lề A4", delegate
            {
                ApplyPageSetup(doc);
                return 0;
            });
        }
    }
}
