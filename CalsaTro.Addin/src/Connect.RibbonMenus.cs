/*
 * Builds the add-in's dynamic Ribbon menu XML and its Word right-click menus, and handles the
 * clicks those menus send back. Each builder starts from MenuNs, appends buttons whose tag carries
 * the data the handler needs, and closes with "</menu>". Handlers read that tag with Tag(control),
 * run their work inside Guard, and act through a WordOps built from the shared app and settings.
 * Tags take three forms: "packId|typeName" for creation, a list index for agencies and signers,
 * and a role key for quick formatting.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// The tag is a role key from the context menu's "quick format" submenu, such as "dieu".
        /// ApplyRoleToSelection returns a count, and zero means nothing was formatted, so the user
        /// gets a hint to put the cursor in a paragraph first.
        /// </summary>
        public void OnRole(object control)
        {
            string role = Tag(control);
            Guard(owner =>
            {
                var n = new WordOps(app, settings).ApplyRoleToSelection(role);
                if (n == 0)
                    Ui.Info(owner, "Hãy đặt con trỏ vào đoạn văn (hoặc bôi đen các đoạn) cần định dạng rồi chọn lại.");
            });
        }

        public void OnCreateType(object control)
        {
            // The tag is split on '|'. A menu button gives "packId|typeName", while the "open
            // dialog" button gives only a pack id, so the type name becomes null. parts[0] always
            // exists because Split returns at least one element.
            var parts = Tag(control).Split('|');
            Guard(owner => CreateNew(owner, parts[0], parts.Length > 1 ? parts[1] : null));
        }

        private void CreateNew(IWin32Window owner, string packId, string typeName)
        {
            // A null pack id falls back to the current settings pack, so the dialog always
            // receives a pack.
            using (var f = new CreateDocForm(settings, packId ?? settings.RulePackId, typeName))
            {
                if (f.ShowDialog(owner) != DialogResult.OK) return;
                // The pack chosen in the dialog becomes the saved default. The pack dropdown and
                // the title menu are invalidated so the Ribbon queries them again, because
                // GetTitleMenu reads settings.Pack.
                if (settings.RulePackId != f.ChosenPackId)
                {
                    settings.RulePackId = f.ChosenPackId;
                    Invalidate("ddPack", "mnuTitle");
                }
                // Settings are saved after every confirmed dialog, whether or not the pack
                // changed.
                SaveSettings();
                // settings.RulePackId now equals the chosen pack, so OpsFor takes its first branch
                // and returns a WordOps on the live settings.
                var ops = OpsFor(f.ChosenPackId);
                Busy(owner, "Tạo " + f.ChosenType.Name.ToLowerInvariant(), () => ops.CreateDocument(f.ChosenType, f.Info));
            }
        }

        /// <summary>Gallery menu below "New": every document type of each pack, the
        /// current pack first, then a button that opens the create dialog.</summary>
        public string GetCreateMenu(object control)
        {
            // Menus whose control id starts with "h" get the prefix "hcr" instead of "cr". This
            // keeps button ids unique when the same gallery appears in two places. If reading Id
            // fails, the prefix stays "cr".
            string ns = "cr"; try { if (((dynamic)control).Id.StartsWith("h")) ns = "hcr"; } catch { }
            var sb = new System.Text.StringBuilder(MenuNs);
            // The current pack gets sort key 0 and every other pack gets 1. OrderBy is stable, so
            // the other packs keep their RulePack.All order. A null settings gives null, which
            // matches no non-null pack id.
            foreach (var p in RulePack.All.OrderBy(p => p.Id == (settings?.RulePackId) ? 0 : 1).ToList())
            {
                // pi is the pack's position in RulePack.All, not in the sorted list, so its ids do
                // not change when the current pack changes. For example, with three packs and the
                // third one current, the first submenu is still "crP2".
                int pi = RulePack.All.ToList().IndexOf(p);
                string header = p.IsParty ? "⭐ Văn bản của Đảng (" + p.ShortName + ")" : "🏛️ Văn bản hành chính (" + p.ShortName + ")";
                sb.Append($"<menu id=\"{ns}P{pi}\" label=\"{EscapeXml(header)}\" imageMso=\"FileNewDefault\">");
                // A separator goes in only when the group changes after at least one button,
                // because lastGroup starts at -1. For groups 0, 0, 1 in pack 0, one separator
                // "crS0_2" appears before the third button.
                int lastGroup = -1;
                for (int i = 0; i < p.DocTypes.Count; i++)
                {
                    var d = p.DocTypes[i];
                    if (d.Group != lastGroup && lastGroup >= 0)
                        sb.Append($"<menuSeparator id=\"{ns}S{pi}_{i}\" />");
                    lastGroup = d.Group;
                    // The tag "packId|name" is what OnCreateType splits. Both parts are escaped,
                    // since names can contain XML-special characters.
                    sb.Append($"<button id=\"{ns}{pi}_{i}\" label=\"{EscapeXml(d.Name)}\" tag=\"{EscapeXml(p.Id + "|" + d.Name)}\" onAction=\"OnCreateType\" />");
                }
                sb.Append("</menu>");
            }
            sb.Append("<menuSeparator id=\"" + ns + "Sep\" />");
            // This button's tag holds only a pack id, "ND30" if settings is null. OnCreateType
            // therefore opens the dialog with no type name.
            sb.Append("<button id=\"" + ns + "Open\" label=\"Mở hộp Tạo văn bản (chọn loại, điền thông tin)...\" imageMso=\"FileNewDefault\" tag=\"" + EscapeXml(settings?.RulePackId ?? "ND30") + "\" onAction=\"OnCreateType\" />");
            sb.Append("</menu>");
            return sb.ToString();
        }

        /// <summary>Right-click menus inside Word: our commands sit under a CALSATRO
        /// submenu, separated above.</summary>
        private static string ContextMenusXml()
        {
            // The same CALSATRO submenu is added to five built-in Word context menus. Each menu's
            // short prefix (ns) goes into every id, so the repeated buttons stay unique across
            // menus.
            var sb = new System.Text.StringBuilder("<contextMenus>");
            var menus = new (string id, string ns)[]
            {
                ("ContextMenuText","cT"), ("ContextMenuList","cL"), ("ContextMenuSpell","cS"),
                ("ContextMenuGrammar","cG"), ("ContextMenuTextTable","cB")
            };
            // Each pair is a role key, used as the button tag and read by OnRole, and the label
            // shown to the user.
            var quick = new[] { ("ten_loai","Tên loại văn bản"), ("trich_yeu","Trích yếu nội dung"),
                ("can_cu","Căn cứ ban hành"), ("chuong_muc","Phần, chương, mục"), ("dieu","Điều"),
                ("noi_dung","Đoạn nội dung"), ("noi_nhan_tieu_de","Chữ \"Nơi nhận:\""),
                ("noi_nhan_muc","Danh sách nơi nhận"), ("quyen_han_ky","Quyền hạn ký"),
                ("chuc_vu_ky","Chức vụ người ký"), ("ho_ten_ky","Họ tên người ký") };
            foreach (var m in menus)
            {
                string ns = m.ns;
                sb.Append($"<contextMenu idMso=\"{m.id}\"><menuSeparator id=\"{ns}Sep0\" />");
                sb.Append($"<menu id=\"{ns}Ks\" label=\"CALSATRO\" getImage=\"GetImage\">");
                sb.Append(MenuButton("btnStdSel", "Chuẩn hóa đoạn đang chọn", "AutoFormat", ns));
                // Table commands appear only in the table-text context menu, whose prefix is "cB".
                if (ns == "cB")
                {
                    sb.Append($"<menuSeparator id=\"{ns}SepT\" />");
                    sb.Append(MenuButton("btnTableFit", "Căn bảng khít nội dung", "TableAutoFitContents", ns));
                    sb.Append(MenuButton("btnTableWidth", "Co bảng vừa lề trang", "TableProperties", ns));
                    sb.Append(MenuButton("btnTableRepeat", "Lặp lại hàng tiêu đề khi sang trang", null, ns));
                    sb.Append(MenuButton("btnTableJump", "Sửa bảng bị đẩy sang trang sau", null, ns));
                }
                sb.Append($"<menuSeparator id=\"{ns}Sep1\" />");
                sb.Append(MenuButton("btnBulletDash", "Thêm gạch đầu dòng ( - )", "BulletsGallery", ns));
                sb.Append(MenuButton("btnBulletPlus", "Thêm dấu cộng ( + ) cho ý cấp 2", null, ns));
                sb.Append(MenuButton("btnBulletOff", "Bỏ gạch đầu dòng", null, ns));
                sb.Append($"<menuSeparator id=\"{ns}Sep2\" />");
                sb.Append($"<menu id=\"{ns}Quick\" label=\"Định dạng nhanh là...\" imageMso=\"QuickStylesGallery\">");
                // Ids run from Role0 to Role10 under each prefix. The tag is not escaped because
                // the keys are plain ASCII.
                for (int i = 0; i < quick.Length; i++)
                    sb.Append($"<button id=\"{ns}Role{i}\" label=\"{EscapeXml(quick[i].Item2)}\" tag=\"{quick[i].Item1}\" onAction=\"OnRole\" />");
                sb.Append("</menu>");
                sb.Append($"<menu id=\"{ns}Case\" label=\"Kiểu chữ\" imageMso=\"ChangeCaseGallery\">");
                sb.Append(MenuButton("btnCapStartsSel", "Viết hoa chữ đầu đoạn", null, ns));
                sb.Append(MenuButton("btnCaseUpper", "CHỮ IN HOA", null, ns));
                sb.Append(MenuButton("btnCaseLower", "chữ thường", null, ns));
                sb.Append(MenuButton("btnCaseSentence", "Viết hoa đầu câu", null, ns));
                sb.Append(MenuButton("btnCaseTitle", "Viết Hoa Đầu Mỗi Từ", null, ns));
                sb.Append("</menu>");
                sb.Append(MenuButton("btnRuleFull", "Kẻ dưới, dài bằng dòng chữ", "BorderBottom", ns));
                sb.Append(MenuButton("btnRuleShort", "Kẻ dưới, dài 1/3 đến 1/2 dòng chữ", "BorderInsideHorizontal", ns));
                sb.Append(MenuButton("btnRuleRemove", "Xóa đường kẻ", "BorderNone", ns));
                sb.Append($"<menuSeparator id=\"{ns}Sep3\" />");
                sb.Append(MenuButton("btnPlaceDate", "Chèn địa danh, ngày tháng hôm nay", "DateAndTimeInsert", ns));
                sb.Append(MenuButton("btnFixVniSel", "Chữ VNI lỗi dấu → Unicode", "ReplaceDialog", ns));
                sb.Append(MenuButton("btnFixTcvnSel", "Chữ TCVN3 lỗi dấu → Unicode", null, ns));
                sb.Append("</menu></contextMenu>");
            }
            sb.Append("</contextMenus>");
            return sb.ToString();
        }

        public void OnUrgency(object control)
        {
            var level = Tag(control);
            Guard(owner => new WordOps(app, settings).InsertUrgency(level));
        }

        /// <summary>
        /// With no pack, or the current one, the live settings are used. For any other pack, a
        /// clone gets the pack id, and settings.RulePackId itself is not assigned.
        /// </summary>
        private WordOps OpsFor(string packId)
        {
            if (packId == null || packId == settings.RulePackId)
                return new WordOps(app, settings);
            var s = settings.Clone(); s.RulePackId = packId;
            return new WordOps(app, s);
        }

        public void OnQuickType(object control)
        {
            // Library buttons use the same "packId|typeName" tag as the create gallery, so they
            // open the same create dialog.
            OnCreateType(control);
        }

        /// <summary>Escape dynamic menu text before embedding it as Ribbon XML attributes.</summary>
        private static string EscapeXml(string v) { return System.Security.SecurityElement.Escape(v ?? ""); }

        public string GetLibraryMenu(object control)
        {
            var sb = new System.Text.StringBuilder(MenuNs);
            sb.Append("<button id=\"btnTemplates\" label=\"📚 Khám phá thư viện biểu mẫu...\" imageMso=\"FileNewDefault\" onAction=\"OnAction\" supertip=\"Tìm kiếm và dùng mọi biểu mẫu chuẩn và biểu mẫu của bạn.\" />");
            sb.Append("<menuSeparator id=\"libSep\" />");
            {
                // Packs are listed in RulePack.All order. pi counts them the same way IndexOf does
                // in GetCreateMenu, giving ids "libP0", "libP1" and so on.
                int pi = 0;
                foreach (var p in RulePack.All)
                {
                    string header = p.IsParty ? "⭐ Văn bản của Đảng (" + p.ShortName + ")" : "🏛️ Văn bản hành chính (" + p.ShortName + ")";
                    sb.Append($"<menu id=\"libP{pi}\" label=\"{EscapeXml(header)}\" imageMso=\"FileSaveAsWordDocx\">");
                    for (int i = 0; i < p.DocTypes.Count; i++)
                        sb.Append($"<button id=\"lib{pi}_{i}\" label=\"{EscapeXml("Mẫu " + p.DocTypes[i].Name)}\" imageMso=\"FileSaveAsWordDocx\" tag=\"{EscapeXml(p.Id + "|" + p.DocTypes[i].Name)}\" onAction=\"OnQuickType\" />");
                    sb.Append("</menu>");
                    pi++;
                }
            }
            sb.Append("</menu>");
            return sb.ToString();
        }

        /// <summary>User templates and the "my own library" features.</summary>
        public string GetMyTemplates(object control)
        {
            var sb = new System.Text.StringBuilder(MenuNs);
            sb.Append("<button id=\"btnMyManager\" label=\"⚙️ Quản lý và chỉnh sửa biểu mẫu của tôi...\" imageMso=\"AccountSettings\" onAction=\"OnAction\" />");
            sb.Append("<button id=\"btnMyAdd\" label=\"➕ Thêm biểu mẫu mới vào thư viện...\" imageMso=\"TableInsert\" onAction=\"OnAction\" />");
            sb.Append("<button id=\"btnSaveTemplate\" label=\"Lưu văn bản đang mở thành mẫu\" imageMso=\"FileSaveAsWordDocx\" onAction=\"OnAction\" />");
            sb.Append("<menuSeparator id=\"mySep\" title=\"Danh sách biểu mẫu của tôi\" />");
            // The list is capped at 60 files, so ids run from my0 to my59. The label is the file
            // name without its extension, and the tag is the full path returned by Files.
            var files = MyTemplatesForm.Files(store).Take(60).ToList();
            // With no files, a disabled placeholder button is shown so the menu is not left
            // without items after the separator.
            if (files.Count == 0) sb.Append("<button id=\"myNone\" label=\"(Chưa có mẫu nào)\" enabled=\"false\" />");
            for (int i = 0; i < files.Count; i++)
                sb.Append($"<button id=\"my{i}\" label=\"{EscapeXml(Path.GetFileNameWithoutExtension(files[i]))}\" imageMso=\"FileSaveAsWordDocx\" tag=\"{EscapeXml(files[i])}\" onAction=\"OnMyTemplate\" />");
            sb.Append("</menu>");
            return sb.ToString();
        }

        public string GetAgenciesMenu(object control)
        {
            var sb = new System.Text.StringBuilder(MenuNs);
            // The tag is the list index, read back by OnAgency. The entry at ActiveAgency gets a
            // "default" suffix. A null entry yields an empty label apart from that suffix.
            for (int i = 0; i < settings.Agencies.Count; i++)
                sb.Append($"<button id=\"ag{i}\" label=\"{EscapeXml(settings.Agencies[i]?.ToString() + (i == settings.ActiveAgency ? " (mặc định)" : ""))}\" imageMso=\"TableInsert\" tag=\"{i}\" onAction=\"OnAgency\" />");
            sb.Append("<menuSeparator id=\"agSep\" /><button id=\"agEdit\" label=\"Sửa, thêm cơ quan...\" imageMso=\"AccountSettings\" onAction=\"OnAction\" />");
            sb.Append("</menu>");
            return sb.ToString();
        }

        public string GetSignersMenu(object control)
        {
            var sb = new System.Text.StringBuilder(MenuNs);
            for (int i = 0; i < settings.Signers.Count; i++)
                sb.Append($"<button id=\"sg{i}\" label=\"{EscapeXml(settings.Signers[i]?.ToString() + (i == settings.ActiveSigner ? " (mặc định)" : ""))}\" imageMso=\"SignatureLineInsert\" tag=\"{i}\" onAction=\"OnSigner\" />");
            sb.Append("<menuSeparator id=\"sgSep\" /><button id=\"sgEdit\" label=\"Sửa, thêm người ký và nơi nhận...\" imageMso=\"AccountSettings\" onAction=\"OnAction\" />");
            sb.Append("</menu>");
            return sb.ToString();
        }

        /// <summary>Title menu built from the active pack, one command per document type.</summary>
        public string GetTitleMenu(object control)
        {
            var pack = settings.Pack;
            var sb = new System.Text.StringBuilder(MenuNs);
            for (int i = 0; i < pack.DocTypes.Count; i++)
            {
                var d = pack.DocTypes[i];
                // Official letters (IsCongVan) are labelled as subject line plus addressee. Other
                // types show the name in upper case plus the subject summary.
                string cap = d.IsCongVan ? "Trích yếu " + d.Name + " (Kính gửi...)" : "Tiêu đề " + d.Name.ToUpperInvariant() + " và trích yếu";
                sb.Append($"<button id=\"tt{i}\" label=\"{EscapeXml(cap)}\" imageMso=\"FileSaveAsWordDocx\" tag=\"{EscapeXml(d.Name)}\" onAction=\"OnTitleType\" />");
            }
            sb.Append("<menuSeparator id=\"ttSep\" />");
            sb.Append("<button id=\"btnTitle\" label=\"Tên loại và trích yếu (tự nhập trích yếu)...\" imageMso=\"TextAlignCenter\" onAction=\"OnAction\" />");
            sb.Append("<button id=\"btnAppendix2\" label=\"Phụ lục văn bản...\" imageMso=\"HeaderFooterInsert\" onAction=\"OnAction\" />");
            sb.Append("</menu>");
            return sb.ToString();
        }

        public void OnAgency(object control)
        {
            // If the tag is not a number, TryParse leaves idx at 0, and the bounds check then
            // decides whether agency 0 is used.
            int.TryParse(Tag(control), out int idx);
            Guard(owner => { var ops = new WordOps(app, settings); if (idx >= 0 && idx < settings.Agencies.Count) InsertHeaderChecked(ops, settings.Agencies[idx], owner); });
        }

        public void OnSigner(object control)
        {
            int.TryParse(Tag(control), out int idx);
            Guard(owner =>
            {
                // An index out of range, for example after a signer was removed before the menu
                // was rebuilt, does nothing.
                if (idx < 0 || idx >= settings.Signers.Count) return;
                new WordOps(app, settings)
                       .InsertSignatureAtCursor(settings.Signers[idx]);
            });
        }

        public void OnSigTemplate(object control)
        {
            // The tag is "authority|position", with the position empty when it is missing. The
            // signer's name comes from the current signer, or the placeholder "Họ và tên" when
            // that name is blank.
            var bits = Tag(control).Split('|');
            Guard(owner =>
            {
                var me = settings.Signer;
                var s = new SignerProfile { Authority = bits[0], Position = bits.Length > 1 ? bits[1] : "", FullName = string.IsNullOrWhiteSpace(me.FullName) ? "Họ và tên" : me.FullName };
                // Authorities beginning with "T/M", "K/T" or "T/L" force the HD36 pack. Any other
                // authority passes null, so OpsFor uses the current pack.
                string pack = (s.Authority.StartsWith("T/M") || s.Authority.StartsWith("K/T") || s.Authority.StartsWith("T/L")) ? "HD36" : null;
                OpsFor(pack).InsertSignatureAtCursor(s);
            });
        }

        public void OnTitleType(object control)
        {
            string name = Tag(control);
            Guard(owner =>
            {
                var ops = new WordOps(app, settings);
                // The name is matched exactly within the current pack. If no type matches, the
                // pack's first document type is used. The subject and recipient text are passed as
                // empty strings.
                var d = ops.Pack.DocTypes.FirstOrDefault(x => x.Name == name) ?? ops.Pack.DocTypes[0];
                ops.InsertTitleAtCursor(d, "", "");
            });
        }
    }
}
