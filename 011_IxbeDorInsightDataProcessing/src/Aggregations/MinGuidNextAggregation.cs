/*
 * Reduces partial minimum results, each a ValueResult<Guid>, to one smallest Guid. The shared
 * object sits in Instance, and its Next returns itself, so merged output can pass through the same
 * rule again. Each GetAggregator call creates an Aggregator with its own Value and Any, so the
 * shared object keeps no merge state. Results whose HasValue is false are skipped, and when all
 * are skipped the outcome is Empty.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Collections.Generic;

    internal sealed class MinGuidNextAggregation : IAggregation<ValueResult<Guid>, ValueResult<Guid>>, IAggregation<IAggregationResult>
    {
        private MinGuidNextAggregation()
        {
        }

        public static MinGuidNextAggregation Instance
        {
            get;
        } = new MinGuidNextAggregation();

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
                // Null is refused; a result without a value is ignored below.
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.HasValue)
                {
                    if (this.Any)
                    {
                        // Once a minimum is stored, the incoming Guid wins only if
                        // Comparer<Guid>.Default places it strictly before the stored one.
                        if (Comparer<Guid>.Default.Compare(value.Value, this.Value) < 0)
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
                // With Any false, the default Guid left here is never reported; GetResult returns
                // Empty until a result with a value arrives.
                this.Value = default(Guid);
                this.Any = false;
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
