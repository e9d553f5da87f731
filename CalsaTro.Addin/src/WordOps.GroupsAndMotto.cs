/*
 * Formats and inspects administrative documents in the open Word document. StandardizeGroup and
 * InsertPersonalMotto wrap their edits in Batch under a label. StandardizeGroup and GuessDocType
 * both start from paragraphs that RoleDetector labels with roles. GuessDocType matches the
 * detected title text against pack.DocTypes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Toàn bộ tác vụ làm việc với Word qua Interop (COM late-binding: dùng dynamic).
    /// </summary>
    internal sealed partial class WordOps
    {
        // ---------- Văn bản hành chính ----------

        public int StandardizeGroup(string group)
        {
            dynamic doc = Doc;
            var wanted = new HashSet<string>(RoleGroups[group]);
            return Batch("Chuẩn hóa từng phần", () =>
            {
                // Only the "body" group reformats the whole content first, and this happens before
                // role detection runs.
                if (group == "body") FormatParagraphs(doc.Content);
                // Keeps only paragraphs whose detected role belongs to the requested group, so
                // ApplyRolesCore leaves other roles untouched.
                var found = RoleDetector.Detect(CollectParagraphs(true))
                    .Where(kv => wanted.Contains(kv.Value))
                    .ToDictionary(kv => kv.Key, kv => kv.Value);
                return ApplyRolesCore(doc, found);
            });
        }

        /// <summary>Phỏng đoán loại VB; không nhận ra -> Công văn (hoặc loại đầu tiên).</summary>
        public DocType GuessDocType()
        {
            try
            {
                var paras = CollectParagraphs(true);
                var roles = RoleDetector.Detect(paras);
                // The title is the first paragraph detected with role "ten_loai".
                var title = paras.FirstOrDefault(p => roles.TryGetValue(p.Index, out var r)
                                                      && r == "ten_loai");
                if (title != null)
                {
                    // Matches the trimmed title text against type names, ignoring case, so "công
                    // văn " matches "Công văn".
                    var guessed = pack.DocTypes.FirstOrDefault(d =>
                        string.Equals(d.Name, title.Text.Trim(),
                                      StringComparison.OrdinalIgnoreCase));
                    if (guessed != null) return guessed;
                }
            }
            catch (UserMessage) { /* không tài liệu mở */ }
            // Reached when there is no title or no name matches; if no type has IsCongVan, the
            // first listed type is used.
            return pack.DocTypes.FirstOrDefault(d => d.IsCongVan) ?? pack.DocTypes[0];
        }

        /// <summary>Chèn tiêu ngữ; tách thành phần dùng chung ContentWidth/EmptyParagraphAtStart.</summary>
        public void InsertPersonalMotto()
        {
            dynamic doc = Doc;
            Batch("Chèn tiêu ngữ", () =>
            {
                // The rule row is sized from the motto text, and the date row gets the current
                // year.
                var rows = new List<Line>
                {
                    Line.TextLine(RulePack.ND30.NationalText, pack.NationalPt, true, false, AlignCenter, 0d),
                    Line.TextLine(RulePack.ND30.MottoText, pack.MottoPt, true, false, AlignCenter, 0d),
                    Line.Rule(RulePack.ND30.MottoText, pack.MottoPt, true, 1d),
                    Line.TextLine("..., ngày      tháng      năm " + DateTime.Now.Year,
                           pack.DatePt, false, true, AlignRight, 6d),
                };
                InsertLines(doc, EmptyParagraphAtStart(doc), rows, ContentWidth(doc));
                return 0;
            });
        }
    }
}
