/*
 * Holds a late-bound Word application with its settings and rule pack, guards access to the active
 * document, and offers point conversions plus a helper that places the selection after the first
 * table.
 */
using System;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin {
    // Các thao tác Word (late-bound COM).
    internal sealed partial class WordOps {
        public WordOps(object application, Settings settings) {
            app = application;
            this.settings = settings;
            pack = settings.Pack;
        }

        public RulePack Pack { get { return pack; } }

        public dynamic Doc {
            get {
                if ((int)app.Documents.Count == 0)
                    throw new UserMessage("Chưa có văn bản nào đang mở.");
                return app.ActiveDocument;
            }
        }

        /// <summary>
        /// Points are 1/72 inch and an inch is 25.4 mm, so 25.4 mm gives 72 points.
        /// </summary>
        private static float Mm(double mm) { return (float)(mm * 72.0 / 25.4); }
        private static float Cm(double cm) { return (float)(cm * 72.0 / 2.54); }

        // Selects the first "..." blank after the first table, or else the point right after that table.
        private void SelectFirstBlank(dynamic doc) {
            try {
                // Throws when the document has no table, and the empty catch then leaves the
                // selection as it was.
                int tableEnd = (int)doc.Tables.Item(1).Range.End;
                dynamic r = doc.Range(tableEnd, (int)doc.Content.End);
                dynamic find = r.Find;
                find.ClearFormatting();
                // Searches forward with wrap 0, so it stops at the content end; on a match r
                // shrinks to the found text.
                if ((bool)find.Execute("...", false, false, false, false, false, true, 0)) r.Select();
                else doc.Range(tableEnd, tableEnd).Select();
            } catch { }
        }
    }
}
