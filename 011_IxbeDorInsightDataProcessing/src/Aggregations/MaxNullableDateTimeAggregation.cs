/*
 * Finds the latest non-null DateTime that a nullable selector returns over a stream of models,
 * ignoring models whose selection is null. Instead of a separate flag, the Aggregator uses a null
 * Value to mean nothing is stored yet. Each GetAggregator call builds an independent Aggregator
 * that reaches the selector through its owner; callers Add, read GetResult and may Reset. Next
 * returns the shared MaxNullableDateTimeNextAggregation to merge several results, which carry a
 * plain DateTime.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Max, DateTime?>")]
    internal sealed class MaxNullableDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<DateTime>>, IAggregation<TModel>
    {
        public MaxNullableDateTimeAggregation(Func<TModel, DateTime?> selector)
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

        /// <summary>
        /// The merge stage works on ValueResult&lt;DateTime&gt;, so nullability is already gone at
        /// that level.
        /// </summary>
        public IAggregation<ValueResult<DateTime>, ValueResult<DateTime>> Next()
        {
            return MaxNullableDateTimeNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxNullableDateTimeNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<DateTime>>, IAggregator<TModel>
        {
            public Aggregator(MaxNullableDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MaxNullableDateTimeAggregation<TModel> Owner
            {
                get;
            }

            /// <summary>
            /// Null until the first non-null selection; afterwards the running maximum.
            /// </summary>
            private DateTime? Value
            {
                get;
                set;
            }

            public void Add(TModel value)
            {
                DateTime? current = this.Owner.Selector(value);
                // Null selections never change Value. For selections null, B, A with A < B, Value
                // goes null, B, B.
                if (current != null && (this.Value == null || this.Value.GetValueOrDefault() < current))
                {
                    this.Value = current;
                }
            }

            public ValueResult<DateTime> GetResult()
            {
                // Empty covers both an aggregator with no models and one whose selections were all
                // null.
                if (this.Value == null)
                {
                    return ValueResult<DateTime>.Empty;
                }

                return AggregationResult.Value(this.Value.GetValueOrDefault());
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
