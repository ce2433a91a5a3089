/*
 * Holds the result of an on-demand record query for the data-processing layer: the originating
 * query, the SQL table that receives the rows, its columns and any indexes to create on it. The
 * constructor checks its inputs, then exposes them through read-only getters. An explicit
 * interface member returns the query as the generic query source that SqlSelect consumers expect.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

#endregion

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// The debugger shows the target table's name rather than the fixed ToString text.
    /// </summary>
    [DebuggerDisplay("{Table.Name}")]
    internal sealed class OnDemandRecordQueryResult : IIndexedQueryResult<SqlSelect>
    {
        /// <summary>
        /// The query, table and columns are required and throw ArgumentNullException when null,
        /// while indexes may be omitted.
        /// </summary>
        public OnDemandRecordQueryResult(OnDemandRecordQuery recordQuery, SqlTable table,
            IList<SqlColumn> columns, IEnumerable<SqlCreateIndex> indexes = null)
        {
            if (recordQuery == null)
            {
                throw new ArgumentNullException(nameof(recordQuery));
            }

            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            Query = recordQuery;
            Table = table;
            Indexes = indexes.ToReadOnlyList();
            // ReadOnlyCollection wraps the caller's list without copying it, so later changes to
            // that list show through Columns.
            Columns = new ReadOnlyCollection<SqlColumn>(columns);
        }


        #region Instance Members

        public OnDemandRecordQuery Query { get; }

        public override string ToString()
        {
            return "OnDemand Record Query Result";
        }

        public SqlTable Table { get; }

        /// <summary>
        /// Explicit implementation: callers using the IQueryResult interface get the same Query
        /// object, typed as IQuerySource&lt;SqlSelect&gt;.
        /// </summary>
        IQuerySource<SqlSelect> IQueryResult<SqlSelect>.Query => Query;

        public IReadOnlyCollection<SqlCreateIndex> Indexes { get; }

        public ReadOnlyCollection<SqlColumn> Columns { get; }

        #endregion
    }
}
