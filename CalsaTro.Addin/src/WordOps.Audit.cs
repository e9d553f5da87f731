/*
 * Builds a plain-text report on how a Word document's layout matches the rules in pack, reading
 * the document late-bound through dynamic. Audit first checks each section's paper size and
 * margins. It then checks paragraph fonts and body formatting, looks in the opening text for the
 * required heading lines, searches headers and footers for a page-number field, and finally counts
 * the issues from the spelling scan. Each failed check adds one report line and raises problems by
 * one, so the total counts groups of problems rather than single occurrences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// sc is used only through ScanSpelling, which runs after all the layout checks have
        /// written their lines.
        /// </summary>
        public string Audit(SpellChecker sc)
        {
            dynamic d = Doc;
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("BÁO CÁO KIỂM TRA THỂ THỨC");
            sb.AppendLine("Quy chuẩn: " + pack.Name);
            sb.AppendLine("Văn bản: " + (string)d.Name);
            sb.AppendLine();
            int problems = 0;

            // Word collections are 1-based, so the loop runs from 1 to Count inclusive.
            int nSec = d.Sections.Count;
            for (int section = 1; section <= nSec; section++)
            {
                dynamic ps = d.Sections.Item(section).PageSetup;
                float w = (float)ps.PageWidth;
                float h = (float)ps.PageHeight;
                // Either orientation counts as A4: 210 × 297 or 297 × 210, with each side compared
                // through Near.
                bool isA4 = (Near(w, Mm(210) ) && Near(h, Mm(297))) || (Near(w, Mm(297)) && Near(h, Mm(210)));
                // Messages get a section tag only when the document has more than one section.
                string tag = nSec > 1 ? $" (phần {section})" : "";
                if (!isA4)
                {
                    problems++;
                    sb.AppendLine("✗ Khổ giấy không phải A4" + tag + ": " + ToMm(w) + " × " + ToMm(h) + " mm");
                }
                CheckMargin(sb, ref problems, "trên", (float)ps.TopMargin, pack.MarginTopMm, tag);
                CheckMargin(sb, ref problems, "dưới", (float)ps.BottomMargin, pack.MarginBottomMm, tag);
                CheckMargin(sb, ref problems, "trái", (float)ps.LeftMargin, pack.MarginLeftMm, tag);
                CheckMargin(sb, ref problems, "phải", (float)ps.RightMargin, pack.MarginRightMm, tag);
            }

            var fonts = new Dictionary<string, int>();
            int bodyTotal = 0, bodyBad = 0, indentBad = 0, justBad = 0;
            foreach (dynamic p in Paragraphs(d.Content))
            {
                dynamic r = p.Range;
                // The font tally runs before the table skip, so fonts inside tables are counted
                // too; each font FontsOf returns for a paragraph adds one to that font's count.
                foreach (string f in FontsOf(r))
                    if (f != pack.FontName && !KeepFonts.Contains(f))
                        fonts[f] = fonts.TryGetValue(f, out int n) ? n + 1 : 1;

                if (InTable(r)) continue;
                int align = (int)p.Alignment;
                // Only non-empty paragraphs aligned left or justified count as body text, and
                // centred or right-aligned paragraphs are skipped.
                if (CleanText(r).Trim().Length == 0 || (align != AlignLeft && align != AlignJustify)) continue;

                bodyTotal++;
                float size = (float)r.Font.Size;
                // Word reports a range of mixed sizes with an undefined value far above 1000, so
                // mixed sizes count as bad. Otherwise a size must be within 0.6 pt of the pack's
                // size: for 14 pt, 13.5 passes and 13.2 fails.
                if (size > 1000 || Math.Abs(size - pack.BodyFontPt) > 0.6) bodyBad++;
                // List paragraphs are exempt from the indent check, and any other body paragraph
                // needs a first-line indent of at least 0.9 cm.
                if ((int)r.ListFormat.ListType == 0 && (float)p.FirstLineIndent < Cm(0.9)) indentBad++;
                if (align != AlignJustify) justBad++;
            }
            // Fonts are reported most-used first, each as its own problem, and TCVN3 or VNI fonts
            // also point to the Unicode conversion command.
            foreach (var kv in fonts.OrderByDescending(k => k.Value))
            {
                problems++;
                sb.AppendLine($"✗ {kv.Value} đoạn dùng phông {kv.Key}" +
                    (Tcvn3.IsTcvn3Font(kv.Key) || Vni.IsVniFont(kv.Key) ? " → dùng \"Chuyển mã Unicode\"" : ""));
            }
            if (bodyBad > 0)
            {
                problems++;
                sb.AppendLine($"✗ {bodyBad}/{bodyTotal} đoạn nội dung không ở cỡ {pack.BodyFontPt:0.#} pt");
            }
            if (indentBad > 0)
            {
                problems++;
                sb.AppendLine($"✗ {indentBad}/{bodyTotal} đoạn nội dung thiếu thụt đầu dòng");
            }
            if (justBad > 0)
            {
                problems++;
                sb.AppendLine($"✗ {justBad}/{bodyTotal} đoạn nội dung chưa căn đều hai bên");
            }

            string text = (string)d.Content.Text ?? "";
            // The heading checks look only at the first 1500 characters, while the "Nơi nhận"
            // check below searches the whole text.
            string head = text.Length > 1500 ? text.Substring(0, 1500) : text;
            string up = head.ToUpperInvariant();
            // The national heading is compared in upper case and is accepted with either HÒA or
            // HOÀ accent placement.
            if (!up.Contains(pack.NationalText.ToUpperInvariant().Replace("HÒA", "HOÀ")) &&
                !up.Contains(pack.NationalText.ToUpperInvariant()))
            {
                problems++;
                sb.AppendLine("✗ Không thấy \"" + pack.NationalText + "\" ở phần đầu văn bản");
            }
            // Party packs skip the motto check, and the motto is accepted with either a hyphen or
            // an en dash between its parts.
            if (!pack.IsParty && !head.Contains(pack.MottoText) &&
                !head.Contains(pack.MottoText.Replace(" - ", " – ")))
            {
                problems++;
                sb.AppendLine("✗ Không thấy tiêu ngữ \"" + pack.MottoText + "\"");
            }
            // Matches number lines such as "Số: 12/" or "Số …-", where the digits may be left out
            // but a slash or hyphen must follow.
            if (!Regex.IsMatch(head, @"Số\s*:?\s*[\d.…]*\s*[-/]"))
            {
                problems++;
                sb.AppendLine("✗ Không thấy dòng số, ký hiệu văn bản");
            }
            // Matches "ngày … tháng … năm" in any case, with digits, dots, ellipses or spaces
            // between the words.
            if (!Regex.IsMatch(head, @"ngày\s+[\d.…\s]*tháng\s+[\d.…\s]*năm", RegexOptions.IgnoreCase))
            {
                problems++;
                sb.AppendLine("✗ Không thấy địa danh, ngày tháng năm");
            }
            if (!text.Contains("Nơi nhận"))
            {
                problems++;
                sb.AppendLine("✗ Không thấy mục \"Nơi nhận\"");
            }

            // Argument 2 asks Word for the page count, and page numbering is required only when
            // there is more than one page.
            int pages = d.ComputeStatistics(2);
            if (pages > 1)
            {
                bool numbered = false;
                // The outer loop stops once a page field has been found, but the inner loops still
                // finish the current section.
                for (int section = 1; section <= nSec && !numbered; section++)
                    foreach (dynamic hf in HeadersFooters(d.Sections.Item(section)))
                    {
                        dynamic hr = hf.Range;
                        for (int nf = (int)hr.Fields.Count, fi = 1; fi <= nf; fi++)
                            if ((int)hr.Fields.Item(fi).Type == FieldPage) numbered = true;
                    }
                if (!numbered)
                {
                    problems++;
                    sb.AppendLine($"✗ Văn bản {pages} trang nhưng chưa đánh số trang");
                }
            }

            var issues = ScanSpelling(sc);
            int confusions = issues.Count(i => i.Kind == IssueKind.Confusion);
            // Not-a-word and accent-offer issues are counted together as spelling, and each kind
            // adds at most one report line.
            int spelling = issues.Count(i => i.Kind == IssueKind.NotAWord || i.Kind == IssueKind.OfferAccent);
            int spaces = issues.Count(i => i.Kind == IssueKind.Spacing);
            if (confusions > 0)
            {
                problems++;
                sb.AppendLine($"✗ {confusions} từ gõ Telex/VNI chưa thành chữ Việt (vd. coong → công) → dùng \"Kiểm tra chính tả\", nút \"Sửa hết lỗi gõ phím\"");
            }
            if (spelling > 0)
            {
                problems++;
                sb.AppendLine($"✗ {spelling} lỗi chính tả hoặc từ dễ nhầm → dùng \"Chính tả\"");
            }
            if (spaces > 0)
            {
                problems++;
                sb.AppendLine($"✗ {spaces} lỗi khoảng trắng → dùng \"Dọn khoảng trắng\"");
            }

            sb.AppendLine();
            // The trailing counts line is written whether or not any problems were found.
            sb.AppendLine(problems == 0
                ? "✓ Không phát hiện vấn đề nào."
                : $"Tổng cộng {problems} nhóm vấn đề. Phần lớn sửa được bằng \"Chuẩn hoá văn bản\".");
            sb.AppendLine($"({bodyTotal} đoạn nội dung, {pages} trang)");
            return sb.ToString();
        }
    }
}
