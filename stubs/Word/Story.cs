// Stand-in for Microsoft Word's object model, for running and testing the CALSATRO add-in without
// Word: the text engine. A story is one string with per-character attributes; paragraphs end at "\r"
// (or a section break), a table cell ends in "\r\a", a row in one more "\r\a". Every Range is live:
// one atomic Replace moves all of them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace WordStandIn
{
    internal enum K : byte { Plain, Cell, CellEnd, RowEnd, Sect }

    /// <summary>Character formatting: Name, Size, Bold, Italic, Underline, AllCaps, Highlight,
    /// Language. A null slot comes from the paragraph's style, then Normal.</summary>
    internal sealed class FontFmt
    {
        public readonly object[] V = new object[8];
        public static readonly FontFmt Empty = new FontFmt();
        public static readonly FontFmt Default = Make("Calibri", 11f, 0, 0, 0, 0, 0, 1033);
        public static readonly object[] Mixed = { "", 9999999f, 9999999, 9999999, 9999999, 9999999, 9999999, 9999999 };

        internal static FontFmt Make(params object[] v) { var f = new FontFmt(); Array.Copy(v, f.V, v.Length); return f; }
        public FontFmt With(int i, object v) { var f = Make(V); f.V[i] = v; return f; }
        /// <summary>Font.Reset: no direct formatting left, highlight and language stay.</summary>
        public FontFmt Cleared() => Make(null, null, null, null, null, null, V[6], V[7]);
    }

    internal sealed class BorderSet
    {
        // Indexed by -side - 1: top, left, bottom, right, horizontal, vertical, diagonal down, diagonal up.
        public int[] S = new int[8], W = new int[8];
        public BorderSet Clone() => new BorderSet { S = (int[])S.Clone(), W = (int[])W.Clone() };
    }

    /// <summary>Paragraph formatting held by a paragraph's mark (or by a style). Values not set come
    /// from the style, then Normal.</summary>
    internal sealed class ParaFmt
    {
        public int Style = -1;
        public Dictionary<string, object> V = new Dictionary<string, object>();
        public BorderSet B = new BorderSet();
        public List<float[]> Tabs = new List<float[]>();
        public ParaFmt Clone() => new ParaFmt { Style = Style, V = new Dictionary<string, object>(V), B = B.Clone(), Tabs = Tabs.Select(t => (float[])t.Clone()).ToList() };
    }

    internal struct Ch { public FontFmt F; public ParaFmt P; public K K; public object X; }

    internal sealed class TMap { public TableData D; public int Start, End; public List<RMap> Rows = new List<RMap>(); }
    internal sealed class RMap { public RowData D; public int Start, End; public List<int[]> Cells = new List<int[]>(); }

    internal sealed class Story
    {
        public readonly Document Doc;
        public string Tx = "\r";
        public List<Ch> A = new List<Ch>();
        public readonly List<Field> Fields = new List<Field>();
        private readonly List<WeakReference<Range>> live = new List<WeakReference<Range>>();
        private int version, parasAt = -1, tablesAt = -1;
        private int[] ends, marks;
        private List<TMap> tables;

        public Story(Document doc) { Doc = doc; A.Add(new Ch { F = FontFmt.Empty, P = new ParaFmt() }); }

        public int Len => Tx.Length;
        public string Text(int s, int e) => Tx.Substring(s, e - s);
        public void Track(Range r) => live.Add(new WeakReference<Range>(r));
        public void Changed() { version++; Doc.Touch(); }
        public static bool CellMark(K k) => k == K.CellEnd || k == K.RowEnd;
        public bool InTable(int i) => i < Len && A[i].K != K.Plain && A[i].K != K.Sect;
        /// <summary>Marks that end paragraphs, cells and pages: left out when a range's font is read.</summary>
        public bool Structural(int i) { char c = Tx[i]; return c == '\r' || c == '\a' || c == '\f'; }

        /// <summary>Replaces [x, y) with s: the one primitive every edit goes through.</summary>
        public void Replace(int x, int y, string s, Ch[] attrs = null)
        {
            if (x == y && x > 0 && x < Len && CellMark(A[x].K)) { x--; y--; }   // never between "\r" and "\a"
            attrs = attrs ?? Attrs(x, y, s);
            int n = s.Length, d = n - (y - x);
            var swallowed = new List<Range>();
            if (y > x)
            {
                Fields.RemoveAll(f => f.At.start > x && f.At.start < y);   // a field at x stays before the new text
                if (n == 0)
                    foreach (var w in live)
                        if (w.TryGetTarget(out var r) && r.Tag != null && r.start >= x && r.end <= y && r.end > r.start) swallowed.Add(r);
            }
            Tx = Tx.Substring(0, x) + s + Tx.Substring(y);
            A.RemoveRange(x, y - x);
            A.InsertRange(x, attrs);
            int k = 0;
            for (int i = 0; i < live.Count; i++)
            {
                if (!live[i].TryGetTarget(out var r)) continue;
                live[k++] = live[i];
                int a = r.start, b = r.end;
                int a2 = a < x ? a : a == x ? (x == y ? a + n : a) : a >= y ? a + d : x;
                int b2 = a == b ? a2 : b <= x ? b : b >= y ? b + d : x + n;
                r.start = a2; r.end = Math.Max(a2, b2);
            }
            live.RemoveRange(k, live.Count - k);
            Changed();
            foreach (var r in swallowed) Doc.Drop(r);
        }

        /// <summary>New text takes the font of the first replaced character, else of the character
        /// before it (the one after it at a paragraph start); new marks copy their paragraph's format.</summary>
        private Ch[] Attrs(int x, int y, string s)
        {
            var res = new Ch[s.Length];
            if (s.Length == 0) return res;
            FontFmt f = y > x ? A[x].F : x > 0 && !Ends(x - 1) ? A[x - 1].F : A[Math.Min(x, Len - 1)].F;
            K k = InTable(y) ? K.Cell : K.Plain;
            ParaFmt p = A[Mark(ParaIndex(Math.Min(y, Len - 1)))].P;
            for (int i = 0; i < s.Length; i++)
                res[i] = new Ch { F = f, K = k, P = s[i] == '\r' ? p.Clone() : null };
            return res;
        }

        private bool Ends(int i) => Tx[i] == '\r' || Tx[i] == '\a' || A[i].K == K.Sect;

        /// <summary>Deletes or replaces [s, e) the way Word does: the story's last mark and the
        /// "\r\a" marks of cells and rows stay unless a whole table is inside. Returns where the
        /// text went.</summary>
        public int Edit(int s, int e, string text)
        {
            s = Math.Min(s, Len - 1);
            var covered = Tables().Where(t => t.Start >= s && t.End <= e).ToList();
            var segs = new List<int[]>();
            for (int i = s; i < e && i < Len; i++)
            {
                bool keep = i == Len - 1 || CellMark(A[i].K) || i + 1 < Len && CellMark(A[i + 1].K);
                if (keep && !covered.Any(t => i >= t.Start && i < t.End)) continue;
                if (segs.Count > 0 && segs[segs.Count - 1][1] == i) segs[segs.Count - 1][1]++;
                else segs.Add(new[] { i, i + 1 });
            }
            if (segs.Count == 0) { Replace(s, s, text); return s; }
            for (int j = segs.Count - 1; j > 0; j--) Replace(segs[j][0], segs[j][1], "");
            Replace(segs[0][0], segs[0][1], text);
            return segs[0][0];
        }

        // ---- paragraphs ------------------------------------------------------------------------

        private void Paras()
        {
            if (parasAt == version) return;
            var e = new List<int>(); var m = new List<int>();
            for (int i = 0; i < Len; i++)
            {
                if (Tx[i] == '\r') { m.Add(i); if (i + 1 < Len && Tx[i + 1] == '\a') i++; e.Add(i + 1); }
                else if (A[i].K == K.Sect) { m.Add(i); e.Add(i + 1); }
            }
            ends = e.ToArray(); marks = m.ToArray(); parasAt = version;
        }

        public int ParaCount { get { Paras(); return ends.Length; } }
        public int ParaStart(int i) { Paras(); return i == 0 ? 0 : ends[i - 1]; }
        public int ParaEnd(int i) { Paras(); return ends[i]; }
        public int Mark(int i) { Paras(); return marks[i]; }
        public ParaFmt Pf(int i) => A[Mark(i)].P;
        public ParaFmt PfAt(int pos) => Pf(ParaIndex(pos));

        /// <summary>The paragraph holding position pos (the story's last one at its end).</summary>
        public int ParaIndex(int pos)
        {
            Paras();
            pos = Math.Max(0, Math.Min(pos, Len - 1));
            int lo = 0, hi = ends.Length - 1;
            while (lo < hi) { int mid = (lo + hi) / 2; if (ends[mid] > pos) hi = mid; else lo = mid + 1; }
            return lo;
        }

        /// <summary>Paragraphs touching [s, e); a collapsed range gives the one it is in.</summary>
        public int[] ParasIn(int s, int e)
        {
            int a = ParaIndex(s), b = e > s ? ParaIndex(e - 1) : a;
            return Enumerable.Range(a, b - a + 1).ToArray();
        }

        // ---- tables ------------------------------------------------------------------------------

        public List<TMap> Tables()
        {
            if (tablesAt == version) return tables;
            var list = new List<TMap>();
            TMap cur = null;
            int rowStart = 0, cellStart = 0;
            var cells = new List<int[]>();
            for (int i = 0; i < Len; i++)
            {
                if (!InTable(i)) { cur = null; cells = new List<int[]>(); continue; }
                if (i == 0 || !InTable(i - 1)) { rowStart = cellStart = i; cells = new List<int[]>(); }
                if (A[i].K == K.CellEnd) { cells.Add(new[] { cellStart, i + 1 }); cellStart = i + 1; }
                if (A[i].K == K.RowEnd)
                {
                    var rd = (RowData)A[i].X;
                    if (cur == null || cur.D != rd.T) { cur = new TMap { D = rd.T, Start = rowStart }; list.Add(cur); }
                    cur.Rows.Add(new RMap { D = rd, Start = rowStart, End = i + 1, Cells = cells });
                    cur.End = i + 1;
                    cells = new List<int[]>();
                    rowStart = cellStart = i + 1;
                }
            }
            tables = list; tablesAt = version;
            return list;
        }

        public TMap TableAt(int pos) => Tables().FirstOrDefault(t => t.Start <= pos && pos < t.End);

        // ---- character formatting ---------------------------------------------------------------

        public object EffFont(int i, int slot) => A[i].F.V[slot] ?? Doc.StyleFont(PfAt(i).Style, slot);

        /// <summary>One font slot over [s, e): Word's "mixed" value when it differs. Marks count only
        /// when the range holds nothing else.</summary>
        public object FontGet(int s, int e, int slot)
        {
            if (s == e) return EffFont(Math.Min(s, Len - 1), slot);
            bool marksOnly = true;
            for (int i = s; i < e && marksOnly; i++) if (!Structural(i)) marksOnly = false;
            object val = null; bool any = false;
            for (int i = s; i < e; i++)
            {
                if (!marksOnly && Structural(i)) continue;
                object v = EffFont(i, slot);
                if (!any) { val = v; any = true; }
                else if (!Equals(val, v)) return FontFmt.Mixed[slot];
            }
            return val;
        }

        public void FontSet(int s, int e, Func<FontFmt, FontFmt> change)
        {
            var done = new Dictionary<FontFmt, FontFmt>();
            for (int i = s; i < e; i++)
            {
                var c = A[i];
                if (!done.TryGetValue(c.F, out var f)) done[c.F] = f = change(c.F);
                c.F = f; A[i] = c;
            }
            Doc.Touch();
        }

        // ---- copies (header/footer split, undo) ---------------------------------------------------

        public void CopyFrom(Story o)
        {
            Tx = o.Tx;
            A = o.A.Select(c => new Ch { F = c.F, P = c.P?.Clone(), K = c.K, X = c.X }).ToList();
            Fields.Clear();
            foreach (var f in o.Fields) Fields.Add(new Field(this, f.At.start, f.Type, f.CodeText));
            Changed();
            ClampLive();
        }

        public void ClampLive()
        {
            foreach (var w in live)
                if (w.TryGetTarget(out var r)) { r.start = Math.Min(r.start, Len); r.end = Math.Max(r.start, Math.Min(r.end, Len)); }
        }
    }
}
