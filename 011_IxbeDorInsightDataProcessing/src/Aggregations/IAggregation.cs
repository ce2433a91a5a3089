/*
 * Declares public and internal aggregation contracts. Each hands out an aggregator, and Next
 * returns a further aggregation that takes results as its input.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	public interface IAggregation<in TModel>
	{
		IAggregator<TModel> GetAggregator();
		IAggregation<IAggregationResult> Next();
	}

	internal interface IAggregation<in TValue, TResult>
	{
		IAggregator<TValue, TResult> GetAggregator();

		IAggregation<TResult, TResult> Next();
	}
}
