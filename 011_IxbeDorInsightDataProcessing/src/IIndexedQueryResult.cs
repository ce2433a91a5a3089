/*
 * A query result that also carries a read-only collection of SqlCreateIndex statements.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal interface IIndexedQueryResult<out TQuery> : IQueryResult<TQuery> where TQuery : ISqlQuery
	{
		IReadOnlyCollection<SqlCreateIndex> Indexes { get; }
	}
}
