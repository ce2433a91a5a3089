/*
 * Finds the greatest non-null Guid that a nullable selector returns over a stream of models,
 * skipping null selections. The Aggregator uses a null Value to mean nothing is stored. Each
 * GetAggregator call creates a separate Aggregator that calls the selector through its owner.
 * Callers Add models, read GetResult and may Reset. Next gives the shared
 * MaxNullableGuidNextAggregation, whose inputs and output are ValueResult<Guid> with no nullable
 * layer left.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("<Max, Guid?>")]
    internal sealed class MaxNullableGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Guid>>, IAggregation<TModel>
    {
        public MaxNullableGuidAggregation(Func<TModel, Guid?> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            this.Selector = selector;
        }

        private Func<TModel, Guid?> Selector
        {
            get;
        }

        public IAggregator<TModel, ValueResult<Guid>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<Guid>, ValueResult<Guid>> Next()
        {
            return MaxNullableGuidNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxNullableGuidNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<Guid>>, IAggregator<TModel>
        {
            public Aggregator(MaxNullableGuidAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MaxNullableGuidAggregation<TModel> Owner
            {
                get;
            }

            private Guid? Value
            {
                get;
                set;
            }

            public void Add(TModel value)
            {
                Guid? current = this.Owner.Selector(value);
                if (current != null)
                {
                    // The null test runs first, so Comparer<Guid?>.Default only compares two
                    // non-null values, ordering them as Guid does. A negative result means current
                    // sorts later and replaces Value.
                    if (this.Value == null || Comparer<Guid?>.Default.Compare(this.Value, current) < 0)
                    {
                        this.Value = current;
                    }
                }
            }

            public ValueResult<Guid> GetResult()
            {
                if (this.Value == null)
                {
                    return ValueResult<Guid>.Empty;
                }

                // The ?? fallback is never reached, since a null Value returned Empty above; it
                // only unwraps the Guid.
                return AggregationResult.Value(this.Value ?? default(Guid));
            }

            public void Reset()
            {
                // A null Value is the empty state, so this alone makes the aggregator reusable.
                this.Value = null;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
