/*
 * Builds or rebuilds a table of contents inside one named Batch step. It first sets outline levels
 * or adds TC fields for the given entries, then removes existing tables of contents and inserts a
 * title block at the place TocPlace picks. It then adds a Word TOC field, tidies the paragraph
 * after it and bookmarks the whole block as TocBlock. It returns a Vietnamese summary message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaTro.Core;
namespace CalsaTro.Addin
{
    // ========================================================================
    //  Thao tác trên tài liệu Word
    // ========================================================================
    internal sealed partial class WordOps
    {
        public string BuildToc(IList<TocEntry> entries, TocOptions o)
        {
            dynamic doc = Doc;
            // Clamps the level count to 1–9, the range Word's TOC heading levels accept; for
            // example, 0 becomes 1 and 12 becomes 9.
            var levels = Math.Max(1, Math.Min(9, o.Levels));
            return Batch("Mục lục tự động", delegate()
            {
                Progress("đặt cấp đề mục");
                RemoveTcFields(doc);
                // Paragraph objects are resolved once, for the entry and title indices together,
                // so that the loop does dictionary lookups instead of walking the document for
                // each entry.
                Dictionary<int, dynamic> paraByIndex = ParagraphsByIndex(doc, new HashSet<int>(
                    entries.Select(e => e.Index).Concat(entries.Where(e => e.TitleIndex >= 0).Select(e => e.TitleIndex))));
                var addedFields = false;
                var headings = 0;
                var kept = 0;
                foreach (var e in entries)
                {
                    dynamic p;
                    // Entries whose index has no paragraph are skipped silently and are not
                    // counted.
                    if (!paraByIndex.TryGetValue(e.Index, out p)) continue;
                    dynamic tp = null;
                    dynamic found;
                    if (e.TitleIndex >= 0 && paraByIndex.TryGetValue(e.TitleIndex, out found)) tp = found;
                    if (!e.Include)
                    {
                        // A false return from SetOutline is counted in kept, which the closing
                        // message reports as paragraphs keeping their existing Heading level.
                        if (!SetOutline(p, OutlineBody)) kept++;
                        if (tp != null) SetOutline(tp, OutlineBody);
                    }
                    else if (tp != null)
                    {
                        // Mục có dòng tiêu đề riêng: đưa về thân bài và gắn trường TC.
                        SetOutline(p, OutlineBody);
                        // If the title paragraph's level cannot be changed, no TC field is added,
                        // but it still counts as a heading when it falls within range.
                        if (!SetOutline(tp, OutlineBody))
                        {
                            if (e.Level <= levels) headings++;
                        }
                        else if (e.Level <= levels)
                        {
                            // A TC field is only added for levels that the TOC will show;
                            // addedFields then turns on UseFields in the TablesOfContents.Add
                            // call.
                            AddTcField(doc, p, e.Text, e.Level);
                            addedFields = true;
                            headings++;
                        }
                    }
                    else
                    {
                        // Đoạn đã dùng kiểu Heading của Word thì giữ cấp sẵn có.
                        if (!SetOutline(p, e.Level)) kept++;
                        if (e.Level <= levels) headings++;
                    }
                }

                Progress("chèn mục lục");
                // Existing tables of contents are removed before placing the new one, and the
                // number removed is passed to TocPlace.
                int replaced = RemoveTocs(doc);
                dynamic anchor = TocPlace(doc, o, replaced);
                // Start is taken before inserting, so blockStart marks the title paragraph.
                var blockStart = (int)anchor.Start;
                var title = string.IsNullOrWhiteSpace(o.Title) ? "MỤC LỤC" : o.Title.Trim();
                // Inserts title, optional "Trang" header line and one empty line, each ended by a
                // paragraph mark; the empty line becomes the TOC's insertion point.
                anchor.InsertAfter(title + "\r" + (o.PageHeader ? "Trang\r" : "") + "\r");
                dynamic line = doc.Range(blockStart, blockStart).Paragraphs.First;
                // The own-page flag is only passed when the block does not begin at offset 0.
                TocLine(line, pack.TitlePt, true, AlignCenter, 12, o.OwnPage && blockStart > 0);
                line = line.Next();
                if (o.PageHeader)
                {
                    TocLine(line, Math.Min(pack.BodyFontPt, 14), true, AlignRight, 4, false);
                    line = line.Next();
                }
                TocLine(line, Math.Min(pack.BodyFontPt, 14), false, AlignLeft, 0, false);
                var tocStart = (int)line.Range.Start;

                StyleTocLevels(doc, o.DotLeader);

                // Arguments are heading styles on, levels 1 to levels, TC fields with identifier K
                // only when any were added, page numbers on, hyperlinks per o.Links, and outline
                // levels on.
                dynamic toc = doc.TablesOfContents.Add(
                    doc.Range(tocStart, tocStart),
                    true, 1, levels, addedFields, "K", true, true, "", o.Links, true, true);
                toc.TabLeader = o.DotLeader ? LeaderDots : LeaderNone;

                // Dọn đoạn trống ngay sau mục lục; nếu mục lục nằm trang riêng thì ngắt trang.
                dynamic lastLine = toc.Range.Paragraphs.Last;
                dynamic next = lastLine.Next();
                var end = (int)lastLine.Range.End;
                if (next != null)
                {
                    dynamic para = next;
                    // Only an empty paragraph directly after the TOC is reset to body text;
                    // otherwise end stays at the TOC's last line.
                    if (CleanText(para.Range).Trim().Length == 0)
                    {
                        para.Reset();
                        para.Range.Font.Reset();
                        para.OutlineLevel = OutlineBody;
                        dynamic following = para.Next();
                        if (o.OwnPage && following != null)
                        {
                            var pos = (int)para.Range.Start;
                            // After the break is inserted, the paragraph at pos is fetched again,
                            // because the old reference may no longer point at the same text.
                            doc.Range(pos, pos).InsertBreak(PageBreak);
                            para = doc.Range(pos, pos).Paragraphs.First;
                            dynamic rest = para.Next();
                            if (rest != null)
                            {
                                // A second empty paragraph is removed unless it is the document's
                                // last paragraph or sits inside a table.
                                if (CleanText(rest.Range).Trim().Length == 0 && rest.Next() != null && !InTable(rest.Range))
                                    rest.Range.Delete();
                            }
                        }
                        end = (int)para.Range.End;
                    }
                }
                // The bookmark spans from the title to the cleaned-up end, so that the whole
                // generated block can be found again.
                doc.Bookmarks.Add(TocBlock, doc.Range(blockStart, end));

                Progress("cập nhật số trang");
                Refresh(toc);
                var lines = Math.Max(0, (int)toc.Range.Paragraphs.Count);

                var result = string.Format("Đã tạo mục lục {0} đề mục, hiện {1} cấp", headings, levels)
                    + (lines > 0 ? string.Format(" ({0} dòng)", lines) : "") + ".";
                // When no heading is in range, this message replaces the count message.
                if (headings == 0) result = "Đã chèn khung mục lục nhưng chưa có đề mục nào trong phạm vi " + levels + " cấp.";
                if (kept > 0) result += string.Format("\r\n{0} đoạn dùng kiểu Heading của Word nên giữ cấp sẵn có.", kept);
                result += "\r\nKhi sửa văn bản, bấm Mục lục → Cập nhật mục lục để cập nhật số trang và đề mục.";
                return result;
            });
        }
    }
}
