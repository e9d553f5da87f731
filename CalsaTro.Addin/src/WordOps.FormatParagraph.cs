using System.Linq.Expressions;
using System.Runtime.InteropServices;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// COM wrapper around Word documents.
    /// Uses late binding (dynamic) to avoid PIA dependency.
    /// </summary>
    internal sealed partial class WordOps
    {
        /// <summary>Paragraph-format helper: applies font, case, alignment and indent settings.</summary>
        private void FormatParagraph(double size, bool bold, bool italic, [Optional] int? align, [Optional, DefaultParameterValue(false)] bool upper, [Optional, DefaultParameterValue(false)] bool keepIndent, object p)
        {
            dynamic para = p, r = para.Range;
            if (!IsLegacy(FontsOf(r))) r.Font.Name = pack.FontName;
            r.Font.Size = (float)size;
            r.Font.Bold = bold ? 1 : 0;
            r.Font.Italic = italic ? 1 : 0;
            // When upper is false the text keeps its current case; nothing is lowered.
            if (upper) r.Case = UpperCase;
            // A null align leaves the paragraph's existing alignment untouched.
            if (align.HasValue) para.Alignment = align.Value;
            // Unless keepIndent is set, both first-line and left indents go to zero.
            if (!keepIndent)
            {
                para.FirstLineIndent = 0;
                para.LeftIndent = 0;
            }
        }
    }
}
