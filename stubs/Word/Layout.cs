// Stand-in for Microsoft Word's object model, for running and testing the CALSATRO add-in without
// Word: what a document computes from its stories: sections, styles, a rough page estimate, tables
// of contents, the plain-text rendering, and the stand-in's own file format (also the undo snapshot).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace WordStandIn
{
    public partial class Document
    {
        internal const string Magic = "WORD STAND-IN DOCUMENT 1";
        private List<int> pages;
        private int pagesAt = -1;

        /// <summary>Sections touching [s, e): each ends with its break character, the last at the story's end.</summary>
        internal List<SectSpan> SectionsOf(int s, int e)
        {
            var all = new List<SectSpan>();
            int from = 0;
            for (int i = 0; i < Main.Len; i++)
                if (Main.A[i].K == K.Sect) { all.Add(new SectSpan { S = from, E = i + 1, D = (SectData)Main.A[i].X }); from = i + 1; }
            all.Add(new SectSpan { S = from, E = Main.Len, D = LastSect });
            return all.Where(x => e > s ? x.S < e && x.E > s : x.S <= s && (s < x.E || x.E == Main.Len)).ToList();
        }

        /// <summary>Effective font of a style: its own, else Normal's, else the built-in default.</summary>
        internal object StyleFont(int style, int slot)
            => (StyleMap.TryGetValue(style, out var d) ? d.F.V[slot] : null) ?? StyleMap[-1].F.V[slot] ?? FontFmt.Default.V[slot];

        /// <summary>Effective paragraph value: direct, else the paragraph's style, else Normal, else the default.</summary>
        internal object ParaValue(ParaFmt p, string key, bool isStyle)
        {
            if (p.V.TryGetValue(key, out var v)) return v;
            if (!isStyle && StyleMap.TryGetValue(p.Style, out var d) && d.P.V.TryGetValue(key, out v)) return v;
            return StyleMap[-1].P.V.TryGetValue(key, out v) ? v : ParagraphFormat.Defaults[key];
        }

        /// <summary>A bookmark or table of contents whose whole text was deleted goes with it.</summary>
        internal void Drop(Range r)
        {
            foreach (var k in Marks.Where(m => m.Value == r).Select(m => m.Key).ToList()) Marks.Remove(k);
            Tocs.RemoveAll(t => t.R == r);
            Notes.RemoveAll(c => c.At == r);
        }

        internal IEnumerable<Field> TocFields()
            => Tocs.Select(t => new Field(Main, t.R.start, 13, " TOC \\o \"" + t.Upper + "-" + t.Lower + "\"" + (t.Links ? " \\h" : "") + " \\z \\u ") { Toc = t });

        /// <summary>Hyperlinks: the entries of tables of contents made with links, inside r.</summary>
        internal int Links(Range r)
        {
            if (r.St != Main) return 0;
            return Tocs.Where(t => t.Links && t.Entries > 0 && t.R.end > t.R.start)
                .Sum(t => Main.ParasIn(t.R.start, t.R.end).Count(i => Main.ParaStart(i) >= r.start && Main.ParaStart(i) < Math.Max(r.end, r.start + 1)));
        }

        // ---- pages ---------------------------------------------------------------------------------

        /// <summary>The first position of each page: a rough estimate from font sizes, line spacing,
        /// paragraph spacing, text width, page breaks, section breaks and PageBreakBefore.</summary>
        internal List<int> Pages()
        {
            if (pagesAt == Version && pages != null) return pages;
            var st = Main;
            var res = new List<int> { 0 };
            var secs = SectionsOf(0, st.Len);
            int si = 0;
            float h = 0, w = 0, y = 0;
            void Setup() { var ps = secs[si].D.PS; h = Math.Max(36f, ps.PageHeight - ps.TopMargin - ps.BottomMargin); w = Math.Max(36f, ps.PageWidth - ps.LeftMargin - ps.RightMargin); }
            void NewPage(int pos) { if (pos < st.Len && pos > res[res.Count - 1]) res.Add(pos); y = 0; }
            // Lines break anywhere in a paragraph. Widow and orphan control, KeepTogether and
            // KeepWithNext, which Word applies when laying out pages, are not modelled.
            void Flow(int p, int s, int e)
            {
                var m = Measure(p, s, e, w);
                if (y > 0) y += m.Before;
                int done = 0;
                while (true)
                {
                    int fit = (int)((h - y) / m.Line);
                    if (m.Lines - done <= fit) { y += (m.Lines - done) * m.Line + m.After; return; }
                    if (fit < 1 && y == 0) fit = 1;
                    done += Math.Max(fit, 0);
                    NewPage(Math.Min(e - 1, s + done * m.PerLine));
                }
            }
            Setup();
            var tables = st.Tables();
            for (int i = 0; i < st.Len;)
            {
                var tm = tables.FirstOrDefault(t => t.Start == i);
                if (tm != null)
                {
                    foreach (var row in tm.Rows)
                    {
                        float rh = 0;
                        for (int c = 0; c < row.Cells.Count; c++)
                        {
                            float cw = c < tm.D.Widths.Length ? tm.D.Widths[c] : w / row.Cells.Count, ch = 0;
                            foreach (int p in st.ParasIn(row.Cells[c][0], row.Cells[c][1])) { var m = Measure(p, st.ParaStart(p), st.ParaEnd(p), cw); ch += m.Before + m.Lines * m.Line + m.After; }
                            rh = Math.Max(rh, ch);
                        }
                        // A row always moves whole to the next page here, while Word by default
                        // lets a row break across pages.
                        if (y > 0 && y + rh > h) NewPage(row.Start);
                        y += rh;
                    }
                    i = tm.End;
                    continue;
                }
                int pi = st.ParaIndex(i), pe = st.ParaEnd(pi);
                if (Convert.ToInt32(ParaValue(st.Pf(pi), "PageBreakBefore", false)) != 0 && y > 0) NewPage(i);
                int seg = i;
                for (int j = i; j < pe; j++)
                    if (st.Tx[j] == '\f' && st.A[j].K == K.Plain) { Flow(pi, seg, j + 1); NewPage(j + 1); seg = j + 1; }
                Flow(pi, seg, pe);
                // Every section break starts a new page here, while Word keeps a continuous
                // section break on the same page.
                if (st.A[pe - 1].K == K.Sect) { NewPage(pe); si = Math.Min(si + 1, secs.Count - 1); Setup(); }
                i = pe;
            }
            pages = res;
            pagesAt = Version;
            return res;
        }

        private struct Metrics { public float Before, After, Line; public int Lines, PerLine; }

        /// <summary>A paragraph's piece [s, e) at width w: characters are about half the font size wide.</summary>
        private Metrics Measure(int p, int s, int e, float w)
        {
            var pf = Main.Pf(p);
            float V(string k) => Convert.ToSingle(ParaValue(pf, k, false));
            float size = Convert.ToSingle(Main.EffFont(Math.Min(s, Main.Len - 1), 1)), single = size * 1.15f, ls = V("LineSpacing");
            int rule = (int)V("LineSpacingRule");
            float line = rule == 1 ? single * 1.5f : rule == 2 ? single * 2 : rule == 3 ? Math.Max(ls, single) : rule == 4 ? ls : rule == 5 ? single * ls / 12f : single;
            float avail = Math.Max(20f, w - V("LeftIndent") - V("RightIndent") - Math.Max(0f, V("FirstLineIndent")));
            var (n, cw) = Chars(Main, s, e);
            int perLine = Math.Max(1, (int)(avail / cw));
            return new Metrics { Before = V("SpaceBefore"), After = V("SpaceAfter"), Line = Math.Max(1f, line), Lines = Math.Max(1, (n + perLine - 1) / perLine), PerLine = perLine };
        }

        /// <summary>The characters of [s, e) (marks left out) and their width: about half the font size at s.</summary>
        internal static (int n, float w) Chars(Story st, int s, int e)
        {
            int n = 0;
            for (int i = s; i < e; i++) if (!st.Structural(i)) n++;
            return (n, Convert.ToSingle(st.EffFont(Math.Min(s, st.Len - 1), 1)) * 0.5f);
        }

        /// <summary>Physical page (1-based) of a main-story position.</summary>
        internal int PageOf(int pos) => Pages().FindLastIndex(x => x <= pos) + 1;

        /// <summary>The number printed on each page: sections restart at their StartingNumber when asked to.</summary>
        internal List<int> Shown()
        {
            var secs = SectionsOf(0, Main.Len);
            var res = new List<int>();
            int prev = -1;
            foreach (int pos in Pages())
            {
                int s = Math.Max(0, secs.FindIndex(x => x.S <= pos && pos < x.E));
                var pn = secs[s].D.PN;
                res.Add((res.Count == 0 || s != prev) && pn.RestartNumberingAtSection ? pn.StartingNumber : res.Count == 0 ? 1 : res[res.Count - 1] + 1);
                prev = s;
            }
            return res;
        }

        private static string Number(int n, int style)
        {
            // Only the two Roman styles are converted. Every other style prints Arabic digits
            // here, whereas Word also prints letters and other formats.
            if (style != 1 && style != 2 || n <= 0) return n.ToString(CultureInfo.InvariantCulture);
            var sb = new StringBuilder();
            int[] v = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            string[] r = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
            for (int i = 0; i < v.Length; i++) while (n >= v[i]) { sb.Append(r[i]); n -= v[i]; }
            return style == 2 ? sb.ToString().ToLowerInvariant() : sb.ToString();
        }

        // ---- tables of contents ----------------------------------------------------------------------

        /// <summary>Rewrites the entries: paragraphs outside any table of contents with an outline level
        /// in range, and TC fields of the table's id; written twice so the pages count the entries.</summary>
        internal void BuildToc(TocData t)
        {
            var st = Main;
            for (int pass = 0; pass < 2; pass++)
            {
                var entries = new List<(int pos, int level, string text)>();
                for (int i = 0; i < st.ParaCount; i++)
                {
                    int ps = st.ParaStart(i);
                    if (Tocs.Any(x => ps >= x.R.start && ps < x.R.end)) continue;
                    int lv = Convert.ToInt32(ParaValue(st.Pf(i), "OutlineLevel", false));
                    string text = st.Text(ps, st.ParaEnd(i)).TrimEnd('\r', '\a', '\f', '\v').Replace("\f", "").Trim();
                    if (t.Outline && lv >= t.Upper && lv <= t.Lower && text.Length > 0) entries.Add((ps, lv, text));
                }
                if (t.UseFields)
                    foreach (var f in st.Fields.Where(f => f.Type == 9))
                    {
                        var m = Regex.Match(f.CodeText, "TC\\s+\"((?:[^\"\\\\]|\\\\.)*)\"");
                        var id = Regex.Match(f.CodeText, "\\\\f\\s+(\\S+)");
                        var lv = Regex.Match(f.CodeText, "\\\\l\\s+(\\d+)");
                        int level = lv.Success ? int.Parse(lv.Groups[1].Value) : 1;
                        if (m.Success && (id.Success ? id.Groups[1].Value : "") == t.Id && level <= t.Lower)
                            entries.Add((f.At.start, level, Regex.Replace(m.Groups[1].Value, "\\\\(.)", "$1")));
                    }
                entries.Sort((a, b) => a.pos.CompareTo(b.pos));
                var shown = Shown();
                var secs = SectionsOf(0, st.Len);
                string Page(int pos) { int k = PageOf(pos) - 1; var sd = secs.First(x => x.S <= pos && (pos < x.E || x.E == st.Len)).D; return Number(shown[k], sd.PN.NumberStyle); }
                string all = entries.Count == 0 ? "No table of contents entries found.\r" : string.Concat(entries.Select(e => e.text + "\t" + Page(e.pos) + "\r"));
                int s0 = t.R.start;
                var attrs = all.Select(c => new Ch { F = FontFmt.Empty, K = st.InTable(t.R.end) ? K.Cell : K.Plain }).ToArray();
                int k2 = 0;
                for (int i = 0; i < all.Length; i++)
                    if (all[i] == '\r') attrs[i].P = new ParaFmt { Style = entries.Count == 0 ? -1 : -20 - (entries[k2++].level - 1) };
                st.Replace(s0, t.R.end, all, attrs);
                t.R.start = s0;
                t.R.end = s0 + all.Length;
                t.Entries = entries.Count;
            }
        }

        // ---- the plain rendering -----------------------------------------------------------------------

        /// <summary>Each page: its header, its text, its footer (PAGE fields print the page's number); pages
        /// are separated by a form feed, cells by tabs.</summary>
        internal string Render()
        {
            var pg = Pages();
            var shown = Shown();
            var secs = SectionsOf(0, Main.Len);
            var sb = new StringBuilder();
            int prev = -1;
            for (int k = 0; k < pg.Count; k++)
            {
                int s = pg[k], e = k + 1 < pg.Count ? pg[k + 1] : Main.Len;
                int si = Math.Max(0, secs.FindIndex(x => x.S <= s && s < x.E));
                var sd = secs[si].D;
                int kind = si != prev && sd.PS.DifferentFirstPageHeaderFooter != 0 ? 1 : sd.PS.OddAndEvenPagesHeaderFooter != 0 && shown[k] % 2 == 0 ? 2 : 0;
                string num = Number(shown[k], sd.PN.NumberStyle);
                if (k > 0) sb.Append('\f');
                sb.Append(HeaderText(secs, si, true, kind, num));
                sb.Append(Plain(Main, s, e, null));
                sb.Append(HeaderText(secs, si, false, kind, num));
                prev = si;
            }
            return sb.ToString();
        }

        private static string HeaderText(List<SectSpan> secs, int si, bool head, int kind, string num)
        {
            Story st = (head ? secs[si].D.H[kind] : secs[si].D.F[kind]).Shown;
            return Plain(st, 0, st.Len, num);
        }

        /// <summary>[s, e) as lines: cells end in a tab, rows and paragraphs in a line break; PAGE fields show num.</summary>
        private static string Plain(Story st, int s, int e, string num)
        {
            var sb = new StringBuilder();
            for (int i = s; i < e; i++)
            {
                if (num != null) foreach (var f in st.Fields.Where(f => f.Type == 33 && f.At.start == i)) sb.Append(num);
                char c = st.Tx[i];
                if (c == '\a') sb.Append(st.A[i].K == K.RowEnd ? Environment.NewLine : "\t");
                else if (c == '\r') { if (i + 1 >= st.Len || st.Tx[i + 1] != '\a') sb.Append(Environment.NewLine); }
                else if (c != '\f') sb.Append(c);
            }
            return sb.ToString();
        }

        // ---- the stand-in's file: styles, stories (text, formatting runs, marks, fields), sections,
        //      tables, bookmarks, tables of contents, comments. One line per item, values escaped. ----------------

        internal string Save()
        {
            var w = new StringBuilder(Magic + "\n");
            foreach (var s in StyleMap) w.Append("S\t" + s.Key + "\t" + Esc(s.Value.Name) + "\t" + FontKey(s.Value.F) + "\t" + PfKey(s.Value.P) + "\n");
            var ids = new Dictionary<TableData, int>();
            WriteStory(w, Main, ids);
            w.Append("L\n");
            WriteSect(w, LastSect, ids);
            foreach (var m in Marks) w.Append("B\t" + Esc(m.Key) + "\t" + m.Value.start + "\t" + m.Value.end + "\n");
            foreach (var t in Tocs) w.Append("C\t" + t.R.start + "\t" + t.R.end + "\t" + Bag(t) + "\n");
            foreach (var c in Notes) w.Append("N\t" + c.At.start + "\t" + c.At.end + "\t" + Esc(c.Note) + "\n");
            return w.ToString();
        }

        private void WriteStory(StringBuilder w, Story st, Dictionary<TableData, int> ids)
        {
            w.Append("T\t" + Esc(st.Tx) + "\n");
            for (int i = 0; i < st.Len;)
            {
                int j = i + 1;
                while (j < st.Len && st.A[j].K == st.A[i].K && (st.A[j].F == st.A[i].F || FontKey(st.A[j].F) == FontKey(st.A[i].F))) j++;
                w.Append("R\t" + (j - i) + "\t" + (int)st.A[i].K + "\t" + FontKey(st.A[i].F) + "\n");
                i = j;
            }
            for (int i = 0; i < st.Len; i++)
            {
                var c = st.A[i];
                if (c.P != null) w.Append("P\t" + i + "\t" + PfKey(c.P) + "\n");
                if (c.X is CellData cd) w.Append("XC\t" + i + "\t" + Bag(cd) + "\n");
                if (c.X is RowData rd)
                {
                    if (!ids.TryGetValue(rd.T, out int id)) { ids[rd.T] = id = ids.Count; w.Append("TD\t" + id + "\t" + Bag(rd.T) + "\n"); }
                    w.Append("XR\t" + i + "\t" + id + "\t" + Bag(rd) + "\n");
                }
                if (c.X is SectData sd) { w.Append("XS\t" + i + "\n"); WriteSect(w, sd, ids); }
            }
            foreach (var f in st.Fields) w.Append("F\t" + f.At.start + "\t" + f.Type + "\t" + Esc(f.CodeText) + "\n");
            w.Append("E\n");
        }

        private void WriteSect(StringBuilder w, SectData sd, Dictionary<TableData, int> ids)
        {
            w.Append("SD\t" + Bag(sd.PS) + "\t" + Bag(sd.PN) + "\n");
            foreach (var hf in sd.H.Concat(sd.F)) { w.Append("HF\t" + (hf.LinkToPrevious ? "1" : "0") + "\n"); WriteStory(w, hf.St, ids); }
        }

        /// <summary>Replaces this document's state with a saved one; live ranges are kept, clamped.</summary>
        internal void Load(string text)
        {
            var lines = text.Replace("\r\n", "\n").Split('\n');
            int at = 1;
            StyleMap = NewStyles();
            for (; lines[at].StartsWith("S\t", StringComparison.Ordinal); at++)
            {
                var f = lines[at].Split('\t');
                StyleMap[int.Parse(f[1])] = new StyleData { Name = Unesc(f[2]), F = ParseFont(f[3]), P = ParsePf(f[4]) };
            }
            var tds = new Dictionary<int, TableData>();
            ReadStory(lines, ref at, Main, tds);
            at++;   // "L"
            LastSect = ReadSect(lines, ref at, tds);
            Marks.Clear();
            Tocs.Clear();
            Notes.Clear();
            for (; at < lines.Length && lines[at].Length > 0; at++)
            {
                var f = lines[at].Split('\t');
                var r = new Range(Main, int.Parse(f[f[0] == "B" ? 2 : 1]), int.Parse(f[f[0] == "B" ? 3 : 2]));
                if (f[0] == "B") { r.Tag = Unesc(f[1]); Marks[Unesc(f[1])] = r; }
                else if (f[0] == "N") { r.Tag = "Comment"; Notes.Add(new Comment(r, Unesc(f[3]))); }
                else { var t = new TocData { R = r }; Unbag(t, f[3]); r.Tag = "TOC"; Tocs.Add(t); }
            }
            Touch();
        }

        private void ReadStory(string[] lines, ref int at, Story st, Dictionary<int, TableData> tds)
        {
            var fonts = new Dictionary<string, FontFmt>();
            st.Tx = Unesc(lines[at++].Substring(2));
            st.A = new List<Ch>();
            st.Fields.Clear();
            for (; lines[at] != "E"; at++)
            {
                var f = lines[at].Split('\t');
                int pos = f[0] == "R" || f[0] == "TD" ? 0 : int.Parse(f[1]);
                Ch c = pos < st.A.Count ? st.A[pos] : default;
                switch (f[0])
                {
                    case "R":
                        if (!fonts.TryGetValue(f[3], out var ff)) fonts[f[3]] = ff = ParseFont(f[3]);
                        for (int i = int.Parse(f[1]); i > 0; i--) st.A.Add(new Ch { F = ff, K = (K)int.Parse(f[2]) });
                        continue;
                    case "P": c.P = ParsePf(f[2]); break;
                    case "XC": var cd = new CellData(); Unbag(cd, f[2]); c.X = cd; break;
                    case "TD": var td = new TableData(); Unbag(td, f[2]); tds[int.Parse(f[1])] = td; continue;
                    case "XR": var rd = new RowData { T = tds[int.Parse(f[2])] }; Unbag(rd, f[3]); c.X = rd; break;
                    case "XS": at++; c.X = ReadSect(lines, ref at, tds); at--; break;
                    case "F": st.A[pos] = c; st.Fields.Add(new Field(st, pos, int.Parse(f[2]), Unesc(f[3]))); continue;
                }
                st.A[pos] = c;
            }
            at++;
            st.Changed();
            st.ClampLive();
        }

        private SectData ReadSect(string[] lines, ref int at, Dictionary<int, TableData> tds)
        {
            var sd = new SectData(this);
            var f = lines[at++].Split('\t');
            Unbag(sd.PS, f[1]);
            Unbag(sd.PN, f[2]);
            foreach (var hf in sd.H.Concat(sd.F))
            {
                hf.LinkToPrevious = lines[at++] == "HF\t1";
                ReadStory(lines, ref at, hf.St, tds);
            }
            return sd;
        }

        private static string FontKey(FontFmt f) => string.Join(",", f.V.Select(Enc));
        private static FontFmt ParseFont(string s) => FontFmt.Make(s.Split(',').Select(Dec).ToArray());

        private static string PfKey(ParaFmt p)
            => string.Join(",", new[] { "Style=" + Enc(p.Style), "BS=" + Enc(p.B.S), "BW=" + Enc(p.B.W), "TB=" + Enc(p.Tabs.SelectMany(t => t).ToArray()) }
                .Concat(p.V.Select(v => v.Key + "=" + Enc(v.Value))));

        private static ParaFmt ParsePf(string s)
        {
            var p = new ParaFmt();
            foreach (var kv in s.Split(',').Select(x => x.Split('=')))
            {
                object v = Dec(kv[1]);
                if (kv[0] == "Style") p.Style = (int)v;
                else if (kv[0] == "BS") p.B.S = (int[])v;
                else if (kv[0] == "BW") p.B.W = (int[])v;
                else if (kv[0] == "TB") { var a = (float[])v; for (int i = 0; i + 2 < a.Length; i += 3) p.Tabs.Add(new[] { a[i], a[i + 1], a[i + 2] }); }
                else p.V[kv[0]] = v;
            }
            return p;
        }

        private const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>An object's plain fields (numbers, flags, text, arrays, borders) as "name=value;…".</summary>
        private static string Bag(object o)
        {
            var parts = new List<string>();
            foreach (var f in o.GetType().GetFields(Inst))
            {
                object v = f.GetValue(o);
                if (v is BorderSet b) { parts.Add(f.Name + ".S=" + Enc(b.S)); parts.Add(f.Name + ".W=" + Enc(b.W)); }
                else if (v == null || v is int || v is float || v is bool || v is string || v is int[] || v is float[]) parts.Add(f.Name + "=" + Enc(v));
            }
            return string.Join(";", parts);
        }

        private static void Unbag(object o, string s)
        {
            foreach (var kv in s.Split(';').Where(x => x.Length > 0).Select(x => x.Split('=')))
            {
                var name = kv[0].Split('.');
                var f = o.GetType().GetField(name[0], Inst);
                if (f == null) continue;
                if (name.Length == 1) f.SetValue(o, Dec(kv[1]));
                else if (f.GetValue(o) is BorderSet b) { if (name[1] == "S") b.S = (int[])Dec(kv[1]); else b.W = (int[])Dec(kv[1]); }
            }
        }

        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        private static string Enc(object v)
        {
            switch (v)
            {
                case null: return "~";
                case string s: return "s" + Esc(s);
                case float f: return "f" + f.ToString("R", Inv);
                case int i: return "i" + i.ToString(Inv);
                case bool b: return b ? "T" : "F";
                case int[] a: return "I" + string.Join(" ", a.Select(x => x.ToString(Inv)));
                case float[] a: return "A" + string.Join(" ", a.Select(x => x.ToString("R", Inv)));
                default: throw new ArgumentException("Cannot store " + v.GetType());
            }
        }

        private static object Dec(string t)
        {
            string r = t.Substring(1);
            switch (t[0])
            {
                case 's': return Unesc(r);
                case 'f': return float.Parse(r, Inv);
                case 'i': return int.Parse(r, Inv);
                case 'T': return true;
                case 'F': return false;
                case 'I': return r.Length == 0 ? new int[0] : r.Split(' ').Select(x => int.Parse(x, Inv)).ToArray();
                case 'A': return r.Length == 0 ? new float[0] : r.Split(' ').Select(x => float.Parse(x, Inv)).ToArray();
                default: return null;
            }
        }

        /// <summary>Control characters and the separators \ , ; = | become \xxxx.</summary>
        private static string Esc(string s)
        {
            var b = new StringBuilder();
            foreach (char c in s)
                if (c < ' ' || "\\,;=|".IndexOf(c) >= 0) b.Append('\\').Append(((int)c).ToString("x4"));
                else b.Append(c);
            return b.ToString();
        }

        private static string Unesc(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
                if (s[i] == '\\' && i + 4 < s.Length) { b.Append((char)Convert.ToInt32(s.Substring(i + 1, 4), 16)); i += 4; }
                else b.Append(s[i]);
            return b.ToString();
        }
    }
}
