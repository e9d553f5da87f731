/*
 * Runs the add-in's modal command dialogs. Each method opens a form owned by the given window and
 * stops unless the user confirms. It then applies the result through a WordOps instance, or by
 * changing or replacing the shared settings object. Long document work runs inside Busy, whose
 * return value is passed on to ResultForm or Ui.Info. Settings changes are persisted with
 * SaveSettings before Invalidate asks the ribbon to refresh the affected controls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin {
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// Asks the ribbon to re-query each named control. It does nothing while the ribbon
        /// reference is null, and an exception for one id is swallowed so the remaining ids are
        /// still processed.
        /// </summary>
        void Invalidate(params string[] ids)
        {
            foreach (var id in ids) { try { if (ribbon != null) ribbon.InvalidateControl(id); } catch { } }
        }

        // ---------- result dialog helpers ----------
        void AutoStandardize(WordOps ops, IWin32Window owner)
        {
            // roles is filled through the out parameter of AutoStandardize inside the lambda and
            // is read only after Busy has returned the summary s.
            var roles = 0;
            var s = Busy(owner, "Chuẩn hóa tự động theo " + ops.Pack.Name,
                () => ops.AutoStandardize(out roles));
            var p = ops.Pack;
            // wins collects lines describing what was applied and fails collects what is left to
            // do; both go to ResultForm. Margins use at most one decimal, so 20 prints as "20" and
            // 30.55 as "30.6".
            var wins = new List<string>();
            wins.Add(string.Format("Khổ A4, lề trên {0:0.#}, dưới {1:0.#}, trái {2:0.#}, phải {3:0.#} mm", p.MarginTopMm, p.MarginBottomMm, p.MarginLeftMm, p.MarginRightMm)
                + (settings.TwoSided ? ", in 2 mặt đối xứng" : ""));
            wins.Add(string.Format("Phông {0}, cỡ {1:0.#} pt, giãn dòng {2:0.##}, thụt đầu dòng {3:0.##} cm, căn đều hai lề cho {4} đoạn nội dung",
                p.FontName, p.BodyFontPt, p.LineSpacing, p.FirstLineIndentCm, s.Body));
            wins.Add(string.Format("Nhận diện và định dạng {0} đoạn thể thức (quốc hiệu, cơ quan, số ký hiệu, tên loại, trích yếu, căn cứ, điều, nơi nhận, chữ ký)", roles));
            if (s.FontsFixed > 0) wins.Add(string.Format("Đổi phông {0} chỗ sang {1}", s.FontsFixed, p.FontName));
            if (s.SpacingFixed > 0) wins.Add(string.Format("Sửa khoảng trắng {0} lượt", s.SpacingFixed));
            // The page-number line is prepared text from the summary and is added only when it is
            // not null.
            if (s.PageNumbers != null) wins.Add(s.PageNumbers);
            var fails = new List<string>();
            // Paragraphs in a TCVN3 font are skipped by standardization, so the message tells the
            // user to convert them to Unicode and run it again.
            if (s.Tcvn3Skipped > 0) fails.Add(string.Format("Còn {0} đoạn phông TCVN3: bấm Chuyển mã Unicode rồi chuẩn hóa lại.", s.Tcvn3Skipped));
            using (var rf = new ResultForm(p.Name, wins, fails))
            {
                rf.ShowDialog(owner);
                // Undo runs only after the result dialog has closed, and only if the user asked
                // for it there.
                if (rf.UndoRequested) Busy(owner, "Hoàn tác", () => ops.Undo());
            }
        }

        void Detect(WordOps ops, IWin32Window owner)
        {
            // The rule pack is guessed from the whole document text, independently of the pack
            // currently selected in settings.
            var pack = RulePack.Detect((string)ops.Doc.Content.Text);
            // If collecting paragraphs throws, an empty list is used, so role detection still runs
            // and every FindTextByRole lookup gives nothing to show.
            var paras = Busy(owner, "Nhận diện thể thức văn bản",
                () => { try { return ops.CollectParagraphs(true); } catch { return new List<DocParagraph>(); } });
            var roles = RoleDetector.Detect(paras);
            var lookup = new ParagraphRoleLookup { ops = ops, paras = paras, roles = roles };
            // Cỡ chữ và lề theo bộ quy tắc vừa nhận diện.
            var s = settings.Clone();
            s.RulePackId = pack.Id;
            var pp = s.Pack;
            var rows = new List<KeyValuePair<string, string>>();
            rows.Add(new KeyValuePair<string, string>("Cơ quan ban hành:", lookup.FindTextByRole("co_quan_ban_hanh")));
            rows.Add(new KeyValuePair<string, string>("Số ký hiệu:", lookup.FindTextByRole("so_ky_hieu")));
            // When no document-type paragraph is found but a role trich_yeu_cong_van paragraph is,
            // the type is shown as "Công văn"; if neither is found the value is null.
            rows.Add(new KeyValuePair<string, string>("Tên loại văn bản:", lookup.FindTextByRole("ten_loai")
                ?? (lookup.FindTextByRole("trich_yeu_cong_van") != null ? "Công văn" : null)));
            rows.Add(new KeyValuePair<string, string>("Cỡ chữ và giãn dòng:", string.Format("Phông {0} {1:0.#} pt, giãn dòng {2:0.##}, cách đoạn {3:0.#} pt",
                pp.FontName, pp.BodyFontPt, pp.LineSpacing, pp.SpaceBeforePt)));
            rows.Add(new KeyValuePair<string, string>("Căn lề khổ A4:", string.Format("Trên {0:0.#}, dưới {1:0.#}, trái {2:0.#}, phải {3:0.#} mm",
                pp.MarginTopMm, pp.MarginBottomMm, pp.MarginLeftMm, pp.MarginRightMm)));
            using (var df = new DetectForm(pack, rows))
            {
                if (df.ShowDialog(owner) != DialogResult.OK) return;
                // Only on OK is the detected pack stored and saved. The pack dropdown and title
                // are then refreshed.
                settings.RulePackId = pack.Id;
                SaveSettings();
                Invalidate("ddPack", "mnuTitle");
            }
        }

        void PageNumbers(WordOps ops, IWin32Window owner)
        {
            var doc = ops.Doc;
            int total = doc.ComputeStatistics(2); // wdStatisticPages
            // When no numbering options have been saved yet, the form starts from a new default
            // PageNumberOptions.
            using (var f = new PageNumberForm(settings.PageNumbering ?? new PageNumberOptions(), total))
            {
                if (f.ShowDialog(owner) != DialogResult.OK) return;
                // Removal shows the message from RemovePageNumbers and ends without changing the
                // saved options.
                if (f.RemoveRequested) { Ui.Info(owner, ops.RemovePageNumbers()); return; }
                settings.PageNumbering = f.Options;
                SaveSettings();
                var o = f.Options;
                // The options are copied to o before the lambda runs. Numbering runs inside
                // ops.Batch under a label, and its returned message is shown.
                Ui.Info(owner, Busy(owner, "Đánh số trang", () => ops.Batch("Đánh số trang", () => ops.ApplyPageNumbers(doc, o))));
            }
        }

        void Margins(WordOps ops, IWin32Window owner)
        {
            using (var f = new MarginForm(ops.Pack, ops.CurrentMargins(), settings.TwoSided))
            {
                if (f.ShowDialog(owner) != DialogResult.OK) return;
                var m = f.Result;
                Busy(owner, "Căn lề", () => ops.ApplyMargins(m));
                // The mirror choice in the dialog becomes the TwoSided setting. ddLayout is
                // refreshed only when that value actually changed.
                if (settings.TwoSided != m.Mirror)
                {
                    settings.TwoSided = m.Mirror;
                    Invalidate("ddLayout");
                }
                // Only the four page margins become default overrides; header, footer and mirror
                // values are not stored there.
                if (f.SaveAsDefault)
                {
                    settings.Overrides.MarginTopMm = m.Top;
                    settings.Overrides.MarginBottomMm = m.Bottom;
                    settings.Overrides.MarginLeftMm = m.Left;
                    settings.Overrides.MarginRightMm = m.Right;
                }
                // Settings are saved even without SaveAsDefault, because TwoSided may have changed
                // above.
                SaveSettings();
                Ui.Info(owner, string.Format("Đã căn lề {0}: trên {1:0.#}, dưới {2:0.#}, trái {3:0.#}, phải {4:0.#} mm; đầu trang {5:0.#}, chân trang {6:0.#} mm",
                    m.CurrentSectionOnly ? "phần hiện tại" : "toàn bộ văn bản", m.Top, m.Bottom, m.Left, m.Right, m.Header, m.Footer)
                    + (m.Mirror ? "; in 2 mặt đối xứng" : "") + (f.SaveAsDefault ? ". Đã lưu làm lề mặc định (Cá nhân hóa → Lề trang để bỏ)." : "."));
            }
        }

        void Personalize(IWin32Window owner, int page)
        {
            using (var f = new PersonalizeForm(settings, page))
            {
                if (f.ShowDialog(owner) != DialogResult.OK || f.Result == null) return;
                // The form's result replaces settings as a whole, so the selected pack id is
                // copied from the current settings first to keep it.
                f.Result.RulePackId = settings.RulePackId;
                f.Result.TwoSided = settings.TwoSided; // giữ bản gấp 2 mặt đã chọn
                settings = f.Result;
                SaveSettings();
                Invalidate("dynAgencies", "dynSigners");
            }
        }

        void FirstRun(IWin32Window owner)
        {
            using (var f = new FirstRunForm(settings))
            {
                // Cancelling keeps the existing settings but still sets FirstRunShown, so the
                // first-run form appears only once.
                if (f.ShowDialog(owner) == DialogResult.OK && f.Result != null) settings = f.Result;
                settings.FirstRunShown = true;
                SaveSettings();
                Invalidate("ddPack", "mnuTitle", "dynAgencies", "dynSigners");
            }
        }

        void ShowFirstRunIfNeeded()
        {
            // Any exception while checking or showing the first-run form is swallowed.
            try
            {
                if (settings.FirstRunShown || !WordVisible()) return;
                // Thông tin cơ quan đã có nội dung thì đánh dấu rồi thôi.
                if (!(settings.Agency.AgencyName ?? "").Contains("...")) { settings.FirstRunShown = true; SaveSettings(); return; }
                // Reached only when the agency name still contains "...". A null name counts as
                // empty, so it has already been marked as shown above.
                Guard(owner => FirstRun(owner));
            }
            catch { }
        }

        void Insert(WordOps ops, InsertMode mode, IWin32Window owner)
        {
            var doc = ops.Doc;
            using (var f = new InsertForm(settings, ops.Pack, mode, "Chèn"))
            {
                if (f.ShowDialog(owner) != DialogResult.OK) return;
                // Order matters here. The title goes in at the cursor and the header at the start
                // of the document. When a title was also inserted, the signature is placed after
                // the last character; otherwise it goes at the cursor before the header is added.
                if (f.DoTitle) ops.InsertTitleAtCursor(f.DocType, f.Summary, f.Recipient);
                if (f.DoSign && !f.DoTitle) ops.InsertSignatureAtCursor(f.Signer);
                if (f.DoHeader) ops.InsertHeaderAtStart(f.DocType, f.Agency, f.Summary);
                if (f.DoSign && f.DoTitle)
                {
                    // Chữ ký xuống cuối văn bản.
                    doc.Characters.Last.Select();
                    ops.InsertSignatureAtCursor(f.Signer);
                }
            }
        }

        void Templates(IWin32Window owner)
        {
            using (var f = new TemplateLibraryForm(store, settings.RulePackId))
            {
                if (f.ShowDialog(owner) != DialogResult.OK) return;
                // A chosen file becomes the basis of a new document. Otherwise CreateNew receives
                // the chosen pack id and the type name, which is null when no type was picked.
                if (f.ChosenFile != null) app.Documents.Add(f.ChosenFile);          // mẫu thể loại thật
                else CreateNew(owner, f.ChosenPackId, f.ChosenType != null ? f.ChosenType.Name : null); // khuôn dựng sẵn
            }
        }

        void MyTemplates(IWin32Window owner, bool startWithAdd)
        {
            using (var f = new MyTemplatesForm(store, startWithAdd))
            {
                var r = f.ShowDialog(owner);
                // mnuMine is refreshed whatever the dialog result, before any chosen file is
                // opened.
                Invalidate("mnuMine");
                if (r == DialogResult.OK && f.OpenFile != null) app.Documents.Add(f.OpenFile);
            }
        }
    }
}
