namespace CalsaTro.Addin
{
    internal sealed partial class WordOps
    {
        // 范围是否位于表格单元格末尾（范围终点不早于首个单元格的终点）
        private static bool LastInCell(dynamic r)
        {
            // Short-circuit reads Cells only when InTable holds; Word's Item indexes from 1.
            return InTable(r) && (int)r.End >= (int)r.Cells.Item(1).Range.End;
        }
    }
}
