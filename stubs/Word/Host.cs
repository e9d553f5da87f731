// Stand-in for the Microsoft Word host window (the program's start): it creates the Word
// object-model stand-in and a document, loads the CALSATRO add-in from CalsaTro.Addin.dll as Word
// loads a COM add-in (OnConnection, GetCustomUI, the ribbon's onLoad), draws the ribbon and the
// context menus from the add-in's XML, shows the active document's main story and, on closing,
// calls OnBeginShutdown and OnDisconnection. It plays Word's part and no more.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;

namespace WordStandIn
{
    /// <summary>The control handed to every ribbon callback (Office's IRibbonControl).</summary>
    public class RibbonControl
    {
        public string Id { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>The ribbon handed to customUI's onLoad (Office's IRibbonUI).</summary>
    public class RibbonUI
    {
        private readonly HostWindow host;

        internal RibbonUI(HostWindow host) { this.host = host; }

        public void InvalidateControl(string id) { host.OnUi(() => host.Reread(id)); }

        public void ActivateTab(string id) { host.OnUi(() => host.SelectTab(id)); }

        public void ActivateTabMso(string idMso) { host.OnUi(() => host.SelectTab(idMso)); }
    }

    /// <summary>The Word window: ribbon on top, the document in the middle, the status bar below.</summary>
    public class HostWindow : Form
    {
        private readonly dynamic app;
        private readonly object addin;
        private readonly XElement customUI;
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Top, Height = 160 };
        private readonly RichTextBox view = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.White, HideSelection = false, DetectUrls = false };
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        // Per control id: what InvalidateControl re-reads (a dropDown's index, a button's image).
        private readonly Dictionary<string, Action> rereads = new Dictionary<string, Action>();
        private Array custom = new object[0];
        private object shown;          // the document the view shows
        private bool drawing;          // the view is being filled: its selection is not the user's
        private string lastBar;
        private string text = "";      // what the view shows

