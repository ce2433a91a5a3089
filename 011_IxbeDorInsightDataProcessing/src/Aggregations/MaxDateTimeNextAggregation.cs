/*
 * Combines several partial maximum results, each a ValueResult<DateTime>, into one overall
 * maximum. One shared object is exposed through Instance, and its Next returns that same object,
 * so merged results can be merged again by the same rule at any depth. Per-merge state lives only
 * in the Aggregator that each GetAggregator call creates, and the shared instance holds none.
 * Results whose HasValue is false are skipped, so merging only such results yields Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class MaxDateTimeNextAggregation : IAggregation<ValueResult<DateTime>, ValueResult<DateTime>>, IAggregation<IAggregationResult>
    {
        private MaxDateTimeNextAggregation()
        {
        }

        public static MaxDateTimeNextAggregation Instance
        {
            get;
        } = new MaxDateTimeNextAggregation();

        public IAggregator<ValueResult<DateTime>, ValueResult<DateTime>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<ValueResult<DateTime>, ValueResult<DateTime>> Next()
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

        private sealed class Aggregator : IAggregator<ValueResult<DateTime>, ValueResult<DateTime>>, IAggregator<IAggregationResult>
        {
            private DateTime Value
            {
                get;
                set;
            }

            private bool Any
            {
                get;
                set;
            }

            public void Add(ValueResult<DateTime> value)
            {
                // A null result is rejected, whereas a result without a value is simply passed
                // over below.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    // For partials B, a valueless result, then C with B < C, the stored value goes
                    // B, B, C.
                    if (this.Any)
                    {
                        if (this.Value < value.Value)
                        {
                            this.Value = value.Value;
                        }
                    }
                    else
                    {
                        this.Value = value.Value;
                        this.Any = true;
                    }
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
                // The MinValue written here is a placeholder: with Any false, the next result
                // carrying a value overwrites it without a comparison.
                this.Value = DateTime.MinValue;
                this.Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Only ValueResult<DateTime> passes this cast; any other result type throws
                // InvalidCastException before Add is reached.
                ValueResult<DateTime> value = (ValueResult<DateTime>)item;

                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
