/*
 * Finds the smallest Guid that a selector returns over a stream of models, ordered by Guid's own
 * comparison. The aggregation stores only the selector. Each GetAggregator call makes an
 * independent Aggregator that calls the selector through its owner and tracks its own minimum.
 * Callers Add models, read GetResult and may Reset to reuse the aggregator. Next supplies the
 * shared MinGuidNextAggregation, which reduces the ValueResult outputs of several aggregators to
 * one minimum.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("<Min, Guid>")]
    internal sealed class MinGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Guid>>, IAggregation<TModel>
    {
        public MinGuidAggregation(Func<TModel, Guid> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            this.Selector = selector;
        }

        private Func<TModel, Guid> Selector
        {
            get;
        }

        public IAggregator<TModel, ValueResult<Guid>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Guid>, ValueResult<Guid>> Next()
        {
            return MinGuidNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// The untyped Next hands out the same merge stage as the typed one.
        /// </summary>
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MinGuidNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<Guid>>, IAggregator<TModel>
        {
            public Aggregator(MinGuidAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MinGuidAggregation<TModel> Owner
            {
                get;
            }

            private Guid Value
            {
                get;
                set;
            }

            /// <summary>
            /// Any separates an unset Value from a real minimum equal to default(Guid).
            /// </summary>
            private bool Any
            {
                get;
                set;
            }

            public void Add(TModel value)
            {
                Guid current = this.Owner.Selector(value);
                if (this.Any)
                {
                    // Comparer<Guid>.Default orders the Guids. A negative result means current
                    // sorts before the stored minimum and replaces it, while an equal Guid changes
                    // nothing.
                    if (Comparer<Guid>.Default.Compare(current, this.Value) < 0)
                    {
                        this.Value = current;
                    }
                }
                else
                {
                    this.Value = current;
                    this.Any = true;
                }
            }

            public ValueResult<Guid> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<Guid>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            public void Reset()
            {
                // Clearing Any is what empties the aggregator; the next Add seeds Value without a
                // comparison.
                this.Value = default(Guid);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
