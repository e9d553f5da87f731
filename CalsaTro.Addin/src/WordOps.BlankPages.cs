/*
 * Removes paragraphs that would show as blank pages in the Word document, all inside one batch
 * named "Xoá trang trắng". It first sorts every paragraph into content, page break or empty. A
 * single forward pass then picks the spans to delete. Those spans are deleted from the end of the
 * document backward, and a leftover break in the final paragraph is cleared. The return value is
 * how many spans were deleted without an error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // Xoá trang trắng: loại mọi trang không có chữ, dù ở đầu, giữa hay cuối văn bản.
        public int DeleteBlankPages()
        {
            dynamic doc = Doc;
            // If revision tracking were on, the deletions would remain as marked revisions, so the
            // method stops before changing anything.
            if ((bool)doc.TrackRevisions)
            {
                throw new UserMessage("Hãy tắt Theo dõi thay đổi (Track Changes) rồi thử lại.");
            }

            return Batch<int>("Xoá trang trắng", () =>
            {
                // C = có nội dung, B = ngắt trang, E = đoạn rỗng
                var kinds = new List<Tuple<int, int, char>>();
                foreach (dynamic para in Paragraphs(doc.Content))
                {
                    dynamic range = para.Range;
                    // The paragraph mark and the table cell-end marker are stripped, so only
                    // visible characters decide the kind.
                    string text = ((string)range.Text ?? "").TrimEnd('\r', '\u0007');
                    int start = (int)range.Start;
                    int end = (int)range.End;

                    bool hasObjects = InTable(range) || (int)range.InlineShapes.Count > 0;
                    char kind;
                    // Tables, inline shapes and floating shapes count as content even when the
                    // paragraph has no text.
                    if (hasObjects || (int)range.ShapeRange.Count > 0)
                    {
                        kind = 'C';
                    }
                    else if (text.IndexOf('\u000C') >= 0 && text.Trim().Length == 0)
                    {
                        // Ngắt mục (Section Break) được giữ lại như nội dung.
                        kind = IsSectionBreak(doc, start + text.IndexOf('\u000C')) ? 'C' : 'B';
                    }
                    else if (text.Trim().Length == 0)
                    {
                        kind = 'E';
                    }
                    else
                    {
                        kind = 'C';
                    }
                    kinds.Add(Tuple.Create(start, end, kind));
                }

                var toDelete = new List<Tuple<int, int>>();
                // This is -1 when no paragraph is content, which sends every paragraph to the
                // trailing branch below.
                int lastContent = kinds.FindLastIndex(x => x.Item3 == 'C');
                bool afterContent = false;
                var pendingEmpty = new List<Tuple<int, int, char>>();

                for (int idx = 0; idx < kinds.Count; idx++)
                {
                    var item = kinds[idx];
                    if (idx > lastContent)
                    {
                        // Sau nội dung cuối: bỏ mọi ngắt trang và đoạn rỗng (trừ dấu đoạn cuối cùng).
                        if (idx < kinds.Count - 1 || item.Item3 == 'B')
                        {
                            // The final paragraph is queued only when it is a page break; an empty
                            // final paragraph is kept.
                            toDelete.Add(Tuple.Create(item.Item1, item.Item2));
                        }
                    }
                    else if (item.Item3 == 'C')
                    {
                        afterContent = true;
                        // Empty paragraphs that sit between pieces of content are ordinary
                        // spacing, so they are dropped from the pending list.
                        pendingEmpty.Clear();
                    }
                    else if (item.Item3 == 'E')
                    {
                        // Empty paragraphs are held back until the next break decides whether they
                        // make up a blank page.
                        pendingEmpty.Add(item);
                    }
                    else
                    {
                        // A break counts as a blank page only when no content has appeared since
                        // the start of the document or the last break. For kinds C B E B C, the
                        // first B follows content and is kept. The E and the second B fill a page
                        // on their own, so both are queued.
                        if (!afterContent)
                        {
                            toDelete.Add(Tuple.Create(item.Item1, item.Item2));
                            foreach (var empty in pendingEmpty)
                            {
                                toDelete.Add(Tuple.Create(empty.Item1, empty.Item2));
                            }
                        }
                        afterContent = false;
                        pendingEmpty.Clear();
                    }
                }

                int deleted = 0;
                // Deleting from the highest start offset downward keeps the offsets of the spans
                // not yet deleted valid. Distinct drops any span queued twice.
                foreach (var span in toDelete.Distinct().OrderByDescending(x => x.Item1))
                {
                    // A span that fails to delete is skipped and not counted.
                    try
                    {
                        doc.Range(span.Item1, span.Item2).Delete();
                        deleted++;
                    }
                    catch
                    {
                    }
                }

                // Deletions near the end can leave a break character in the last paragraph. If
                // only breaks and spaces remain there, the text is cleared.
                dynamic last = doc.Paragraphs.Last;
                bool hasBreak = ((string)last.Range.Text ?? "").Contains("\u000C");
                if (hasBreak && CleanText(last.Range).Trim('\u000C', ' ').Length == 0)
                {
                    last.Range.Text = "";
                }

                return deleted;
            });
        }
    }
}
