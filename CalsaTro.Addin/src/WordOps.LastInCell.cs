namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // Whether the range sits at the end of a table cell (its end is not before the first cell's end)
        private static bool LastInCell(dynamic r)
        {
            // Short-circuit reads Cells only when InTable holds; Word's Item indexes from 1.
            return InTable(r) && (int)r.End >= (int)r.Cells.Item(1).Range.End;
        }
    }
}
