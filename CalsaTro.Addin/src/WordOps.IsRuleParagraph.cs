namespace CalsaTro.Addin
{
    using System;
    using System.IO.Compression;

    internal sealed partial class WordOps
    {
        private bool IsRuleParagraph(dynamic p)
        {
            try
            {
                dynamic r = p.Range;
                // A whitespace-only paragraph can still qualify; any visible text rules it out.
                if (CleanText(r).Trim().Length > 0) return false;

                // 외곽 테두리(위/아래) 선 스타일
                bool top = (int)p.Borders.Item(-1).LineStyle != 0;    // wdBorderTop
                bool bottom = (int)p.Borders.Item(-3).LineStyle != 0; // wdBorderBottom
                if (!top && !bottom)
                    return false;

                // 줄간격 고정 4pt 이하, 또는 글꼴 크기 3pt 이하
                return ((int)p.LineSpacingRule == 4 /*Exactly*/ && (float)p.LineSpacing <= 4f)
                       || (float)r.Font.Size <= 3f;
            }
            catch
            {
                // Any COM or cast failure counts as not a rule, so an unreadable paragraph is left
                // alone.
                return false;
            }
        }
    }
}
