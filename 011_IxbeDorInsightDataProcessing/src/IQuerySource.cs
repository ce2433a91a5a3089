/*
 * Pairs a SQL query with a read-only collection of query results, covariant in the query type.
 */
using System.Collections.ObjectModel;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IQuerySource<out TQuery> where TQuery : ISqlQuery
	{
		TQuery Query { get; }
		ReadOnlyCollection<IQueryResult<ISqlQuery>> Queries { get; }
	}
}
