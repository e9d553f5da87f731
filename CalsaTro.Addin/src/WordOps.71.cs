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
        private void pj(double size, bool bold, bool italic, [Optional] int? align, [Optional, DefaultParameterValue(false)] bool upper, [Optional, DefaultParameterValue(false)] bool keepIndent, ref object p)
        {
            var a = new hk { p = p, r = ((dynamic)p).Range };
            if (!IsLegacy(FontsOf(a.r))) a.r.Font.Name = pack.FontName;
            a.r.Font.Size = (float)size;
            a.r.Font.Bold = bold ? 1 : 0;
            a.r.Font.Italic = italic ? 1 : 0;
            // When upper is false the text keeps its current case; nothing is lowered.
            if (upper) a.r.Case = 1;
            // A null align leaves the paragraph's existing alignment untouched.
            if (align.HasValue) a.p.Alignment = align.Value;
            // Unless keepIndent is set, both first-line and left indents go to zero.
            if (!keepIndent)
            {
                a.p.FirstLineIndent = 0;
                a.p.LeftIndent = 0;
            }
        }
    }
}
