/*
 * Builds one footer line from the agency profile's address, phone, email and website, skipping
 * blank fields, and writes it into the first footer of the first section inside one Batch step. If
 * all four fields are blank, a user message is thrown before the document is changed.
 */
using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>Chèn chân trang tự động lấy từ Cá nhân hóa → Cơ quan ban hành.</summary>
        public void InsertFooterInfo(AgencyProfile ag)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(ag.Address)) parts.Add("Địa chỉ: " + ag.Address.Trim());
            if (!string.IsNullOrWhiteSpace(ag.Phone)) parts.Add("Điện thoại: " + ag.Phone.Trim());
            if (!string.IsNullOrWhiteSpace(ag.Email)) parts.Add("Email: " + ag.Email.Trim());
            if (!string.IsNullOrWhiteSpace(ag.Website)) parts.Add("Website: " + ag.Website.Trim());
            if (parts.Count == 0)
                throw new UserMessage($"Cơ quan \"{ag}\" chưa có địa chỉ, điện thoại, email, website. Hãy điền trong Cá nhân hóa → Cơ quan ban hành.");

            dynamic doc = Doc;
            Batch("Chèn chân trang", () =>
            {
                dynamic footer = doc.Sections.Item(1).Footers.Item(1);
                dynamic range = footer.Range;
                // If the footer already holds non-blank text, a new paragraph is appended so that
                // text is kept; otherwise the whole footer range is overwritten.
                var orig = CleanText(range).Trim();
                if (orig.Length > 0)
                {
                    range.InsertParagraphAfter();
                    range = footer.Range.Paragraphs.Last.Range;
                }
                // Example: with only address A and phone P set, the text is "Địa chỉ: A; Điện
                // thoại: P".
                range.Text = string.Join("; ", parts);
                // Formatting applies only to the last paragraph, so earlier footer paragraphs keep
                // their style.
                var pg = footer.Range.Paragraphs.Last;
                var font = pg.Range.Font;
                font.Name = pack.FontName;
                font.Size = 10;
                font.Bold = 0;
                font.Italic = 0;
                pg.Alignment = AlignCenter;
                pg.FirstLineIndent = 0;
                pg.SpaceBefore = 0;
                pg.SpaceAfter = 0;

                // A thin single top border draws a rule above the footer line.
                dynamic border = pg.Borders.Item(BorderTop);
                border.LineStyle = LineStyleSingle;
                border.LineWidth = LineWidth050;
                return 0;
            });
        }
    }
}
