/*
 * Converts text in the legacy fonts that Tcvn3 or Vni recognise to the target font
 * owner.pack.FontName across the whole document. For each such font, Run first uses Word
 * Find/Replace for every character pair, limited to text in that font. It then moves any text
 * still in that font over to the target font. The result is the number of legacy fonts found, not
 * the number of replacements.
 */
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        private sealed partial class BatchConvertScope
        {
            internal WordOps owner;
            internal dynamic doc;

            internal int Run()
            {
                var fonts = ((HashSet<string>)owner.CollectFonts(doc.Content))
                                  .Where(f => Tcvn3.IsTcvn3Font(f) || Vni.IsVniFont(f))
                                  .ToList();
                foreach (var font in fonts)
                {
                    var upper = Tcvn3.IsUpperFont(font);
                    // VNI fonts use the replacement table as it stands; for TCVN3 each key
                    // character goes through ConvertChar, with upper set when the font is an
                    // upper-case variant.
                    var pairs = Vni.IsVniFont(font)
                        ? Vni.Replacements.ToList()
                        : Tcvn3.Pairs.Select(p => new KeyValuePair<string, string>(p.Key.ToString(), Tcvn3.ConvertChar(p.Key, upper).ToString()))
                                     .ToList();
                    foreach (var p in pairs)
                    {
                        dynamic find = doc.Content.Find;
                        find.ClearFormatting();
                        find.Replacement.ClearFormatting();
                        find.Font.Name = font;
                        find.Replacement.Font.Name = owner.pack.FontName;
                        // Format is true, so only text in the legacy font is matched; the last
                        // argument ReplaceAll replaces every match, and the replacement gets the target
                        // font.
                        find.Execute(p.Key, true, false, false, false, false, true, FindStop, true, p.Value, ReplaceAll);
                    }
                    // This pass must follow the replacements, because those searches match by the
                    // legacy font name.
                    dynamic range = doc.Content;
                    dynamic fullFind = range.Find;
                    fullFind.ClearFormatting();
                    fullFind.Font.Name = font;
                    fullFind.Text = "";
                    fullFind.Format = true;
                    fullFind.Forward = true;
                    fullFind.Wrap = FindStop;
                    var guard = 0;
                    // Empty text with Format set matches runs by font alone; collapsing to the end
                    // moves the search onward, and guard stops the loop after 100000 matches.
                    while (guard < 100000 && (bool)fullFind.Execute())
                    {
                        if (upper)
                            range.Case = UpperCase;
                        range.Font.Name = owner.pack.FontName;
                        range.Collapse(CollapseEnd);
                        guard++;
                    }
                }
                return fonts.Count;
            }
        }
    }
}
