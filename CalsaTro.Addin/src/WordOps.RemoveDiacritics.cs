/*
 * Strips Vietnamese marks from selected text by replacing each distinct changed character within
 * the selection's range, returning the summed replacement count.
 */
using System.Security.AccessControl;
using System;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin {
    internal sealed partial class WordOps {
        /// <summary>
        /// True when positions pos and pos+1 fall in different sections; negative pos returns
        /// false.
        /// </summary>
        static bool IsSectionBreak(dynamic d, int pos) {
            if (pos < 0) return false;
            int before = (int)d.Range(pos, pos).Sections.Item(1).Index;
            int after = (int)d.Range(pos + 1, pos + 1).Sections.Item(1).Index;
            return before != after;
        }

        public int RemoveDiacriticsInSelection() {
            dynamic d = Doc;
            dynamic sel = app.Selection;
            if ((int)sel.Start == (int)sel.End)
                throw new UserMessage("Hãy bôi đen đoạn văn bản cần bỏ dấu tiếng Việt.");
            // Bounds and text are read before the batch, so each replacement targets the original
            // span.
            int start = (int)sel.Start, end = (int)sel.End;
            string text = (string)sel.Range.Text ?? "";
            return Batch<int>("Bỏ dấu tiếng Việt", () => {
                int n = 0;
                foreach (char ch in text.Distinct()) {
                    string plain = Viet.Unsign(ch.ToString());
                    if (plain == ch.ToString())
                        continue;
                    // matchCase keeps upper and lowercase forms of a letter as separate
                    // replacements.
                    n += FindReplace(d.Range(start, end), ch.ToString(), plain, matchCase: true);
                }
                return n;
            });
        }
    }
}
