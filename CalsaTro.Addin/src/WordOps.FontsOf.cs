/*
 * Collects the distinct font names of a Word range, ignoring case, reading the whole range first
 * and descending to words, then characters, only where a name comes back empty.
 */
using System;
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Fonts used in a range (Font.Name; mixed → fonts of all words/characters).
        /// </summary>
        private HashSet<string> FontsOf(dynamic r)
        {
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Word returns an empty name when a range mixes fonts; null is treated the same way.
            string name = (string)r.Font.Name ?? "";
            if (name.Length > 0)
            {
                set.Add(name);
                return set;
            }
            // mixed fonts: enumerate words
            int n = (int)r.Words.Count;
            // Word collections are 1-based, so indexing runs from 1 to Count inclusive.
            for (int i = 1; i <= n; i++)
            {
                dynamic w = r.Words.Item(i);
                string wordName = (string)w.Font.Name ?? "";
                if (wordName.Length > 0) set.Add(wordName);
                else
                {
                    var chars = w.Characters;
                    int c = (int)chars.Count;
                    for (int j = 1; j <= c; j++)
                        set.Add((string)chars.Item(j).Font.Name ?? "");
                }
            }
            // Character names are added unfiltered, so any empty entry is dropped here.
            set.Remove("");
            return set;
        }
    }
}
