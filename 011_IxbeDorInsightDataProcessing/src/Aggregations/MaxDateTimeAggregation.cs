/*
 * Finds the latest DateTime that a selector returns over a stream of models. The aggregation
 * stores only the selector. Each GetAggregator call builds a new Aggregator that reads that
 * selector through its owner and keeps its own running maximum, so aggregators made from one
 * aggregation share no state. A caller Adds models, reads GetResult and can Reset to reuse the
 * aggregator. Next supplies the shared MaxDateTimeNextAggregation, which reduces the ValueResult
 * outputs of several such aggregators to one maximum.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Max, DateTime>")]
    internal sealed class MaxDateTimeAggregation<TModel> : IAggregation<TModel, ValueResult<DateTime>>, IAggregation<TModel>
    {
        public MaxDateTimeAggregation(Func<TModel, DateTime> selector)
        {
            if (selector == null)
            {
                throw new ArgumentNullException(nameof(selector));
            }

            this.Selector = selector;
        }

        private Func<TModel, DateTime> Selector
        {
            get;
        }

        public IAggregator<TModel, ValueResult<DateTime>> GetAggregator()
        {
            // Each call returns a fresh aggregator with no stored value.
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<DateTime>, ValueResult<DateTime>> Next()
        {
            return MaxDateTimeNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        /// <summary>
        /// The untyped interface hands out the same merge stage as the typed Next, so both paths
        /// combine results the same way.
        /// </summary>
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MaxDateTimeNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, ValueResult<DateTime>>, IAggregator<TModel>
        {
            public Aggregator(MaxDateTimeAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            public MaxDateTimeAggregation<TModel> Owner
            {
                get;
            }

            private DateTime Value
            {
                get;
                set;
            }

            /// <summary>
            /// Any separates an unset Value from a real maximum equal to DateTime.MinValue, which
            /// is also the default.
            /// </summary>
            private bool Any
            {
                get;
                set;
            }

            public void Add(TModel value)
            {
                DateTime current = this.Owner.Selector(value);
                // The first model seeds Value; later ones replace it only when strictly later, so
                // for inputs B, A, C with A < B < C the value goes B, B, C.
                if (this.Any)
                {
                    if (this.Value < current)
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

            public ValueResult<DateTime> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<DateTime>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            public void Reset()
            {
                this.Value = default(DateTime);
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
