/*
 * Finds the lowest and highest Guid over a stream of models, ordered by Comparer<Guid>.Default, in
 * two stages. RangeGuidAggregation<TModel> gives each caller a new Aggregator, which applies
 * Selector to every model and tracks the bounds. Its result is a RangeResult whose Value is built
 * by Aggregation.RangeValue. Next returns the shared RangeGuidNextAggregation, whose Aggregator
 * folds several partial RangeResults into one, ignoring empty ones. State lives only in the
 * Aggregator objects, so reuse needs Reset.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // Guid || Guid?

    [DebuggerDisplay("<Range, Guid>")]
    internal sealed class RangeGuidAggregation<TModel> : IAggregation<TModel, RangeResult<Guid, string>>, IAggregation<TModel>
    {
        public RangeGuidAggregation(Func<TModel, Guid> selector)
        {
            // Rejects a null selector at construction, so Add never has to check it.
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        public Func<TModel, Guid> Selector { get; }

        public IAggregator<TModel, RangeResult<Guid, string>> GetAggregator()
        {
            // A fresh Aggregator per call keeps separate groupings from sharing bounds.
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<Guid, string>, RangeResult<Guid, string>> Next()
        {
            // All instances hand out the same stateless merge stage.
            return RangeGuidNextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            // The untyped path builds the same Aggregator as the typed one.
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeGuidNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, RangeResult<Guid, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeGuidAggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            public RangeGuidAggregation<TModel> Owner { get; }

            /// <summary>
            /// These are only meaningful once Any is true; before that they hold Guid's default.
            /// </summary>
            private Guid Minimum { get; set; }

            private Guid Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var selectedValue = Owner.Selector(value);
                // Guids have no < operator, so ordering goes through Comparer<Guid>.Default. When
                // Any is false, the first selected value becomes both Minimum and Maximum.
                if (!Any || Comparer<Guid>.Default.Compare(selectedValue, Minimum) < 0) Minimum = selectedValue;
                if (!Any || Comparer<Guid>.Default.Compare(Maximum, selectedValue) < 0) Maximum = selectedValue;

                Any = true;
            }

            public RangeResult<Guid, string> GetResult()
            {
                // Yields Empty when nothing was added; otherwise it packs both bounds with the
                // value Aggregation.RangeValue derives from them.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<Guid, string>.Empty;
            }

            public void Reset()
            {
                // Clears the bounds and Any so the next Add starts a new range.
                Minimum = default(Guid);
                Maximum = default(Guid);
                Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }



    internal sealed class RangeGuidNextAggregation : IAggregation<RangeResult<Guid, string>, RangeResult<Guid, string>>, IAggregation<IAggregationResult>
    {
        private RangeGuidNextAggregation() { }


        /// <summary>
        /// A stateless singleton; each GetAggregator call still builds a new Aggregator.
        /// </summary>
        public static RangeGuidNextAggregation Instance { get; } = new RangeGuidNextAggregation();


        public IAggregator<RangeResult<Guid, string>, RangeResult<Guid, string>> GetAggregator()
        {
            return new Aggregator();
        }

        /// <summary>
        /// The merge stage is its own next stage, so partial results can be combined repeatedly.
        /// </summary>
        public IAggregation<RangeResult<Guid, string>, RangeResult<Guid, string>> Next()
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
            IAggregator<RangeResult<Guid, string>, RangeResult<Guid, string>>, IAggregator<IAggregationResult>
        {
            private Guid Minimum { get; set; }

            private Guid Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(RangeResult<Guid, string> value)
            {
                // A null part is an error, unlike an Empty part, which is simply skipped.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Only parts with HasValue true take part, so merging nothing but Empty parts
                // returns Empty.
                if (value.HasValue)
                {
                    // Keeps the smaller of the two Minimums and the larger of the two Maximums,
                    // using the same comparer as the first stage.
                    if (!Any || Comparer<Guid>.Default.Compare(value.Minimum, Minimum) < 0) Minimum = value.Minimum;
                    if (!Any || Comparer<Guid>.Default.Compare(Maximum, value.Maximum) < 0) Maximum = value.Maximum;

                    Any = true;
                }
            }

            public RangeResult<Guid, string> GetResult()
            {
                // Value is derived again from the merged bounds instead of from the parts' Values.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<Guid, string>.Empty;
            }

            public void Reset()
            {
                Minimum = default(Guid);
                Maximum = default(Guid);
                Any = false;
            }


            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return GetResult();
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Casting through object accepts only RangeResult<Guid, string>. Other result
                // types throw InvalidCastException, and null falls through to Add's
                // ArgumentNullException.
                Add(((RangeResult<Guid, string>) (object) item));
            }
        }
    }
}
