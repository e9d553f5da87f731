using System;
using System.Collections.Generic;

namespace CalsaTro.Addin
{
    /// <summary>
    /// 表の取得ヘルパ（Word 側の「Tables.Item(i)」を使用）
    /// </summary>
    internal sealed partial class WordOps
    {
        #region 表
        /// <summary>
        /// 対象の表を返す。all なら文書中の罫線付きの表すべて、そうでなければ選択位置の表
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
                dynamic tableUse = doc.Tables.Item(i);
                if (HasGrid(tableUse))
                {
                    tables.Add(tableUse);
                }
            }
            return tables;
        }

        /// <summary>
        /// 選択位置が表の中にあるか
        /// </summary>
        public bool CursorInTable
        {
            get
            {
                return InTable(app.Selection.Range);
            }
        }

        /// <summary>
        /// 罫線付きの表を数える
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
