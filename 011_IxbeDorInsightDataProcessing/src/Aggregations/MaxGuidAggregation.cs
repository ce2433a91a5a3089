/*
 * Finds the greatest Guid that a selector returns over a stream of models, using Guid's own
 * ordering. The aggregation keeps only the selector. Each GetAggregator call creates a separate
 * Aggregator that calls the selector through its owner and tracks its own maximum. Callers Add
 * models, read GetResult and may Reset to start again. Next yields the shared
 * MaxGuidNextAggregation, which reduces the ValueResult outputs of many aggregators to one
 * maximum.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("<Max, Guid>")]
    internal sealed class MaxGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Guid>>, IAggregation<TModel>
    {
        public MaxGuidAggregation(Func<TModel, Guid> selector)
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
            return MaxGuidNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// The untyped Next returns the same merge stage as the typed one.
        /// </summary>
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxGuidNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<Guid>>, IAggregator<TModel>
        {
            public Aggregator(MaxGuidAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MaxGuidAggregation<TModel> Owner
            {
                get;
            }

            private Guid Value
            {
                get;
                set;
            }

            /// <summary>
            /// Any separates an unset Value from a stored maximum equal to default(Guid).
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
                    // Guid has no < operator here, so Comparer<Guid>.Default orders the values. A
                    // negative result means the new Guid sorts after the stored one and takes its
                    // place, while an equal Guid leaves Value alone.
                    if (Comparer<Guid>.Default.Compare(this.Value, current) < 0)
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
                    // No models added means Empty rather than default(Guid).
                    return ValueResult<Guid>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            public void Reset()
            {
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
