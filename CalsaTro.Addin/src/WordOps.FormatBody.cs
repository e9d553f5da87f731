/*
 * Formats one Word paragraph and its range: non-empty, left- or justify-aligned text with no
 * inline shapes counts as body text and gets the pack's body size, justification and indent, while
 * every paragraph gets the pack's spacing.
 */
using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>Formatting operations over Word documents.</summary>
    internal sealed partial class WordOps
    {
        private void FormatBody(dynamic p, dynamic r, FormatStats stats)
        {
            string orig = CleanText(r);
            int align = (int)p.Alignment;
            bool hasShapes = (int)r.InlineShapes.Count > 0;

            // A centred heading or a paragraph holding a picture is not body text, so its size and
            // alignment stay as they are.
            bool isBody = (align == AlignLeft || align == AlignJustify) && !hasShapes && orig.Trim().Length > 0;
            if (isBody)
            {
                r.Font.Size = (float)pack.BodyFontPt;
                p.Alignment = AlignJustify;
                if ((int)r.ListFormat.ListType == 0)
                {
                    // Only a paragraph with no hanging indent and a left indent under one point
                    // gets the first-line indent.
                    if ((float)p.FirstLineIndent >= 0 && (float)p.LeftIndent < 1f)
                        p.FirstLineIndent = Cm(pack.FirstLineIndentCm);
                }
                stats.Body++;
            }

            p.SpaceBeforeAuto = 0;
            p.SpaceAfterAuto = 0;
            p.SpaceBefore = (float)pack.SpaceBeforePt;
            p.SpaceAfter = (float)pack.SpaceAfterPt;

            // Paragraphs with inline shapes keep their line spacing.
            if (!hasShapes)
            {
                if (isBody)
                    SetBodyLineSpacing(p);
                else
                    SetLineSpacing(p, pack.LineSpacing);
            }

            // The spacing check uses the text as it was before formatting.
            if (isBody && SpellChecker.HasSpacingIssues(orig))
                stats.SpacingFixed += FixSpacing(r);
        }
    }
}
