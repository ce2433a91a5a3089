/*
 * Finds the earliest non-null DateTime that a nullable selector returns over a stream of models,
 * skipping models whose selection is null. The Aggregator treats a null Value as nothing stored
 * yet, so it needs no separate flag. Each GetAggregator call builds an independent Aggregator that
 * reaches the selector through its owner; callers Add, read GetResult and may Reset. Next returns
 * the shared MinNullableDateTimeNextAggregation, which merges results carrying a plain DateTime.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Min, DateTime?>")]
    internal sealed class MinNullableDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<DateTime>>, IAggregation<TModel>
    {
        public MinNullableDateTimeAggregation(Func<TModel, DateTime?> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            this.Selector = selector;
        }

        private Func<TModel, DateTime?> Selector
        {
            get;
        }

        public IAggregator<TModel, ValueResult<DateTime>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<DateTime>, ValueResult<DateTime>> Next()
        {
            return MinNullableDateTimeNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MinNullableDateTimeNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<DateTime>>, IAggregator<TModel>
        {
            public Aggregator(MinNullableDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MinNullableDateTimeAggregation<TModel> Owner
            {
                get;
            }

            /// <summary>
            /// Null until the first non-null selection, then the running minimum.
            /// </summary>
            private DateTime? Value
            {
                get;
                set;
            }

            public void Add(TModel value)
            {
                DateTime? current = this.Owner.Selector(value);
                // Both operands of the lifted < are non-null by this point, so it acts as a plain
                // DateTime comparison. For selections null, C, A with A < C, Value goes null, C,
                // A.
                if (current != null && (this.Value == null || current < this.Value))
                {
                    this.Value = current;
                }
            }

            public ValueResult<DateTime> GetResult()
            {
                if (this.Value == null)
                {
                    return ValueResult<DateTime>.Empty;
                }

                // The ?? fallback is never reached, because a null Value returned Empty above.
                return AggregationResult.Value(this.Value ?? default(DateTime));
            }

            public void Reset()
            {
                this.Value = null;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
