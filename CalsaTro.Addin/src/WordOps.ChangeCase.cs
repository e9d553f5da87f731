/*
 * Changes letter case in the active Word document through its dynamic object model. One method
 * applies a caller-supplied case value to the whole selection; the other uppercases the first
 * letter of chosen paragraphs. Both run their edits inside Batch, and the paragraph method returns
 * Batch's result as its count.
 */
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        public void ChangeCase(int wordCase)
        {
            var sel = app.Selection;
            // A collapsed selection, where Start equals End, has no text to change, so it is
            // rejected before any edit.
            if ((int)sel.Start == (int)sel.End)
                throw new UserMessage("Hãy bôi đen đoạn chữ cần đổi kiểu chữ.");

            var range = sel.Range;
            Batch("Đổi kiểu chữ", () => { range.Case = wordCase; return 0; });
        }

        /// <summary>
        /// Uppercase the first letter of every left- or justify-aligned paragraph
        /// outside tables (optionally only the paragraphs of the selection).
        /// One batch; Undo reverts everything. Returns the number of paragraphs changed.
        /// </summary>
        public int CapitalizeParagraphStarts(bool selectionOnly)
        {
            var doc = Doc;
            List<dynamic> paras;
            if (selectionOnly)
                paras = SelectionParagraphs();
            else
            {
                IEnumerable<dynamic> all = Paragraphs(doc.Content);
                paras = all.ToList();
            }

            return Batch("Viết hoa đầu đoạn", () =>
            {
                int fixedCount = 0;
                foreach (var para in paras)
                {
                    var pr = para.Range;
                    int alignment = (int)para.Alignment;
                    if (InTable(pr) || (alignment != AlignLeft && alignment != AlignJustify))
                        continue;

                    string text = CleanText(pr);
                    int firstLetter = TextTools.FirstLetterIndex(text);
                    // Skips paragraphs with no letter (a negative index) and those whose first
                    // letter is not lowercase.
                    if (firstLetter < 0 || !char.IsLower(text[firstLetter]))
                        continue;

                    // Example: a paragraph starting at 120 with its first letter at index 3
                    // uppercases the one-character range 123 to 124.
                    int docIndex = (int)pr.Start + firstLetter;
                    doc.Range(docIndex, docIndex + 1).Case = UpperCase;
                    fixedCount++;
                }
                return fixedCount;
            });
        }
    }
}
