/*
 * Merges partial minimum results, each a ValueResult<DateTime>, into one earliest DateTime.
 * Instance holds the single shared object, and Next returns it again, so merging can repeat at
 * further levels. Each GetAggregator call yields a new Aggregator whose nullable Value stays null
 * until a result with a value arrives, and the shared object holds no state. Merging only results
 * whose HasValue is false gives Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class MinNullableDateTimeNextAggregation : IAggregation<ValueResult<DateTime>, ValueResult<DateTime>>, IAggregation<IAggregationResult>
    {
        private MinNullableDateTimeNextAggregation()
        {
        }

        public static MinNullableDateTimeNextAggregation Instance
        {
            get;
        } = new MinNullableDateTimeNextAggregation();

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
                    // Null results are refused; valueless ones fail the HasValue test and are
                    // skipped.
                    throw new ArgumentNullException(nameof(value));
                }

                // A result replaces Value when none is stored or when it is strictly earlier; for
                // C, a valueless result, then A with A < C, Value goes C, C, A.
                if (value.HasValue && (this.Value == null || value.Value < this.Value.GetValueOrDefault()))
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
                // Other result types throw InvalidCastException at this cast.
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
