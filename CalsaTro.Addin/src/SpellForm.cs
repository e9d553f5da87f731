/*
 * A Vietnamese spell-check dialog that drives the Word document only through the delegates passed
 * to its constructor. The first scan runs when the window is shown. Rescan calls scan to get a
 * list of Issue objects, and Fill rebuilds the filter chips and the list from it. Selecting a row
 * runs ShowCurrent, which calls select and fills the detail card. Replacing, skipping or ignoring
 * removes entries from the shared issues list, shifts the Start of the remaining ones, and calls
 * Fill again so the selection stays near where it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Spell-check window: a list of problems with the surrounding context, and an editable replacement
    /// suggestion. Selecting a row scrolls Word to it.
    /// </summary>
    internal sealed class SpellForm : KsDialog
    {
        /// <summary>
        /// Order matters: filters[i] is built from Kinds[i] and Fill indexes both arrays together.
        /// The null entry is the "all" chip, and KindName takes its labels from this table.
        /// </summary>
        private static readonly (IssueKind? Kind, string Label)[] Kinds = {
            (null, "Tất cả"),
            (IssueKind.Typing, "Lỗi gõ phím"),
            (IssueKind.Misspelling, "Chính tả"),
            (IssueKind.Confusable, "Từ dễ nhầm"),
            (IssueKind.Spacing, "Khoảng trắng"),
            (IssueKind.RepeatedWord, "Lặp từ"),
        };

        private readonly ListView view;
        private readonly Label status, word, kind, message, suggestion;
        private readonly InputBox custom;
        private readonly Func<List<Issue>> scan;
        private readonly Action<Issue> select;
        private readonly Func<Issue, string, bool> replace;
        private readonly Action<Issue, bool> highlight;
        private readonly Func<Issue, string> context;
        private readonly SpellChecker checker;
        private readonly Action<string> addWord;

        /// <summary>
        /// Null means no filter, so Visible returns every issue and the first chip is highlighted.
        /// </summary>
        private IssueKind? filter;
        private readonly List<VButton> filters = new List<VButton>();
        /// <summary>
        /// Rescan replaces this working list wholesale. Fix, FixTyping, Skip and IgnoreWord then
        /// trim it, and Fix and FixTyping also shift the Start of the entries that remain.
        /// </summary>
        private List<Issue> issues = new List<Issue>();

        private static string KindName(IssueKind k) => Kinds.First(x => x.Kind == k).Label;

        public SpellForm(SpellChecker checker, Func<List<Issue>> scan, Action<Issue> select,
                         Func<Issue, string, bool> replace, Action<Issue, bool> highlight,
                         Action<string> addWord, Func<Issue, string> context)
            : base("Kiểm tra chính tả", "Kiểm tra chính tả tiếng Việt",
                   "Chạy trên máy: lỗi gõ Telex/VNI (coong → công), chữ dính liền, âm tiết sai, c/k, g/gh, ng/ngh, từ dễ nhầm, khoảng trắng, lặp từ. Định dạng được giữ nguyên.",
                   width: 960, height: 440)
        {
            this.checker = checker;
            this.scan = scan;
            this.select = select;
            this.replace = replace;
            this.highlight = highlight;
            this.addWord = addWord;
            this.context = context;

            // Filter chips.
            int fx = 0;
            // The first layout is rough; Fill resizes and repositions every chip once the counts
            // are added to the labels.
            foreach (var (k, label) in Kinds)
            {
                var chip = new VButton(label, ButtonKind.Secondary) { Left = fx, Top = 0, Height = 30 };
                // Choosing a chip reapplies the filter and selects the first visible row.
                chip.Click += (_, _) => { filter = k; Fill(0); };
                Body.Controls.Add(chip);
                filters.Add(chip);
                fx += chip.Width + 8;
            }

            // List.
            int listW = 580;
            view = ListStyle.Make(0, 42, listW, Body.Height - 72);
            view.Columns.Add("Từ trong văn bản", 150);
            view.Columns.Add("Loại", 100);
            // The context column takes what is left of the list width after the 150 + 100 px
            // columns plus a small margin: 580 − 256 = 324 px.
            view.Columns.Add("Ngữ cảnh", listW - 256);
            view.SelectedIndexChanged += (_, _) => ShowCurrent();
            // Double-clicking a row applies the replacement to that row only, the same as the
            // "Thay từ này" button.
            view.DoubleClick += (_, _) => Fix(false);
            Body.Controls.Add(view);

            status = Lbl("Sẵn sàng kiểm tra văn bản.", 0, Body.Height - 24, listW, Theme.Small, Theme.TextMuted);
            Body.Controls.Add(status);

            // Detail card.
            int x = listW + 16, w = Body.Width - x;
            var card = new Card("Chi tiết vấn đề") { Left = x, Top = 42, Width = w, Height = Body.Height - 42 };
            int cy = card.ContentTop;
            card.Controls.Add(Lbl("Từ phát hiện:", 14, cy, 100, color: Theme.TextSecondary));
            word = Lbl("", 114, cy - 2, w - 128, Theme.Large, Theme.Danger, 26); card.Controls.Add(word);
            cy += 30;
            kind = Lbl("", 14, cy, w - 28, Theme.Caption, Theme.Warning, 18); card.Controls.Add(kind);
            cy += 22;
            message = Lbl("", 14, cy, w - 28, Theme.Body, Theme.TextSecondary, 40); card.Controls.Add(message);
            cy += 46;

            card.Controls.Add(Lbl("Có thể bạn muốn viết:", 14, cy, w - 28, color: Theme.TextSecondary));
            suggestion = Lbl("", 14, cy + 20, w - 28, Theme.Large, Theme.Success, 24); card.Controls.Add(suggestion);
            cy += 50;

            card.Controls.Add(Lbl("Hoặc tự nhập từ thay thế:", 14, cy, w - 28, color: Theme.TextSecondary));
            custom = new InputBox("") { Left = 14, Top = cy + 21, Width = w - 28 };
            card.Controls.Add(custom);
            cy += 64;

            // Actions.
            int bw = (w - 28 - 8) / 2;
            // Lays out the two-column button grid: bw is half of the card's inner width minus an 8
            // px gap, so the right column starts at 14 + bw + 8 = 22 + bw.
            VButton Btn(string t, ButtonKind k, int bx, int by, EventHandler h)
            {
                var b = new VButton(t, k) { Left = bx, Top = by, Width = bw }; b.Click += h; card.Controls.Add(b); return b;
            }
            Btn("Thay từ này", ButtonKind.Primary, 14, cy, (_, _) => Fix(false));
            Btn("Thay tất cả", ButtonKind.Secondary, 22 + bw, cy, (_, _) => Fix(true));
            Btn("Bỏ qua", ButtonKind.Secondary, 14, cy + 42, (_, _) => Skip());
            Btn("Bỏ qua tất cả", ButtonKind.Secondary, 22 + bw, cy + 42, (_, _) => IgnoreWord(false));
            var keep = new VButton("Thêm vào từ điển của tôi", ButtonKind.Ghost) { Left = 14, Top = cy + 84, Width = w - 28 };
            keep.Click += (_, _) => IgnoreWord(true);
            card.Controls.Add(keep);
            Body.Controls.Add(card);

            AddButton("Quét lại", ButtonKind.Secondary, (_, _) => Rescan(), true, 0);
            AddButton("Sửa hết lỗi gõ phím", ButtonKind.Secondary, (_, _) => FixTyping(), true, 0);
            // The highlight and unhighlight buttons act on every issue in the list, not only the
            // filtered ones.
            AddButton("Tô vàng tất cả", ButtonKind.Secondary, (_, _) => { foreach (var i in issues) highlight(i, true); }, true, 0);
            AddButton("Bỏ tô vàng", ButtonKind.Secondary, (_, _) => { foreach (var i in issues) highlight(i, false); }, true, 0);
            var close = AddButton("Đóng", ButtonKind.Primary, (_, _) => Close(), false, 0);
            CancelButton = close;

            // Scanning starts after the dialog appears, so the window is visible while the wait
            // cursor shows.
            Shown += (_, _) => Rescan();
        }

        /// <summary>
        /// Each list row's Tag holds its Issue, so the selected row maps straight back to the issue
        /// object.
        /// </summary>
        private Issue Current => view.SelectedItems.Count == 0 ? null : (Issue)view.SelectedItems[0].Tag;

        /// <summary>Issues matching the currently selected filter.</summary>
        private IEnumerable<Issue> Visible => filter == null ? issues : issues.Where(i => i.Kind == filter);

        private void Rescan()
        {
            Cursor = Cursors.WaitCursor;
            status.Text = "Đang kiểm tra...";
            // Refresh paints the "checking" text at once, because scan then blocks the UI thread.
            status.Refresh();
            // The finally block restores the cursor even if scan throws; in that case Fill is
            // skipped and the exception propagates.
            try { issues = scan(); }
            finally { Cursor = Cursors.Default; }
            Fill();
        }

        private void Fill(int selectIndex = 0)
        {
            for (int i = 0; i < Kinds.Length; i++)
            {
                // The counts cover the whole issue list, so every chip shows its total whatever
                // filter is active.
                int count = Kinds[i].Kind == null ? issues.Count : issues.Count(x => x.Kind == Kinds[i].Kind);
                filters[i].Text = Kinds[i].Label + " (" + count + ")";
                filters[i].Width = Math.Max(90, TextRenderer.MeasureText(filters[i].Text, Theme.Button).Width + 26);
                filters[i].Left = i == 0 ? 0 : filters[i - 1].Right + 8;
                // The active chip is the one whose kind equals filter; the null "all" entry
                // matches while no filter is set.
                filters[i].Kind = Kinds[i].Kind == filter ? ButtonKind.Primary : ButtonKind.Secondary;
                filters[i].Invalidate();
            }

            view.BeginUpdate();
            view.Items.Clear();
            foreach (var i in Visible)
            {
                // Spacing issues are shown in quotes with each space turned into a middle dot so
                // the whitespace can be seen.
                string shown = i.Kind == IssueKind.Spacing ? "\"" + i.Text.Replace(" ", "·") + "\"" : i.Text;
                string ctx = "";
                // An exception or null from the context callback leaves that cell empty instead of
                // aborting the refill.
                try { ctx = context(i) ?? ""; } catch { /* context lookup must never break the list */ }
                view.Items.Add(new ListViewItem(new[] { shown, KindName(i.Kind), ctx }) { Tag = i });
            }
            view.EndUpdate();

            // The status text counts all issues, not only the filtered ones.
            status.Text = issues.Count == 0 ? "✓ Tuyệt vời! Không phát hiện lỗi chính tả nào."
                : issues.Count + " vấn đề. Chọn một dòng để Word cuộn đến vị trí đó.";
            status.ForeColor = issues.Count == 0 ? Theme.Success : Theme.TextMuted;

            // The index is clamped to the last row. For example, remembering index 5 when only 5
            // rows remain selects index 4. Selecting a row fires SelectedIndexChanged, which runs
            // ShowCurrent. With no rows, ShowCurrent is called directly to clear the card.
            if (view.Items.Count > 0) view.Items[Math.Min(selectIndex, view.Items.Count - 1)].Selected = true;
            else ShowCurrent();
        }

        private void ShowCurrent()
        {
            var cur = Current;
            if (cur == null)
            {
                word.Text = ""; kind.Text = ""; message.Text = issues.Count == 0 ? "Văn bản không có lỗi cần sửa." : "Chọn một dòng trong danh sách."; suggestion.Text = ""; custom.Text = "";
                return;
            }
            // Calls the select callback, which moves the document to this issue before the card is
            // filled.
            select(cur);
            word.Text = cur.Kind == IssueKind.Spacing ? "\"" + cur.Text.Replace(" ", "·") + "\"" : cur.Text;
            kind.Text = KindName(cur.Kind);
            message.Text = cur.Message;
            // A whitespace-only suggestion means the replacement deletes text or leaves a single
            // space, so it is labelled that way instead of showing as blank.
            suggestion.Text = cur.Suggestion == null ? "(không có gợi ý)" : (cur.Suggestion.Trim().Length == 0 ? "(xóa / một dấu cách)" : cur.Suggestion);
            // The editable box starts from the suggestion, or from the original text when there is
            // none, and Fix uses whatever it holds.
            custom.Text = cur.Suggestion ?? cur.Text;
        }

        private void Fix(bool all)
        {
            var cur = Current;
            if (cur == null) return;
            string repl = custom.Text;
            // This refuses a no-op: the box was left at the original text and there is no
            // suggestion to fall back on.
            if (repl == cur.Text && cur.Suggestion == null) { Ui.Info(this, "Không có gợi ý cho mục này. Hãy tự nhập từ thay thế hoặc sửa trực tiếp trong văn bản."); return; }

            // The selected row index is saved so Fill can select the row now at that position once
            // this one is removed.
            int remember = view.SelectedIndices.Count > 0 ? view.SelectedIndices[0] : 0;
            // "Replace all" covers every issue with the same text and the same kind. It runs from
            // the highest Start down, so replacements earlier in the document never move ranges
            // that are still waiting.
            var batch = all ? issues.Where(i => i.Text == cur.Text && i.Kind == cur.Kind).OrderByDescending(i => i.Start).ToList()
                            : new List<Issue> { cur };

            foreach (var i in batch)
            {
                // The callback returns false when the range no longer matches. The loop then
                // stops, keeps any replacements already made in this batch, and rescans
                // everything.
                if (!replace(i, repl)) { Ui.Info(this, "Văn bản đã thay đổi, sẽ quét lại."); Rescan(); return; }

                // Re-anchor the remaining issues: the batch is applied back-to-front, and already-processed
                // ones are removed, so every survivor that starts after a replaced range shifts by its size delta.
                int delta = repl.Length - i.Length;
                issues.Remove(i);
                // For example, replacing "coong" (5 chars) with "công" (4) gives a delta of −1, so
                // an issue at Start 40 after one at Start 10 moves to 39.
                foreach (var other in issues)
                    if (other.Start > i.Start) other.Start += delta;
            }
            Fill(remember);
        }

        /// <summary>Fixes every typing error that has a suggestion at once.</summary>
        private void FixTyping()
        {
            // Only typing errors that have a suggestion are collected, from the highest Start
            // down, for the same reason as in Fix.
            var typing = issues.Where(i => i.Kind == IssueKind.Typing && i.Suggestion != null)
                               .OrderByDescending(i => i.Start).ToList();
            if (typing.Count == 0) { Ui.Info(this, "Không có lỗi gõ phím (Telex/VNI) nào cần sửa."); return; }
            // Because of the descending order, Last() is the earliest of these errors in the
            // document.
            string sample = "\"" + typing.Last().Text + "\" → \"" + typing.Last().Suggestion + "\"";
            if (!Ui.Confirm(this, "Sửa " + typing.Count + " lỗi gõ phím, ví dụ " + sample + "?")) return;

            foreach (var i in typing)
            {
                // Each error is replaced with its own suggestion, not with the text in the custom
                // box.
                if (!replace(i, i.Suggestion)) { Ui.Info(this, "Văn bản đã thay đổi, sẽ quét lại."); Rescan(); return; }
                int delta = i.Suggestion.Length - i.Length;
                issues.Remove(i);
                foreach (var other in issues)
                    if (other.Start > i.Start) other.Start += delta;
            }
            Fill();
            // Fill has already written the remaining-issue status, so the fixed count is put in
            // front of it.
            status.Text = "✓ Đã sửa " + typing.Count + " lỗi gõ phím. " + status.Text;
            status.ForeColor = Theme.Success;
        }

        private void Skip()
        {
            var cur = Current;
            if (cur == null) return;
            // Skipping removes the issue from this session's list only; the document and the
            // checker are not changed.
            int remember = view.SelectedIndices[0];
            issues.Remove(cur);
            Fill(remember);
        }

        private void IgnoreWord(bool permanent)
        {
            var cur = Current;
            if (cur == null) return;
            int remember = view.SelectedIndices[0];
            // The permanent choice adds the word both to the checker and through the addWord
            // callback. The other choice only tells the checker to ignore it.
            if (permanent) { checker.AddUserWord(cur.Text); addWord(cur.Text); }
            else checker.Ignore(cur.Text);
            // Every listed issue with the same text is dropped, of any kind and ignoring case.
            issues.RemoveAll(i => string.Equals(i.Text, cur.Text, StringComparison.OrdinalIgnoreCase));
            Fill(remember);
        }
    }
}
