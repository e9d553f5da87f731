namespace CalsaTro.Addin
{
    /// <summary>Truy cập Word qua IDispatch (late binding).</summary>
    internal sealed partial class WordOps
    {
        /// <summary>Cập nhật mọi mục lục.</summary>
        public int UpdateTocs()
        {
            dynamic doc = Doc;
            int n = (int)doc.TablesOfContents.Count;
            // No batch step is opened without tables.
            if (n == 0) return 0;

            Batch("Cập nhật mục lục", delegate
            {
                // Word collections are 1-based, so i runs 1 through n.
                for (int i = 1; i <= n; i++) Refresh(doc.TablesOfContents.Item(i));
                return 0;
            });
            return n;
        }
    }
}
