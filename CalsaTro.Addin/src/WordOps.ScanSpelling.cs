using System.Collections.Generic;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Toán tử Word — tương tác qua late-binding COM (IDispatch qua dynamic).
    /// </summary>
    sealed partial class WordOps
    {
        /// <summary>Quét lỗi trên toàn tài liệu; bỏ lỗi cơ học trong bảng.</summary>
        public List<Issue> ScanSpelling(SpellChecker sc)
        {
            dynamic doc = Doc;
            var issues = new List<Issue>();
            int n = 0;
            foreach (dynamic p in Paragraphs(doc.Content))
            {
                dynamic r = p.Range;
                string txt = CleanText(r);
                if (txt.Length == 0) continue;
                int offset = (int)r.Start;
                bool inTable = InTable(r);
                foreach (var issue in sc.Check(txt))
                {
                    if (inTable && issue.Kind == IssueKind.Mechanical) continue;
                    // Check reports offsets within txt, and adding the paragraph's Start turns
                    // them into document positions, e.g. 5 in a paragraph starting at 1200 becomes
                    // 1205.
                    issue.Start += offset; issues.Add(issue);
                }
                // Updates progress only on every 50th paragraph.
                if (++n % 50 == 0) Progress("đã kiểm tra " + n + " đoạn");
            }
            // Clears the progress text once the scan ends.
            app.StatusBar = "";
            return issues;
        }
    }
}
