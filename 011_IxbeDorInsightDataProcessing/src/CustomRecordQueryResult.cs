/*
 * Describes the temporary table that receives the rows of a CustomRecordQuery. Create names the
 * table from the record's DBName for the deploy database type and marks it as either local or
 * global temporary. It then adds one column per record item that passes the optional filter,
 * ordered by the length of each item's link path.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal sealed class CustomRecordQueryResult : IQueryResult<ISqlQuery>
	{
		// #region Creation

		public CustomRecordQueryResult(CustomRecordQuery query, SqlTable table, System.Collections.Generic.IEnumerable<SqlColumn> columns)
		{
			if (query == null) { throw new ArgumentNullException(nameof(query)); }
			if (table == null) { throw new ArgumentNullException(nameof(table)); }
			if (columns == null) { throw new ArgumentNullException(nameof(columns)); }

			Query = query;
			Table = table;
			Columns = columns.ToReadOnlyList();
		}
		public static CustomRecordQueryResult Create(CustomRecordQuery query, RecordDocument record, ConnectionInformation deployConnection, Func<DimensionItem, bool> filter = null, bool useGlobalTemporaryTables = false)
		{
			if (query == null) { throw new ArgumentNullException(nameof(query)); }
			if (record == null) { throw new ArgumentNullException(nameof(record)); }

			var tableName = QueryExtensions.GenerateTableName(deployConnection.DatabaseType, record.DBName);
			// Exactly one of the two temporary flags is true, chosen by useGlobalTemporaryTables.
			SqlTable table = new SqlTable(tableName, deployConnection.DatabaseName)
			{
				IsLocalTemporaryTable = !useGlobalTemporaryTables,
				IsGlobalTemporaryTable = useGlobalTemporaryTables
			};

			// A null filter keeps every item. Each kept item is paired with its link.
			var allItems = record.Items.Where(item => filter == null || filter(item)).Select(item => new { item, link = record.FindLink(item.Id) });
			// The key is the sum of the lengths of the link path parts; for example, parts of
			// length 2 and 3 give 5.
			var grouped = allItems.Select(a => new { a, lenght = a.link.Path.Sum(part => part.Length) });
			// Columns are sorted by that sum in ascending order. Because OrderBy is stable, ties
			// keep record order. The sequence is lazy and is only enumerated when the constructor
			// calls ToReadOnlyList.
			var columns = grouped.OrderBy(a => a.lenght).Select(a => new SqlColumn(table, a.a.item.Id, a.a.item.Type.ToDbType(), true));

			return new CustomRecordQueryResult(query, table, columns);
		}

		// #endregion
		// #region Properties

		public CustomRecordQuery Query { get; }
		public SqlTable Table { get; }
		public ReadOnlyCollection<SqlColumn> Columns { get; }
		IQuerySource<ISqlQuery> IQueryResult<ISqlQuery>.Query => Query;

		// #endregion
		// #region Methods

		public override string ToString()
		{
			// Shows the wrapped SQL text for diagnostics.
			return $"Custom record query: \"{Query.Query.DirectQuery}\".";
		}

		// #endregion
	}
}
