/*
 * Collects agency, content and signer details for a new document in a three-column dialog, then
 * hands back a DocType and a DocInfo when the user confirms. The buttons at the top switch between
 * the first two rule packs. The state dictionary keeps each pack's values for the session, seeded
 * from the pack's last saved document or from matching saved profiles. Every edit rebuilds a draft
 * through DocTemplates.Build to refresh the preview. Recipients and issuing authority fill
 * themselves automatically until the user edits them. The loading flag silences these handlers
 * while LoadPack writes the fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Tạo văn bản: nhập thông tin rồi ghép nội dung đúng khung của văn bản đó.</summary>
    internal sealed class CreateDocForm : KsDialog
    {
        public DocType ChosenType { get; private set; }
        public string ChosenPackId => packId;
        public DocInfo Info { get; private set; }
        /// <summary>
        /// The pack is looked up again from packId on every access, so it always follows the
        /// current switch.
        /// </summary>
        private RulePack Pack => RulePack.ById(packId);

        private readonly Settings settings;
        /// <summary>
        /// Keyed by pack id, this holds the values this session knows for each pack. SwitchPack
        /// writes an entry, ResetPack removes it, and LoadPack creates one from Initial when it is
        /// missing.
        /// </summary>
        private readonly Dictionary<string, DocInfo> state = new Dictionary<string, DocInfo>();
        private readonly VButton[] packButtons = new VButton[2];
        private readonly ComboBox typeBox, savedAgency, savedSigner;
        private readonly InputBox parent, agency, prefix, number, location, date, summary, addressees,
                                  authority, signAuth, position, fullName, recipients;
        private readonly CheckBox blankDate;
        private readonly Label addresseeLabel, authorityLabel, signAuthLabel, preview, summaryHint;
        private string packId;
        /// <summary>
        /// Each holds the text last filled in automatically. If a box still equals it, the user has
        /// not edited the box and it may be overwritten. A null autoRecipients means recipients are
        /// always overwritten.
        /// </summary>
        private string autoRecipients, autoAuthority;
        /// <summary>
        /// This is true while LoadPack writes the fields. TypeChanged, RefreshAuthority and Changed
        /// then return at once instead of running on half-loaded values.
        /// </summary>
        private bool loading;

        public CreateDocForm(Settings settings, string packId, string typeName = null)
            : base("Tạo văn bản", "Tạo văn bản mới",
                "Chọn loại văn bản, điền thông tin rồi bấm Tạo văn bản. Ô để trống giữ dấu ... để điền sau; cơ quan và người ký được nhớ cho lần sau.",
                980, 486)
        {
            this.settings = settings;
            // The incoming id is passed through RulePack.ById so that packId holds that pack's own
            // Id value.
            this.packId = RulePack.ById(packId).Id;
            int W = Body.Width;
            // There are exactly two pack buttons, matching the first two entries of RulePack.All.
            for (int i = 0; i < 2; i++)
            {
                RulePack pack = RulePack.All[i];
                var b = new VButton(pack.IsParty ? "Văn bản của Đảng (" + pack.ShortName + ")"
                                                 : "Văn bản hành chính (" + pack.ShortName + ")", ButtonKind.Secondary)
                { Left = 0, Top = 0, Height = 34 };
                // Each button is as wide as its measured caption plus 40 pixels of padding.
                b.Width = TextRenderer.MeasureText(b.Text, Theme.Button).Width + 40;
                // Each click handler captures the id of its own pack.
                string id = pack.Id;
                b.Click += (o, e) => SwitchPack(id);
                packButtons[i] = b;
                Body.Controls.Add(b);
            }
            packButtons[1].Left = packButtons[0].Right + 8;

            // The body is split into three equal columns with two 14-pixel gaps. For example, a
            // body 952 pixels wide gives col 308, lw 280 and half 135.
            int gap = 14, col = (W - gap * 2) / 3;
            int top = 46, colH = 404;

            var left = new Card("Cơ quan ban hành") { Left = 0, Top = top, Width = col, Height = colH };
            var lw = col - 28;
            int half = (lw - 10) / 2;
            int y = left.ContentTop;
            savedAgency = KsDialog.Combo(14, y, lw, new object[] { "Lấy từ cơ quan đã lưu..." }.Concat(settings.Agencies.Cast<object>()).ToArray());
            savedAgency.SelectedIndexChanged += (o, e) => UseSavedAgency();
            left.Controls.Add(savedAgency);
            y += 38;
            parent = Ui.Field(left, "Cơ quan cấp trên (để trống nếu không có)", "", 14, ref y, lw);
            agency = Ui.Field(left, "Tên cơ quan ban hành", "", 14, ref y, lw);
            // yRow keeps the top of this row so the second half-width field starts level with the
            // first. Only the first call moves y down to the next row.
            int yRow = y;
            prefix = Ui.Field(left, "Chữ viết tắt (ký hiệu)", "", 14, ref y, half);
            number = Ui.Field(left, "Số văn bản", "", 24 + half, ref yRow, half);
            yRow = y;
            location = Ui.Field(left, "Địa danh", "", 14, ref y, half);
            // The default is today's date in dd/MM/yyyy, which DateFromBox reads back through its
            // d/M/yyyy format.
            date = Ui.Field(left, "Ngày ký", DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), 24 + half, ref yRow, half);
            // Moving up 4 pixels pulls the checkbox into the 10-pixel gap that Field leaves below
            // the last row.
            blankDate = KsDialog.Check("Để trống ngày tháng (điền khi ký)", 14, y - 4, lw);
            // A disabled date box makes ReadFields give an empty DateText.
            blankDate.CheckedChanged += (o, e) => { date.Enabled = !blankDate.Checked; date.Invalidate(); Changed(); };
            left.Controls.Add(blankDate);
            Body.Controls.Add(left);

            var mid = new Card("Nội dung") { Left = col + gap, Top = top, Width = col, Height = colH };
            y = mid.ContentTop;
            mid.Controls.Add(new Label { Text = "Loại văn bản", Left = 14, Top = y, Width = lw, Height = 20, ForeColor = Theme.TextSecondary, BackColor = Color.Transparent });
            typeBox = KsDialog.Combo(14, y + 21, lw);
            typeBox.MaxDropDownItems = 22;
            typeBox.SelectedIndexChanged += (o, e) => TypeChanged();
            mid.Controls.Add(typeBox);
            y += 59;
            summary = Ui.Field(mid, "Trích yếu nội dung", "", 14, ref y, lw, true, 56);
            // The hint sits in the 10-pixel gap that Field left under the summary box, and y is
            // moved on by 10 afterwards to make room for it.
            summaryHint = KsDialog.Lbl("", 14, y - 10, lw, Theme.Small, Theme.TextMuted, 18);
            mid.Controls.Add(summaryHint);
            y += 10;
            addresseeLabel = new Label { Left = 14, Top = y, Width = lw, Height = 20, ForeColor = Theme.TextSecondary, BackColor = Color.Transparent };
            mid.Controls.Add(addresseeLabel);
            addressees = new InputBox("", true) { Left = 14, Top = y + 21, Width = lw, Height = 80 };
            mid.Controls.Add(addressees);
            y += 111;
            authorityLabel = new Label { Text = "Thẩm quyền ban hành (dòng trước Căn cứ)", Left = 14, Top = y, Width = lw, Height = 20, ForeColor = Theme.TextSecondary, BackColor = Color.Transparent };
            mid.Controls.Add(authorityLabel);
            authority = new InputBox("") { Left = 14, Top = y + 21, Width = lw };
            mid.Controls.Add(authority);
            Body.Controls.Add(mid);

            var right = new Card("Người ký và nơi nhận") { Left = (col + gap) * 2, Top = top, Width = col, Height = colH };
            y = right.ContentTop;
            savedSigner = KsDialog.Combo(14, y, lw, new object[] { "Lấy từ người ký đã lưu..." }.Concat(settings.Signers.Cast<object>()).ToArray());
            savedSigner.SelectedIndexChanged += (o, e) => UseSavedSigner();
            right.Controls.Add(savedSigner);
            y += 38;
            signAuthLabel = new Label { Left = 14, Top = y, Width = lw, Height = 20, ForeColor = Theme.TextSecondary, BackColor = Color.Transparent };
            right.Controls.Add(signAuthLabel);
            signAuth = new InputBox("") { Left = 14, Top = y + 21, Width = lw };
            right.Controls.Add(signAuth);
            y += 63;
            position = Ui.Field(right, "Chức vụ người ký", "", 14, ref y, lw);
            fullName = Ui.Field(right, "Họ và tên người ký", "", 14, ref y, lw);
            recipients = Ui.Field(right, "Nơi nhận (mỗi dòng một nơi)", "", 14, ref y, lw, true, 98);
            Body.Controls.Add(right);

            preview = KsDialog.Lbl("", 0, top + colH + 10, W, Theme.BodyBold, Theme.Primary, 22);
            Body.Controls.Add(preview);

            // Recipients and authority are not in this list, so typing in them does not refresh
            // the preview.
            foreach (InputBox b in new[] { parent, agency, prefix, number, location, date, summary, addressees, signAuth, position, fullName })
                b.Box.TextChanged += (o, e) => Changed();
            // Agency, signer authority and position are the inputs for the derived issuing
            // authority. Editing any of them therefore re-derives it, after the preview handler
            // added above has run.
            foreach (InputBox b in new[] { agency, signAuth, position })
                b.Box.TextChanged += (o, e) => RefreshAuthority();

            AddButton("Đặt lại thông tin", ButtonKind.Ghost, (o, e) => ResetPack(), start: true);
            var cancel = AddButton("Hủy", ButtonKind.Secondary, (o, e) => DialogResult = DialogResult.Cancel);
            var ok = AddButton("Tạo văn bản", ButtonKind.Primary, (o, e) => Finish(), minWidth: 140);
            AcceptButton = ok;
            CancelButton = cancel;

            // LoadPack fills every field and selects typeName when the pack has that type,
            // otherwise its first type.
            LoadPack(this.packId, typeName);
            // Focus goes to the summary when the selected type has one, otherwise to the agency
            // name.
            Shown += (o, e) => (summary.Enabled ? summary.Box : agency.Box).Focus();
        }

        /// <summary>
        /// If the pack has a last saved document, a copy is returned so that edits do not touch the
        /// stored object. Otherwise values come from saved profiles. The party pack takes the first
        /// party-style agency and signer. The other pack takes the default agency and signer,
        /// unless one looks party-style, in which case the first non-party saved one is used
        /// instead. A missing profile becomes an empty one. The party pack starts with no
        /// recipients.
        /// </summary>
        private DocInfo Initial(string id)
        {
            DocInfo last = settings.LastDoc(id);
            if (last != null) return last.Copy();
            RulePack pack = RulePack.ById(id);
            AgencyProfile a = pack.IsParty ? settings.Agencies.FirstOrDefault(IsParty)
                          : IsParty(settings.Agency) ? settings.Agencies.FirstOrDefault(x => !IsParty(x)) : settings.Agency;
            SignerProfile g = pack.IsParty ? settings.Signers.FirstOrDefault(IsPartyStyle)
                          : IsPartyStyle(settings.Signer) ? settings.Signers.FirstOrDefault(h => !IsPartyStyle(h)) : settings.Signer;
            a = a ?? new AgencyProfile();
            g = g ?? new SignerProfile();
            return new DocInfo
            {
                PackId = id, ParentAgency = a.ParentAgency, AgencyName = a.AgencyName, CodePrefix = a.CodePrefix,
                Location = a.Location, Authority = g.Authority, Position = g.Position, FullName = g.FullName,
                Recipients = pack.IsParty ? "" : string.Join("\n", settings.Recipients)
            };
        }

        /// <summary>
        /// Number, date, summary and addressees are not rewritten here, so they keep their text
        /// across a pack switch.
        /// </summary>
        private void LoadPack(string id, string typeName)
        {
            loading = true;
            packId = id;
            for (int i = 0; i < 2; i++)
            {
                // Only the button of the active pack is drawn as Primary.
                packButtons[i].Kind = RulePack.All[i].Id == id ? ButtonKind.Primary : ButtonKind.Secondary;
                packButtons[i].Invalidate();
            }

            // On the first visit to a pack, its values are created and stored at once.
            if (!state.TryGetValue(id, out DocInfo s)) state[id] = s = Initial(id);
            parent.Text = s.ParentAgency ?? "";
            agency.Text = s.AgencyName ?? "";
            prefix.Text = s.CodePrefix ?? "";
            location.Text = s.Location ?? "";
            signAuth.Text = s.Authority ?? "";
            position.Text = s.Position ?? "";
            fullName.Text = s.FullName ?? "";

            bool party = Pack.IsParty;
            signAuthLabel.Text = party ? "Thể thức đề ký (T/M, K/T, T/L, Q.)"
                                       : "Quyền hạn ký (TM., KT., TL., TUQ., Q.)";
            summaryHint.Text = party ? "Văn bản Đảng viết thường, vd. \"về công tác ...\"" : "Ví dụ: Về việc tổ chức hội nghị tổng kết năm";
            typeBox.Items.Clear();
            typeBox.Items.AddRange(Pack.DocTypes.Cast<object>().ToArray());
            // FindIndex gives -1 when the pack has no type with that name, and Math.Max below
            // turns that into the first type.
            int pick = Pack.DocTypes.ToList().FindIndex(t => t.Name == typeName);
            // Clearing autoRecipients lets the TypeChanged raised by the new selection overwrite
            // recipients. Clearing loading first is what lets that handler run at all.
            autoRecipients = null;
            loading = false;

            typeBox.SelectedIndex = Math.Max(0, pick);
            // Recipients are set again and recorded here, so they are right even if no selection
            // event fired.
            recipients.Text = RecipientsFor((DocType)typeBox.SelectedItem);
            autoRecipients = recipients.Text;
            // force replaces the authority box even if it holds text that was typed by hand.
            RefreshAuthority(force: true);
            Changed();
        }

        /// <summary>
        /// Picking the active pack does nothing. Otherwise the current fields are saved under the
        /// old pack before loading the new one. The type name is carried over so that a type with
        /// the same name is selected in the new pack.
        /// </summary>
        private void SwitchPack(string id)
        {
            if (id == packId) return;
            string typeName = (typeBox.SelectedItem as DocType)?.Name;
            state[packId] = ReadFields();
            LoadPack(id, typeName);
        }

        /// <summary>
        /// Both the session values and the saved last documents for this pack are dropped, so
        /// Initial rebuilds them from profiles. The selected type is kept.
        /// </summary>
        private void ResetPack()
        {
            state.Remove(packId);
            settings.LastDocs?.RemoveAll(d => d.PackId == packId);
            DocType current = typeBox.SelectedItem as DocType;
            LoadPack(packId, current?.Name);
        }

        /// <summary>
        /// saved comes from this pack's stored values, not from the current box text. Type key BB
        /// always uses the default recipients. QD keeps saved text only if it contains "Điều 3".
        /// Every other type keeps saved text when it is not empty. Line breaks are first folded to
        /// LF and then expanded, so "A\r\nB\nC" becomes "A\r\nB\r\nC" without doubling any CR.
        /// </summary>
        private string RecipientsFor(DocType type)
        {
            if (type == null) return "";
            bool party = Pack.IsParty;
            string saved = state.TryGetValue(packId, out DocInfo s) ? (s.Recipients ?? "").Trim() : "";
            string def = DocTemplates.DefaultRecipients(type, party);
            string r = type.Key == "BB" ? def : type.Key == "QD" ? (saved.Contains("Điều 3") ? saved : def) : (saved.Length > 0 ? saved : def);
            return r.Replace("\r\n", "\n").Replace("\n", "\r\n");
        }

        /// <summary>
        /// The type decides whether addressees, issuing authority and summary are enabled, and
        /// which labels they carry. Recipients are replaced only if they were never filled
        /// automatically or still match the last automatic text, so the user's edits survive a type
        /// change.
        /// </summary>
        private void TypeChanged()
        {
            if (loading) return;
            DocType type = typeBox.SelectedItem as DocType;
            if (type == null) return;
            bool party = Pack.IsParty;
            bool addr = DocTemplates.AllowsAddressees(type);
            addressees.Enabled = addr;
            addressees.Invalidate();
            // The addressee heading switches to "Kính trình" only for type key TTR in the party
            // pack.
            string addressLabel = party && type.Key == "TTR" ? "Kính trình" : "Kính gửi";
            addresseeLabel.Text = addr
                ? addressLabel + (DocTemplates.NeedsAddressees(type) ? " (mỗi dòng một nơi)" : " (để trống nếu không có)")
                : "Kính gửi (loại này không dùng)";
            bool uses = DocTemplates.UsesAuthority(type, party);
            authority.Enabled = uses;
            authority.Invalidate();
            authorityLabel.Text = uses
                ? (type.Key == "CD" ? "Người, cơ quan gửi công điện"
                   : party ? "Cấp ủy quyết định (dòng ... QUYẾT ĐỊNH)" : "Thẩm quyền ban hành (dòng trước Căn cứ)")
                : "Thẩm quyền ban hành (loại này không cần)";
            summary.Enabled = DocTemplates.HasSummary(type);
            summary.Invalidate();
            if (autoRecipients == null || recipients.Text == autoRecipients)
            {
                recipients.Text = RecipientsFor(type);
                autoRecipients = recipients.Text;
            }
            Changed();
        }

        /// <summary>Thẩm quyền ban hành tự lặp theo chức vụ người ký, giống mẫu; được sửa tay thì thôi đoán.</summary>
        private void RefreshAuthority(bool force = false)
        {
            if (loading) return;
            // The authority is derived from a snapshot of all the current fields. It replaces the
            // box when forced, when the box still shows the last derived text, or when the box is
            // blank.
            string derived = DocTemplates.DeriveAuthority(ReadFields());
            if (force || authority.Text == autoAuthority || authority.Text.Trim().Length == 0)
            {
                authority.Text = derived;
                autoAuthority = derived;
            }
        }

        private void UseSavedAgency()
        {
            // Index 0 is the placeholder entry.
            if (savedAgency.SelectedIndex <= 0) return;
            AgencyProfile a = (AgencyProfile)savedAgency.SelectedItem;
            parent.Text = a.ParentAgency ?? "";
            agency.Text = a.AgencyName ?? "";
            prefix.Text = a.CodePrefix ?? "";
            location.Text = a.Location ?? "";
            // Returning to the placeholder makes the combo act as a one-shot command, so the same
            // entry can be picked again. The event this raises stops at the guard above.
            savedAgency.SelectedIndex = 0;
        }

        private void UseSavedSigner()
        {
            // As with the agency combo, index 0 is the placeholder and the selection goes back to
            // it after use.
            if (savedSigner.SelectedIndex <= 0) return;
            SignerProfile g = (SignerProfile)savedSigner.SelectedItem;
            signAuth.Text = g.Authority ?? "";
            position.Text = g.Position ?? "";
            fullName.Text = g.FullName ?? "";
            savedSigner.SelectedIndex = 0;
        }

        /// <summary>
        /// This takes a snapshot of the form with trimmed text. The summary is flattened onto one
        /// line, and the issuing authority is changed to upper case. Boxes that are disabled give
        /// empty strings, so their text never reaches the draft. Addressees and recipients are
        /// passed on untrimmed.
        /// </summary>
        private DocInfo ReadFields() => new DocInfo
        {
            PackId = packId,
            ParentAgency = parent.Text.Trim(),
            AgencyName = agency.Text.Trim(),
            CodePrefix = prefix.Text.Trim(),
            Location = location.Text.Trim(),
            Number = number.Text.Trim(),
            DateText = blankDate.Checked ? "" : DateFromBox(date.Text),
            Summary = summary.Enabled ? summary.Text.Replace("\r\n", " ").Replace("\n", " ").Trim() : "",
            Addressees = addressees.Enabled ? addressees.Text : "",
            IssuingAuthority = authority.Enabled ? authority.Text.Trim().ToUpperInvariant() : "",
            Authority = signAuth.Text.Trim(),
            Position = position.Text.Trim(),
            FullName = fullName.Text.Trim(),
            Recipients = recipients.Text
        };

        /// <summary>
        /// The accepted date formats are day/month/year with slash, dash or dot, plus a
        /// two-digit-year slash form. A match is rewritten through DocTemplates.DateText. Any other
        /// text, an empty box included, passes through trimmed.
        /// </summary>
        private static string DateFromBox(string text)
        {
            string t = (text ?? "").Trim();
            return DateTime.TryParseExact(t, new[] { "d/M/yyyy", "d-M-yyyy", "d.M.yyyy", "d/M/yy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? DocTemplates.DateText(d) : t;
        }

        /// <summary>
        /// Each call builds a full draft for the current year. The preview shows the number line,
        /// the date line, and then either the title with its summary or, when the draft has no
        /// title, its CongVanSummary.
        /// </summary>
        private void Changed()
        {
            if (loading || typeBox.SelectedItem == null) return;
            DocDraft d = DocTemplates.Build((DocType)typeBox.SelectedItem, Pack, ReadFields(), DateTime.Now.Year);
            preview.Text = "Xem trước:  " + d.NumberLine + "    •    " + d.DateLine
                         + "    •    " + (d.Title != null ? d.Title + (d.Summary != null ? " " + d.Summary : "") : d.CongVanSummary);
        }

        /// <summary>
        /// With an empty agency name the user must confirm, and declining leaves the dialog open.
        /// The info is remembered in settings before closing, so Initial finds it next time.
        /// </summary>
        private void Finish()
        {
            DocType type = typeBox.SelectedItem as DocType;
            if (type == null) return;
            DocInfo info = ReadFields();
            if (info.AgencyName.Length == 0 && !Ui.Confirm(this, "Chưa điền tên cơ quan ban hành. Vẫn tạo văn bản (để dấu ... điền sau)?"))
                return;
            ChosenType = type;
            Info = info;
            settings.RememberDoc(info);
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// The match ignores case by comparing the upper-cased parent and agency names against
        /// fixed keywords. A null name counts as empty.
        /// </summary>
        internal static bool IsParty(AgencyProfile a)
        {
            return (a.ParentAgency ?? "").ToUpperInvariant().Contains("ĐẢNG")
                || (a.AgencyName ?? "").ToUpperInvariant().Contains("ĐẢNG")
                || (a.AgencyName ?? "").ToUpperInvariant().Contains("CHI BỘ");
        }

        /// <summary>
        /// A signer looks party-style when the signing authority starts with one of the slash
        /// prefixes shown in the party pack's label, or when the position contains a fixed keyword,
        /// in any case.
        /// </summary>
        internal static bool IsPartyStyle(SignerProfile g)
        {
            return (g.Authority ?? "").StartsWith("T/M")
                || (g.Authority ?? "").StartsWith("K/T")
                || (g.Position ?? "").ToUpperInvariant().Contains("BÍ THƯ");
        }
    }
}
