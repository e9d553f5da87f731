/*
 * Maps a Ribbon control id to one action on the active Word document and reports the outcome to
 * the user. Run builds a WordOps from the shared app and settings on each click. A switch on the
 * id then calls a WordOps method directly, or wraps longer work in Busy with a progress title and
 * uses its result. Some ids hand off to other Connect methods such as Detect, Spell, Insert or
 * Templates. Most branches turn the returned count, flag or text into a Ui.Info message, and
 * destructive ones ask Ui.Confirm first. The dictionary branches read and write the user word file
 * through store and then set checker to null. Ids that match no case do nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Entry point of the add-in: COM connection to Word's extensibility, the Ribbon tab
    /// and the click handlers.
    /// </summary>
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // ---------- command dispatch ----------

        private void Run(string id, IWin32Window owner)
        {
            // A fresh WordOps per click picks up the current app and settings at the moment of the
            // click. Branches that need a specific rule pack build their own instance through
            // OpsFor instead of using this one.
            WordOps ops = new WordOps(app, settings);
            switch (id)
            {
                // ---- Chuẩn hóa ----
                case "btnAuto": AutoStandardize(ops, owner); break;
                // Undo runs directly, with no Busy wrapper and no message.
                case "btnUndo": ops.Undo(); break;
                case "btnDetect": Detect(ops, owner); break;
                case "btnAudit":
                    {
                        // Busy shows the title while ops.Audit runs with Checker. Its string
                        // result becomes the body of a modal ReportForm, whose subtitle names the
                        // active pack through ops.Pack.Name. The using block disposes the form
                        // once ShowDialog returns.
                        string report = Busy(owner, "Rà soát thể thức văn bản", () => ops.Audit(Checker));
                        using (var r = new ReportForm("Rà soát thể thức", report,
                            "Báo cáo rà soát thể thức",
                            "Kết quả kiểm tra khổ giấy, lề, phông chữ, cỡ chữ và các thành phần thể thức theo " + ops.Pack.Name + "."))
                            r.ShowDialog(owner);
                        break;
                    }
                case "btnDelAllComments":
                    // The confirmation comes first because this removes every comment, including
                    // ones users wrote. The count message appears only if the user agrees.
                    if (Ui.Confirm(owner, "Xóa tất cả nhận xét trong văn bản, kể cả nhận xét của người dùng?"))
                        Ui.Info(owner, "Đã xóa " + Busy(owner, "Xóa nhận xét", () => ops.DeleteAllComments()) + " nhận xét. Có thể Ctrl+Z để hoàn tác.");
                    break;
                case "btnPartHeader":
                    {
                        // The result counts the header lines that were standardized. Zero means no
                        // header block was recognised, so the user is offered an insertion at the
                        // start of the document using the guessed document type, settings.Agency
                        // and an empty last argument.
                        int n = Busy(owner, "Chuẩn hóa tiêu đề đầu trang", () => ops.StandardizeGroup("header"));
                        if (n > 0)
                            Ui.Info(owner, string.Format("Đã chuẩn hóa {0} dòng của phần tiêu đề đầu trang (quốc hiệu, tiêu ngữ, cơ quan, số ký hiệu, ngày tháng).", n));
                        else if (Ui.Confirm(owner, "Không thấy phần quốc hiệu, tên cơ quan, số ký hiệu trong văn bản. Chèn tiêu đề của cơ quan mặc định (" + settings.Agency + ") vào đầu văn bản?"))
                            ops.InsertHeaderAtStart(ops.GuessDocType(), settings.Agency, "");
                        break;
                    }
                case "btnPartTitle":
                    {
                        int n = Busy(owner, "Chuẩn hóa tên loại và trích yếu", () => ops.StandardizeGroup("title"));
                        // Unlike the header and signature branches, a zero count here inserts
                        // nothing. It only points the user to the insert command.
                        Ui.Info(owner, n > 0 ? string.Format("Đã căn giữa, định dạng {0} dòng tên loại, trích yếu, kính gửi.", n) : "Không nhận diện được tên loại, trích yếu. Dùng Chèn → Tên loại trích yếu để chèn.");
                        break;
                    }
                case "btnPartBody":
                    {
                        int n = Busy(owner, "Chuẩn hóa đề mục và nội dung", () => ops.StandardizeGroup("body"));
                        // The message is shown even when n is 0. In its text, n is the number of
                        // heading, article and legal-basis paragraphs, not the number of body
                        // paragraphs touched.
                        Ui.Info(owner, string.Format("Đã chuẩn hóa nội dung: căn đều, thụt đầu dòng, giãn dòng, cách đoạn; định dạng {0} đoạn đề mục, điều, căn cứ.", n));
                        break;
                    }
                case "btnPartSign":
                    {
                        int n = Busy(owner, "Chuẩn hóa chữ ký và nơi nhận", () => ops.StandardizeGroup("signature"));
                        if (n > 0)
                            Ui.Info(owner, string.Format("Đã chuẩn hóa {0} dòng của khối nơi nhận và chữ ký.", n));
                        else if (Ui.Confirm(owner, "Không thấy khối nơi nhận, chữ ký. Chèn khối của người ký mặc định (" + settings.Signer + ") ở cuối văn bản?"))
                        {
                            // Selecting the last character puts the cursor at the end of the
                            // document, so InsertSignatureAtCursor places the block there.
                            ops.Doc.Characters.Last.Select();
                            ops.InsertSignatureAtCursor(settings.Signer);
                        }
                        break;
                    }
                case "btnTables":
                    {
                        // FormatTables returns how many ruled tables were changed. The zero
                        // message states that unruled header and signature tables are left
                        // untouched.
                        int n = Busy(owner, "Chuẩn hóa bảng", () => ops.FormatTables());
                        Ui.Info(owner, n == 0
                            ? "Không có bảng kẻ ô nào (bảng phần đầu, chữ ký không kẻ ô được giữ nguyên)."
                            : string.Format("Đã chuẩn hóa {0} bảng: vừa lề trang, căn giữa, lặp dòng tiêu đề, không tách dòng khi sang trang.", n));
                        break;
                    }
                // StandardizeSelection returns an object, and only its Paragraphs count is
                // reported.
                case "btnStdSel": Ui.Info(owner, string.Format("Đã chuẩn hóa {0} đoạn trong vùng chọn.", Busy(owner, "Chuẩn hóa vùng chọn", () => ops.StandardizeSelection()).Paragraphs)); break;
                case "btnEmpty": Ui.Info(owner, "Đã xóa " + Busy(owner, "Xóa dòng trống thừa", () => ops.RemoveExtraEmptyParagraphs()) + " dòng trống thừa."); break;
                case "btnListToText":
                    // The result of ConvertListNumbersToText is not read, so the confirmation
                    // message is the same whatever was converted.
                    Busy(owner, "Đổi số thứ tự tự động thành chữ", () => ops.ConvertListNumbersToText());
                    Ui.Info(owner, "Đã chuyển số thứ tự tự động thành chữ (không còn tự nhảy số).");
                    break;
                case "btnCreate":
                    // A new document is created from the configured rule pack id, with null as the
                    // third argument.
                    CreateNew(owner, settings.RulePackId, null);
                    break;

                case "btnBulletDash":
                case "btnBulletPlus":
                case "btnBulletOff":
                    {
                        // The id selects the bullet character: "-" for dash, "+" for plus, and an
                        // empty string for off. The empty string means removal, and the message
                        // wording depends on it.
                        string ch = id == "btnBulletDash" ? "-" : (id == "btnBulletPlus" ? "+" : "");
                        // Item1 counts the paragraphs changed and Item2 counts the headings
                        // skipped. With (2,1) the full message reports both counts. With (0,0) the
                        // user is told the selection already has this bullet state. With (3,0)
                        // nothing is shown.
                        Tuple<int, int> r = ops.Bullets(ch);
                        if (r.Item2 > 0)
                            Ui.Info(owner, string.Format("Đã {0} {1} đoạn. Bỏ qua {2} đề mục (I., 1., a), Điều..., dòng in hoa hoặc in đậm làm tiêu đề).",
                                ch.Length > 0 ? "thêm dấu \"" + ch + "\" cho" : "bỏ gạch đầu dòng ở", r.Item1, r.Item2));
                        else if (r.Item1 == 0)
                            Ui.Info(owner, ch.Length > 0 ? "Các đoạn đang chọn đã có dấu \"" + ch + "\"." : "Các đoạn đang chọn không có gạch đầu dòng.");
                        break;
                    }

                // ---- Kẻ đường ngay dưới dòng ----
                case "btnRuleFull":
                case "btnRuleShort":
                    {
                        // The width is a fraction: 1 for a full rule and 0.4 for a short one. A
                        // return of 0 means no rule was drawn, so the user is asked to place the
                        // cursor on the text line.
                        double width = id == "btnRuleFull" ? 1 : 0.4;
                        if (ops.RuleUnder(width) == 0)
                            Ui.Info(owner, "Hãy đặt con trỏ vào dòng chữ cần kẻ đường bên dưới.");
                        break;
                    }
                case "btnRuleRemove":
                    {
                        // The count covers the selected lines and the line right after them, as
                        // the zero message says.
                        int n = ops.RemoveRules();
                        Ui.Info(owner, n == 0 ? "Không thấy đường kẻ nào ở các dòng đang chọn (và dòng ngay sau)." : string.Format("Đã xóa {0} đường kẻ.", n));
                        break;
                    }

                // ---- Viết hoa chữ cái đầu ----
                case "btnCapStarts":
                case "btnCapStartsSel":
                    {
                        // The flag is true only for btnCapStartsSel, which limits the work to the
                        // selection. btnCapStarts passes false.
                        int n = Busy(owner, "Viết hoa chữ đầu đoạn", () => ops.CapitalizeParagraphStarts(id == "btnCapStartsSel"));
                        Ui.Info(owner, n == 0
                            ? "Các đoạn đều đã viết hoa chữ cái đầu."
                            : string.Format("Đã viết hoa chữ cái đầu của {0} đoạn (sau gạch đầu dòng, số thứ tự nếu có). Dòng căn giữa và bảng được giữ nguyên.", n));
                        break;
                    }

                // ---- Chữ hoa, chữ thường ----
                case "btnCaseUpper": ops.ChangeCase(WordOps.CaseUpper); break;
                case "btnCaseLower": ops.ChangeCase(WordOps.CaseLower); break;
                case "btnCaseSentence": ops.ChangeCase(WordOps.CaseSentence); break;
                case "btnCaseTitle": ops.ChangeCase(WordOps.CaseTitleWord); break;

                // ---- Bảng ----
                case "btnTableFit":
                case "btnTableWidth":
                case "btnTableJump":
                    {
                        // The argument is true when the cursor is outside any table. The
                        // confirmation text below treats that result as every ruled table in the
                        // document.
                        var tables = ops.TargetTables(!ops.CursorInTable);
                        if (tables.Count == 0)
                        {
                            Ui.Info(owner, "Văn bản không có bảng kẻ ô nào. Đặt con trỏ trong bảng rồi bấm lại.");
                            break;
                        }
                        // From outside a table the user must agree before the action reaches all
                        // tables. Declining leaves the switch with nothing changed.
                        if (!ops.CursorInTable && !Ui.Confirm(owner, string.Format("Con trỏ không nằm trong bảng. Áp dụng cho tất cả {0} bảng có kẻ ô trong văn bản?", tables.Count)))
                            break;
                        // Only fitting to content runs under Busy. Fitting to width and fixing
                        // page jumps run directly and report their returned counts.
                        if (id == "btnTableFit")
                            Ui.Info(owner, string.Format("Đã căn {0} bảng khít nội dung: cột rộng theo chữ, cả bảng vừa lề trang, hàng cao vừa chữ, bỏ dòng trống thừa cuối ô.",
                                Busy(owner, "Căn bảng khít nội dung", () => ops.TablesFitContent(tables))));
                        else if (id == "btnTableWidth")
                            Ui.Info(owner, string.Format("Đã co {0} bảng vừa lề trái, phải của trang (căn giữa).", ops.TablesFitWidth(tables)));
                        else
                            Ui.Info(owner, string.Format("Đã xử lý {0} bảng: cho phép hàng ngắt qua trang, bỏ \"giữ với đoạn sau\", bỏ ngắt trang thủ công ngay trước bảng. Bảng nối tiếp ở trang đang còn chỗ trống.",
                                ops.FixTablePageJump(tables)));
                        break;
                    }
                case "btnTableRepeat":
                    // RepeatHeaderRows returns the count used in the message.
                    Ui.Info(owner, string.Format("Đã đặt {0} hàng đầu làm hàng tiêu đề: tự lặp lại ở đầu mỗi trang khi bảng sang trang mới.", ops.RepeatHeaderRows()));
                    break;

                case "btnPlaceDate":
                    ops.InsertPlaceDate(settings.Agency);
                    break;

                // ---- Sửa chữ lỗi phông ----
                case "btnFixTcvnSel":
                case "btnFixVniSel":
                    {
                        bool vni = id == "btnFixVniSel";
                        // The flag chooses VNI when true and TCVN3 when false. A zero count
                        // suggests the other encoding or the whole-document font converter. A
                        // nonzero count shows no message.
                        int n = ops.ConvertSelectionEncoding(vni);
                        if (n == 0)
                            Ui.Info(owner, "Đoạn đang chọn không có ký tự mã " + (vni ? "VNI" : "TCVN3") + " nào. Thử dòng chuyển mã còn lại, hoặc dùng \"Chuyển phông TCVN3, VNI sang Unicode\" nếu chữ vẫn đang ở phông .VnTime / VNI-Times.");
                        break;
                    }

                // ---- Số trang ----
                case "btnPnStd":
                    // The page-number methods return the message text themselves, and it is shown
                    // as is.
                    Ui.Info(owner, ops.PageNumbersStandard());
                    break;
                case "btnPnHere1":
                case "btnPnHereReal":
                    Ui.Info(owner, ops.PageNumbersFromCursor(id == "btnPnHereReal"));
                    break;
                case "btnPnRemove":
                    // Confirmation is required because every page number in headers and footers is
                    // removed.
                    if (Ui.Confirm(owner, "Xóa toàn bộ số trang trong đầu trang và chân trang? Có thể Ctrl+Z để hoàn tác."))
                        Ui.Info(owner, ops.RemovePageNumbers());
                    break;

                // ---- Từ điển của tôi ----
                case "btnDictOpen":
                    // An empty UTF-8 file is created if none exists, so Notepad always opens an
                    // existing file. The path is wrapped in quotes so spaces in it survive as a
                    // single argument.
                    if (!File.Exists(store.UserWordsPath))
                        File.WriteAllText(store.UserWordsPath, "", Encoding.UTF8);
                    checker = null;                          // reload next time
                    Process.Start("notepad.exe", "\"" + store.UserWordsPath + "\"");
                    break;
                case "btnDictExport":
                    {
                        // Words are trimmed, blanks are dropped, and duplicates are compared
                        // ignoring case, keeping the first spelling. For example, "Hà Nội", "hà
                        // nội" and " " export as one line.
                        List<string> words = store.LoadUserWords()
                            .Select(x => x.Trim()).Where(x => x.Length > 0).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                        // An empty list ends here, before any save dialog opens.
                        if (words.Count == 0)
                        {
                            Ui.Info(owner, "Từ điển của tôi chưa có từ nào. Thêm từ bằng nút \"Thêm vào từ điển của tôi\" trong Kiểm tra chính tả.");
                            break;
                        }
                        using (SaveFileDialog sfd = new SaveFileDialog())
                        {
                            sfd.Title = "Xuất từ điển của tôi";
                            sfd.Filter = "Tệp văn bản (*.txt)|*.txt";
                            // This is only the suggested file name; the user can change it in the
                            // dialog.
                            sfd.FileName = "tu-dien-CALSATRO.txt";
                            if (sfd.ShowDialog(owner) == DialogResult.OK)
                            {
                                // Encoding.UTF8 writes a byte order mark at the start of the
                                // exported file.
                                File.WriteAllLines(sfd.FileName, words, Encoding.UTF8);
                                Ui.Info(owner, string.Format("Đã xuất {0} từ ra {1}. Đồng nghiệp dùng \"Nhập từ điển từ tệp\" để gộp vào máy của họ.", words.Count, Path.GetFileName(sfd.FileName)));
                            }
                        }
                        break;
                    }
                case "btnDictImport":
                    {
                        using (OpenFileDialog ofd = new OpenFileDialog())
                        {
                            ofd.Title = "Nhập từ điển (mỗi dòng một từ)";
                            ofd.Filter = "Tệp văn bản (*.txt)|*.txt";
                            // Cancelling breaks out of the switch from inside the using block, so
                            // the dialog is still disposed.
                            if (ofd.ShowDialog(owner) != DialogResult.OK)
                                break;
                            // have starts with the existing words, trimmed and compared ignoring
                            // case. have.Add returns false for any word already present, so the
                            // filter drops both words that are already stored and repeats within
                            // the file. Lines starting with # are skipped. Example: existing "Sở";
                            // file lines "sở", "#ghi chú", "", "Phòng", "phòng" give add =
                            // ["Phòng"].
                            HashSet<string> have = new HashSet<string>(store.LoadUserWords().Select(x => x.Trim()), StringComparer.OrdinalIgnoreCase);
                            List<string> add = File.ReadAllLines(ofd.FileName, new UTF8Encoding(false))
                                .Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#") && have.Add(x)).ToList();
                            // ToList has already run the filter before this loop, so each new word
                            // is appended exactly once.
                            foreach (string w in add)
                                store.AppendUserWord(w);
                            // checker is cleared after the word file changes.
                            checker = null;
                            Ui.Info(owner, add.Count == 0 ? "Không có từ mới (các từ trong tệp đã có trong từ điển của bạn)." : string.Format("Đã thêm {0} từ mới vào Từ điển của tôi.", add.Count));
                        }
                        break;
                    }

                // ---- Mục lục ----
                case "btnToc": TableOfContents(ops, owner); break;
                case "btnTocUpdate": UpdateToc(ops, owner); break;
                // The four TOC level buttons share SetHeading and differ only in the WdHeading
                // value, with NotHeading clearing the level.
                case "btnTocL1": SetHeading(ops, owner, WdHeading.Level1); break;
                case "btnTocL2": SetHeading(ops, owner, WdHeading.Level2); break;
                case "btnTocL3": SetHeading(ops, owner, WdHeading.Level3); break;
                case "btnTocL0": SetHeading(ops, owner, WdHeading.NotHeading); break;
                case "btnTocRemove":
                    if (Ui.Confirm(owner, "Xóa mục lục khỏi văn bản? Đề mục trong văn bản giữ nguyên; có thể Ctrl+Z để hoàn tác."))
                        Ui.Info(owner, Busy(owner, "Xóa mục lục", () => ops.RemoveAllTocs()) ? "Đã xóa mục lục." : "Văn bản chưa có mục lục.");
                    break;

                // ---- Giới thiệu ----
                case "btnBrand":
                    // The form receives the auto-update state as the inverse of DisableAutoUpdate.
                    // Its toggle callback stores the inverse back and saves the settings at once.
                    // Its check callback runs CheckForUpdates through Guard, with the about form
                    // as owner.
                    using (AboutForm about = new AboutForm(!settings.DisableAutoUpdate,
                        on => { settings.DisableAutoUpdate = !on; SaveSettings(); },
                        aboutOwner => Guard(o => CheckForUpdates(aboutOwner))))
                        about.ShowDialog(owner);
                    break;

                // ---- Chèn khối ----
                case "btnHeaderAuto": InsertHeaderChecked(ops, settings.Agency, owner); break;
                case "btnHdrND30":
                case "btnHdrHD36":
                    {
                        // The header uses the ND30 or HD36 pack chosen by the id, not the pack of
                        // the shared ops.
                        WordOps o = OpsFor(id == "btnHdrND30" ? "ND30" : "HD36");
                        AgencyProfile agency = settings.Agency;
                        // For a party pack whose default agency's parent name does not start with
                        // "ĐẢNG" in upper case, the first configured agency whose parent starts
                        // with it, or whose name contains it, is used instead. Null names count as
                        // empty, and the default agency remains if no agency matches.
                        if (o.Pack.IsParty && !(agency.ParentAgency ?? "").ToUpperInvariant().StartsWith("ĐẢNG"))
                            agency = settings.Agencies.FirstOrDefault(a =>
                                (a.ParentAgency ?? "").ToUpperInvariant().StartsWith("ĐẢNG") ||
                                (a.AgencyName ?? "").ToUpperInvariant().Contains("ĐẢNG")) ?? agency;
                        InsertHeaderChecked(o, agency, owner);
                        break;
                    }
                case "btnPersonalMotto":
                    ops.InsertPersonalMotto();
                    break;
                case "btnInsertAll": Insert(ops, InsertMode.All, owner); break;
                case "btnSignAuto":
                    ops.InsertSignatureAtCursor(settings.Signer);
                    break;
                case "btnSign":
                    Insert(ops, InsertMode.Signature, owner);
                    break;
                case "btnTitle":
                    Insert(ops, InsertMode.Title, owner);
                    break;
                case "btnCopy0":
                case "btnCopy1":
                case "btnCopy2":
                    {
                        // The last character of the id gives the index. For "btnCopy2", '2' minus
                        // '0' is 2, which also selects the label from CopyKinds[2][0].
                        int k = id[id.Length - 1] - '0';
                        ops.InsertCopyBlock(k, settings.Agency, settings.Signer);
                        Ui.Info(owner, "Đã chèn khối " + WordOps.CopyKinds[k][0] + " ở cuối văn bản (cơ quan và người ký mặc định trong Cá nhân hóa).");
                        break;
                    }
                case "btnAppendix":
                case "btnAppendix2":
                    {
                        string[] inp = Prompt.Ask(owner, "Chèn phụ lục",
                            new[] { "Số phụ lục|I", "Tên phụ lục|" });
                        if (inp != null)
                            ops.InsertAppendix(inp[0], inp[1], settings.Agency);
                        break;
                    }
                case "btnFooterInfo":
                    ops.InsertFooterInfo(settings.Agency);
                    Ui.Info(owner, "Đã chèn thông tin cơ quan vào chân trang.");
                    break;

                // ---- Trang ----
                case "btnPage":
                    // The message reads the margins from ops.Pack and adds the two-sided note when
                    // settings.TwoSided is set.
                    Busy(owner, "Căn lề A4", () => ops.ApplyPageSetupNow());
                    Ui.Info(owner, string.Format("Đã đặt khổ A4, lề trên {0} mm, dưới {1} mm, trái {2} mm, phải {3} mm",
                        ops.Pack.MarginTopMm, ops.Pack.MarginBottomMm, ops.Pack.MarginLeftMm, ops.Pack.MarginRightMm)
                        + (settings.TwoSided ? " (in 2 mặt)." : "."));
                    break;
                case "btnMargins":
                    Margins(ops, owner);
                    break;
                case "btnLandscape":
                    ops.InsertLandscapeSection();
                    break;
                case "btnPortrait":
                    ops.InsertPortraitSection();
                    break;
                case "btnBlankPages":
                    {
                        // n counts the page breaks and empty lines removed, not whole pages.
                        int n = Busy(owner, "Xóa trang trắng", () => ops.DeleteBlankPages());
                        Ui.Info(owner, n == 0 ? "Không tìm thấy trang trắng thừa nào."
                            : string.Format("Đã xóa {0} ngắt trang / dòng trống tạo trang trắng.", n));
                        break;
                    }
                case "btnPageNum":
                    PageNumbers(ops, owner);
                    break;

                // ---- Dấu và khác ----
                case "btnSpell":
                    Spell(ops, owner);
                    break;
                case "btnAmount":
                    {
                        // A non-null return is the text already inserted for the selection. Null
                        // opens AmountForm instead.
                        string chosen = ops.InsertAmountForSelection(settings.Vnd);
                        if (chosen != null)
                            Ui.Info(owner, "Đã chèn: " + chosen);
                        else
                            using (AmountForm f = new AmountForm(settings.Vnd))
                            {
                                if (f.ShowDialog(owner) == DialogResult.OK)
                                    ops.InsertTextAtCursor(f.Words);
                                // Settings are saved after the form closes, whether or not the
                                // user pressed OK.
                                SaveSettings();
                            }
                        break;
                    }
                case "btnTcvn":
                    {
                        // n counts the TCVN3 fonts converted, and the message names the pack's
                        // Unicode font.
                        int n = Busy(owner, "Chuyển mã TCVN3 sang Unicode", () => ops.ConvertTcvn3());
                        Ui.Info(owner, n == 0
                            ? "Không thấy chữ phông TCVN3 (.Vn...) trong nội dung văn bản."
                            : string.Format("Đã chuyển {0} phông TCVN3 sang Unicode {1}.", n, ops.Pack.FontName));
                        break;
                    }
                case "btnClean":
                    // The count is the number of spacing fixes made, and the message says tables
                    // are not touched.
                    Ui.Info(owner, "Đã xóa dấu cách thừa " + Busy(owner, "Xóa dấu cách thừa", () => ops.CleanSpacing()) + " lượt (chỉ phần nội dung, không động vào bảng).");
                    break;
                case "btnToneNew":
                case "btnToneOld":
                    {
                        bool toNew = id == "btnToneNew";
                        // toNew selects the new tone-mark style when true and the old style when
                        // false. Both the Busy title and the message follow it.
                        int n = Busy(owner, toNew ? "Đặt dấu kiểu mới" : "Đặt dấu kiểu cũ", () => ops.ConvertTone(toNew));
                        Ui.Info(owner, n == 0 ? "Không có từ nào cần đổi." : string.Format("Đã đổi {0} từ sang kiểu dấu {1}.", n, toNew ? "mới (hòa, thủy)" : "cũ (hoà, thuỷ)"));
                        break;
                    }
                case "btnUnsign":
                    // RemoveDiacriticsInSelection returns the count placed in the message.
                    Ui.Info(owner, "Đã bỏ dấu " + ops.RemoveDiacriticsInSelection() + " loại ký tự trong vùng chọn.");
                    break;
                case "btnTemplates":
                    Templates(owner);
                    break;
                case "btnMyManager":
                    MyTemplates(owner, false);
                    break;
                case "btnMyAdd":
                    // The same MyTemplates method serves both buttons; the flag is true only for
                    // adding.
                    MyTemplates(owner, true);
                    break;
                case "btnSaveTemplate":
                    SaveAsTemplate(ops, owner);
                    break;
                case "btnSettings":
                case "sgEdit":
                case "agEdit":
                    // sgEdit opens Personalize with index 1, while btnSettings and agEdit pass 0.
                    Personalize(owner, id == "sgEdit" ? 1 : 0);
                    break;
                case "btnFirstRun":
                    FirstRun(owner);
                    break;
                case "btnHelp":
                    // Help is opened through Brand, with no WordOps involved.
                    Brand.OpenHelp();
                    break;
            }
        }
    }
}
