/*
 * Nested self-test helpers read a Word document through late-bound COM calls. One checks whether a
 * paragraph holds a fixed title and whether a field is a TOC entry; one returns the first
 * paragraph text assigned to a given role; one saves forms under a folder and formats a
 * paragraph's font and alignment as text. Callers must set the public fields before calling any
 * method.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalsaTro.Core;

namespace CalsaTro.Addin
{
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility
    {
        private sealed partial class TocSelfTestChecks
        {
            private const int WdFieldTOCEntry = 9;
            public object doc;
            public object fieldSource;

            internal bool IsYearSummaryTitle(int i)
            {
                // Word collections are 1-based, and Trim drops the trailing paragraph mark and
                // spaces, so only the visible text must match exactly.
                return ((string)((dynamic)doc).Paragraphs.Item(i).Range.Text).Trim() == "Tổng kết công tác năm 2025";
            }

            internal bool IsTocEntryField(int i)
            {
                return (int)((dynamic)fieldSource).Fields.Item(i).Type == WdFieldTOCEntry;
            }
        }

        private sealed class ParagraphRoleLookup
        {
            public WordOps ops;
            public List<DocParagraph> paras;
            public Dictionary<int, string> roles;

            internal List<DocParagraph> CollectParagraphs()
            {
                return ops.CollectParagraphs(true);
            }

            /// <summary>
            /// Follows the order of paras and returns null when no paragraph's index maps to the
            /// role or the index has no entry in roles.
            /// </summary>
            internal string FindTextByRole(string role)
            {
                return paras
                    .Where(x =>
                    {
                        string assigned;
                        return roles.TryGetValue(x.Index, out assigned) && assigned == role;
                    })
                    .Select(x => x.Text)
                    .FirstOrDefault();
            }
        }

        private sealed partial class SelfTestProbe
        {
            public string folder;
            public dynamic doc;

            internal void SnapFormTo(Form f, string name)
            {
                Connect.SnapForm(f, Path.Combine(folder, name));
            }

            internal string DescribeParagraph(int i)
            {
                dynamic para = doc.Paragraphs.Item(i);
                dynamic range = para.Range;
                // Bold and Italic print as Word reports them, such as 0 or -1, rather than as
                // booleans.
                return string.Format("'{0}' cỡ {1} đậm {2} nghiêng {3} căn {4}",
                    ((string)range.Text).Trim(),
                    (float)range.Font.Size,
                    (int)range.Font.Bold,
                    (int)range.Font.Italic,
                    (int)para.Alignment);
            }
        }
    }
}
