/*
 * Reduces partial maximum results, each a ValueResult<Guid>, to a single greatest Guid. The one
 * shared object lives in Instance, and its Next returns itself, so merged output can be fed
 * through the same rule again at further levels. Each GetAggregator call gives an Aggregator with
 * its own Value and Any, so the shared instance keeps no merge state. Results whose HasValue is
 * false are skipped, and if all are skipped the result is Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;

    internal sealed class MaxGuidNextAggregation : IAggregation<ValueResult<Guid>, ValueResult<Guid>>, IAggregation<IAggregationResult>
    {
        private MaxGuidNextAggregation()
        {
        }

        public static MaxGuidNextAggregation Instance
        {
            get;
        } = new MaxGuidNextAggregation();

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
            private Guid Value
            {
                get;
                set;
            }

            private bool Any
            {
                get;
                set;
            }

            public void Add(ValueResult<Guid> value)
            {
                // Null is refused; a result without a value is not an error and is ignored below.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    if (this.Any)
                    {
                        // With a stored maximum, the incoming Guid wins only when
                        // Comparer<Guid>.Default puts it strictly after the stored one.
                        if (Comparer<Guid>.Default.Compare(this.Value, value.Value) < 0)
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

            public ValueResult<Guid> GetResult()
            {
                if (!this.Any)
                {
                    return ValueResult<Guid>.Empty;
                }

                return AggregationResult.Value(this.Value);
            }

            public void Reset()
            {
                // Clearing Any is what empties the aggregator; the default Guid left in Value is
                // overwritten by the next result that has a value.
                this.Value = default(Guid);
                this.Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Any result type other than ValueResult<Guid> makes this cast throw
                // InvalidCastException.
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
