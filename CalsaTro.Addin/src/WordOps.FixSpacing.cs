/*
 * Tidies spacing in a Word range with FindReplace edits, then inserts a space after commas or
 * semicolons wedged between letters, and returns the total number of edits.
 */
using System;
using System.Linq;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Removes spaces left before punctuation marks (" ," -> ",").
        /// </summary>
        private int FixSpacing(dynamic r)
        {
            int fixes = FindReplace(r, "  ", " ");
            foreach (string mark in new[] { ",", ";", ":", "!", "?", ")", "]" })
            {
                fixes += FindReplace(r, " " + mark, mark);
            }
            fixes += FindReplace(r, "( ", "(");
            fixes += FindReplace(r, "[ ", "[");
            string text = (string)r.Text ?? "";
            int baseStart = (int)r.Start;
            // Each position is just past the mark: in "a,b" the comma is at index 1, so the space
            // goes at Start + 2.
            var positions = System.Text.RegularExpressions.Regex.Matches(text, @"(?<=\p{L})[,;](?=\p{L})")
                .Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Index + 1)
                .OrderByDescending(i => i)
                .ToList();
            var doc = r.Document;
            // Working from the highest position down means each insertion only shifts text that
            // has already been handled.
            foreach (int i in positions)
            {
                doc.Range(baseStart + i, baseStart + i).InsertAfter(" ");
                fixes++;
            }
            return fixes;
        }
    }
}
