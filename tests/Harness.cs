using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Addin;
using Extensibility;
using Microsoft.Win32;

namespace CalsaTro.Tests
{
    /// <summary>A ribbon control as Word hands it to a callback.</summary>
    public sealed class Ctl
    {
        public Ctl(string id, string tag = "") { Id = id; Tag = tag; }
        public string Id { get; }
        public string Tag { get; }
    }

    /// <summary>The COM add-in entry Word passes to OnConnection.</summary>
    public sealed class AddInEntry
    {
        public object Object { get; set; }
    }

    /// <summary>
    /// Word as the add-in meets it: the Word stand-in with a document, the add-in connected to it,
    /// and the dialogs it opens answered through Application.OpenForms. A dialog with no answer
    /// queued is read and closed, so a test never hangs on it.
    /// </summary>
    public sealed class Word : IDisposable
    {
        public readonly dynamic App = new WordStandIn.Application();
        public readonly Connect Addin = new Connect();
        /// <summary>Every dialog seen, as "FormType: texts of its labels".</summary>
        public readonly List<string> Shown = new List<string>();
        private readonly Queue<KeyValuePair<string, Action<Form>>> answers = new Queue<KeyValuePair<string, Action<Form>>>();
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly List<Exception> failures = new List<Exception>();
        private readonly Timer timer = new Timer { Interval = 50 };

        public static readonly string Home = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        static Word()
        {
            // Every run keeps auto-update on this machine: nothing answers on port 9.
            using (var k = Registry.CurrentUser.CreateSubKey(@"Software\CalsaTro")) k.SetValue("UpdateUrl", "http://127.0.0.1:9/");
        }

        /// <summary>Word with a document of these paragraphs (none: no document open), and fresh settings.</summary>
        public Word(params string[] paragraphs)
        {
            string data = Path.Combine(Home, "CalsaTro");
            if (Directory.Exists(data)) Directory.Delete(data, true);
            if (paragraphs != null)
            {
                App.Documents.Add();
                if (paragraphs.Length > 0) App.ActiveDocument.Content.Text = string.Join("\r", paragraphs);
            }
            Array custom = null;
            Addin.OnConnection(App, ext_ConnectMode.ext_cm_AfterStartup, new AddInEntry(), ref custom);
            Addin.OnRibbonLoad(new object());
            timer.Tick += (s, e) => Poll();
            timer.Start();
        }

        public dynamic Doc => App.ActiveDocument;
        public string Text => (string)Doc.Content.Text;
        /// <summary>The paragraph texts of the active document, marks left out.</summary>
        public string[] Paras => Text.TrimEnd('\r').Split('\r');
        public string LastShown => Shown.LastOrDefault() ?? "";

        /// <summary>Presses a ribbon button.</summary>
        public void Click(string id) => Addin.OnAction(new Ctl(id));

        /// <summary>Queues the answer to the next dialog of this type.</summary>
        public Word Answer(string formType, Action<Form> act) { answers.Enqueue(new KeyValuePair<string, Action<Form>>(formType, act)); return this; }

        /// <summary>Queues a press of the button with this text in the next dialog of this type.</summary>
        public Word Press(string formType, string button) => Answer(formType, f => PressIn(f, button));

        public void Select(int start, int end) => Doc.Range(start, end).Select();

        /// <summary>Selects the first occurrence of the text in the main story.</summary>
        public void Select(string text) { int i = Text.IndexOf(text, StringComparison.Ordinal); Assert(i >= 0, "not found: " + text); Select(i, i + text.Length); }

        public static void PressIn(Control root, string text)
        {
            var b = All(root).OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == text);
            Assert(b != null, "no button '" + text + "' in " + root.GetType().Name + ": " + string.Join(", ", All(root).OfType<Button>().Select(x => x.Text)));
            b.PerformClick();
        }

        public static IEnumerable<Control> All(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (var d in All(c)) yield return d;
            }
        }

        public static string Texts(Control root) => string.Join(" | ", All(root).Where(c => c is Label || c is TextBoxBase).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t)));

        private void Poll()
        {
            // Only the newest dialog is answered, and outside this tick: an answer that opens
            // another dialog runs that dialog's loop, in which this timer must tick again.
            Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => !x.InvokeRequired && x.Visible && x.Modal);
            if (f == null || seen.Contains(f)) return;
            seen.Add(f);
            string type = f.GetType().Name;
            Shown.Add(type + ": " + Texts(f));
            Action<Form> act = answers.Count > 0 && answers.Peek().Key == type ? answers.Dequeue().Value : x => x.Close();
            f.BeginInvoke(new Action(() =>
            {
                // Under Mono an exception here would be lost: it is kept for Dispose to throw.
                try { act(f); } catch (Exception e) { failures.Add(e); f.Close(); }
            }));
        }

        private static void Assert(bool ok, string message) { if (!ok) throw new InvalidOperationException(message); }

        public void Dispose()
        {
            // Work the add-in queued for this thread (such as saving settings after start) runs now,
            // not in the next test.
            Application.DoEvents();
            timer.Stop();
            timer.Dispose();
            Array custom = null;
            Addin.OnBeginShutdown(ref custom);
            Addin.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
            if (failures.Count > 0) throw new InvalidOperationException("answer failed: " + failures[0].Message, failures[0]);
            if (answers.Count > 0) throw new InvalidOperationException("dialog never shown: " + answers.Peek().Key);
        }
    }
}
