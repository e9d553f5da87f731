// Stand-in for Microsoft Word's object model, for running and testing the CALSATRO add-in without
// Word: tables. A table lives in the story's text: each cell ends in "\r\a", each row in one more
// "\r\a"; the "\a" characters carry the cell's and the row's stored properties.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WordStandIn
{
    internal sealed class TableData
    {
        public BorderSet B = new BorderSet();
        public float TopPadding, BottomPadding, LeftPadding = 5.4f, RightPadding = 5.4f, PreferredWidth, LeftIndent;
        public bool AllowAutoFit = true;
        public int PreferredWidthType = 1, Alignment, WrapAroundText;
        public float[] Widths = new float[0];
        public TableData Clone() { var t = (TableData)MemberwiseClone(); t.B = B.Clone(); t.Widths = (float[])Widths.Clone(); return t; }
    }

    internal sealed class RowData { public TableData T; public int HeadingFormat, AllowBreakAcrossPages = -1, HeightRule; }

    internal sealed class CellData { public int VerticalAlignment; }

    public class Tables
    {
        private readonly Story st;
        private readonly Func<List<TMap>> list;

        internal Tables(Story st, Func<List<TMap>> list) { this.st = st; this.list = list; }

        public int Count => list().Count;

        public Table Item(int Index)
        {
            var l = list();
            if (Index < 1 || Index > l.Count) throw new COMException("The requested member of the collection does not exist.");
            return new Table(st, l[Index - 1].D);
        }

        [IndexerName("Items")] public Table this[int Index] => Item(Index);

        /// <summary>The table goes before the paragraph at the range's start (a paragraph split at a
        /// mid-paragraph point); a range with text is replaced first. Cells copy that paragraph's format.</summary>
        public Table Add(object Range, int NumRows, int NumColumns)
        {
            var at = (Range)Range;
            var st = at.St;
            if (at.end > at.start) st.Edit(at.start, at.end, "");
            int p = Math.Min(at.start, st.Len - 1);
            if (p != st.ParaStart(st.ParaIndex(p))) { st.Replace(p, p, "\r"); p++; }
            var pf = st.PfAt(p);
            var f = st.A[p].F;
            var doc = st.Doc;
            var ps = doc.SectionsOf(Math.Min(p, doc.Main.Len - 1), Math.Min(p, doc.Main.Len - 1))[0].D.PS;
            float width = ps.PageWidth - ps.LeftMargin - ps.RightMargin;
            var td = new TableData { Widths = Enumerable.Repeat(width / NumColumns, NumColumns).ToArray() };
            var text = "";
            var attrs = new List<Ch>();
            for (int r = 0; r < NumRows; r++)
            {
                for (int c = 0; c <= NumColumns; c++)
                {
                    text += "\r\a";
                    attrs.Add(new Ch { F = f, K = K.Cell, P = pf.Clone() });
                    attrs.Add(c < NumColumns ? new Ch { F = f, K = K.CellEnd, X = new CellData() } : new Ch { F = f, K = K.RowEnd, X = new RowData { T = td } });
                }
            }
            st.Replace(p, p, text, attrs.ToArray());
            return new Table(st, td);
        }
    }

    public class Table
    {
        internal readonly Story St;
        internal readonly TableData D;

        internal Table(Story st, TableData d) { St = st; D = d; }

        internal TMap Map => St.Tables().FirstOrDefault(t => t.D == D) ?? throw new COMException("The object has been deleted.");
        private void Touch() => St.Doc.Touch();

        public Range Range { get { var m = Map; return new Range(St, m.Start, m.End); } }
        public Rows Rows => new Rows(this);
        public Columns Columns => new Columns(this);
        public Borders Borders => new Borders(St.Doc, () => new List<BorderSet> { D.B }, 6);

        public Cell Cell(int Row, int Column)
        {
            var m = Map;
            if (Row < 1 || Row > m.Rows.Count || Column < 1 || Column > m.Rows[Row - 1].Cells.Count) throw new COMException("The requested member of the collection does not exist.");
            return new Cell(St, D, Row, Column);
        }

        public float TopPadding { get => D.TopPadding; set { D.TopPadding = value; Touch(); } }
        public float BottomPadding { get => D.BottomPadding; set { D.BottomPadding = value; Touch(); } }
        public float LeftPadding { get => D.LeftPadding; set { D.LeftPadding = value; Touch(); } }
        public float RightPadding { get => D.RightPadding; set { D.RightPadding = value; Touch(); } }
        public bool AllowAutoFit { get => D.AllowAutoFit; set { D.AllowAutoFit = value; Touch(); } }
        public int PreferredWidthType { get => D.PreferredWidthType; set { D.PreferredWidthType = value; Touch(); } }
        public float PreferredWidth { get => D.PreferredWidth; set { D.PreferredWidth = value; Touch(); } }

        /// <summary>1 (fit the content) makes each column as wide as its cells' longest line (measured as the
        /// page layout measures text) plus the padding, shrunk to the text width if wider; 2 (fit the
        /// window) stretches the columns over the text width.</summary>
        public void AutoFitBehavior(int Behavior)
        {
            // Only 1 and 2 do anything here. 0, Word's wdAutoFitFixed, is ignored, whereas in Word
            // it sets the table to a fixed size that is not resized automatically.
            if (Behavior != 1 && Behavior != 2 || D.Widths.Length == 0) return;
            var ps = St.Doc.SectionsOf(Map.Start, Map.Start)[0].D.PS;
            float width = ps.PageWidth - ps.LeftMargin - ps.RightMargin, sum = D.Widths.Sum();
            if (Behavior == 1)
            {
                var fit = new float[D.Widths.Length];
                foreach (var row in Map.Rows)
                    for (int c = 0; c < row.Cells.Count && c < fit.Length; c++)
                        foreach (int p in St.ParasIn(row.Cells[c][0], row.Cells[c][1]))
                        {
                            // Widths come from Document.Chars as a character count times one
                            // width. Word measures the real glyphs of each font, so fitted widths
                            // here only approximate Word's.
                            var (n, cw) = Document.Chars(St, St.ParaStart(p), St.ParaEnd(p));
                            fit[c] = Math.Max(fit[c], n * cw + D.LeftPadding + D.RightPadding);
                        }
                D.Widths = fit;
                sum = fit.Sum();
                if (sum <= width) { Touch(); return; }
            }
            for (int i = 0; i < D.Widths.Length; i++) D.Widths[i] = sum > 0 ? D.Widths[i] * width / sum : width / D.Widths.Length;
            Touch();
        }

        /// <summary>An empty paragraph before row BeforeRow; the rows from there on become the returned table.</summary>
        public Table Split(int BeforeRow)
        {
            var m = Map;
            if (BeforeRow < 1 || BeforeRow > m.Rows.Count) throw new COMException("The requested member of the collection does not exist.");
            int p = m.Rows[BeforeRow - 1].Start;
            var result = this;
            if (BeforeRow > 1)
            {
                var nd = D.Clone();
                foreach (var r in m.Rows.Skip(BeforeRow - 1)) r.D.T = nd;
                result = new Table(St, nd);
            }
            St.Replace(p, p, "\r", new[] { new Ch { F = St.A[p].F, K = K.Plain, P = new ParaFmt() } });
            return result;
        }
    }

    public class Rows
    {
        private readonly Table t;

        internal Rows(Table t) { this.t = t; }

        private void Touch() => t.St.Doc.Touch();
        private IEnumerable<RowData> All => t.Map.Rows.Select(r => r.D);

        public int Count => t.Map.Rows.Count;

        public Row Item(int Index)
        {
            if (Index < 1 || Index > Count) throw new COMException("The requested member of the collection does not exist.");
            return new Row(t, Index);
        }

        [IndexerName("Items")] public Row this[int Index] => Item(Index);

        /// <summary>
        /// The getter gives the first row's value even when rows differ; in Word,
        /// Rows.AllowBreakAcrossPages and Rows.HeightRule return wdUndefined (9999999) when only
        /// some rows have the value.
        /// </summary>
        public int AllowBreakAcrossPages { get => All.First().AllowBreakAcrossPages; set { foreach (var r in All) r.AllowBreakAcrossPages = value; Touch(); } }
        public int HeightRule { get => All.First().HeightRule; set { foreach (var r in All) r.HeightRule = value; Touch(); } }
        public int WrapAroundText { get => t.D.WrapAroundText; set { t.D.WrapAroundText = value; Touch(); } }
        public float LeftIndent { get => t.D.LeftIndent; set { t.D.LeftIndent = value; Touch(); } }
        public int Alignment { get => t.D.Alignment; set { t.D.Alignment = value; Touch(); } }
    }

    public class Row
    {
        private readonly Table t;
        private readonly int index;

        internal Row(Table t, int index) { this.t = t; this.index = index; }

        private RMap M => t.Map.Rows[index - 1];

        public int Index => index;
        public Range Range => new Range(t.St, M.Start, M.End);
        public int HeadingFormat { get => M.D.HeadingFormat; set { M.D.HeadingFormat = value; t.St.Doc.Touch(); } }
        public int AllowBreakAcrossPages { get => M.D.AllowBreakAcrossPages; set { M.D.AllowBreakAcrossPages = value; t.St.Doc.Touch(); } }
        public int HeightRule { get => M.D.HeightRule; set { M.D.HeightRule = value; t.St.Doc.Touch(); } }
    }

    public class Columns
    {
        private readonly Table t;

        internal Columns(Table t) { this.t = t; }

        public int Count => t.D.Widths.Length;

        public Column Item(int Index)
        {
            if (Index < 1 || Index > Count) throw new COMException("The requested member of the collection does not exist.");
            return new Column(t, Index);
        }

        [IndexerName("Items")] public Column this[int Index] => Item(Index);
    }

    public class Column
    {
        private readonly Table t;
        private readonly int index;

        internal Column(Table t, int index) { this.t = t; this.index = index; }

        public int Index => index;
        public float Width { get => t.D.Widths[index - 1]; set { t.D.Widths[index - 1] = value; t.St.Doc.Touch(); } }
    }

    public class Cells
    {
        private readonly Story st;
        private readonly Func<List<Cell>> list;

        internal Cells(Story st, Func<List<Cell>> list) { this.st = st; this.list = list; }

        /// <summary>The cells [s, e) touches; a collapsed range gives the cell it is in.</summary>
        internal static List<Cell> In(Story st, int s, int e)
        {
            var res = new List<Cell>();
            foreach (var t in st.Tables())
                for (int r = 0; r < t.Rows.Count; r++)
                    for (int c = 0; c < t.Rows[r].Cells.Count; c++)
                    {
                        int cs = t.Rows[r].Cells[c][0], ce = t.Rows[r].Cells[c][1];
                        if (e > s ? cs < e && ce > s : cs <= s && s < ce) res.Add(new Cell(st, t.D, r + 1, c + 1));
                    }
            return res;
        }

        public int Count => list().Count;

        public Cell Item(int Index)
        {
            var l = list();
            if (Index < 1 || Index > l.Count) throw new COMException("The requested member of the collection does not exist.");
            return l[Index - 1];
        }

        [IndexerName("Items")] public Cell this[int Index] => Item(Index);

        public int VerticalAlignment
        {
            get => list().Select(c => c.VerticalAlignment).FirstOrDefault();
            set { foreach (var c in list()) c.VerticalAlignment = value; }
        }
    }

    public class Cell
    {
        private readonly Story st;
        private readonly TableData d;
        private readonly int row, col;

        internal Cell(Story st, TableData d, int row, int col) { this.st = st; this.d = d; this.row = row; this.col = col; }

        private int[] Span => (st.Tables().FirstOrDefault(t => t.D == d) ?? throw new COMException("The object has been deleted.")).Rows[row - 1].Cells[col - 1];
        private CellData Data => (CellData)st.A[Span[1] - 1].X;

        public int RowIndex => row;
        public int ColumnIndex => col;
        public Range Range { get { var s = Span; return new Range(st, s[0], s[1]); } }
        /// <summary>A cell is as wide as its column.</summary>
        public float Width { get => col <= d.Widths.Length ? d.Widths[col - 1] : 0f; set { if (col <= d.Widths.Length) d.Widths[col - 1] = value; st.Doc.Touch(); } }
        public int VerticalAlignment { get => Data.VerticalAlignment; set { Data.VerticalAlignment = value; st.Doc.Touch(); } }
    }
}
