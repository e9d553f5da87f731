using System;
using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // ---------------------------------------------------------------- read

        /// <summary>Collects every paragraph of doc.Content into a DocParagraph list.</summary>
        public List<DocParagraph> CollectParagraphs(bool skipEmpty)
        {
            dynamic doc = Doc;

            int idx = 0;
            var list = new List<DocParagraph>();
            foreach (dynamic p in Paragraphs(doc.Content))
            {
                dynamic rg = p.Range;
                string text = CleanText(rg).Trim();
                // The trimmed text is tested, so a whitespace-only paragraph counts as empty.
                if (!skipEmpty || text.Length > 0)
                {
                    list.Add(new DocParagraph
                    {
                        Index   = idx,
                        Text    = text,
                        InTable = InTable(rg),
                    });
                }
                // Skipped paragraphs still advance idx, so Index stays the absolute position that
                // ParagraphsByIndex counts with, and ApplyRoles keys must use it.
                idx++;
            }
            return list;
        }

        // ---------------------------------------------------------------- write

        /// <summary>
        /// Applies formatting roles to paragraphs as one batch ("Định dạng thể thức").
        /// Returns the number of paragraphs the roles were applied to.
        /// </summary>
        public int ApplyRoles(Dictionary<int, string> roles)
        {
            dynamic doc = Doc;
            return Batch("Định dạng thể thức", () => ApplyRolesCore(doc, roles));
        }

        private int ApplyRolesCore(dynamic doc, Dictionary<int, string> roles)
        {
            // NOTE: take a snapshot of the paragraph handles first instead of formatting while
            // enumerating the live Paragraphs collection. Mutating paragraphs during enumeration
            // (changing font / alignment / tab stops / commas→tabs) corrupts the enumerator.
            var byIdx = ParagraphsByIndex(doc, roles.Keys);
            int count = 0;
            foreach (var item in byIdx)
            {
                // Indices with no matching paragraph never reach byIdx and are skipped, and only
                // ApplyRole calls that return true are counted, so the result can be below
                // roles.Count.
                if (ApplyRole(item.Value, roles[item.Key])) count++;
            }
            return count;
        }

        /// <summary>
        /// Snapshot {absolute paragraph index → paragraph handle} for the requested indices.
        /// </summary>
        private Dictionary<int, dynamic> ParagraphsByIndex(dynamic doc, ICollection<int> wanted)
        {
            var map = new Dictionary<int, dynamic>();
            int i = 0;
            foreach (dynamic p in Paragraphs(doc.Content))
            {
                if (wanted.Contains(i)) map[i] = p;
                // Every paragraph advances i, matching CollectParagraphs, so an index names the
                // same paragraph in both.
                i++;
            }
            return map;
        }
    }
}
