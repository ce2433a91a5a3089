/*
 * A translation query source with a key, its SQL source, and expression indexes for the value, the
 * translation and named fields, which are kept in an ordered read-only dictionary.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	internal interface ITranslationQuery<out TQuery> : IQuerySource<TQuery> where TQuery : ISqlQuery
	{
		object Key { get; }
		ISqlCode Source { get; }
		ExpressionIndex Value { get; }
		ExpressionIndex Translation { get; }
		ReadOnlyOrderedDictionary<string, ExpressionIndex> Fields { get; }
	}
}
