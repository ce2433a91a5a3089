/*
 * Finds the first and last string over a stream of models in the order given by
 * DimensionComparers.StringComparer, in two stages. RangeStringAggregation<TModel> gives each
 * caller a new Aggregator, which applies Selector to every model and ignores null or empty
 * strings. Its result is a RangeResult whose Value comes from Aggregation.RangeValue, or Empty
 * when no non-empty string was seen. Next returns the shared RangeStringNextAggregation, whose
 * Aggregator merges partial RangeResults into one range and skips empty ones. Aggregator objects
 * hold all the state, so reuse requires Reset.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // string

    [DebuggerDisplay("<Range, string>")]
    internal sealed class RangeStringAggregation<TModel> : IAggregation<TModel, RangeResult<string, string>>, IAggregation<TModel>
    {
        public RangeStringAggregation(Func<TModel, string> selector)
        {
            // A null selector is rejected when the aggregation is built.
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        public Func<TModel, string> Selector { get; }

        public IAggregator<TModel, RangeResult<string, string>> GetAggregator()
        {
            // A new Aggregator per call keeps each grouping's bounds separate.
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<string, string>, RangeResult<string, string>> Next()
        {
            // Every string range aggregation shares this one stateless merge stage.
            return RangeStringNextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            // The untyped path returns the same kind of Aggregator as the typed one.
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeStringNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, RangeResult<string, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeStringAggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            public RangeStringAggregation<TModel> Owner { get; }

            /// <summary>
            /// Null until the first non-empty string arrives; Any tells whether they hold real
            /// bounds.
            /// </summary>
            private string Minimum { get; set; }

            private string Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var selectedValue = Owner.Selector(value);
                // Null and empty strings are skipped and never become a bound. Example: selections
                // null, "", x give a range of x to x; if every selection is null or empty, the
                // result is Empty.
                if (!string.IsNullOrEmpty(selectedValue))
                {
                    // While Any is false, the first string seeds Minimum; the comparer is never
                    // called with a null Minimum on this path.
                    if (!Any || DimensionComparers.StringComparer.Compare(selectedValue, Minimum) < 0)
                    {
                        Minimum = selectedValue;
                    }

                    // The same rule holds for Maximum, so a single string becomes both bounds.
                    if (!Any || DimensionComparers.StringComparer.Compare(Maximum, selectedValue) < 0)
                    {
                        Maximum = selectedValue;
                    }

                    Any = true;
                }
            }

            public RangeResult<string, string> GetResult()
            {
                // Empty when no usable string was added; otherwise the bounds and the value
                // Aggregation.RangeValue derives from them.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<string, string>.Empty;
            }

            public void Reset()
            {
                // Back to the fresh state, so the next Add seeds the bounds again.
                Minimum = null;
                Maximum = null;
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }



    internal sealed class RangeStringNextAggregation :
        IAggregation<RangeResult<string, string>, RangeResult<string, string>>, IAggregation<IAggregationResult>
    {
        private RangeStringNextAggregation() { }


        /// <summary>
        /// Single shared instance; the private constructor keeps it the only one.
        /// </summary>
        public static RangeStringNextAggregation Instance { get; } = new RangeStringNextAggregation();


        public IAggregator<RangeResult<string, string>, RangeResult<string, string>> GetAggregator()
        {
            return new Aggregator();
        }

        /// <summary>
        /// Returns itself, so merged results can be merged again.
        /// </summary>
        public IAggregation<RangeResult<string, string>, RangeResult<string, string>> Next()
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
            IAggregator<RangeResult<string, string>, RangeResult<string, string>>, IAggregator<IAggregationResult>
        {
            private string Minimum { get; set; }

            private string Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(RangeResult<string, string> value)
            {
                // A null part throws; an Empty part is allowed and changes nothing.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Parts with HasValue false are skipped and leave Any as it was, so merging only
                // Empty parts still gives Empty.
                if (value.HasValue)
                {
                    // The first non-empty part seeds Minimum. After that, a part's Minimum
                    // replaces it only if the comparer orders it first.
                    if (!Any || DimensionComparers.StringComparer.Compare(value.Minimum, Minimum) < 0)
                    {
                        Minimum = value.Minimum;
                    }

                    // Likewise for Maximum: the first part seeds it, then a larger incoming
                    // Maximum replaces it.
                    if (!Any || DimensionComparers.StringComparer.Compare(Maximum, value.Maximum) < 0)
                    {
                        Maximum = value.Maximum;
                    }

                    Any = true;
                }
            }

            public RangeResult<string, string> GetResult()
            {
                // Value is rebuilt from the merged bounds, not taken from the parts.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<string, string>.Empty;
            }

            public void Reset()
            {
                Minimum = null;
                Maximum = null;
                Any = false;
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // The cast through object accepts only RangeResult<string, string>. Other types
                // throw InvalidCastException, and null ends in Add's ArgumentNullException.
                Add(((RangeResult<string, string>) (object) item));
            }
        }
    }
}
