// Stand-in for Microsoft Word's object model, for running and testing the CALSATRO add-in without
// Word: Application, Documents, Document, Window, UndoRecord and the COM add-in list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace WordStandIn
{
    public class Application
    {
        internal readonly List<Document> Docs = new List<Document>();
        internal Document Active;
        internal int Hwnd;          // the host's window handle, shown as Window.Hwnd
        internal int Made;

        public Application()
        {
            Documents = new Documents(this);
            UndoRecord = new UndoRecord(this);
            COMAddIns = new COMAddIns();
        }

        /// <summary>
        /// This is a fixed value here, while Word reports the version of the running installation.
        /// </summary>
        public string Version => "16.0";
        public string Name => "Microsoft Word";
        public bool Visible { get; set; }
        public Documents Documents { get; }
        public Document ActiveDocument => Active ?? throw new COMException("This command is not available because no document is open.");
        public Selection Selection => ActiveDocument.Selection;
        public Window ActiveWindow => ActiveDocument.ActiveWindow;
        public UndoRecord UndoRecord { get; }
        public COMAddIns COMAddIns { get; }
        public string StatusBar { get; set; } = "";
        public bool ScreenUpdating { get; set; } = true;

        /// <summary>Lines of single spacing (12 pt each) to points.</summary>
        public float LinesToPoints(float Lines) => Lines * 12f;

        public void Quit(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            foreach (var d in Docs.ToList()) d.Close(SaveChanges);
        }
    }

    public class Documents
    {
        private readonly Application app;

        internal Documents(Application app) { this.app = app; }

        public int Count => app.Docs.Count;

        /// <summary>
        /// Only a number is accepted, while Word's Documents.Item also takes a document name.
        /// </summary>
        public Document Item(int Index)
        {
            if (Index < 1 || Index > app.Docs.Count) throw new COMException("The requested member of the collection does not exist.");
            return app.Docs[Index - 1];
        }

        [IndexerName("Items")] public Document this[int Index] => Item(Index);

        /// <summary>A new document, made active with the selection at its start. A template saved by the
        /// stand-in is read back; any other file (a real .docx) gives an empty document.</summary>
        public Document Add(object Template = null, object NewTemplate = null, object DocumentType = null, object Visible = null)
        {
            var d = new Document(app, "Document" + ++app.Made);
            if (Template is string path && File.Exists(path))
            {
                string text = File.ReadAllText(path, Encoding.UTF8);
                if (text.StartsWith(Document.Magic, StringComparison.Ordinal)) d.Load(text);
            }
            d.Saved = true;
            app.Docs.Add(d);
            app.Active = d;
            return d;
        }
    }

    public partial class Document
    {
        internal readonly Application App;
        internal readonly Story Main;
        internal SectData LastSect;
        internal Dictionary<string, Range> Marks = new Dictionary<string, Range>();
        internal List<TocData> Tocs = new List<TocData>();
        internal List<Comment> Notes = new List<Comment>();
        internal Dictionary<int, StyleData> StyleMap;
        internal readonly Selection Selection;
        internal int Version;
        private readonly Stack<string> undo = new Stack<string>();
        private readonly Window window;

        internal Document(Application app, string name)
        {
            App = app;
            Name = FullName = name;
            Path = "";
            StyleMap = NewStyles();
            Main = new Story(this);
            LastSect = new SectData(this);
            Selection = new Selection(this);
            window = new Window(this);
        }

        private static Dictionary<int, StyleData> NewStyles()
        {
            var m = new Dictionary<int, StyleData> { { -1, new StyleData { Name = "Normal", F = FontFmt.Default } } };
            for (int i = 0; i < 9; i++) m[-20 - i] = new StyleData { Name = "TOC " + (i + 1) };
            return m;
        }

        internal void Touch() { Version++; Saved = false; }

        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string Path { get; private set; }
        public bool Saved { get; set; }
        public bool TrackRevisions { get; set; }
        public Application Application => App;
        public Window ActiveWindow => window;

        public Range Range(object Start = null, object End = null) => new Range(Main, Convert.ToInt32(Start ?? 0), End == null ? Main.Len : Convert.ToInt32(End));
        public Range Content => new Range(Main, 0, Main.Len);
        public Paragraphs Paragraphs => new Paragraphs(Main, () => Enumerable.Range(0, Main.ParaCount).ToArray());
        public RangeList Characters => Content.Characters;
        public Sections Sections => new Sections(this, () => SectionsOf(0, Main.Len));
        public Tables Tables => new Tables(Main, () => Main.Tables());
        public TablesOfContents TablesOfContents => new TablesOfContents(this);
        public Fields Fields => new Fields(Main, () => (0, Main.Len));
        public Bookmarks Bookmarks => new Bookmarks(this);
        public Styles Styles => new Styles(this);
        /// <summary>
        /// This is always an empty collection with a count of zero here, unlike Word, which lists
        /// the document's shapes.
        /// </summary>
        public CountOnly Shapes => new CountOnly(0);
        public Comments Comments => new Comments(this);
        public void DeleteAllComments() { Notes.Clear(); Touch(); }
        public void ConvertNumbersToText() => ListFormat.ToText(Main, Enumerable.Range(0, Main.ParaCount));

        /// <summary>2: the page count of the stand-in's page estimate.</summary>
        public int ComputeStatistics(int Statistic, object IncludeFootnotesAndEndnotes = null)
        {
            // Any other statistic throws here, while Word also counts words, lines, characters and
            // paragraphs.
            if (Statistic != 2) throw new COMException("ComputeStatistics(" + Statistic + ") is not supported by the stand-in.");
            return Pages().Count;
        }

        /// <summary>GoTo(1 page, 1 absolute, n): a collapsed range at page n's first character (the last page past the end).</summary>
        public Range GoTo(object What = null, object Which = null, object Count = null, object Name = null)
        {
            // Only pages are supported here, and Which is ignored, so the target is always
            // absolute. Word also goes to sections, bookmarks, lines and relative positions.
            if (Convert.ToInt32(What ?? 1) != 1) throw new COMException("GoTo(" + What + ") is not supported by the stand-in.");
            var pages = Pages();
            int n = Math.Max(1, Math.Min(Convert.ToInt32(Count ?? 1), pages.Count));
            return new Range(Main, pages[n - 1], pages[n - 1]);
        }

        /// <summary>Restores the state from before the last outermost UndoRecord batch.</summary>
        public bool Undo(object Times = null)
        {
            // Only snapshots taken by an outermost StartCustomRecord can be undone. Edits made
            // outside a custom record are not recorded, unlike Word's undo list.
            int n = Convert.ToInt32(Times ?? 1);
            bool any = false;
            for (int i = 0; i < n && undo.Count > 0; i++) { Load(undo.Pop()); any = true; }
            return any;
        }

        internal void PushUndo() => undo.Push(Save());

        public void SaveAs2(object FileName = null, object FileFormat = null)
        {
            string path = System.IO.Path.GetFullPath(Convert.ToString(FileName ?? Name));
            File.WriteAllText(path, Save(), new UTF8Encoding(false));
            FullName = path;
            Name = System.IO.Path.GetFileName(path);
            Path = System.IO.Path.GetDirectoryName(path);
            Saved = true;
        }

        /// <summary>Writes a plain-text rendering, page by page with headers and footers.</summary>
        public void ExportAsFixedFormat(string OutputFileName, int ExportFormat, object OpenAfterExport = null)
            => File.WriteAllText(OutputFileName, Render(), new UTF8Encoding(false));

        /// <summary>
        /// The arguments are ignored and nothing is saved or prompted for, unlike Word, which
        /// honours SaveChanges. Quit therefore also discards changes.
        /// </summary>
        public void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null)
        {
            App.Docs.Remove(this);
            if (App.Active == this) App.Active = App.Docs.LastOrDefault();
        }
    }

    public class Window
    {
        private readonly Document doc;

        internal Window(Document doc) { this.doc = doc; }

        public int Hwnd => doc.App.Hwnd;
        public View View { get; } = new View();
        public Document Document => doc;
        public Application Application => doc.App;
    }

    public class View
    {
        public int Type { get; set; } = 3;
    }

    /// <summary>Custom undo records: the outermost StartCustomRecord snapshots the active document.</summary>
    public class UndoRecord
    {
        private readonly Application app;
        private int depth;

        internal UndoRecord(Application app) { this.app = app; }

        public bool IsRecordingCustomRecord => depth > 0;

        public void StartCustomRecord(string Name = "")
        {
            if (depth++ == 0) app.Active?.PushUndo();
        }

        public void EndCustomRecord() { if (depth > 0) depth--; }
    }

    public class COMAddIns
    {
        private readonly List<COMAddIn> list = new List<COMAddIn>();

        public int Count => list.Count;

        public COMAddIn Item(object Index)
        {
            var a = Index is string id ? list.FirstOrDefault(x => string.Equals(x.ProgId, id, StringComparison.OrdinalIgnoreCase))
                : Convert.ToInt32(Index) >= 1 && Convert.ToInt32(Index) <= list.Count ? list[Convert.ToInt32(Index) - 1] : null;
            return a ?? throw new COMException("The requested member of the collection does not exist.");
        }

        [IndexerName("Items")] public COMAddIn this[object Index] => Item(Index);

        /// <summary>
        /// This does nothing here, while Word refreshes the list from the add-ins registered on the
        /// machine.
        /// </summary>
        public void Update() { }

        /// <summary>For the host: registers an add-in it loads.</summary>
        internal COMAddIn Add(string progId, string description)
        {
            var a = new COMAddIn { ProgId = progId, Description = description, Connect = true };
            list.Add(a);
            return a;
        }
    }

    public class COMAddIn
    {
        public string ProgId { get; internal set; }
        public string Description { get; internal set; }
        public bool Connect { get; set; }
        public object Object { get; set; }
    }
}
