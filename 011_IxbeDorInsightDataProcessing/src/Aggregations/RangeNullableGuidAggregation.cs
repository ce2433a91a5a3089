/*
 * Finds the lowest and highest Guid over models whose selected value may be null, ordered by
 * Comparer<Guid>.Default. RangeNullableGuidAggregation<TModel> builds a new Aggregator per caller,
 * which skips null selections and tracks bounds over the rest. The result is a RangeResult with
 * Value from Aggregation.RangeValue, or Empty when every selection was null or nothing was added.
 * Next returns the shared RangeNullableGuidNextAggregation, which combines partial RangeResults
 * into one range. Each aggregator owns its state, so reuse needs Reset.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    // Guid || Guid?

    [DebuggerDisplay("<Range, Guid?>")]
    internal sealed class RangeNullableGuidAggregation<TModel> : IAggregation<TModel, RangeResult<Guid, string>>, IAggregation<TModel>
    {
        public RangeNullableGuidAggregation(Func<TModel, Guid?> selector)
        {
            // A null selector throws here, at construction time.
            Selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        public Func<TModel, Guid?> Selector { get; }

        public IAggregator<TModel, RangeResult<Guid, string>> GetAggregator()
        {
            // Each caller gets its own Aggregator, so bounds are never shared between groupings.
            return new Aggregator(this);
        }

        public IAggregation<RangeResult<Guid, string>, RangeResult<Guid, string>> Next()
        {
            // The same stateless merge instance serves every aggregation of this kind.
            return RangeNullableGuidNextAggregation.Instance;
        }


        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            // The untyped interface hands out the same Aggregator as the typed method.
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return RangeNullableGuidNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, RangeResult<Guid, string>>, IAggregator<TModel>
        {
            public Aggregator(RangeNullableGuidAggregation<TModel> owner)
            {
                Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            }

            public RangeNullableGuidAggregation<TModel> Owner { get; }

            /// <summary>
            /// Only meaningful after Any is set; Guid's default is never reported as a bound.
            /// </summary>
            private Guid Minimum { get; set; }

            private Guid Maximum { get; set; }

            private bool Any { get; set; }


            public void Add(TModel value)
            {
                var selectedValue = Owner.Selector(value);
                // A null selection is skipped entirely and does not set Any. Example: selections
                // null, g, null give a range of g to g; all null gives Empty.
                if (selectedValue != null)
                {
                    // After the null check, GetValueOrDefault returns the actual Guid. The first
                    // non-null value seeds both bounds; later ones move Minimum down or Maximum up
                    // under Comparer<Guid>.Default.
                    if (!Any || Comparer<Guid>.Default.Compare(selectedValue.GetValueOrDefault(), Minimum) < 0) Minimum = selectedValue.GetValueOrDefault();
                    if (!Any || Comparer<Guid>.Default.Compare(Maximum, selectedValue.GetValueOrDefault()) < 0) Maximum = selectedValue.GetValueOrDefault();

                    Any = true;
                }
            }

            public RangeResult<Guid, string> GetResult()
            {
                // Empty comes back when no non-null Guid was seen.
                return Any
                    ? AggregationResult.Range(Minimum, Maximum, Aggregation.RangeValue(Minimum, Maximum))
                    : RangeResult<Guid, string>.Empty;
            }

            public void Reset()
            {
                // Resetting allows the same aggregator to start a new range.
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



    internal sealed class RangeNullableGuidNextAggregation :
        IAggregation<RangeResult<Guid, string>, RangeResult<Guid, string>>, IAggregation<IAggregationResult>
    {
        private RangeNullableGuidNextAggregation() { }


        /// <summary>
        /// Single shared instance, created once; the private constructor prevents others.
        /// </summary>
        public static RangeNullableGuidNextAggregation Instance { get; } = new RangeNullableGuidNextAggregation();

        public IAggregator<RangeResult<Guid, string>, RangeResult<Guid, string>> GetAggregator()
        {
            return new Aggregator();
        }

        /// <summary>
        /// Returns itself, so merging can be repeated over already merged results.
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
                // A null part throws, whereas an Empty part is a normal input that adds nothing.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Parts without a value, such as those from all-null groups, are ignored and leave
                // Any unchanged.
                if (value.HasValue)
                {
                    // The merged range spans the smallest incoming Minimum to the largest incoming
                    // Maximum, compared with Comparer<Guid>.Default.
                    if (!Any || Comparer<Guid>.Default.Compare(value.Minimum, Minimum) < 0) Minimum = value.Minimum;
                    if (!Any || Comparer<Guid>.Default.Compare(Maximum, value.Maximum) < 0) Maximum = value.Maximum;

                    Any = true;
                }
            }

            public RangeResult<Guid, string> GetResult()
            {
                // Value is rebuilt from the merged bounds.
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
                // Only a RangeResult<Guid, string> survives the cast. Other result types throw
                // InvalidCastException, and null goes on to Add, which throws.
                Add(((RangeResult<Guid, string>) (object) item));
            }
        }
    }
}
