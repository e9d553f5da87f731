/*
 * Builds the modal dialogs the add-in's commands use to ask for input and to show results, all on
 * the shared KsDialog base. Each constructor lays its controls into Body from top to bottom while
 * carrying a running y coordinate. It then sizes the body from the final bottom edge and adds
 * buttons that either set DialogResult or call Close. Callers show a dialog and read its public
 * properties afterwards: Values, UndoRequested, the InsertForm selections or Words.
 * ReportForm.StatusStrip draws the coloured banner for both ReportForm and ResultForm. AmountForm
 * writes the reading options the user picks back into the VndOptions object it was given.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>A styled prompt with one input box per label.</summary>
    static class Prompt
    {
        /// <summary>
        /// Returns the typed texts in the same order as the labels when the user accepts, and null
        /// for any other close. Values is read inside the using block, before the form is disposed.
        /// </summary>
        public static string[] Ask(IWin32Window owner, string title, params string[] labels)
        {
            using (var f = new AskForm(title, labels))
                return f.ShowDialog(owner) == DialogResult.OK ? f.Values : null;
        }

        sealed class AskForm : KsDialog
        {
            /// <summary>
            /// Holds one box per label, at the same index as its label.
            /// </summary>
            readonly InputBox[] boxes;
            /// <summary>
            /// Built fresh from the boxes on each read, so it reflects whatever the user has typed
            /// by then.
            /// </summary>
            public string[] Values { get { return boxes.Select(b => b.Text).ToArray(); } }

            public AskForm(string title, string[] labels) : base(title, title, null, 480, 10)
            {
                boxes = new InputBox[labels.Length];
                // Passed by reference to each Ui.Field call, and its final value decides the body
                // height.
                int y = 0;
                for (int i = 0; i < labels.Length; i++)
                {
                    // A label may carry a default value after a '|'. For example, "Name|Hoa" gives
                    // the caption "Name" and a box that starts with "Hoa". A label without '|'
                    // starts empty, and any parts after a second '|' are ignored.
                    string[] pair = labels[i].Split('|');
                    boxes[i] = Ui.Field(Body, pair[0], pair.Length > 1 ? pair[1] : "", 0, ref y, Body.Width, false);
                }
                SetBodyHeight(480, y);
                var cancel = AddButton("Hủy", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
                var ok = AddButton("Đồng ý", ButtonKind.Primary, delegate { DialogResult = DialogResult.OK; });
                // Enter triggers the Primary button and Esc triggers the Secondary one.
                AcceptButton = ok; CancelButton = cancel;
            }
        }
    }

    /// <summary>The report dialog and the status strip shared by the result cards.</summary>
    sealed class ReportForm : KsDialog
    {
        public ReportForm(string caption, string text, string heading, string subtitle)
            : base(caption, heading, subtitle, 680, 10)
        {
            // A report with no "✗" line passed every check.
            int bad = text.Split('\n').Count(l => l.TrimStart().StartsWith("✗"));
            // A text with three ✗ lines gives the amber strip with the count 3 in its message;
            // zero such lines gives the green strip.
            Body.Controls.Add(StatusStrip(Body.Width, bad == 0, bad == 0 ? "Không phát hiện vấn đề nào." : bad + " điểm cần xem lại."));
            // Placed at 56, below the 44 px status strip with a 12 px gap, at a fixed 300 px
            // height; a longer report scrolls inside the TextBox.
            var card = new Card() { Left = 0, Top = 56, Width = Body.Width, Height = 300 };
            // The Text value first collapses "\r\n" to "\n" and then expands every "\n" to "\r\n".
            // This way mixed line endings all become "\r\n", which a multiline TextBox needs to
            // break lines. Running only the second replace would turn an existing "\r\n" into
            // "\r\r\n".
            card.Controls.Add(new TextBox
            {
                Left = 12, Top = 10, Width = card.Width - 24, Height = card.Height - 20, Multiline = true, ReadOnly = true,
                BorderStyle = BorderStyle.None, BackColor = Color.White, ForeColor = Theme.Text, Font = Theme.Body,
                ScrollBars = ScrollBars.Vertical, Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n")
            });
            Body.Controls.Add(card);
            SetBodyHeight(680, card.Bottom);
            var ok = AddButton("Đóng", ButtonKind.Primary, delegate { DialogResult = DialogResult.OK; });
            // There is only one button, so both Enter and Esc close the dialog with OK.
            AcceptButton = ok; CancelButton = ok;
        }

        /// <summary>
        /// The ok flag switches the whole palette, badge glyph and text colour between the green
        /// and amber variants. The strip is always 44 px high and placed at the top left, so
        /// callers start their own content at 56. The label starts at 46 to clear the badge at 12,
        /// and its width of width - 60 keeps it inside the strip.
        /// </summary>
        internal static Control StatusStrip(int width, bool ok, string text)
        {
            return new Card(null, ok ? Theme.SuccessLight : Theme.WarningLight)
            {
                Left = 0, Top = 0, Width = width, Height = 44,
                BorderColor = ok ? Color.FromArgb(187, 247, 208) : Color.FromArgb(253, 230, 138),
                Controls =
                {
                    new Badge(ok ? "✓" : "!", ok ? Theme.Success : Theme.Warning) { Left = 12, Top = 10 },
                    Lbl(text, 46, 12, width - 60, Theme.BodyBold, ok ? Color.FromArgb(22, 101, 52) : Color.FromArgb(146, 64, 14), 20)
                }
            };
        }
    }

    /// <summary>The result card: what we did, what needs to be looked at, and an Undo.</summary>
    sealed class ResultForm : KsDialog
    {
        /// <summary>
        /// Set only by the Secondary button. Both buttons call Close instead of setting
        /// DialogResult, so callers learn the choice from this property, and closing the window any
        /// other way leaves it false.
        /// </summary>
        public bool UndoRequested { get; private set; }

        public ResultForm(string packName, IList<string> items, IList<string> warnings)
            : base("Kết quả chuẩn hóa", "Kết quả chuẩn hóa", "Những gì đã được định dạng và hoàn thiện trong văn bản.", 640, 10)
        {
            // This dialog always shows the success variant of the strip; problems appear as
            // warning rows inside the card.
            Body.Controls.Add(ReportForm.StatusStrip(Body.Width, true, "Đã chuẩn hóa theo " + packName + "."));

            var notes = new Card("Đã thực hiện") { Left = 0, Top = 56, Width = Body.Width };
            // Rows start under the card's title at ContentTop and each row begins 4 px below the
            // previous label's bottom, so multi-line items push later rows down.
            int y = notes.ContentTop;
            foreach (var it in items)
            {
                notes.Controls.Add(Lbl("✓", 14, y, 18, Theme.BodyBold, Theme.Success));
                var l = Lbl(it, 34, y, notes.Width - 50);
                notes.Controls.Add(l);
                y = l.Bottom + 4;
            }
            // Warnings follow all the done items, using the same row layout but a warning glyph
            // and colour.
            foreach (var w in warnings)
            {
                notes.Controls.Add(Lbl("⚠", 14, y, 18, Theme.BodyBold, Theme.Warning));
                var l = Lbl(w, 34, y, notes.Width - 50, null, Theme.Warning);
                notes.Controls.Add(l);
                y = l.Bottom + 4;
            }
            // With both lists empty, the card is only ContentTop plus 10 px tall.
            notes.Height = y + 10;
            Body.Controls.Add(notes);

            Body.Controls.Add(Lbl("Muốn trả lại như cũ: bấm Hoàn tác (hoặc Ctrl+Z một lần).", 0, notes.Bottom + 10, Body.Width, Theme.Small, Theme.TextMuted));

            // The extra 34 px below the card makes room for the hint label placed 10 px under it.
            SetBodyHeight(640, notes.Bottom + 34);

            AddButton("Hoàn tác", ButtonKind.Secondary, delegate { UndoRequested = true; Close(); });
            var ok = AddButton("Giữ định dạng", ButtonKind.Primary, delegate { Close(); });
            // Enter and Esc both keep the formatting; undo needs an explicit click.
            AcceptButton = ok; CancelButton = ok;
        }
    }

    /// <summary>"What we think this document is": shown before anything is changed, and it can be wrong.</summary>
    sealed class DetectForm : KsDialog
    {
        public DetectForm(RulePack pack, IList<KeyValuePair<string, string>> facts)
            : base("Nhận diện thể thức", "Kết quả nhận diện thể thức", "Phân tích phần đầu, số ký hiệu và nội dung của văn bản đang mở.", 620, 10)
        {
            var head = new Card("Quy chuẩn phù hợp", Theme.PrimaryLight) { Left = 0, Top = 0, Width = Body.Width, Height = 72, BorderColor = Color.FromArgb(191, 219, 254) };
            head.Controls.Add(Lbl(pack.Name, 14, head.ContentTop - 2, head.Width - 28, Theme.Large, Theme.PrimaryPressed));
            Body.Controls.Add(head);

            var card = new Card("Thông tin nhận diện và thông số sẽ áp dụng") { Left = 0, Top = 84, Width = Body.Width };
            int y = card.ContentTop;
            foreach (var kv in facts)
            {
                card.Controls.Add(Lbl(kv.Key, 14, y, 170, null, Theme.TextSecondary));
                // An empty or whitespace-only value shows a placeholder instead, so every key
                // still gets a visible row.
                var v = Lbl(string.IsNullOrWhiteSpace(kv.Value) ? "(không thấy trong văn bản)" : kv.Value, 190, y, card.Width - 204, Theme.BodyBold);
                card.Controls.Add(v);
                // Each row starts 8 px below the previous value label, so a wrapped value pushes
                // later rows down.
                y = v.Bottom + 8;
            }
            card.Height = y + 6;
            Body.Controls.Add(card);
            SetBodyHeight(620, card.Bottom);

            // The caller learns from DialogResult whether to apply the detected pack: OK means
            // apply, and Cancel or closing means leave the document alone.
            var cancel = AddButton("Đóng", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
            var ok = AddButton("Áp dụng cấu hình này", ButtonKind.Primary, delegate { DialogResult = DialogResult.OK; });
            AcceptButton = ok; CancelButton = cancel;
        }
    }

    /// <summary>Inserting a formatted section: document type, agency header, the signer block.</summary>
    sealed class InsertForm : KsDialog
    {
        readonly ComboBox type, agency, signer;
        readonly InputBox summary, recipient;
        readonly CheckBox cHeader, cTitle, cSign;

        /// <summary>
        /// The heading text is chosen from the mode: one wording for Signature, one for Title, and
        /// a third for every other mode.
        /// </summary>
        public InsertForm(Settings s, RulePack pack, InsertMode mode, string title)
            : base(title, title + " " + (mode == InsertMode.Signature ? "chữ ký" : mode == InsertMode.Title ? "tên loại và trích yếu" : "thể thức văn bản"),
                   "Thông tin lấy từ cơ quan và người ký đã lưu; có thể chọn lại trước khi chèn.", 620, 10)
        {
            // Splits the width into two columns with a 14 px gap. For example, a Body.Width of 600
            // gives half 293, so the agency combo sits at 14 with width 279 and the signer combo
            // at 307 with width 265.
            int W = Body.Width, half = (W - 14) / 2;
            var doc = new Card("Văn bản") { Left = 0, Top = 0, Width = W };
            int y = doc.ContentTop;
            doc.Controls.Add(Lbl("Loại văn bản", 14, y, W - 28, null, Theme.TextSecondary, 20));
            // Lists the pack's document types and preselects the first one. With an empty list
            // nothing is selected, and the DocType property then returns null.
            type = Combo(14, y + 21, W - 28, pack.DocTypes.Cast<object>().ToArray());
            if (type.Items.Count > 0) type.SelectedIndex = 0;
            doc.Controls.Add(type);
            // Skips the 20 px caption and the combo that starts 21 px below it, before the two
            // text fields.
            y += 59;
            summary = Ui.Field(doc, "Trích yếu nội dung", "", 14, ref y, W - 28);
            recipient = Ui.Field(doc, "Kính gửi (công văn)", "", 14, ref y, W - 28);
            doc.Height = y;
            Body.Controls.Add(doc);

            var who = new Card("Cơ quan và người ký") { Left = 0, Top = doc.Bottom + 12, Width = W };
            y = who.ContentTop;
            who.Controls.Add(Lbl("Cơ quan ban hành", 14, y, half - 14, null, Theme.TextSecondary, 20));
            who.Controls.Add(Lbl("Người ký", half + 14, y, half - 28, null, Theme.TextSecondary, 20));
            agency = Combo(14, y + 21, half - 14, s.Agencies.Cast<object>().ToArray());
            signer = Combo(half + 14, y + 21, half - 28, s.Signers.Cast<object>().ToArray());
            // Preselects the saved agency and signer. When nothing ends up selected, the Agency
            // and Signer properties return a new empty profile instead of null.
            if (agency.Items.Count > 0) agency.SelectedItem = s.Agency;
            if (signer.Items.Count > 0) signer.SelectedItem = s.Signer;
            who.Controls.AddRange(new Control[] { agency, signer });
            // The card is sized to cover the caption row and the combos that start 21 px below it.
            who.Height = y + 66;
            Body.Controls.Add(who);

            y = who.Bottom + 12;
            // Default ticks follow the mode. All ticks all three boxes, Title ticks only the title
            // box, and Signature ticks only the signature box.
            cHeader = Check("Phần đầu văn bản", 0, y, 190, mode == InsertMode.All);
            cTitle = Check("Tên loại, trích yếu", 200, y, 190, mode != InsertMode.Signature);
            cSign = Check("Chữ ký, nơi nhận", 400, y, W - 400, mode != InsertMode.Title);
            Body.Controls.AddRange(new Control[] { cHeader, cTitle, cSign });
            SetBodyHeight(620, y + 26);

            var cancel = AddButton("Hủy", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
            var ok = AddButton("Chèn", ButtonKind.Primary, delegate { DialogResult = DialogResult.OK; });
            AcceptButton = ok; CancelButton = cancel;
        }

        public DocType DocType { get { return (DocType)type.SelectedItem; } }
        public AgencyProfile Agency { get { return (AgencyProfile)agency.SelectedItem ?? new AgencyProfile(); } }
        public SignerProfile Signer { get { return (SignerProfile)signer.SelectedItem ?? new SignerProfile(); } }
        /// <summary>
        /// Both text properties are trimmed, so input made only of spaces comes back as an empty
        /// string.
        /// </summary>
        public string Summary { get { return summary.Text.Trim(); } }
        public string Recipient { get { return recipient.Text.Trim(); } }
        public bool DoHeader { get { return cHeader.Checked; } }
        public bool DoTitle { get { return cTitle.Checked; } }
        public bool DoSign { get { return cSign.Checked; } }
    }

    /// <summary>Read a sum of money as words.</summary>
    sealed class AmountForm : KsDialog
    {
        /// <summary>
        /// Null whenever the current input does not parse. The Primary button then does nothing, so
        /// the dialog can only end with Cancel.
        /// </summary>
        public string Words { get; private set; }
        public AmountForm(VndOptions o) : base("Đọc số tiền", "Đọc số tiền thành chữ",
            "Mẹo: bôi đen một số tiền trong văn bản rồi bấm nút để chèn ngay phần viết bằng chữ.", 560, 10)
        {
            int y = 0;
            int W = Body.Width;

            var input = Ui.Field(Body, "Số tiền (ví dụ 1.250.000)", "", 0, ref y, W, false);
            var options = new Card("Cách đọc", Theme.Subtle) { Left = 0, Top = y, Width = W, Height = 98 };
            var thousandAsNgan = Check("\"ngàn\" thay \"nghìn\"", 14, options.ContentTop, 240, o.ThousandAsNgan);
            var zeroTensAsLe = Check("\"lẻ\" thay \"linh\"", 270, options.ContentTop, 240, o.ZeroTensAsLe);
            var fourAsTu = Check("Hàng đơn vị 4 đọc \"tư\"", 14, options.ContentTop + 28, 240, o.FourAsTu);
            // The suffix box starts ticked exactly when the incoming options already have a
            // non-empty suffix.
            var addDong = Check("Thêm chữ \"đồng\"", 270, options.ContentTop + 28, 240, !string.IsNullOrEmpty(o.Suffix));
            options.Controls.AddRange(new Control[] { thousandAsNgan, zeroTensAsLe, fourAsTu, addDong });
            Body.Controls.Add(options);

            var box = new Card("Xem trước", Theme.PrimaryLight) { Left = 0, Top = options.Bottom + 12, Width = W, Height = 86, BorderColor = Color.FromArgb(191, 219, 254) };
            var text = Lbl("(nhập số)", 14, box.ContentTop, W - 28, Theme.BodyBold, Theme.PrimaryPressed, 44);
            box.Controls.Add(text);
            Body.Controls.Add(box);

            // Copies every tick state into the caller's VndOptions on each change, so the chosen
            // options stay in that object even if the dialog is cancelled. It then reparses the
            // input and updates Words and the preview together.
            EventHandler refresh = delegate
            {
                o.ThousandAsNgan = thousandAsNgan.Checked; o.ZeroTensAsLe = zeroTensAsLe.Checked; o.FourAsTu = fourAsTu.Checked;
                // Ticking the box sets the suffix to the fixed currency word, and unticking it
                // clears the suffix to an empty string.
                o.Suffix = addDong.Checked ? "đồng" : "";
                long v;
                Words = VndReader.TryParse(input.Text, out v) ? VndReader.Read(v, o) : null;
                text.Text = Words ?? "(nhập số)";
            };
            foreach (var cb in new[] { thousandAsNgan, zeroTensAsLe, fourAsTu, addDong }) cb.CheckedChanged += refresh;
            // Hooks the inner TextBox of the InputBox. The wrapper lambda adapts its handler
            // signature to the shared refresh delegate.
            input.Box.TextChanged += delegate { refresh(null, null); };

            SetBodyHeight(560, box.Bottom);
            var cancel = AddButton("Đóng", ButtonKind.Secondary, delegate { DialogResult = DialogResult.Cancel; });
            var ok = AddButton("Chèn vào văn bản", ButtonKind.Primary, delegate { if (Words != null) DialogResult = DialogResult.OK; });
            AcceptButton = ok; CancelButton = cancel;
            // Focus is set once the form is visible, so the user can type the amount straight
            // away.
            Shown += delegate { input.Box.Focus(); };
            // Runs once at the end of construction so the preview and Words match the starting
            // input and options before the dialog opens.
            refresh(null, null);
        }
    }
}
