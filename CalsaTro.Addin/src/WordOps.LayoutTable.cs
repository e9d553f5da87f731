namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        /// <summary>
        /// Builds a borderless, unpadded table with one row and two columns, with widths in points.
        /// </summary>
        private object LayoutTable(dynamic doc, dynamic at, float leftWidth, float rightWidth)
        {
            var table = doc.Tables.Add(at, 1, 2);
            table.Borders.Enable = 0;
            table.TopPadding = 0;
            table.BottomPadding = 0;
            table.LeftPadding = 0;
            table.RightPadding = 0;
            // Without this, Word could resize the columns set below to fit their content.
            table.AllowAutoFit = false;
            table.Columns.Item(1).Width = leftWidth;
            table.Columns.Item(2).Width = rightWidth;
            // Keeps the single row from splitting across pages.
            table.Rows.AllowBreakAcrossPages = 0;
            return table;
        }
    }
}
