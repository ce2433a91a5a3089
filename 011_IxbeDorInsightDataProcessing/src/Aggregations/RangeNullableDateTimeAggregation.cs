using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // DateTime || DateTime?

    [DebuggerDisplay("<Range, DateTime?>")]
    internal sealed class RangeNullableDateTimeAggregation<TModel> : IAggregation<TModel, RangeResult<DateTime, string>>, IAggregation<TModel>
    {
        /// <summary>
        /// Records with a null date are skipped; the result type matches the plain DateTime
        /// version, so partial results merge the same way.
        /// </summary>
        public RangeNullableDateTimeAggregation(Func<TModel, DateTime?> selector)
        {
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        public Func<TModel, DateTime?> Selector { get; }

        /// <summary>
        /// Each call returns a fresh aggregator with its own state.
        /// </summary>
        public IAggregator<TModel, RangeResult<DateTime, string>> GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// Merging partial ranges is done by the shared singleton below.
        /// </summary>
        public IAggregation<RangeResult<DateTime, string>, RangeResult<DateTime, string>> Next()
        {
            return RangeNullableDateTimeNextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeNullableDateTimeNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, RangeResult<DateTime, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeNullableDateTimeAggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            public RangeNullableDateTimeAggregation<TModel> Owner { get; }

            private DateTime Minimum { get; set; }

            private DateTime Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var selectedValue = Owner.Selector(value);
                // Null dates are skipped, so a group with only null dates gives the empty result.
                if (selectedValue != null)
                {
                    // GetValueOrDefault is safe to use here because the null case was already
                    // excluded.
                    if (!Any || selectedValue.GetValueOrDefault() < Minimum) Minimum = selectedValue.GetValueOrDefault();
                    // Maximum is on the left, so a later date replaces it.
                    if (!Any || Maximum < selectedValue.GetValueOrDefault()) Maximum = selectedValue.GetValueOrDefault();

                    Any = true;
                }
            }

            public RangeResult<DateTime, string> GetResult()
            {
                // Empty is returned when every date was null or no record was added.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<DateTime, string>.Empty;
            }

            /// <summary>
            /// The reset values are never read because Any is false until a non-null date arrives.
            /// </summary>
            public void Reset()
            {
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



    /// <summary>
    /// Merges partial date ranges from sub-groups; by then nulls are already gone, so the logic is
    /// the same as for plain dates.
    /// </summary>
    internal sealed class RangeNullableDateTimeNextAggregation :
        IAggregation<RangeResult<DateTime, string>, RangeResult<DateTime, string>>, IAggregation<IAggregationResult>
    {
        private RangeNullableDateTimeNextAggregation() { }


        public static RangeNullableDateTimeNextAggregation Instance { get; } = new RangeNullableDateTimeNextAggregation();

        public IAggregator<RangeResult<DateTime, string>, RangeResult<DateTime, string>> GetAggregator()
        {
            return new Aggregator();
        }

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
                // A partial result must never be null; an empty sub-group comes in as
                // RangeResult.Empty.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Empty partial results, such as groups with only null dates, are ignored.
                if (value.HasValue)
                {
                    // Lowest minimum and highest maximum across sub-groups.
                    if (!Any || value.Minimum < Minimum) Minimum = value.Minimum;
                    if (!Any || Maximum < value.Maximum) Maximum = value.Maximum;

                    Any = true;
                }
            }

            public RangeResult<DateTime, string> GetResult()
            {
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
                // The cast throws InvalidCastException if the item is not a date range result.
                Add(((RangeResult<DateTime, string>) (object) item));
            }
        }
    }
}
