/*
 * Adds, replaces or removes a typed bullet mark at the start of each selected paragraph as one
 * batched edit, and returns how many paragraphs changed and how many headings were skipped. Word
 * list numbering is removed first, so the mark is plain text.
 */
namespace CalsaTro.Addin;

using System;
using System.Collections.Generic;
using CalsaTro.Core;

internal sealed partial class WordOps
{
    public Tuple<int, int> Bullets(string mark)
    {
        dynamic doc = Doc;
        List<dynamic> paras = SelectionParagraphs();
        // An empty mark means removal, and the label given to Batch follows that choice.
        return Batch(mark.Length == 0 ? "Bỏ gạch đầu dòng" : "Gạch đầu dòng " + mark, () =>
        {
            int changed = 0, skipped = 0;
            // Walks from the last paragraph back, so text inserted or deleted in one paragraph
            // never shifts the start offset of paragraphs not yet processed.
            for (int idx = paras.Count - 1; idx >= 0; idx--)
            {
                dynamic p = paras[idx];
                dynamic r = p.Range;
                string text = CleanText(r);
                if (text.Trim().Length == 0 || IsRuleParagraph(p))
                    continue;
                // Bold is compared with -1, Word's true value; headings are counted as skipped
                // only when adding a mark.
                if (mark.Length > 0 && TextTools.IsHeading(text, (int)r.Font.Bold == -1))
                {
                    skipped++;
                    continue;
                }
                if ((int)r.ListFormat.ListType != 0)
                {
                    r.ListFormat.RemoveNumbers();
                    p.LeftIndent = 0;
                    text = CleanText(p.Range);
                }
                int start = (int)p.Range.Start;
                // Xóa khoảng trắng đầu dòng trước khi xử lý
                int ws = 0;
                while (ws < text.Length && (text[ws] == ' ' || text[ws] == '\t'))
                    ws++;
                if (ws > 0)
                {
                    doc.Range(start, start + ws).Delete();
                    text = text.Substring(ws);
                }
                int bulletLen = TextTools.BulletLength(text);
                if (mark.Length == 0)
                {
                    if (bulletLen > 0)
                    {
                        doc.Range(start, start + bulletLen).Delete();
                        changed++;
                    }
                }
                else if (bulletLen > 0)
                {
                    // For example, mark "-" on "* item": if BulletLength gives 2, "* " differs
                    // from "- " and is overwritten, while an existing "- " is left alone and not
                    // counted.
                    if (text.Substring(0, bulletLen) != mark + " ")
                    {
                        doc.Range(start, start + bulletLen).Text = mark + " ";
                        changed++;
                    }
                }
                else
                {
                    doc.Range(start, start).InsertBefore(mark + " ");
                    changed++;
                }
                int align = (int)p.Alignment;
                bool inTable = InTable(p.Range);
                // Indents are reset even when no text changed, but only for left or justified
                // paragraphs outside tables.
                if (!inTable && (align == AlignLeft || align == AlignJustify))
                {
                    p.LeftIndent = 0;
                    p.FirstLineIndent = Cm(pack.FirstLineIndentCm);
                }
            }
            return Tuple.Create(changed, skipped);
        });
    }
}
