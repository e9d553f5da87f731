/*
 * Ribbon callback helpers for the add-in: an agency header is inserted only after checking the
 * document's opening text, saved templates are opened from a control's Tag, and Guard runs actions
 * with the owner window, turning exceptions into dialogs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        // ----- Insertion workflows -------------------------------------------

        private void InsertHeaderChecked(WordOps ops, AgencyProfile ag, IWin32Window owner)
        {
            string text = (string)ops.Doc.Content.Text ?? "";
            // Only the first 800 characters are scanned, so a later occurrence won't prompt.
            string head = text.Length > 800 ? text.Substring(0, 800) : text;
            // The match is case-insensitive, and declining the prompt skips insertion.
            if (head.ToUpperInvariant().Contains(ops.Pack.NationalText.ToUpperInvariant())
                && !Ui.Confirm(owner, "Văn bản đã có \"" + ops.Pack.NationalText
                    + "\" ở phần đầu. Vẫn chèn thêm tiêu đề cơ quan ở đầu văn bản?")) return;
            ops.InsertHeaderAtStart(ops.GuessDocType(), ag, "");
        }

        // ----- Từ mẫu của tôi (my saved templates) ---------------------------

        public void OnMyTemplate(object control)
        {
            string path = Tag(control);
            Guard(owner =>
            {
                // A missing file is silently ignored.
                if (File.Exists(path)) app.Documents.Add(path);
            });
        }

        /// <summary>
        /// A failed Tag lookup or a null Tag gives an empty string.
        /// </summary>
        private static string Tag(object control) { try { return (string)((dynamic)control).Tag ?? ""; } catch { return ""; } }

        private void Guard(Action<IWin32Window> action)
        {
            IWin32Window owner = Owner();
            // UserMessage shows as information, UpdateException as a bare error, and anything else
            // with a generic prefix.
            try { action(owner); }
            catch (UserMessage ex) { Ui.Info(owner, ex.Message); }
            catch (UpdateException ex) { Ui.Error(owner, ex.Message); }
            catch (Exception ex) { Ui.Error(owner, "Có lỗi khi thực hiện thao tác:\r\n" + ex.Message); }
        }

        // The active document window as a Win32 parent for Form.ShowDialog.
        private IWin32Window Owner()
        {
            try
            {
                // Without an active window this throws, and null is returned.
                return new Win32Window(new IntPtr((int)app.ActiveWindow.Hwnd));
            }
            catch { return null; }
        }

        private void SaveSettings()
        {
            try { store.Save(settings); }
            catch (Exception ex) { Ui.Error(Owner(), "Không lưu được cài đặt: " + ex.Message); }
        }
    }
}