        [STAThread]
        static void Main(string[] args)
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new HostWindow(args));
        }

        public HostWindow(string[] args)
        {
            Text = "Word";
            Size = new Size(1500, 950);
            var bar = new StatusStrip { MinimumSize = new Size(0, 22) };
            bar.Items.Add(status);
            Controls.Add(view);
            Controls.Add(tabs);
            Controls.Add(bar);
            System.Windows.Forms.Application.ThreadException += (s, e) => Status("Lỗi: " + e.Exception.Message);

            // Word starts with one document: the text file's lines as paragraphs, or an empty one.
            var word = new Application();
            app = word;
            HandleCreated += (s, e) => word.Hwnd = Handle.ToInt32();
            dynamic doc = app.Documents.Add();
            if (args.Length > 0)
            {
                doc.Content.Text = string.Join("\r", File.ReadAllLines(args[0]));
            }
            app.Visible = true;

            // Load the COM add-in from the install folder, as Word does through its ProgId.
            string dir = Path.GetDirectoryName(typeof(HostWindow).Assembly.Location);
            addin = Assembly.LoadFrom(Path.Combine(dir, "CalsaTro.Addin.dll")).CreateInstance("CalsaTro.Addin.Connect");
            COMAddIn entry = word.COMAddIns.Add("CalsaTro.Connect", "CALSATRO");
            ((IDTExtensibility2)addin).OnConnection(app, ext_ConnectMode.ext_cm_AfterStartup, entry, ref custom);
            string xml = ((IRibbonExtensibility)addin).GetCustomUI("Microsoft.Word.Document");
            if (xml != null)
            {
                customUI = XElement.Parse(xml);
                DrawRibbon();
                Call(A(customUI, "onLoad"), new RibbonUI(this));
            }

            view.SelectionChanged += (s, e) => TakeSelection();
            view.MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) ShowContextMenu(e.Location); };
            var timer = new System.Windows.Forms.Timer { Interval = 500 };
            timer.Tick += (s, e) => Poll();
            timer.Start();
            FormClosed += (s, e) =>
            {
                timer.Stop();
                ((IDTExtensibility2)addin).OnBeginShutdown(ref custom);
                ((IDTExtensibility2)addin).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            };
            // Drawn once shown: the RichTextBox resets its whole text to its own font when it is created.
            Shown += (s, e) => Redraw();
        }

        // The ribbon XML, read by local names so that either customUI namespace works ------------------

        private static string A(XElement e, string name) { return (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == name); }

        private static IEnumerable<XElement> Kids(XElement e, string name) { return e.Elements().Where(x => x.Name.LocalName == name); }

        private static bool Shows(XElement e) { return A(e, "visible") != "false"; }

        private static string LabelOf(XElement e) { return A(e, "label") ?? A(e, "id") ?? A(e, "idMso") ?? ""; }

        private static RibbonControl Ctl(XElement e) { return new RibbonControl { Id = A(e, "id") ?? A(e, "idMso") ?? "", Tag = A(e, "tag") ?? "" }; }

        private void DrawRibbon()
        {
            // Word's own tabs (idMso) come first; custom tabs follow them.
            var all = Kids(customUI, "ribbon").SelectMany(r => Kids(r, "tabs")).SelectMany(t => Kids(t, "tab")).Where(Shows);
            foreach (XElement tab in all.OrderBy(t => A(t, "idMso") == null ? 1 : 0))
            {
                string idMso = A(tab, "idMso");
                var page = new TabPage(A(tab, "label") ?? (idMso == "TabHome" ? "Trang chủ" : LabelOf(tab))) { Name = A(tab, "id") ?? idMso };
                var row = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = false };
                foreach (XElement g in Kids(tab, "group").Where(Shows))
                {
                    var box = new GroupBox { Text = A(g, "label") ?? "" };
                    var cells = new List<Control>();
                    foreach (XElement c in g.Elements())
                    {
                        AddControl(cells, c);
                    }
                    // Three controls a column, as Word stacks its small ribbon controls.
                    var cols = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Location = new Point(4, 18) };
                    for (int i = 0; i < cells.Count; i += 3)
                    {
                        var col = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, Margin = new Padding(0) };
                        col.Controls.AddRange(cells.Skip(i).Take(3).ToArray());
                        cols.Controls.Add(col);
                    }
                    box.Controls.Add(cols);
                    box.Size = new Size(cols.PreferredSize.Width + 10, 114);
                    row.Controls.Add(box);
                }
                page.Controls.Add(row);
                tabs.TabPages.Add(page);
            }
        }

        private void AddControl(List<Control> cells, XElement e)
        {
            if (!Shows(e)) { return; }
            RibbonControl ctl = Ctl(e);
            switch (e.Name.LocalName)
            {
                case "button":
                case "toggleButton":
                case "checkBox":
                    {
                        bool toggle = e.Name.LocalName != "button";
                        ButtonBase b = toggle ? new CheckBox { Appearance = Appearance.Button } : (ButtonBase)new Button();
                        b.Text = LabelOf(e);
                        b.AutoSize = true;
                        b.Click += (s, a) => { if (toggle) { Act(A(e, "onAction"), ctl, ((CheckBox)b).Checked); } else { Act(A(e, "onAction"), ctl); } };
                        ShowImage(b, e, ctl);
                        cells.Add(b);
                        break;
                    }
                case "dropDown":
                    {
                        List<XElement> items = Kids(e, "item").ToList();
                        var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 170 };
                        combo.Items.AddRange(items.Select(i => (object)LabelOf(i)).ToArray());
                        bool reading = false;
                        Action read = () =>
                        {
                            // The index comes from getSelectedItemIndex; an index out of range is ignored.
                            if (Call(A(e, "getSelectedItemIndex"), ctl) is int i && i >= 0 && i < items.Count)
                            {
                                reading = true;
                                combo.SelectedIndex = i;
                                reading = false;
                            }
                        };
                        combo.SelectedIndexChanged += (s, a) => { if (!reading && combo.SelectedIndex >= 0) { Act(A(e, "onAction"), ctl, A(items[combo.SelectedIndex], "id"), combo.SelectedIndex); } };
                        read();
                        rereads[ctl.Id] = read;
                        var pair = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = new Padding(0) };
                        pair.Controls.Add(new System.Windows.Forms.Label { Text = A(e, "label") ?? "", AutoSize = true, Padding = new Padding(0, 6, 0, 0) });
                        pair.Controls.Add(combo);
                        cells.Add(pair);
                        break;
                    }
                case "menu":
                case "splitButton":
                case "dynamicMenu":
                    {
                        // A split button's caption is its button's label.
                        XElement first = Kids(e, "button").Concat(Kids(e, "toggleButton")).FirstOrDefault();
                        var b = new Button { Text = (A(e, "label") ?? (first != null ? LabelOf(first) : LabelOf(e))) + " ▾", AutoSize = true };
                        b.Click += (s, a) =>
                        {
                            var strip = new ContextMenuStrip();
                            Fill(strip.Items, e);
                            strip.Show(b, new Point(0, b.Height));
                        };
                        ShowImage(b, e, ctl);
                        cells.Add(b);
                        break;
                    }
                case "box":
                case "buttonGroup":
                    foreach (XElement c in e.Elements())
                    {
                        AddControl(cells, c);
                    }
                    break;
                case "labelControl":
                    cells.Add(new System.Windows.Forms.Label { Text = LabelOf(e), AutoSize = true });
                    break;
            }
        }

        /// <summary>getImage: an Image is shown small; any other result (or none) shows no picture.</summary>
        private void ShowImage(ButtonBase b, XElement e, RibbonControl ctl)
        {
            if (A(e, "getImage") == null) { return; }
            Action read = () =>
            {
                if (Call(A(e, "getImage"), ctl) is Image img)
                {
                    b.Image = new Bitmap(img, 16, 16);
                    b.TextImageRelation = TextImageRelation.ImageBeforeText;
                }
            };
            read();
            rereads[ctl.Id] = read;
        }

        /// <summary>The items of a menu: a dynamicMenu's come from getContent each time it opens; a
        /// splitButton shows its button, then its menu's items.</summary>
        private void Fill(ToolStripItemCollection items, XElement menu)
        {
            items.Clear();
            IEnumerable<XElement> kids = menu.Elements();
            if (menu.Name.LocalName == "dynamicMenu")
            {
                string content = Call(A(menu, "getContent"), Ctl(menu)) as string;
                kids = content == null ? Enumerable.Empty<XElement>() : XElement.Parse(content).Elements();
            }
            else if (menu.Name.LocalName == "splitButton")
            {
                kids = kids.SelectMany(k => k.Name.LocalName == "menu" ? k.Elements() : new[] { k });
            }
            foreach (XElement e in kids.Where(Shows))
            {
                string kind = e.Name.LocalName;
                if (kind == "menuSeparator")
                {
                    // A separator with a title shows the title as a heading.
                    items.Add(A(e, "title") == null ? (ToolStripItem)new ToolStripSeparator() : new ToolStripLabel(A(e, "title")) { Font = new System.Drawing.Font(Font, FontStyle.Bold) });
                    continue;
                }
                RibbonControl ctl = Ctl(e);
                var item = new ToolStripMenuItem(LabelOf(e));
                if (kind == "menu" || kind == "dynamicMenu" || kind == "splitButton")
                {
                    // Filled when it opens; the placeholder gives it the submenu arrow.
                    item.DropDownItems.Add("...");
                    item.DropDownOpening += (s, a) => Fill(item.DropDownItems, e);
                }
                else if (kind == "toggleButton" || kind == "checkBox")
                {
                    item.CheckOnClick = true;
                    item.Click += (s, a) => Act(A(e, "onAction"), ctl, item.Checked);
                }
                else
                {
                    item.Click += (s, a) => Act(A(e, "onAction"), ctl);
                }
                if (A(e, "getImage") != null && Call(A(e, "getImage"), ctl) is Image img)
                {
                    item.Image = new Bitmap(img, 16, 16);
                }
                items.Add(item);
            }
        }

        /// <summary>Right-click: the add-in's items for Word's text menu, or its table menu when the
        /// selection is in a table.</summary>
        private void ShowContextMenu(Point at)
        {
            if (customUI == null || shown == null) { return; }
            string idMso = (bool)app.Selection.Information(12) ? "ContextMenuTextTable" : "ContextMenuText";
            XElement menu = customUI.Descendants().FirstOrDefault(e => e.Name.LocalName == "contextMenu" && A(e, "idMso") == idMso);
            if (menu == null) { return; }
            var strip = new ContextMenuStrip();
            Fill(strip.Items, menu);
            strip.Show(view, at);
        }

        internal void SelectTab(string id)
        {
            TabPage page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Name == id);
            if (page != null) { tabs.SelectedTab = page; }
        }

        internal void Reread(string id)
        {
            Action read;
            if (rereads.TryGetValue(id, out read)) { read(); }
        }

        internal void OnUi(Action work)
        {
            if (InvokeRequired) { Invoke(work); } else { work(); }
        }

        // Callbacks ------------------------------------------------------------------------------------

        /// <summary>A callback named in the XML: a public instance method of the add-in's object.
        /// Its failure goes to the status bar.</summary>
        private object Call(string name, params object[] args)
        {
            if (name == null) { return null; }
            MethodInfo m = addin.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
            if (m == null)
            {
                Status("Không tìm thấy hàm " + name + " của add-in.");
                return null;
            }
            try
            {
                return m.Invoke(addin, args);
            }
            catch (TargetInvocationException ex)
            {
                Status("Lỗi trong " + name + ": " + ex.InnerException.Message);
                return null;
            }
        }

        /// <summary>A user's action: the callback runs once the menu or click is over, then the
        /// document is redrawn.</summary>
        private void Act(string name, params object[] args)
        {
            BeginInvoke((Action)(() =>
            {
                Status("");
                Call(name, args);
                Redraw();
            }));
        }

        private void Status(string text) { status.Text = text; }

        private void Poll()
        {
            string bar = Convert.ToString(app.StatusBar);
            if (bar != lastBar) { Status(bar); }
            lastBar = bar;
            if (!ReferenceEquals(Active(), shown)) { Redraw(); }
        }

        private object Active() { return (int)app.Documents.Count > 0 ? (object)app.ActiveDocument : null; }

        // The document view ------------------------------------------------------------------------------

        /// <summary>One character in the view for one character of the story: paragraph marks as line
        /// breaks, other control characters as visible marks.</summary>
        private static char ViewChar(char c)
        {
            switch (c)
            {
                case '\r': return '\n';
                case '\f': return '↡';
                case '\a': return '¤';
                case '\v': return '↵';
                case '\t': return '\t';
                default: return c < ' ' ? '·' : c;
            }
        }

        private void Redraw()
        {
            dynamic doc = Active();
            shown = doc;
            drawing = true;
            try
            {
                if (doc == null)
                {
                    view.Text = "";
                    Text = "Word";
                    return;
                }
                Text = doc.Name + " - Word";
                text = new string(((string)doc.Content.Text).Select(ViewChar).ToArray());
                // Paragraph marks keep the view's own font: Normal's, as in Word. (Mono's RichTextBox lays
                // lines out wrongly when a line break's font differs much from its line's.)
                dynamic normal = doc.Styles.Item(-1).Font;
                view.Font = new System.Drawing.Font((string)normal.Name, (float)normal.Size);
                view.Text = text;
                // Alignment is set after the fonts, once for each stretch of paragraphs aligned alike: setting
                // it makes Mono's RichTextBox lay out the whole view again.
                int from = 0;
                HorizontalAlignment last = HorizontalAlignment.Left;
                for (dynamic p = doc.Paragraphs.First; p != null; p = p.Next())
                {
                    int a = p.Range.Start, b = p.Range.End;
                    int align = (int)p.Alignment;
                    HorizontalAlignment now = align == 1 ? HorizontalAlignment.Center : align == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    Runs(doc, a, b);
                    if (now != last) { Align(from, a, last); from = a; last = now; }
                }
                Align(from, text.Length, last);
                int start = app.Selection.Start, end = app.Selection.End;
                view.Select(start, end - start);
                view.ScrollToCaret();
            }
            catch (Exception ex)
            {
                Status("Lỗi vẽ văn bản: " + ex.Message);
            }
            finally
            {
                drawing = false;
            }
        }

        /// <summary>Font of [a, b): a mixed range (Word's "" name, 9999999 size or bold) is halved
        /// until each part is uniform.</summary>
        private void Runs(dynamic doc, int a, int b)
        {
            dynamic f = doc.Range(a, b).Font;
            string name = f.Name;
            float size = (float)f.Size;
            int bold = Convert.ToInt32(f.Bold), italic = Convert.ToInt32(f.Italic);
            if (b - a > 1 && (name == "" || size > 1000 || Math.Abs(bold) > 1 || Math.Abs(italic) > 1))
            {
                int m = (a + b) / 2;
                Runs(doc, a, m);
                Runs(doc, m, b);
                return;
            }
            // Set line by line, marks left out: Mono's RichTextBox fails on a selection that runs over a line break.
            var font = new System.Drawing.Font(name, size, (bold != 0 ? FontStyle.Bold : 0) | (italic != 0 ? FontStyle.Italic : 0));
            for (int i = a, j; i < b; i = j + 1)
            {
                j = text.IndexOf('\n', i, b - i);
                j = j < 0 ? b : j;
                if (j == i) { continue; }
                view.Select(i, j - i);
                view.SelectionFont = font;
            }
        }

        /// <summary>Alignment of the paragraphs in [a, b); a left stretch that shares no line with the one
        /// before keeps the view's own.</summary>
        private void Align(int a, int b, HorizontalAlignment align)
        {
            if (b == a || align == HorizontalAlignment.Left && (a == 0 || text[a - 1] == '\n')) { return; }
            view.Select(a, text[b - 1] == '\n' ? b - a - 1 : b - a);
            view.SelectionAlignment = align;
        }

        /// <summary>A selection made in the view is the document's selection.</summary>
        private void TakeSelection()
        {
            if (drawing || shown == null) { return; }
            int start = view.SelectionStart;
            ((dynamic)shown).Range(start, start + view.SelectionLength).Select();
        }
    }
}
