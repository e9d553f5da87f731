/*
 * Formats one Word paragraph as a table-of-contents line, resetting its formatting, then applying
 * the pack font and the given size, weight, alignment, spacing and optional page break.
 */
using System; using System.Collections.Generic; using System.Linq; using CalsaTro.Core;
namespace CalsaTro.Addin{
 sealed partial class WordOps {
  void TocLine(dynamic p,double size,bool bold,int align,double after,bool breakBefore){
   dynamic r=p.Range; p.Reset(); r.Font.Reset();
   r.Font.Name=pack.FontName; r.Font.Size=(float)size; r.Font.Bold=bold?1:0; p.Alignment=align;
   p.FirstLineIndent=0; p.LeftIndent=0; p.RightIndent=0; p.SpaceBefore=0; p.SpaceAfter=(float)after; p.LineSpacingRule=LineSpaceSingle;
   // Word's COM flags take -1 for true and 0 for false.
   p.PageBreakBefore=breakBefore?-1:0; p.KeepWithNext=-1; p.OutlineLevel=OutlineBody;
  }
 }
}
