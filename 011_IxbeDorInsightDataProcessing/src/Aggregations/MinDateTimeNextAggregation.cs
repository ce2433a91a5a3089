/*
 * Merges partial minimum results, each a ValueResult<DateTime>, into one earliest DateTime. The
 * single shared object is reached through Instance, and its Next returns itself, so merged results
 * can be merged again with the same rule. Each GetAggregator call builds an Aggregator with its
 * own Value and Any flag, leaving the shared object without merge state. Results whose HasValue is
 * false are skipped; if every result lacks a value, the outcome is Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class MinDateTimeNextAggregation : IAggregation<ValueResult<DateTime>, ValueResult<DateTime>>, IAggregation<IAggregationResult>
    {
        private MinDateTimeNextAggregation()
        {
        }

        public static MinDateTimeNextAggregation Instance
        {
            get;
        } = new MinDateTimeNextAggregation();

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
                // A null result is refused; results without a value are not errors and are skipped
                // below.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    if (this.Any)
                    {
                        // Only a strictly earlier value replaces the stored one; for partials C, a
                        // valueless result, then A with A < C, Value goes C, C, A.
                        if (value.Value < this.Value)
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
                // MinValue is a placeholder; with Any false, the next result with a value
                // overwrites it without comparing.
                this.Value = DateTime.MinValue;
                this.Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Other result types fail this cast with InvalidCastException.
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
