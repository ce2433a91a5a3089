/*
 * Merges partial minimum results, each a ValueResult<Guid>, into one smallest Guid. The shared
 * object is reached through Instance, and its Next returns itself, so merging can repeat with the
 * same rule. Each GetAggregator call builds a new Aggregator whose nullable Value is null until a
 * result with a value arrives, so the shared object keeps no merge state. Merging only results
 * whose HasValue is false gives Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;

    internal sealed class MinNullableGuidNextAggregation : IAggregation<ValueResult<Guid>, ValueResult<Guid>>, IAggregation<IAggregationResult>
    {
        private MinNullableGuidNextAggregation()
        {
        }

        public static MinNullableGuidNextAggregation Instance
        {
            get;
        } = new MinNullableGuidNextAggregation();

        public IAggregator<ValueResult<Guid>, ValueResult<Guid>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<ValueResult<Guid>, ValueResult<Guid>> Next()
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

        private sealed class Aggregator : IAggregator<ValueResult<Guid>, ValueResult<Guid>>, IAggregator<IAggregationResult>
        {
            private Guid? Value
            {
                get;
                set;
            }

            public void Add(ValueResult<Guid> value)
            {
                if (value == null)
                {
                    // Null is refused; results without a value are skipped by the HasValue test.
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    // The incoming Guid replaces Value when none is stored yet, or when
                    // Comparer<Guid>.Default places it strictly before the stored one.
                    if (this.Value == null || Comparer<Guid>.Default.Compare(value.Value, this.Value.GetValueOrDefault()) < 0)
                    {
                        this.Value = value.Value;
                    }
                }
            }

            public ValueResult<Guid> GetResult()
            {
                if (this.Value == null)
                {
                    return ValueResult<Guid>.Empty;
                }

                return AggregationResult.Value(this.Value.GetValueOrDefault());
            }

            public void Reset()
            {
                this.Value = null;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Result types other than ValueResult<Guid> throw InvalidCastException at this
                // cast.
                ValueResult<Guid> value = (ValueResult<Guid>)item;

                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
