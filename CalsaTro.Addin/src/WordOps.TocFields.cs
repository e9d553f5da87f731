using System;

// Word (COM, late-bound) rebuild operations.
namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // Updates the table of contents (F9), then resets its font to the default.
        private static void Refresh(dynamic toc)
        {
            toc.Update();
            try
            {
                toc.Range.Font.Reset();
            }
            catch { }
        }

        private static bool SetOutline(dynamic p, int level)
        {
            try
            {
                if ((int)p.OutlineLevel == level) return true;
                p.OutlineLevel = level;
                // Re-read the level so the result shows whether Word actually accepted the value.
                return (int)p.OutlineLevel == level;
            }
            catch { return false; }
        }

        // Adds a TC field of the given level for the "\f K" table at the start of the paragraph.
        private void AddTcField(dynamic doc, dynamic p, string text, int level)
        {
            // Backslashes are escaped before quotes; in the other order, the backslash added for a
            // quote would be doubled. For example, a"b becomes a\"b.
            string code = "TC \"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" \\f K \\l " + level;
            int at = (int)p.Range.Start;
            doc.Fields.Add(doc.Range(at, at), FieldEmpty, code, false);
        }

        // Deletes only the TC fields marked with "\f K" and returns how many.
        // TC fields have type wdFieldTOCEntry (9)
        private static int RemoveTcFields(dynamic doc)
        {
            int n = 0;
            int count = (int)doc.Fields.Count;
            // Walk backwards from Count, because deleting a field shifts the 1-based indexes of
            // the fields after it.
            for (int i = count; i >= 1; i--)
            {
                dynamic f = doc.Fields.Item(i);
                string code = "";
                try { code = ((string)f.Code.Text ?? "").Trim(); } catch { }
                if ((int)f.Type == FieldTocEntry || code.StartsWith("TC ", StringComparison.OrdinalIgnoreCase))
                {
                    // Only entries carrying the \f K switch are deleted, so other TC fields stay.
                    if (code.IndexOf("\\f K", StringComparison.Ordinal) >= 0) { f.Delete(); n++; }
                }
            }
            return n;
        }
    }
}
