namespace CalsaTro.Addin
{
    using System;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using System.IO;
    using CalsaTro.Core;

    public partial class Connect
    {
        /// <summary>Lưu văn bản/biểu mẫu hiện tại vào Thư viện của tôi.</summary>
        private void SaveAsTemplate(WordOps ops, IWin32Window owner)
        {
            dynamic doc = ops.Doc;
            string cur = (string)doc.FullName;
            // File.Copy reads the file on disk, so unsaved edits would not reach the template. A
            // saved document with a path is required first.
            if (string.IsNullOrEmpty((string)doc.Path) || !(bool)doc.Saved)
                throw new UserMessage("Hãy lưu văn bản trước, rồi lưu thành mẫu.");

            string[] res = Prompt.Ask(owner, "Lưu thành mẫu",
                new string[] { "Tên biểu mẫu|" + Path.GetFileNameWithoutExtension(cur) });
            if (res == null || res[0].Trim().Length == 0) return;   // bấm Hủy hoặc bỏ trống
            string safe = res[0].Trim();
            foreach (char c in Path.GetInvalidFileNameChars()) safe = safe.Replace(c, ' ');

            // The extension is taken from the current file, so the template keeps the source
            // document's format.
            string dest = Path.Combine(store.TemplatesFolder, safe.Trim() + Path.GetExtension(cur));
            if (File.Exists(dest) && !Ui.Confirm(owner, "Đã có mẫu cùng tên. Ghi đè?")) return;

            File.Copy(cur, dest, true);
            Invalidate("mnuMine");
            Ui.Info(owner, "Đã lưu vào Thư viện của tôi: " + Path.GetFileNameWithoutExtension(dest));
        }

        /// <summary>Kiểm tra chính tả bằng cửa sổ ứng dụng (như Word)</summary>
        private void Spell(WordOps ops, IWin32Window owner)
        {
            dynamic doc = ops.Doc;
            int docEnd = (int)doc.Content.End;
            using (SpellForm f = new SpellForm(Checker,
                delegate { return Busy<List<Issue>>(owner, "Kiểm tra chính tả", delegate { return ops.ScanSpelling(Checker); }); },
                // Chọn từ và cho Word cuộn tới để xem vị trí trong văn bản
                delegate(Issue it) { try { doc.Range(it.Start, it.Start + it.Length).Select(); } catch { } },
                delegate(Issue it, string repl)
                {
                    // Chỉ tự thay khi đúng là từ gốc vẫn còn ở đó (kiểu an toàn như Word)
                    dynamic r = doc.Range(it.Start, it.Start + it.Length);
                    // Earlier replacements of a different length shift later offsets. A stale
                    // issue then reads other text, and the replacement is refused.
                    if ((string)r.Text != it.Text) return false;
                    r.Text = repl;
                    return true;
                },
                // Bôi vàng (7) / xoá bôi (0) đúng vị trí lỗi
                delegate(Issue it, bool on) { try { doc.Range(it.Start, it.Start + it.Length).HighlightColorIndex = (on ? 7 : 0); } catch { } },
                // Bỏ qua mãi: thêm vào từ điển của người dùng
                delegate(string w) { try { store.AppendUserWord(w); } catch (Exception ex) { Ui.Error(owner, "Không lưu được từ \"" + w + "\" vào từ điển riêng: " + ex.Message); } },
                delegate(Issue it)
                {   // Bối cảnh: khoảng 35 ký tự mỗi bên quanh từ lỗi
                    int pre = Math.Max(0, it.Start - 35);
                    // The end is read live rather than from docEnd, because replacements change
                    // the document length. With Start 10 and Length 5, the range is 0 to min(End,
                    // 50).
                    int end = Math.Min((int)doc.Content.End, it.Start + it.Length + 35);
                    string s = ((string)doc.Range(pre, end).Text ?? "")
                        .Replace("\r", " ").Replace("\u0007", " ").Replace("\u000b", " ")
                        .Replace("\u000c", " ");   // \u0007 = ô trong bảng, \u000b = xuống dòng
                    return (pre > 0 ? "…" : "") + s.Trim() + (end < (int)doc.Content.End ? "…" : "");
                }))
                f.ShowDialog(owner);
        }

        public string SelfTest(string folder)
        {
            System.Text.StringBuilder log = new System.Text.StringBuilder();
            // Failures are written into the report, so the caller always gets text back.
            try { SelfTestCore(folder, log); }
            catch (Exception e) { log.AppendLine("LỖI: " + e); }
            return log.ToString();
        }
    }
}
