/*
 * Finds the smallest and largest non-null double that a nullable selector yields across a stream
 * of models. Null results are skipped, and NaN is ordered below every number. Each GetAggregator
 * call builds a new Aggregator with its own bounds and Any flag. Next passes partial results to
 * RangeNullableDoubleNextAggregation for merging.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Range, double?>")]
    internal sealed class RangeNullableDoubleAggregation<TModel>
        : IAggregation<TModel, RangeResult<double, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// The selector is validated once, so Add calls it without a check.
        /// </summary>
        public RangeNullableDoubleAggregation(Func<TModel, double?> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }
            Selector = selector;
        }

        public Func<TModel, double?> Selector { get; }

        public IAggregator<TModel, RangeResult<double, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<double, string>, RangeResult<double, string>> Next()
        {
            return RangeNullableDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeNullableDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator
            : IAggregator<TModel, RangeResult<double, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }
                Owner = owner;
            }

            public RangeNullableDoubleAggregation<TModel> Owner { get; }
            private double Minimum { get; set; }
            private double Maximum { get; set; }
            /// <summary>
            /// Any flips only when a non-null value arrives, so all-null input yields Empty instead
            /// of a 0..0 range.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                double? actual = Owner.Selector(value);

                // Null selector results are ignored and do not mark Any. A NaN inside a non-null
                // value is kept and follows the NaN rules below.
                if (actual.HasValue)
                {
                    // A NaN value always becomes the minimum and cannot be displaced afterwards,
                    // since x < NaN is false for every x. For null, NaN, 4 the minimum ends as
                    // NaN.
                    if (
                        !Any ||
                        actual.GetValueOrDefault() < Minimum ||
                        double.IsNaN(actual.GetValueOrDefault())
                    )
                    {
                        Minimum = actual.GetValueOrDefault();
                    }

                    // A NaN maximum exists only after a NaN first value, and any later value
                    // replaces it. A NaN value never lowers a numeric maximum. So for null, NaN, 4
                    // the maximum is 4, and it stays NaN only if every non-null value is NaN.
                    if (
                        !Any ||
                        Maximum < actual.GetValueOrDefault() ||
                        double.IsNaN(Maximum)
                    )
                    {
                        Maximum = actual.GetValueOrDefault();
                    }

                    Any = true;
                }
            }

            public RangeResult<double, string> GetResult()
            {
                if (!Any)
                {
                    return RangeResult<double, string>.Empty;
                }

                return AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum));
            }

            /// <summary>
            /// After Reset the next non-null value restarts both bounds, as in a new aggregator.
            /// </summary>
            public void Reset()
            {
                Minimum = default(double);
                Maximum = default(double);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
