/*
 * A paging wrapper around a source query. AddRowNumber, AddTotalCount and Wrap each return a
 * paginator, so calls can be chained, while Select and GetOrderBy expose the SELECT and its
 * ordering.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	public interface IQueryPaginator<out TQuery>
	{
		TQuery Source { get; }
		SqlSelect Select { get; }
		int GroupsCount { get; }
		IEnumerable<SqlOrderBy> GetOrderBy();
		IQueryPaginator<TQuery> AddRowNumber(ISqlExpression value);
		IQueryPaginator<TQuery> AddTotalCount(ISqlExpression value);
		IQueryPaginator<TQuery> Wrap();
	}
}
