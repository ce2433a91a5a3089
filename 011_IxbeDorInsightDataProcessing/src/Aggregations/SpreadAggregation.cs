/*
 * Tracks the smallest and largest value picked from each model and reports both with their
 * difference, for plain and nullable double selectors. Each aggregation object holds only its
 * selector. GetAggregator creates a fresh nested Aggregator that keeps the running Minimum,
 * Maximum and Any state, so one aggregation can serve many independent runs. Callers feed models
 * through Add, read GetResult, and may call Reset to reuse the same aggregator. Neither
 * aggregation offers a follow-up stage for merging partial results.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;


    [DebuggerDisplay("<Spread, double>")]
    internal sealed class SpreadDoubleAggregation<TModel>
      :   IAggregation<TModel, RangeResult<double, double>>, IAggregation<TModel>
    {
        public SpreadDoubleAggregation(Func<TModel, double> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, double> Selector { get; }


        /// <summary>
        /// The spread is max minus min. For min 2.5 and max 7 this gives 4.5, and a NaN bound makes
        /// it NaN.
        /// </summary>
        private static double RangeValue(double min, double max)
        {
            return max - min;
        }


        public IAggregator<TModel, RangeResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        /// <summary>
        /// Returns null. Unlike the sum aggregations, there is no second-stage aggregation for
        /// combining partial spread results.
        /// </summary>
        IAggregation<RangeResult<double, double>, RangeResult<double, double>> IAggregation<TModel, RangeResult<double, double>>.Next()
        {
            return null;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }


        /// <summary>
        /// Each run gets its own Aggregator. It reads the owner's selector but keeps all running
        /// state itself, so aggregators from the same aggregation never share bounds.
        /// </summary>
        private sealed class Aggregator : IAggregator<TModel, RangeResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(SpreadDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private SpreadDoubleAggregation<TModel> Owner { get; }

            private double Minimum { get; set; }
            private double Maximum { get; set; }
            /// <summary>
            /// Any records whether Minimum and Maximum hold real data. Without it, the zeros left
            /// by construction or Reset would be compared against the first value and could win.
            /// </summary>
            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var doubleValue = Owner.Selector(value);
                
                // The first value seeds both bounds. A NaN input always becomes Minimum, and since
                // no comparison with NaN is true, Minimum then stays NaN unless another NaN
                // arrives.
                if (!Any || doubleValue < Minimum || double.IsNaN(doubleValue)) Minimum = doubleValue;
                // While Maximum holds a number, NaN inputs leave it unchanged, but a NaN Maximum
                // (set only by a NaN first value) is replaced by the next value. Example: NaN, 3,
                // 8 ends with Minimum NaN and Maximum 8.
                if (!Any || Maximum < doubleValue || double.IsNaN(Maximum)) Maximum = doubleValue;

                Any = true;
            }


            public RangeResult<double, double> GetResult()
            {
                // With no values added, the shared Empty result is returned instead of a zero
                // range.
                if (!Any) return RangeResult<double, double>.Empty;

                return AggregationResult.Range<double, double>(Minimum, Maximum, RangeValue(Minimum, Maximum));
            }


            public void Reset()
            {
                // Clearing Any is what makes the next Add reseed both bounds; the zeroed bounds
                // are then overwritten.
                Minimum = 0;
                Maximum = 0;
                Any = false;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }


    [DebuggerDisplay("<Spread, double?>")]
    internal sealed class SpreadNullableDoubleAggregation<TModel>
      :   IAggregation<TModel, RangeResult<double, double>>, IAggregation<TModel>
    {
        public SpreadNullableDoubleAggregation(Func<TModel, double?> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            Selector = selector;
        }


        private Func<TModel, double?> Selector { get; }


        private static double RangeValue(double min, double max)
        {
            return max - min;
        }


        public IAggregator<TModel, RangeResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<RangeResult<double, double>, RangeResult<double, double>> IAggregation<TModel, RangeResult<double, double>>.Next()
        {
            return null;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }


        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return null;
        }


        private sealed class Aggregator : IAggregator<TModel, RangeResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(SpreadNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException("owner");

                Owner = owner;
            }


            private SpreadNullableDoubleAggregation<TModel> Owner { get; }

            private double Minimum { get; set; }
            private double Maximum { get; set; }
            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var nullableDoubleValue = Owner.Selector(value);
                
                // Null selections are skipped entirely and do not set Any, so an input made only
                // of nulls yields Empty.
                if (nullableDoubleValue != null)
                {
                    // The comparison is lifted over the nullable value. For a non-null value it
                    // follows the same rule as the double version: seed on the first value, and
                    // NaN takes Minimum and keeps it.
                    if (!Any || nullableDoubleValue < Minimum || double.IsNaN(nullableDoubleValue.GetValueOrDefault())) Minimum = nullableDoubleValue.GetValueOrDefault();

                    if (!Any || Maximum < nullableDoubleValue || double.IsNaN(Maximum)) Maximum = nullableDoubleValue.GetValueOrDefault();

                    Any = true;
                }
            }


            public RangeResult<double, double> GetResult()
            {
                if (!Any) return RangeResult<double, double>.Empty;

                return AggregationResult.Range<double, double>(Minimum, Maximum, RangeValue(Minimum, Maximum));
            }


            public void Reset()
            {
                Minimum = 0;
                Maximum = 0;
                Any = false;
            }


            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
