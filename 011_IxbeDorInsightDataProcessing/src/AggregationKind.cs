/*
 * Lists aggregation kinds; members take implicit values by position, so inserting one shifts every
 * later value.
 */
namespace IxbeDor.Insight.DataProcessing
{
	public enum AggregationKind
	{
		Count,
		CountAll,
		CountDistinct,
		First,
		Last,
		Const,
		Range,
		Min,
		Max,
		Percentile,
		Sum,
		Spread,
		Average,
		StdDev,
		Median,

		// Names the service (012/035) reads
		Key,
		SpecialKey,
		Record,
		Metric,
		Value,
		Total
	}
}
