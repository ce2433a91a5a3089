using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Row access over a result table that holds its rows either as plain rows or as partial
    /// rows per drill-down set.
    /// </summary>
    internal static class ResultTableExtensions
    {
        /// <summary>
        /// The plain rows followed by the partial rows, sets with more drill-downs first (the
        /// order MergePartialRows uses).
        /// </summary>
        public static IEnumerable<ResultRow> GetRows(this ResultTable table)
        {
            if (table == null)
                throw new ArgumentNullException(nameof(table));

            return table.Rows.Concat(
                from rows in table.PartialRows.OrderByDescending(item => item.Key.Count)
                from row in rows.Value
                select row);
        }

        public static bool HasRows(this ResultTable table)
        {
            return table.GetRows().Any();
        }
    }
}
