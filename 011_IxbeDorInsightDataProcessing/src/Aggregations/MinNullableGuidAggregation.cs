/*
 * Finds the smallest non-null Guid that a nullable selector returns over a stream of models,
 * skipping null selections. The Aggregator uses a null Value to mean nothing is stored. Each
 * GetAggregator call creates a separate Aggregator that calls the selector through its owner.
 * Callers Add models, read GetResult and may Reset. Next gives the shared
 * MinNullableGuidNextAggregation, whose inputs and output are ValueResult<Guid> with no nullable
 * layer.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerDisplay("<Min, Guid?>")]
    internal sealed class MinNullableGuidAggregation<TModel> : IAggregation<TModel, ValueResult<Guid>>, IAggregation<TModel>
    {
        public MinNullableGuidAggregation(Func<TModel, Guid?> selector)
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
            return MinNullableGuidNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MinNullableGuidNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<Guid>>, IAggregator<TModel>
        {
            public Aggregator(MinNullableGuidAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MinNullableGuidAggregation<TModel> Owner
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
                    // The null test short-circuits first, so Comparer<Guid?>.Default sees two
                    // non-null values and orders them as Guid does. A negative result means
                    // current sorts earlier and replaces Value.
                    if (this.Value == null || Comparer<Guid?>.Default.Compare(current, this.Value) < 0)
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

                // The ?? fallback is never reached, since a null Value returned Empty above.
                return AggregationResult.Value(this.Value ?? default(Guid));
            }

            public void Reset()
            {
                // A null Value is the empty state, so this alone readies the aggregator for reuse.
                this.Value = null;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
