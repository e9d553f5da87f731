using System;

// Word (COM, late-bound) qayta tuzish operatsiyalari.
namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // Mundarijani yangilaydi (F9), so'ng uning shriftini andozaviy holatga qaytaradi.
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

        // Paragraf boshiga "\f K" jadvali uchun berilgan darajadagi TC maydonini qo'shadi.
        private void AddTcField(dynamic doc, dynamic p, string text, int level)
        {
            // Backslashes are escaped before quotes; in the other order, the backslash added for a
            // quote would be doubled. For example, a"b becomes a\"b.
            string code = "TC \"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" \\f K \\l " + level;
            int at = (int)p.Range.Start;
            doc.Fields.Add(doc.Range(at, at), -1, code, false);
        }

        // Faqat "\f K" bilan belgilangan TC maydonlarini o'chiradi va ularning sonini qaytaradi.
        // TC maydonlari type = wdFieldTOCEntry (9)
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
                if ((int)f.Type == 9 || code.StartsWith("TC ", StringComparison.OrdinalIgnoreCase))
                {
                    // Only entries carrying the \f K switch are deleted, so other TC fields stay.
                    if (code.IndexOf("\\f K", StringComparison.Ordinal) >= 0) { f.Delete(); n++; }
                }
            }
            return n;
        }
    }
}
