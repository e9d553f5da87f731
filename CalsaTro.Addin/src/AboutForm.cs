using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalsaTro.Addin
{
    /// <summary>Giới thiệu: logo, phiên bản và nút kiểm tra cập nhật.</summary>
    internal sealed class AboutForm : KsDialog
    {
        public AboutForm(bool autoUpdate = true, Action<bool> setAutoUpdate = null,
                         Action<IWin32Window> checkUpdate = null)
            : base("Giới thiệu", "Giới thiệu", null, 580, 210)
        {
            // ---- Cột trái: logo ----
            Body.Controls.Add(new PictureBox
            {
                Left = 0, Top = 4, Width = 128, Height = 128, SizeMode = PictureBoxSizeMode.Zoom,
                Image = Brand.Logo, BackColor = Color.Transparent
            });

            // ---- Cột phải: chữ ----
            const int X = 152;
            // The text column takes all of the body width that is left to the right of the logo
            // column.
            int W = Body.Width - X;
            Body.Controls.Add(KsDialog.Lbl("CALSATRO", X, 0, W, Theme.Semi(18f), Theme.Text, 36));
            Body.Controls.Add(KsDialog.Lbl("Phiên bản " + Brand.Version, X, 38, W, Theme.Body, Theme.TextMuted));
            Label desc = KsDialog.Lbl("Chuẩn hóa thể thức và tạo văn bản mới trong Microsoft Word, theo Nghị định 30/2020/NĐ-CP và Hướng dẫn 05-HD/VPTW (văn bản của Đảng).",
                         X, 66, W);
            Body.Controls.Add(desc);
            // The rows below are placed from the bottom of the description label, so they move
            // down when the description takes more height.
            int y = desc.Bottom + 10;
            Body.Controls.Add(KsDialog.Lbl("Tác giả", X, y, 64, null, Theme.TextMuted));
            Body.Controls.Add(KsDialog.Lbl("Nguyễn Văn An", X + 64, y, W - 64, Theme.BodyBold));
            var web = new LinkLabel
            {
                Left = X + 64, Top = y + 22, Width = 200, Height = 20, Text = "https://author.example",
                LinkColor = Theme.Primary, ActiveLinkColor = Theme.PrimaryPressed, BackColor = Color.Transparent,
                LinkBehavior = LinkBehavior.HoverUnderline
            };
            web.LinkClicked += (o, e) => Brand.OpenWebsite();
            Body.Controls.Add(web);
            Body.Controls.Add(KsDialog.Lbl("© " + DateTime.Now.Year + " Nguyễn Văn An. Bảo lưu mọi quyền.", X, y + 48, W, Theme.Small, Theme.TextMuted));

            CheckBox auto = KsDialog.Check("Tự động kiểm tra cập nhật khi mở Word", X, y + 72, W, autoUpdate);
            // The body must be at least 132 pixels tall so the 128-pixel logo at top 4 fits, and
            // tall enough for the checkbox if the text column runs lower. That is why this call
            // comes after the checkbox has its position.
            SetBodyHeight(580, Math.Max(132, auto.Bottom));
            // When no callback is given, ticking the box changes only the box itself and nothing
            // is stored.
            auto.CheckedChanged += (o, e) => setAutoUpdate?.Invoke(auto.Checked);
            Body.Controls.Add(auto);

            // Nút dưới: bên trái là hành động phụ, bên phải là Đóng
            AddButton("Kiểm tra cập nhật", ButtonKind.Secondary, (o, e) => checkUpdate?.Invoke(this), start: true);
            AddButton("Hướng dẫn sử dụng", ButtonKind.Ghost, (o, e) => Brand.OpenHelp(), start: true);
            VButton close = AddButton("Đóng", ButtonKind.Primary, (o, e) => Close());
            // Enter and Escape both close the dialog.
            AcceptButton = close; CancelButton = close;
        }
    }
}
