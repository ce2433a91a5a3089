/*
 * A query source that also exposes its drill-downs as typed SQL expressions in a read-only
 * dictionary.
 */
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal interface IDrillDownsQuery<out TQuery> : IQuerySource<TQuery> where TQuery : ISqlQuery
	{
		DrillDownReadOnlyDictionary<ITypedExpression<ISqlExpression>> DrillDowns { get; }
	}
}
