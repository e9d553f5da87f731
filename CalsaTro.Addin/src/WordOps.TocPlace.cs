using System;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Word COM 操作封装
    /// 使用 dynamic 避免编译期依赖具体 Word Interop 版本
    /// </summary>
    internal sealed partial class WordOps
    {
        private object TocPlace(dynamic doc, TocOptions o, int replaceAt)
        {
            // Position 3 uses replaceAt only when it is non-negative; otherwise placement falls
            // through to the switch.
            if (replaceAt >= 0 && o.Position == 3)
            {
                dynamic para = doc.Range(replaceAt, replaceAt).Paragraphs.First;
                dynamic hasText = CleanText(para.Range).Trim().Length > 0;
                // Text, or replaceAt inside the paragraph, gets a fresh paragraph so the contents
                // never merge into existing text.
                if (hasText || (int)para.Range.Start != replaceAt)
                {
                    doc.Range(replaceAt, replaceAt).InsertParagraphBefore();
                    para = doc.Range(replaceAt, replaceAt).Paragraphs.First;
                }
                // Drops inherited paragraph and font formatting.
                para.Reset();
                para.Range.Font.Reset();
                return doc.Range((int)para.Range.Start, (int)para.Range.Start);
            }

            switch (o.Position)
            {
                case 1:
                    return EmptyParagraphAtStart(doc);
                case 2:
                    dynamic last = doc.Paragraphs.Last;
                    dynamic lastHasText = CleanText(last.Range).Trim().Length > 0;
                    // Also adds a paragraph when InTable flags the last one.
                    if (lastHasText || InTable(last.Range))
                    {
                        doc.Content.InsertParagraphAfter();
                        last = doc.Paragraphs.Last;
                    }
                    last.Reset();
                    last.Range.Font.Reset();
                    return doc.Range((int)last.Range.Start, (int)last.Range.Start);
                default:
                    return EmptyParagraphAtSelection(doc);
            }
        }
    }
}
