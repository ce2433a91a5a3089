/*
 * The result of a query: its SQL table, its columns and the source it came from, covariant in the
 * query type.
 */
using System.Collections.ObjectModel;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IQueryResult<out TQuery> where TQuery : ISqlQuery
	{
		SqlTable Table { get; }
		ReadOnlyCollection<SqlColumn> Columns { get; }
		IQuerySource<TQuery> Query { get; }
	}
}
