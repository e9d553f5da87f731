/*
 * Writes a list of Line objects into a Word document as consecutive paragraphs, either after a
 * given range or as a cell's contents, then formats each paragraph with FormatLine in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    sealed partial class WordOps
    {
        dynamic InsertLines(dynamic doc, dynamic at, IList<Line> lines, float width)
        {
            int start = (int)at.Start;
            // Each line becomes one paragraph separated by "\r". Lines with a positive RuleRatio
            // get empty text, so only FormatLine gives them content.
            string text = string.Join("\r", lines.Select(l => l.RuleRatio > 0 ? "" : l.Text));
            at.InsertAfter(text);
            dynamic area = doc.Range(start, start + text.Length);
            dynamic para = area.Paragraphs.First;
            for (int i = 0; i < lines.Count; i++)
            {
                FormatLine(para, lines[i], width);
                // Moves on only between lines, so the walk stays inside the inserted paragraphs.
                if (i < lines.Count - 1) para = para.Next();
            }
            // Returns the last formatted paragraph. With no lines, it returns the first paragraph
            // of an empty range.
            return para;
        }

        void FillCell(dynamic cell, IList<Line> lines)
        {
            // The cell's width replaces the width argument that InsertLines takes.
            float w = (float)cell.Width;
            cell.Range.Text = string.Join("\r", lines.Select(l => l.RuleRatio > 0 ? "" : l.Text));
            dynamic para = cell.Range.Paragraphs.First;
            for (int i = 0; i < lines.Count; i++)
            {
                FormatLine(para, lines[i], w);
                if (i < lines.Count - 1) para = para.Next();
            }
        }
    }
}
