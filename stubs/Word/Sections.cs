// Stand-in for Microsoft Word's object model, for running and testing the CALSATRO add-in without
// Word: sections (split at section-break characters, each with its page setup, headers, footers and
// page numbering), fields kept outside the text, bookmarks, comments, styles and tables of contents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WordStandIn
{
    /// <summary>A section's properties: held by its break character, the last section's by the document.</summary>
    internal sealed class SectData
    {
        public PageSetup PS;
        public PageNumbers PN = new PageNumbers();
        public HeaderFooter[] H = new HeaderFooter[3], F = new HeaderFooter[3];

        public SectData(Document d)
        {
            PS = new PageSetup(d);
            for (int i = 0; i < 3; i++) { H[i] = new HeaderFooter(this, d, i + 1); F[i] = new HeaderFooter(this, d, i + 1); }
        }

        /// <summary>A new break: the part before it gets a copy of everything; the part after links its
        /// headers and footers to it.</summary>
        public SectData Split()
        {
            var c = new SectData(PS.doc) { PN = (PageNumbers)PN.MemberwiseCopy() };
            c.PS = (PageSetup)PS.MemberwiseCopy();
            for (int i = 0; i < 3; i++)
            {
                c.H[i].St.CopyFrom(H[i].St); c.H[i].LinkToPrevious = H[i].LinkToPrevious; H[i].LinkToPrevious = true;
                c.F[i].St.CopyFrom(F[i].St); c.F[i].LinkToPrevious = F[i].LinkToPrevious; F[i].LinkToPrevious = true;
            }
            return c;
        }
    }

    internal sealed class SectSpan { public int S, E; public SectData D; }

    public class Sections
    {
        private readonly Document doc;
        private readonly Func<List<SectSpan>> list;

        internal Sections(Document doc, Func<List<SectSpan>> list) { this.doc = doc; this.list = list; }

        public int Count => list().Count;
        public Section First => Item(1);
        public Section Last => Item(Count);

        public Section Item(int Index)
        {
            var l = list();
            if (Index < 1 || Index > l.Count) throw new COMException("The requested member of the collection does not exist.");
            return new Section(doc, l[Index - 1].D);
        }

        [IndexerName("Items")] public Section this[int Index] => Item(Index);
    }

    public class Section
    {
        private readonly Document doc;
        internal readonly SectData D;

        internal Section(Document doc, SectData d) { this.doc = doc; D = d; }

        private SectSpan Span => doc.SectionsOf(0, doc.Main.Len).FirstOrDefault(s => s.D == D) ?? throw new COMException("The object has been deleted.");

        public int Index => doc.SectionsOf(0, doc.Main.Len).FindIndex(s => s.D == D) + 1;
        public Range Range { get { var s = Span; return new Range(doc.Main, s.S, s.E); } }
        public PageSetup PageSetup => D.PS;
        public HeadersFooters Headers => new HeadersFooters(D.H);
        public HeadersFooters Footers => new HeadersFooters(D.F);
    }

    /// <summary>Stored page setup (points; margins and distances are float, as Word boxes them).</summary>
    public class PageSetup
    {
        internal Document doc;
        private int orientation, mirror, firstPage, oddEven;
        private float width = 595.3f, height = 841.9f, top = 72f, bottom = 72f, left = 72f, right = 72f, header = 36f, footer = 36f;

        internal PageSetup(Document doc) { this.doc = doc; }
        internal object MemberwiseCopy() => MemberwiseClone();

        /// <summary>
        /// Orientation is only stored here and PageWidth and PageHeight keep their values, while
        /// Word swaps them when the orientation changes.
        /// </summary>
        public int Orientation { get => orientation; set { orientation = value; doc.Touch(); } }
        public float PageWidth { get => width; set { width = value; doc.Touch(); } }
        public float PageHeight { get => height; set { height = value; doc.Touch(); } }
        public float TopMargin { get => top; set { top = value; doc.Touch(); } }
        public float BottomMargin { get => bottom; set { bottom = value; doc.Touch(); } }
        public float LeftMargin { get => left; set { left = value; doc.Touch(); } }
        public float RightMargin { get => right; set { right = value; doc.Touch(); } }
        public float HeaderDistance { get => header; set { header = value; doc.Touch(); } }
        public float FooterDistance { get => footer; set { footer = value; doc.Touch(); } }
        public int MirrorMargins { get => mirror; set { mirror = value; doc.Touch(); } }
        public int DifferentFirstPageHeaderFooter { get => firstPage; set { firstPage = value; doc.Touch(); } }
        public int OddAndEvenPagesHeaderFooter { get => oddEven; set { oddEven = value; doc.Touch(); } }
    }

    /// <summary>Page numbering of a section (read through its primary header).</summary>
    public class PageNumbers
    {
        internal object MemberwiseCopy() => MemberwiseClone();
        public int NumberStyle { get; set; }
        public bool RestartNumberingAtSection { get; set; }
        public int StartingNumber { get; set; } = 1;
    }

    public class HeadersFooters
    {
        private readonly HeaderFooter[] items;

        internal HeadersFooters(HeaderFooter[] items) { this.items = items; }

        public int Count => items.Length;

        public HeaderFooter Item(int Index)
        {
            if (Index < 1 || Index > items.Length) throw new COMException("The requested member of the collection does not exist.");
            return items[Index - 1];
        }

        [IndexerName("Items")] public HeaderFooter this[int Index] => Item(Index);
    }

    /// <summary>A header or footer: its own story; a linked one shows the nearest earlier unlinked one's
    /// (the first section's is never linked), and unlinking starts from a copy of what it showed.</summary>
    public class HeaderFooter
    {
        private readonly SectData sect;
        internal readonly Story St;
        private bool link;

        internal HeaderFooter(SectData sect, Document d, int index) { this.sect = sect; St = new Story(d); Index = index; }

        internal Story Shown
        {
            get
            {
                var secs = St.Doc.SectionsOf(0, St.Doc.Main.Len);
                int si = secs.FindIndex(s => s.D == sect);
                bool head = sect.H[Index - 1] == this;
                var hf = this;
                while (hf.link && si > 0) { si--; hf = head ? secs[si].D.H[Index - 1] : secs[si].D.F[Index - 1]; }
                return hf.St;
            }
        }

        public int Index { get; }
        public Range Range { get { var st = Shown; return new Range(st, 0, st.Len); } }
        public bool LinkToPrevious { get => link; set { if (!value && link) { var st = Shown; if (st != St) St.CopyFrom(st); } link = value; } }
        public PageNumbers PageNumbers => sect.PN;
    }

    public class Fields
    {
        private readonly Story st;
        private readonly Func<(int s, int e)> span;

        internal Fields(Story st, Func<(int s, int e)> span) { this.st = st; this.span = span; }

        private List<Field> List()
        {
            var (s, e) = span();
            var all = st == st.Doc.Main ? st.Fields.Concat(st.Doc.TocFields()) : st.Fields;
            return all.Where(f => e > s ? f.At.start >= s && f.At.start < e : f.At.start == s).OrderBy(f => f.At.start).ToList();
        }

        public int Count => List().Count;

        public Field Item(int Index)
        {
            var l = List();
            if (Index < 1 || Index > l.Count) throw new COMException("The requested member of the collection does not exist.");
            return l[Index - 1];
        }

        [IndexerName("Items")] public Field this[int Index] => Item(Index);

        /// <summary>Type 33 PAGE; -1 with the code as Text (a "TC ..." code makes a TC field, type 9).
        /// The field sits at the range's start, outside the text.</summary>
        public Field Add(object Range, int Type = -1, object Text = null, object PreserveFormatting = null)
        {
            var at = (Range)Range;
            if (at.end > at.start) at.Text = "";
            string code = Type == 33 ? " PAGE " + (Text as string ?? "") : Text as string ?? "";
            string word = code.Trim().Split(' ')[0].ToUpperInvariant();
            int type = word == "PAGE" ? 33 : word == "TC" ? 9 : word == "TOC" ? 13 : Type;
            // The field occupies no characters, so neither its code nor a result ever appears in
            // Range.Text or shifts Start and End, unlike Word, where a field's result is part of
            // the document text.
            var f = new Field(at.St, at.start, type, code);
            at.St.Fields.Add(f);
            at.St.Doc.Touch();
            return f;
        }
    }

    public class Field
    {
        internal readonly Range At;      // a live point: the field's place in its story
        internal readonly string CodeText;
        internal TocData Toc;

        internal Field(Story st, int pos, int type, string code) { At = new Range(st, pos, pos); Type = type; CodeText = code; }

        public int Type { get; }
        public FieldCode Code => new FieldCode(CodeText);
        public Range Result => Toc != null ? Toc.R.Duplicate : At.Duplicate;

        public void Delete()
        {
            if (Toc != null) new TableOfContents(At.St.Doc, Toc).Delete();
            else { At.St.Fields.Remove(this); At.St.Doc.Touch(); }
        }
    }

    /// <summary>A field's code (Word pads it with spaces).</summary>
    public class FieldCode
    {
        internal FieldCode(string text) { Text = text; }
        public string Text { get; }
    }

    public class Bookmarks
    {
        private readonly Document doc;

        internal Bookmarks(Document doc) { this.doc = doc; }

        public int Count => doc.Marks.Count;
        public bool Exists(string Name) => doc.Marks.ContainsKey(Name);

        public Bookmark Item(object Index)
        {
            // Only a name finds a bookmark here and a number throws, while Word also accepts a
            // 1-based index.
            if (Index is string n && doc.Marks.ContainsKey(n)) return new Bookmark(doc, n);
            throw new COMException("The requested member of the collection does not exist.");
        }

        [IndexerName("Items")] public Bookmark this[object Index] => Item(Index);

        public Bookmark Add(string Name, object Range = null)
        {
            var r = Range as Range ?? doc.Selection.R;
            // Any name is accepted here, while Word throws for bookmark names it does not allow,
            // such as ones containing spaces or starting with a digit.
            doc.Marks[Name] = new Range(r.St, r.start, r.end) { Tag = Name };
            doc.Touch();
            return new Bookmark(doc, Name);
        }
    }

    public class Bookmark
    {
        private readonly Document doc;

        internal Bookmark(Document doc, string name) { this.doc = doc; Name = name; }

        public string Name { get; }
        public Range Range => doc.Marks[Name].Duplicate;
        public int Start => doc.Marks[Name].start;
        public int End => doc.Marks[Name].end;
        public void Delete() { doc.Marks.Remove(Name); doc.Touch(); }
    }

    public class Comments
    {
        private readonly Document doc;

        internal Comments(Document doc) { this.doc = doc; }

        public int Count => doc.Notes.Count;

        /// <summary>A comment on the range's text; deleting all of that text deletes the comment.</summary>
        public Comment Add(Range Range, object Text = null)
        {
            var c = new Comment(new Range(Range.St, Range.start, Range.end) { Tag = "Comment" }, Convert.ToString(Text ?? ""));
            doc.Notes.Add(c);
            doc.Touch();
            return c;
        }
    }

    public class Comment
    {
        internal readonly Range At;      // the commented text, live
        internal readonly string Note;

        internal Comment(Range at, string note) { At = at; Note = note; }
    }

    internal sealed class StyleData { public string Name; public FontFmt F = FontFmt.Empty; public ParaFmt P = new ParaFmt(); }

    /// <summary>Built-in styles: -1 Normal, -20 … -28 TOC 1 … TOC 9.</summary>
    public class Styles
    {
        private readonly Document doc;

        internal Styles(Document doc) { this.doc = doc; }

        public int Count => doc.StyleMap.Count;

        public Style Item(object Index)
        {
            int id = Index is string n ? doc.StyleMap.Where(s => s.Value.Name == n).Select(s => s.Key).DefaultIfEmpty(0).First() : Convert.ToInt32(Index);
            if (!doc.StyleMap.ContainsKey(id)) throw new COMException("The requested member of the collection does not exist.");
            return new Style(doc, id);
        }

        [IndexerName("Items")] public Style this[object Index] => Item(Index);
    }

    public class Style
    {
        private readonly Document doc;
        private readonly StyleData d;
        private readonly int id;

        internal Style(Document doc, int id) { this.doc = doc; this.id = id; d = doc.StyleMap[id]; }

        public string NameLocal => d.Name;
        public Font Font => Font.Stored(doc, () => d.F, f => d.F = f, i => id == -1 ? FontFmt.Default.V[i] : doc.StyleFont(-1, i));
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(doc, () => new List<ParaFmt> { d.P }, true);
    }

    internal sealed class TocData
    {
        public Range R;
        public int Upper = 1, Lower = 9, TabLeader = 1, Entries;
        public bool UseFields, Links, Outline = true;
        public string Id = "";
    }

    public class TablesOfContents
    {
        private readonly Document doc;

        internal TablesOfContents(Document doc) { this.doc = doc; }

        private List<TocData> List() => doc.Tocs.OrderBy(t => t.R.start).ToList();

        public int Count => doc.Tocs.Count;

        public TableOfContents Item(int Index)
        {
            var l = List();
            if (Index < 1 || Index > l.Count) throw new COMException("The requested member of the collection does not exist.");
            return new TableOfContents(doc, l[Index - 1]);
        }

        [IndexerName("Items")] public TableOfContents this[int Index] => Item(Index);

        /// <summary>Entries ("text\tpage" paragraphs in styles TOC 1-9) go before the paragraph at the
        /// range's start, from outline levels Upper..Lower and, with UseFields, TC fields of TableID.</summary>
        public TableOfContents Add(object Range, object UseHeadingStyles = null, object UpperHeadingLevel = null, object LowerHeadingLevel = null,
            object UseFields = null, object TableID = null, object RightAlignPageNumbers = null, object IncludePageNumbers = null,
            object AddedStyles = null, object UseHyperlinks = null, object HidePageNumbersInWeb = null, object UseOutlineLevels = null)
        {
            var st = doc.Main;
            var at = (Range)Range;
            if (at.end > at.start) at.Text = "";
            int p = Math.Min(at.start, st.Len - 1);
            if (p != st.ParaStart(st.ParaIndex(p))) { st.Replace(p, p, "\r"); p++; }
            // RightAlignPageNumbers, IncludePageNumbers, AddedStyles and HidePageNumbersInWeb have
            // no effect in this stub, while Word applies them to the table it builds.
            var t = new TocData
            {
                R = new Range(st, p, p) { Tag = "TOC" },
                Upper = Convert.ToInt32(UpperHeadingLevel ?? 1),
                Lower = Convert.ToInt32(LowerHeadingLevel ?? 9),
                UseFields = Convert.ToBoolean(UseFields ?? false),
                Id = TableID as string ?? "",
                Links = Convert.ToBoolean(UseHyperlinks ?? true),
                Outline = Convert.ToBoolean(UseOutlineLevels ?? true) || Convert.ToBoolean(UseHeadingStyles ?? true),
            };
            doc.Tocs.Add(t);
            doc.BuildToc(t);
            return new TableOfContents(doc, t);
        }
    }

    public class TableOfContents
    {
        private readonly Document doc;
        private readonly TocData t;

        internal TableOfContents(Document doc, TocData t) { this.doc = doc; this.t = t; }

        public Range Range => t.R.Duplicate;
        public int TabLeader { get => t.TabLeader; set { t.TabLeader = value; doc.Touch(); } }
        public int UpperHeadingLevel => t.Upper;
        public int LowerHeadingLevel => t.Lower;
        public void Update() => doc.BuildToc(t);

        public void Delete()
        {
            doc.Tocs.Remove(t);
            if (t.R.end > t.R.start) doc.Main.Edit(t.R.start, t.R.end, "");
            doc.Touch();
        }
    }
}
