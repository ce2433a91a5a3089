using System.Collections.Generic;

namespace IxbeDor.Insight.DataDefs
{
    /// <summary>
    /// Interface to save cube queries updates to reporting database
    /// </summary>
    public interface IUpdateRow
    {
        /// <summary>
        /// Updates the row.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="values">The values.</param>
        /// <param name="key">The key to be used in filter.</param>
        void UpdateRow(string tableName, List<ColumnValue> values, ColumnValue key);
    }
}
