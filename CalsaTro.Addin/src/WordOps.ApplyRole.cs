/*
 * Formats one document paragraph according to a role name, with font sizes and the party/non-party
 * choice taken from the shared `pack`. `ApplyRole` reads the paragraph's Range once, skips blank
 * paragraphs, and dispatches on the role to `FormatParagraph`. Some roles then apply extra
 * settings afterwards, such as first-line indent, partial bold, underline or spacing. A false
 * result means nothing was applied.
 */
using System;
using CalsaTro.Core;
using Microsoft.CSharp.RuntimeBinder;

namespace CalsaTro.Addin
{
    // ──────────────────── WordOps ────────────────────

    internal sealed partial class WordOps
    {
        /// <summary>
        /// Returns false for blank text, an unknown role, or `noi_dung` inside a table, and true
        /// after any other role is formatted.
        /// </summary>
        private bool ApplyRole(object p, string role)
        {
            // The same late-bound Range is reused for the table check, the text, the bold range
            // and the font and list checks below.
            dynamic r = ((dynamic)p).Range;
            bool inTable = InTable(r);
            string text = CleanText(r);
            // Whitespace-only paragraphs are left untouched whatever their role.
            if (text.Trim().Length == 0) return false;
            switch (role)
            {
                case "co_quan_chu_quan":
                    this.FormatParagraph(pack.AgencyPt, false, false, AlignCenter, true, false, p);
                    break;
                case "co_quan_ban_hanh":
                    this.FormatParagraph(pack.AgencyPt, true, false, AlignCenter, true, false, p);
                    break;
                case "quoc_hieu":
                    this.FormatParagraph(pack.NationalPt, true, false, AlignCenter, true, false, p);
                    break;
                case "tieu_ngu":
                    this.FormatParagraph(pack.MottoPt, true, false, AlignCenter, false, false, p);
                    break;
                case "so_ky_hieu":
                    this.FormatParagraph(pack.NumberPt, false, false, AlignCenter, false, false, p);
                    break;
                case "dia_danh_ngay":
                    // Centered only inside a table; outside a table it passes null and leaves
                    // alignment to `FormatParagraph`.
                    this.FormatParagraph(pack.DatePt, false, true, inTable ? AlignCenter : (int?)null, false, false, p);
                    break;
                case "ten_loai":
                    this.FormatParagraph(pack.TitlePt, true, false, AlignCenter, true, false, p);
                    break;
                case "trich_yeu":
                    this.FormatParagraph(pack.SummaryPt, true, false, AlignCenter, false, false, p);
                    break;
                case "trich_yeu_cong_van":
                    this.FormatParagraph(pack.CongVanSummaryPt, false, false, AlignCenter, false, false, p);
                    break;
                case "kinh_gui":
                    // This is the reverse of `dia_danh_ngay`: null inside a table and centered
                    // outside one.
                    this.FormatParagraph(pack.BodyFontPt, false, false, inTable ? (int?)null : AlignCenter, false, false, p);
                    break;
                case "can_cu":
                    this.FormatParagraph(pack.BodyFontPt, false, !pack.IsParty, AlignJustify, false, true, p);
                    // This runs after `FormatParagraph`, so the indent from
                    // `pack.FirstLineIndentCm` wins over whatever that call set, but only outside
                    // tables.
                    if (!inTable) ((dynamic)p).FirstLineIndent = Cm(pack.FirstLineIndentCm);
                    break;
                case "chuong_muc":
                    this.FormatParagraph(pack.BodyFontPt, true, false, AlignCenter, false, false, p);
                    break;
                case "dieu":
                    this.FormatParagraph(pack.BodyFontPt, false, false, AlignJustify, false, true, p);
                    if (!inTable) ((dynamic)p).FirstLineIndent = Cm(pack.FirstLineIndentCm);
                    // `m` requires the paragraph to open with "Điều", a number, an optional letter
                    // (IgnoreCase lets it be either case) and an optional dot.
                    var m = System.Text.RegularExpressions.Regex.Match(
                        text, @"^\s*Điều\s+\d+[a-z]?\s*\.?[^\r]*",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    // Short paragraphs are bolded whole. For example, "Điều 5. Phạm vi" has 15
                    // characters, so all 15 are bolded. Past 160 characters only the prefix is
                    // bolded, e.g. "Điều 12a." gives 9.
                    int boldLength = text.Length <= 160
                        ? text.Length
                        : System.Text.RegularExpressions.Regex.Match(
                            text, @"^\s*Điều\s+\d+[a-z]?\s*\.?",
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Length;
                    // If the prefix match fails on long text, boldLength is 0 and nothing is bolded.
                    if (m.Success && boldLength > 0)
                        DocOf(r).Range((int)r.Start, (int)r.Start + boldLength).Font.Bold = 1;
                    break;
                case "noi_dung":
                    if (inTable) return false;
                    // Word reports Bold as -1 only when the whole range is bold, so mixed or plain
                    // text passes false.
                    this.FormatParagraph(pack.BodyFontPt, (int)r.Font.Bold == -1, false, AlignJustify, false, true, p);
                    // ListType 0 means the paragraph is not in a list, so list paragraphs keep
                    // their own indent.
                    if ((int)r.ListFormat.ListType == 0) ((dynamic)p).FirstLineIndent = Cm(pack.FirstLineIndentCm);
                    break;
                case "noi_nhan_tieu_de":
                    this.FormatParagraph(pack.RecipientLabelPt, !pack.IsParty, !pack.IsParty, AlignLeft, false, false, p);
                    // For party documents the label gets single underline (1); otherwise the
                    // underline is removed (0).
                    r.Font.Underline = pack.IsParty ? 1 : 0;
                    break;
                case "noi_nhan_muc":
                    // `SpaceBefore` is zeroed after `FormatParagraph`, overriding any spacing it
                    // set.
                    this.FormatParagraph(pack.RecipientItemPt, false, false, AlignLeft, false, false, p);
                    ((dynamic)p).SpaceBefore = 0;
                    break;
                case "quyen_han_ky":
                    this.FormatParagraph(pack.SignerPt, true, false, AlignCenter, true, false, p);
                    break;
                case "chuc_vu_ky":
                    this.FormatParagraph(pack.SignerPt, !pack.IsParty, false, AlignCenter, true, false, p);
                    break;
                case "ho_ten_ky":
                    this.FormatParagraph(pack.SignerPt, true, false, AlignCenter, false, false, p);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Late-bound access to the Range's owning document, so `Range(start, end)` can address the
        /// bold span by character positions.
        /// </summary>
        private static object DocOf(object r) { return ((dynamic)r).Document; }
    }
}
