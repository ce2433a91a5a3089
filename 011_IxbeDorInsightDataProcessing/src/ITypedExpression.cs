/*
 * Pairs a SQL expression with its MetadataType, covariant in the expression type.
 */
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
	public interface ITypedExpression<out T> where T : ISqlExpression
	{
		T Expression { get; }
		MetadataType Type { get; }
	}
}
