/*
 * Computes the earliest and latest DateTime over a stream of models in two stages.
 * RangeDateTimeAggregation<TModel> hands out a fresh Aggregator, which runs Selector over each
 * added model, keeps running bounds and finally builds a RangeResult whose Value comes from
 * Aggregation.RangeValue. Next returns the shared RangeDateTimeNextAggregation. Its Aggregator
 * merges such partial RangeResults by keeping the smallest Minimum and the largest Maximum, and it
 * skips empty ones. Each aggregator holds its own state, so separate runs need separate
 * GetAggregator calls or a Reset between them.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // DateTime || DateTime?

    [DebuggerDisplay("<Range, DateTime>")]
    internal sealed class RangeDateTimeAggregation<TModel> : IAggregation<TModel, RangeResult<DateTime, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// Selector is required; a null one throws here instead of on the first Add.
        /// </summary>
        public RangeDateTimeAggregation(Func<TModel, DateTime> selector)
        {
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        public Func<TModel, DateTime> Selector { get; }

        public IAggregator<TModel, RangeResult<DateTime, string>> GetAggregator()
        {
            // Each call gets a new Aggregator, so bounds gathered by one caller never show up in
            // another's result.
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<DateTime, string>, RangeResult<DateTime, string>> Next()
        {
            // Every instance shares the same merge stage, which keeps no state of its own.
            return RangeDateTimeNextAggregation.Instance;
        }


        /// <summary>
        /// The untyped interface members return the same kinds of objects as the typed ones, so
        /// either view can drive the pipeline.
        /// </summary>
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeDateTimeNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, RangeResult<DateTime, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeDateTimeAggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            public RangeDateTimeAggregation<TModel> Owner { get; }

            /// <summary>
            /// Minimum and Maximum keep their defaults until Any becomes true, and those defaults
            /// carry no meaning.
            /// </summary>
            private DateTime Minimum { get; set; }

            private DateTime Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                // The < operator on DateTime compares ticks only, so two values that differ only
                // in Kind are treated as equal.
                var selectedValue = Owner.Selector(value);
                // While Any is false, the first value seeds both bounds, so the default DateTime
                // never enters the range. Example: adding t2, t1, t3 with t1 < t2 < t3 sets both
                // bounds to t2, then lowers Minimum to t1, then raises Maximum to t3.
                if (!Any || selectedValue < Minimum) Minimum = selectedValue;
                if (!Any || Maximum < selectedValue) Maximum = selectedValue;

                Any = true;
            }

            public RangeResult<DateTime, string> GetResult()
            {
                // If no model was added, the shared Empty result comes back, with HasValue false.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<DateTime, string>.Empty;
            }

            public void Reset()
            {
                // Returns the aggregator to its fresh state so it can be reused for another group.
                Minimum = default(DateTime);
                Maximum = default(DateTime);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }



    internal sealed class RangeDateTimeNextAggregation :
        IAggregation<RangeResult<DateTime, string>, RangeResult<DateTime, string>>, IAggregation<IAggregationResult>
    {
        private RangeDateTimeNextAggregation() { }


        /// <summary>
        /// There is a single shared instance, and the private constructor stops other instances
        /// from being made.
        /// </summary>
        public static RangeDateTimeNextAggregation Instance { get; } = new RangeDateTimeNextAggregation();


        public IAggregator<RangeResult<DateTime, string>, RangeResult<DateTime, string>> GetAggregator()
        {
            return new Aggregator();
        }

        /// <summary>
        /// Returns itself, so merged results can be merged again at any depth.
        /// </summary>
        public IAggregation<RangeResult<DateTime, string>, RangeResult<DateTime, string>> Next()
        {
            return this;
        }


        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator();
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return this;
        }


        private sealed class Aggregator :
            IAggregator<RangeResult<DateTime, string>, RangeResult<DateTime, string>>, IAggregator<IAggregationResult>
        {
            private DateTime Minimum { get; set; }

            private DateTime Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(RangeResult<DateTime, string> value)
            {
                // A null result is refused, while an Empty one is accepted and ignored.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Results with HasValue false add nothing and leave Any unset, so merging only
                // empty parts still yields Empty.
                if (value.HasValue)
                {
                    // The first non-empty result seeds both bounds. After that, the smallest
                    // incoming Minimum and the largest incoming Maximum win.
                    if (!Any || value.Minimum < Minimum) Minimum = value.Minimum;
                    if (!Any || Maximum < value.Maximum) Maximum = value.Maximum;

                    Any = true;
                }
            }

            public RangeResult<DateTime, string> GetResult()
            {
                // Value is recomputed from the merged bounds, not combined from the incoming
                // Values.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<DateTime, string>.Empty;
            }

            public void Reset()
            {
                Minimum = default(DateTime);
                Maximum = default(DateTime);
                Any = false;
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // The cast through object lets a RangeResult<DateTime, string> through. Any other
                // result type throws InvalidCastException, and a null item reaches Add and throws
                // ArgumentNullException.
                Add(((RangeResult<DateTime, string>) (object) item));
            }
        }
    }
}
