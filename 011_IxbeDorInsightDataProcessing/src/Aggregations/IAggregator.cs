/*
 * Aggregators take items through Add, clear their state with Reset and report through GetResult,
 * untyped in the public contract and typed in the internal one.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	public interface IAggregator<in TValue>
	{
		void Add(TValue item);

		void Reset();

		IAggregationResult GetResult();
	}

	internal interface IAggregator<in TValue, out TResult>
	{
		void Add(TValue item);

		void Reset();

		TResult GetResult();
	}
}
