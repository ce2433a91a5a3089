/*
 * A query result that exposes its drill-downs as typed columns; Query is redeclared with new so it
 * returns the drill-down query type.
 */
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal interface IDrillDownsResult<out TQuery> : IQueryResult<TQuery> where TQuery : ISqlQuery
	{
		DrillDownReadOnlyDictionary<ITypedExpression<SqlColumn>> DrillDowns { get; }
		new IDrillDownsQuery<TQuery> Query { get; }
	}
}
