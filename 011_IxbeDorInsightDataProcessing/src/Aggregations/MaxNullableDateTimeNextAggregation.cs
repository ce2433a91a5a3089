/*
 * Merges partial maximum results, each a ValueResult<DateTime>, into one latest DateTime. Instance
 * holds the single shared object, and Next returns it again so merging can repeat at deeper
 * levels. Every GetAggregator call gives a new Aggregator whose nullable Value stays null until a
 * result with a value arrives, so the shared object holds no merge state. Merging only results
 * whose HasValue is false yields Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class MaxNullableDateTimeNextAggregation : IAggregation<ValueResult<DateTime>, ValueResult<DateTime>>, IAggregation<IAggregationResult>
    {
        private MaxNullableDateTimeNextAggregation()
        {
        }

        public static MaxNullableDateTimeNextAggregation Instance
        {
            get;
        } = new MaxNullableDateTimeNextAggregation();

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
            private DateTime? Value
            {
                get;
                set;
            }

            public void Add(ValueResult<DateTime> value)
            {
                if (value == null)
                {
                    // Null results are refused; valueless ones are skipped by the HasValue test.
                    throw new ArgumentNullException(nameof(value));
                }

                // A result replaces Value when none is stored yet or when it is strictly later;
                // for B, a valueless result, then C with B < C, Value goes B, B, C.
                if (value.HasValue && (this.Value == null || this.Value.GetValueOrDefault() < value.Value))
                {
                    this.Value = value.Value;
                }
            }

            public ValueResult<DateTime> GetResult()
            {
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

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Only ValueResult<DateTime> survives this cast; other result types throw
                // InvalidCastException.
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
