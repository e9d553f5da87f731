// Stand-in for Microsoft Word's object model, for running and testing the CALSATRO add-in without
// Word: Range, Selection and what hangs off a range (Font, ParagraphFormat, Paragraphs, Words,
// Characters, Borders, ListFormat).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WordStandIn
{
    public class Range
    {
        internal readonly Story St;
        internal int start, end;
        internal object Tag;          // set on bookmark and TOC ranges: deleting all of one drops it
        private Find find;

        internal Range(Story st, int s, int e)
        {
            St = st;
            start = Math.Max(0, Math.Min(s, st.Len));
            end = Math.Max(start, Math.Min(e, st.Len));
            st.Track(this);
        }

        public int Start => start;
        public int End => end;
        public Document Document => St.Doc;

        public string Text
        {
            get => St.Text(start, end);
            set
            {
                int s = start, e = end;
                value = value ?? "";
                if (e > s) St.Fields.RemoveAll(f => f.At.start >= s && f.At.start < e);
                St.Edit(s, e, value);
                start = s;
                end = Math.Max(end, s + value.Length);
            }
        }

        public Font Font => new Font(i => St.FontGet(start, end, i), (i, v) => St.FontSet(start, end, f => f.With(i, v)), () => St.FontSet(start, end, f => f.Cleared()));
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(St.Doc, () => St.ParasIn(start, end).Select(St.Pf).ToList(), false);
        public Paragraphs Paragraphs => new Paragraphs(St, () => St.ParasIn(start, end));
        public RangeList Words => new RangeList(St, Spans(true));
        public RangeList Characters => new RangeList(St, Spans(false));
        public Sections Sections => new Sections(St.Doc, () => St.Doc.SectionsOf(start, end));
        public Cells Cells => new Cells(St, () => Cells.In(St, start, end));
        public Fields Fields => new Fields(St, () => (start, end));
        public Find Find => find ?? (find = new Find(this));
        public ListFormat ListFormat => new ListFormat(this);
        public Borders Borders => new Borders(St.Doc, () => St.ParasIn(start, end).Select(i => St.Pf(i).B).ToList(), 4);
        /// <summary>
        /// InlineShapes and ShapeRange always count 0 in this stub, whatever the range holds, while
        /// Word counts the shapes actually in or anchored to the range.
        /// </summary>
        public CountOnly InlineShapes => new CountOnly(0);
        public CountOnly ShapeRange => new CountOnly(0);
        public CountOnly Hyperlinks => new CountOnly(St.Doc.Links(this));
        public Range Duplicate => new Range(St, start, end);

        public int HighlightColorIndex { get => (int)St.FontGet(start, end, 6); set => St.FontSet(start, end, f => f.With(6, value)); }
        public int LanguageID { get => (int)St.FontGet(start, end, 7); set => St.FontSet(start, end, f => f.With(7, value)); }

        /// <summary>0 lower, 1 upper, 2 each word capitalised, 4 sentence case: letters change in place.</summary>
        public int Case
        {
            get { string t = Text; return t == t.ToUpperInvariant() ? 1 : t == t.ToLowerInvariant() ? 0 : 9999999; }
            // Only 0, 1, 2 and 4 are handled. For any other value, first stays true on every
            // character, so every letter becomes upper case: 5 turns "aB" into "AB" here, where
            // Word's toggle case gives "Ab".
            set
            {
                var c = St.Text(start, end).ToCharArray();
                bool first = true;
                for (int i = 0; i < c.Length; i++)
                {
                    bool letter = char.IsLetterOrDigit(c[i]);
                    if (value == 1) c[i] = char.ToUpper(c[i], CultureInfo.InvariantCulture);
                    else if (value == 0 || !first) c[i] = char.ToLower(c[i], CultureInfo.InvariantCulture);
                    else c[i] = char.ToUpper(c[i], CultureInfo.InvariantCulture);
                    if (value == 2) first = !letter;
                    else if (value == 4) first = letter ? false : first || ".!?\r".IndexOf(c[i]) >= 0;
                }
                St.Tx = St.Tx.Substring(0, start) + new string(c) + St.Tx.Substring(end);
                St.Doc.Touch();
            }
        }

        public void InsertAfter(string Text)
        {
            int p = end;
            if (p > start && p >= 2 && Story.CellMark(St.A[p - 1].K)) p -= 2;   // before a cell's "\r\a"
            if (p >= St.Len) p = St.Len - 1;                                    // before the story's last mark
            int s = Math.Min(start, p);
            var stay = p < end ? St.Fields.Where(f => f.At.start == p).ToList() : new List<Field>();   // fields end the range's text
            St.Replace(p, p, Text ?? "");
            foreach (var f in stay) f.At.start = f.At.end = p;
            start = s;
            end = Math.Max(end, p + (Text ?? "").Length);
        }

        public void InsertBefore(string Text)
        {
            int s = Math.Min(start, St.Len - 1);
            St.Replace(s, s, Text ?? "");
            start = s;
            end = Math.Max(end, s + (Text ?? "").Length);
        }

        public void InsertParagraphAfter() => InsertAfter("\r");
        public void InsertParagraphBefore() => InsertBefore("\r");

        /// <summary>7 page break (a "\f" inside the paragraph), 2 next-page section break (a "\f" that
        /// ends the paragraph and the section, carrying a copy of the section's setup).</summary>
        public void InsertBreak(int Type = 7)
        {
            int s = Math.Min(start, St.Len - 1);
            if (end > s) St.Edit(s, end, "");
            var c = new Ch { F = St.A[s].F, K = K.Plain };
            if (Type == 2 && St == St.Doc.Main)
            {
                var sec = St.Doc.SectionsOf(s, s)[0];
                c = new Ch { F = c.F, K = K.Sect, P = St.PfAt(s).Clone(), X = sec.D.Split() };
            }
            St.Replace(s, s, "\f", new[] { c });
            start = s; end = s + 1;
        }

        public void Delete()
        {
            int s = start, e = end > start ? end : Math.Min(start + 1, St.Len);
            St.Fields.RemoveAll(f => f.At.start >= s && f.At.start < e);
            St.Edit(s, e, "");
        }

        public void Collapse(int Direction = 1) { if (Direction == 0) start = end; else end = start; }

        /// <summary>
        /// Unit is ignored. The end always moves by Count characters, clamped between start and the
        /// story's length, so MoveEnd(4, 1) moves one character here, while Word moves to the end
        /// of the next paragraph.
        /// </summary>
        public int MoveEnd(int Unit = 1, int Count = 1)
        {
            int e = Math.Max(start, Math.Min(St.Len, end + Count));
            int moved = e - end;
            end = e;
            return moved;
        }

        /// <summary>Unit 4: the paragraph after the one holding the range's last character; unit 1: the
        /// next character. Null past the end.</summary>
        public Range Next(int Unit = 1, int Count = 1)
        {
            if (Unit == 4)
            {
                int i = St.ParaIndex(Math.Max(start, end - 1)) + Count;
                return i < 0 || i >= St.ParaCount ? null : new Range(St, St.ParaStart(i), St.ParaEnd(i));
            }
            // Every Unit other than 4 is taken as characters here, while Word steps by words,
            // sentences and so on for those units.
            int p = end + Count - 1;
            return p < 0 || p >= St.Len ? null : new Range(St, p, p + 1);
        }

        public void Select() => St.Doc.Selection.R = new Range(St, start, end);

        /// <summary>3 page of the range's end, 12 inside a table (bool), 14 row of the range's end.</summary>
        public object Information(int Type)
        {
            int last = Math.Max(start, end - 1);
            switch (Type)
            {
                case 3: return St == St.Doc.Main ? St.Doc.PageOf(last) : 1;
                case 12: return St.InTable(start);
                case 14:
                    var t = St.TableAt(last);
                    return t == null ? -1 : t.Rows.FindIndex(r => r.Start <= last && last < r.End) + 1;
                default: throw new COMException("Information(" + Type + ") is not supported by the stand-in.");
            }
        }

        /// <summary>Words: letters and digits with their trailing spaces, each other sign with its
        /// trailing spaces, a paragraph mark alone. Characters: one each.</summary>
        private List<int[]> Spans(bool words)
        {
            var res = new List<int[]>();
            string t = St.Tx;
            for (int i = start; i < end;)
            {
                int j = i + 1;
                if (words)
                {
                    if (t[i] == '\r') { if (j < end && t[j] == '\a') j++; }
                    else
                    {
                        if (Letter(t[i])) while (j < end && Letter(t[j])) j++;
                        else if (t[i] == ' ') while (j < end && t[j] == ' ') j++;
                        while (j < end && (t[j] == ' ' || t[j] == '\u00A0')) j++;
                    }
                }
                res.Add(new[] { i, j });
                i = j;
            }
            return res;
        }

        internal static bool Letter(char c) => char.IsLetterOrDigit(c) || CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;
    }

    public class Selection
    {
        private readonly Document doc;
        internal Range R;

        internal Selection(Document d) { doc = d; R = new Range(d.Main, 0, 0); }

        public int Start => R.start;
        public int End => R.end;
        /// <summary>An insertion point shows the character after it, as in Word.</summary>
        public string Text => R.start == R.end ? R.St.Text(R.start, Math.Min(R.start + 1, R.St.Len)) : R.Text;
        public Range Range => R.Duplicate;
        public Paragraphs Paragraphs => R.Paragraphs;
        public Tables Tables => new Tables(R.St, () => R.St.Tables().Where(t => R.end > R.start ? t.Start < R.end && t.End > R.start : t.Start <= R.start && R.start < t.End).ToList());
        public Cells Cells => R.Cells;
        public Sections Sections => R.Sections;
        public object Information(int Type) => R.Information(Type);

        /// <summary>5 end of the line (before its paragraph mark), 6 end of the story (before the last mark).</summary>
        public int EndKey(int Unit = 5, int Extend = 0)
        {
            // Extend is ignored, so the selection always collapses to an insertion point at the
            // target. Word, given Extend 1 (wdExtend), keeps the start and stretches the selection
            // instead.
            var st = R.St;
            int to = Unit == 6 ? st.Len - 1 : st.Mark(st.ParaIndex(Math.Max(R.start, R.end - 1)));
            int moved = to - R.end;
            R.start = R.end = to;
            return moved;
        }
    }

    /// <summary>A range's live font, or a stored one (a style's, Find's, Replacement's). Bold, Italic
    /// and AllCaps written as 1 read back -1; mixed values read "", 9999999.</summary>
    public class Font
    {
        private readonly Func<int, object> get;
        private readonly Action<int, object> set;
        private readonly Action reset;

        internal Font(Func<int, object> get, Action<int, object> set, Action reset) { this.get = get; this.set = set; this.reset = reset; }

        internal static Font Stored(Document doc, Func<FontFmt> read, Action<FontFmt> write, Func<int, object> fallback)
            => new Font(i => read().V[i] ?? fallback(i), (i, v) => { write(read().With(i, v)); doc?.Touch(); }, () => write(FontFmt.Empty));

        public string Name { get => (string)get(0); set => set(0, value); }
        public float Size { get => Convert.ToSingle(get(1)); set => set(1, value); }
        /// <summary>
        /// Any nonzero value stores -1, so 9999998, which Word treats as a toggle, always switches
        /// bold on here. Italic and AllCaps behave the same way.
        /// </summary>
        public int Bold { get => Convert.ToInt32(get(2)); set => set(2, value != 0 ? -1 : 0); }
        public int Italic { get => Convert.ToInt32(get(3)); set => set(3, value != 0 ? -1 : 0); }
        public int Underline { get => Convert.ToInt32(get(4)); set => set(4, value); }
        public int AllCaps { get => Convert.ToInt32(get(5)); set => set(5, value != 0 ? -1 : 0); }
        public void Reset() => reset();
    }

    /// <summary>Paragraph formatting over a range's paragraphs, one paragraph, or a style.</summary>
    public class ParagraphFormat
    {
        internal static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
        {
            { "Alignment", 0 }, { "FirstLineIndent", 0f }, { "LeftIndent", 0f }, { "RightIndent", 0f },
            { "SpaceBefore", 0f }, { "SpaceAfter", 0f }, { "SpaceBeforeAuto", 0 }, { "SpaceAfterAuto", 0 },
            { "LineSpacingRule", 0 }, { "LineSpacing", 12f }, { "KeepWithNext", 0 }, { "KeepTogether", 0 },
            { "PageBreakBefore", 0 }, { "OutlineLevel", 10 },
        };

        internal readonly Document doc;
        internal Func<List<ParaFmt>> targets;
        private readonly bool style;

        internal ParagraphFormat(Document doc, Func<List<ParaFmt>> targets, bool style) { this.doc = doc; this.targets = targets; this.style = style; }

        private object Get([CallerMemberName] string k = null)
        {
            object val = null; bool any = false;
            foreach (var p in targets())
            {
                object v = doc.ParaValue(p, k, style);
                if (!any) { val = v; any = true; }
                else if (!Equals(val, v)) return val is float ? (object)9999999f : 9999999;
            }
            return val;
        }

        private void Set(object v, [CallerMemberName] string k = null)
        {
            foreach (var p in targets()) p.V[k] = v;
            doc.Touch();
        }

        public int Alignment { get => (int)Get(); set => Set(value); }
        public float FirstLineIndent { get => (float)Get(); set => Set(value); }
        public float LeftIndent { get => (float)Get(); set => Set(value); }
        public float RightIndent { get => (float)Get(); set => Set(value); }
        public float SpaceBefore { get => (float)Get(); set => Set(value); }
        public float SpaceAfter { get => (float)Get(); set => Set(value); }
        public int SpaceBeforeAuto { get => (int)Get(); set => Set(value); }
        public int SpaceAfterAuto { get => (int)Get(); set => Set(value); }
        public int LineSpacingRule { get => (int)Get(); set => Set(value); }
        public float LineSpacing { get => (float)Get(); set => Set(value); }
        public int KeepWithNext { get => (int)Get(); set => Set(value); }
        public int KeepTogether { get => (int)Get(); set => Set(value); }
        public int PageBreakBefore { get => (int)Get(); set => Set(value); }
        public int OutlineLevel { get => (int)Get(); set => Set(value); }
        public TabStops TabStops => new TabStops(doc, targets);
        public Borders Borders => new Borders(doc, () => targets().Select(p => p.B).ToList(), 4);
    }

    public class Paragraph : ParagraphFormat
    {
        private readonly Story st;
        private readonly Range at;      // a live point on the paragraph's mark

        internal Paragraph(Story st, int index) : base(st.Doc, null, false)
        {
            this.st = st;
            at = new Range(st, st.Mark(index), st.Mark(index));
            targets = () => new List<ParaFmt> { st.Pf(Index) };
        }

        private int Index => st.ParaIndex(at.start);

        public Range Range { get { int i = Index; return new Range(st, st.ParaStart(i), st.ParaEnd(i)); } }
        public Paragraph Next() { int i = Index + 1; return i < st.ParaCount ? new Paragraph(st, i) : null; }
        public Paragraph Previous() { int i = Index - 1; return i >= 0 ? new Paragraph(st, i) : null; }

        /// <summary>Clears direct paragraph formatting (borders and outline level too); the style stays.</summary>
        public void Reset()
        {
            var p = st.Pf(Index);
            p.V.Clear(); p.B = new BorderSet(); p.Tabs.Clear();
            doc.Touch();
        }
    }

    public class Paragraphs
    {
        private readonly Story st;
        private readonly Func<int[]> span;

        internal Paragraphs(Story st, Func<int[]> span) { this.st = st; this.span = span; }

        public int Count => span().Length;
        public Paragraph First => Item(1);
        public Paragraph Last => Item(Count);

        public Paragraph Item(int Index)
        {
            var s = span();
            if (Index < 1 || Index > s.Length) throw new COMException("The requested member of the collection does not exist.");
            return new Paragraph(st, s[Index - 1]);
        }

        [IndexerName("Items")] public Paragraph this[int Index] => Item(Index);
    }

    /// <summary>Words or Characters of a range.</summary>
    public class RangeList
    {
        private readonly Story st;
        private readonly List<int[]> spans;

        internal RangeList(Story st, List<int[]> spans) { this.st = st; this.spans = spans; }

        public int Count => spans.Count;
        public Range First => Item(1);
        public Range Last => Item(Count);

        public Range Item(int Index)
        {
            if (Index < 1 || Index > spans.Count) throw new COMException("The requested member of the collection does not exist.");
            return new Range(st, spans[Index - 1][0], spans[Index - 1][1]);
        }

        [IndexerName("Items")] public Range this[int Index] => Item(Index);
    }

    /// <summary>Borders of paragraphs or of a table; Enable sets every outer side (and inner lines of a table).</summary>
    public class Borders
    {
        private readonly Document doc;
        private readonly Func<List<BorderSet>> sets;
        private readonly int sides;

        internal Borders(Document doc, Func<List<BorderSet>> sets, int sides) { this.doc = doc; this.sets = sets; this.sides = sides; }

        public int Enable
        {
            get => sets().All(b => b.S.Take(sides).All(x => x != 0)) ? 1 : 0;
            set { foreach (var b in sets()) for (int i = 0; i < sides; i++) { b.S[i] = value != 0 ? 1 : 0; if (value != 0 && b.W[i] == 0) b.W[i] = 4; } doc.Touch(); }
        }

        public Border Item(int Index)
        {
            if (Index > -1 || Index < -8) throw new COMException("The requested member of the collection does not exist.");
            return new Border(doc, sets, -Index - 1);
        }

        [IndexerName("Items")] public Border this[int Index] => Item(Index);
    }

    public class Border
    {
        private readonly Document doc;
        private readonly Func<List<BorderSet>> sets;
        private readonly int i;

        internal Border(Document doc, Func<List<BorderSet>> sets, int i) { this.doc = doc; this.sets = sets; this.i = i; }

        public int LineStyle { get => sets().Select(b => b.S[i]).FirstOrDefault(); set { foreach (var b in sets()) b.S[i] = value; doc.Touch(); } }
        public int LineWidth { get => sets().Select(b => b.W[i]).FirstOrDefault(); set { foreach (var b in sets()) b.W[i] = value; doc.Touch(); } }
    }

    public class TabStops
    {
        private readonly Document doc;
        private readonly Func<List<ParaFmt>> targets;

        internal TabStops(Document doc, Func<List<ParaFmt>> targets) { this.doc = doc; this.targets = targets; }

        public int Count => targets().Select(p => p.Tabs.Count).FirstOrDefault();
        public void ClearAll() { foreach (var p in targets()) p.Tabs.Clear(); doc.Touch(); }
        public void Add(float Position, int Alignment = 0, int Leader = 0) { foreach (var p in targets()) p.Tabs.Add(new[] { Position, Alignment, Leader }); doc.Touch(); }
    }

    /// <summary>Simple numbering only ("1.", "2." …), held by the paragraph mark as ListType 3 (wdListSimpleNumbering).
    /// A list is a run of numbered paragraphs: a paragraph without numbering ends it, the next run starts at 1.</summary>
    public class ListFormat
    {
        private readonly Range r;

        internal ListFormat(Range r) { this.r = r; }

        private int[] Paras => r.St.ParasIn(r.start, r.end);

        public int ListType => Type(r.St, Paras[0]);
        public string ListString => Label(r.St, Paras[0]);
        public void ApplyNumberDefault() { foreach (int i in Paras) r.St.Pf(i).V["ListType"] = 3; r.St.Doc.Touch(); }
        public void RemoveNumbers() { foreach (int i in Paras) r.St.Pf(i).V.Remove("ListType"); r.St.Doc.Touch(); }
        public void ConvertNumbersToText() => ToText(r.St, Paras);

        private static int Type(Story st, int i) => st.Pf(i).V.TryGetValue("ListType", out var v) ? (int)v : 0;

        private static string Label(Story st, int i)
        {
            if (Type(st, i) == 0) return "";
            int n = 1;
            while (i - n >= 0 && Type(st, i - n) != 0) n++;
            return n + ".";
        }

        /// <summary>Each numbered paragraph gets its number and a tab as text, and loses the numbering.</summary>
        internal static void ToText(Story st, IEnumerable<int> paras)
        {
            var todo = paras.Where(i => Type(st, i) != 0).Select(i => new { i, label = Label(st, i) }).ToList();
            for (int k = todo.Count - 1; k >= 0; k--) st.Replace(st.ParaStart(todo[k].i), st.ParaStart(todo[k].i), todo[k].label + "\t");
            foreach (var t in todo) st.Pf(t.i).V.Remove("ListType");
            st.Doc.Touch();
        }
    }

    /// <summary>Inline shapes, shapes and hyperlinks: only counted; the stand-in makes none
    /// (hyperlinks are a table of contents' entries).</summary>
    public class CountOnly
    {
        internal CountOnly(int n) { Count = n; }
        public int Count { get; }
        public object Item(int Index) => throw new COMException("The requested member of the collection does not exist.");
    }

    /// <summary>Find bound to its range: a match moves the range onto it; Replace 2 replaces every match
    /// inside it. Literal text (with ^p, ^t, ^^), MatchCase, MatchWholeWord, and with Format a font-name
    /// criterion ("" text: the next run in that font).</summary>
    public class Find
    {
        private readonly Range r;
        private FontFmt font = FontFmt.Empty;

        internal Find(Range r) { this.r = r; }

        public string Text { get; set; } = "";
        public bool Forward { get; set; } = true;
        public int Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public Font Font => Font.Stored(null, () => font, f => font = f, i => null);
        public Replacement Replacement { get; } = new Replacement();
        public void ClearFormatting() => font = FontFmt.Empty;

        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null)
        {
            if (FindText != null) Text = Convert.ToString(FindText);
            if (MatchCase != null) this.MatchCase = Convert.ToBoolean(MatchCase);
            if (MatchWholeWord != null) this.MatchWholeWord = Convert.ToBoolean(MatchWholeWord);
            if (Forward != null) this.Forward = Convert.ToBoolean(Forward);
            if (Wrap != null) this.Wrap = Convert.ToInt32(Wrap);
            if (Format != null) this.Format = Convert.ToBoolean(Format);
            if (ReplaceWith != null) Replacement.Text = Convert.ToString(ReplaceWith);
            // MatchWildcards, MatchSoundsLike and MatchAllWordForms are ignored, and the stored
            // Forward and Wrap never steer the search. It always runs forward from the range's
            // start and stops at its end, or at the story's end for an insertion point, where Word
            // would search backward or wrap when asked.
            int replace = Convert.ToInt32(Replace ?? 0);
            var st = r.St;
            int s = r.start, e = r.end == r.start ? st.Len : r.end;
            string what = Special(Text ?? "");
            var hits = new List<int[]>();
            for (int pos = s; pos < e;)
            {
                var h = Next(st, pos, e, what);
                if (h == null) break;
                hits.Add(h);
                if (replace != 2) break;
                pos = Math.Max(h[1], h[0] + 1);
            }
            if (hits.Count == 0) return false;
            if (replace == 0) { r.start = hits[0][0]; r.end = hits[0][1]; return true; }
            string with = Special(Replacement.Text ?? "");
            for (int k = hits.Count - 1; k >= 0; k--)
            {
                int x = hits[k][0];
                st.Replace(x, hits[k][1], with);
                if (this.Format)
                    for (int i = 0; i < 8; i++)
                        if (Replacement.F.V[i] != null) { int slot = i; st.FontSet(x, x + with.Length, f => f.With(slot, Replacement.F.V[slot])); }
            }
            return true;
        }

        private static string Special(string s) => s.Replace("^^", "\uFFFF").Replace("^p", "\r").Replace("^t", "\t").Replace("\uFFFF", "^");

        private int[] Next(Story st, int pos, int e, string what)
        {
            // With Format on, only the font name of the Find font is checked. Bold, Size and the
            // other font values set on it are not compared here, unlike Word.
            string name = Format ? font.V[0] as string : null;
            bool In(int i) => name == null || string.Equals(st.EffFont(i, 0) as string, name, StringComparison.OrdinalIgnoreCase);
            if (what.Length == 0)
            {
                if (name == null) return null;
                for (int i = pos; i < e; i++)
                    if (In(i)) { int j = i + 1; while (j < e && In(j)) j++; return new[] { i, j }; }
                return null;
            }
            string t = st.Tx;
            var cmp = MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = t.IndexOf(what, pos, cmp); i >= 0 && i + what.Length <= e; i = t.IndexOf(what, i + 1, cmp))
            {
                int j = i + what.Length;
                if (MatchWholeWord && (i > 0 && Range.Letter(t[i - 1]) || j < t.Length && Range.Letter(t[j]))) continue;
                bool fontOk = true;
                for (int k = i; k < j && fontOk; k++) fontOk = In(k);
                if (fontOk) return new[] { i, j };
            }
            return null;
        }
    }

    public class Replacement
    {
        internal FontFmt F = FontFmt.Empty;
        public string Text { get; set; } = "";
        public Font Font => Font.Stored(null, () => F, f => F = f, i => null);
        public void ClearFormatting() => F = FontFmt.Empty;
    }
}
