/*
 * Declares two result contracts: a public one with an untyped Value, and an internal typed one
 * that adds HasValue.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	public interface IAggregationResult
	{
		object Value { get; }
	}

	internal interface IAggregationResult<out TValue>
	{
		bool HasValue { get; }
		TValue Value { get; }
	}
}
