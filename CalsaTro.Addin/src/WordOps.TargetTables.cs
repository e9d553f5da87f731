using System;
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    /// <summary>
    /// Helpers that fetch tables (through Word's Tables.Item(i))
    /// </summary>
    internal sealed partial class WordOps
    {
        #region Tables
        /// <summary>
        /// Returns the target tables: with all, every bordered table in the document, otherwise the table at the selection
        /// </summary>
        public List<object> TargetTables(bool all)
        {
            dynamic doc = Doc;
            var tables = new List<object>();
            if (!all)
            {
                if (InTable(app.Selection.Range))
                {
                    // The table at the cursor is added without the HasGrid check used for the
                    // whole-document path.
                    tables.Add(app.Selection.Tables.Item(1));
                }
                // An empty list means the cursor is outside any table.
                return tables;
            }

            int count = (int)doc.Tables.Count;
            // Word collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= count; i++)
            {
                dynamic table = doc.Tables.Item(i);
                if (HasGrid(table))
                {
                    tables.Add(table);
                }
            }
            return tables;
        }

        /// <summary>
        /// Whether the selection is inside a table
        /// </summary>
        public bool CursorInTable
        {
            get
            {
                return InTable(app.Selection.Range);
            }
        }

        /// <summary>
        /// Counts the bordered tables
        /// </summary>
        public int GridTableCount
        {
            get
            {
                // Walks every table in the document on each read.
                return TargetTables(true).Count;
            }
        }
        #endregion
    }
}
