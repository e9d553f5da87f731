using System;
using System.Linq;
using CalsaTro.Core;
using Word = Microsoft.Office.Interop.Word;

namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // ------------------------------------------------------------------
        // Định dạng nhanh theo vai trò (dùng cho vùng chọn)
        // ------------------------------------------------------------------
        /// <summary>Áp một vai trò cho mọi đoạn trong vùng chọn. Trả số đoạn.</summary>
        public int ApplyRoleToSelection(string role)
        {
            var paras = SelectionParagraphs();
            return Batch("Định dạng nhanh", () =>
            {
                int n = 0;
                foreach (dynamic p in paras)
                {
                    // Paragraphs the role can't be applied to are neither counted nor spaced.
                    if (!ApplyRole(p, role)) continue;
                    n++;
                    // Paragraphs inside tables keep their own spacing.
                    if (BodyRoles.Contains(role) && !InTable(p.Range))
                    {
                        p.SpaceBefore = (float)pack.SpaceBeforePt;
                        p.SpaceAfter = (float)pack.SpaceAfterPt;
                        SetBodyLineSpacing(p);
                    }
                    // Set after the body spacing so the fixed 12 pt above always wins for this
                    // role.
                    if (role == "ten_loai") p.SpaceBefore = 12f;
                }
                return n;
            });
        }
    }
}
