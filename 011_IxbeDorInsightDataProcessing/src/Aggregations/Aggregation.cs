/*
 * Runs an aggregation over a sequence by asking it for an aggregator, adding each item in
 * enumeration order and returning the aggregator's result. It also decides which aggregation kinds
 * a metadata type supports, formats min/max ranges, and offers compensated summation for
 * aggregators to use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	public static class Aggregation
	{
		public const string RangeDelimeter = " - ";

		/// <summary>
		/// Both ends are formatted with the invariant culture and joined by RangeDelimeter, so min
		/// 1.5 and max 3 give "1.5 - 3" whatever the current culture.
		/// </summary>
		internal static string RangeValue<T>(T min, T max) => Convert.ToString(min, CultureInfo.InvariantCulture) + RangeDelimeter + Convert.ToString(max, CultureInfo.InvariantCulture);

		internal static TResult Aggregate<TModel, TResult>(this IAggregation<TModel, TResult> aggregation, IEnumerable<TModel> items)
		{
			if (aggregation == null)
				throw new ArgumentNullException(nameof(aggregation));

			if (items == null)
				throw new ArgumentNullException(nameof(items));

			// One aggregator is requested per call; an empty sequence adds nothing, so the result
			// is whatever GetResult gives with no items.
			var aggregator = aggregation.GetAggregator();
			foreach (var item in items)
				aggregator.Add(item);
			return aggregator.GetResult();
		}

		public static IAggregationResult Aggregate<TModel>(this IAggregation<TModel> aggregation, IEnumerable<TModel> items)
		{
			if (aggregation == null)
				throw new ArgumentNullException(nameof(aggregation));

			if (items == null)
				throw new ArgumentNullException(nameof(items));

			var aggregator = aggregation.GetAggregator();
			foreach (var item in items)
				aggregator.Add(item);
			return aggregator.GetResult();
		}

		public static bool IsAggregationAllowed(this MetadataType type, AggregationKind aggregationKind)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			// Kinds fall into three tiers: any type, comparable types only, and numeric types
			// only; a kind outside the switch throws instead of being treated as allowed.
			switch (aggregationKind)
			{
				case AggregationKind.Count:
				case AggregationKind.CountAll:
				case AggregationKind.First:
				case AggregationKind.Last:
				case AggregationKind.Const:
					return true;

				case AggregationKind.CountDistinct:
				case AggregationKind.Range:
				case AggregationKind.Min:
				case AggregationKind.Max:
				case AggregationKind.Percentile:
					return type.IsComparable();

				case AggregationKind.Sum:
				case AggregationKind.Spread:
				case AggregationKind.Average:
				case AggregationKind.StdDev:
				case AggregationKind.Median:
					return type.IsNumeric();

				default:
					throw new InvalidOperationException($"Unsupported aggregation kind: {aggregationKind}");
			}

		}

		/// <summary>
		/// Kahan step: the caller keeps one compensation variable, starting at 0, across a whole
		/// run. Example: 1e16 plus 1 rounds to 1e16 and leaves compensation -1, so the next add of
		/// 1 uses temp 2 and reaches 1e16+2 exactly.
		/// </summary>
		internal static double AddValueWithCompensation(this double source, double value, ref double compensation)
		{
			// Using Kahan summation algorithm
			var temp   = value - compensation;
			var result = source + temp;
			compensation = (result - source) - temp;
			return result;
		}
	}
}
