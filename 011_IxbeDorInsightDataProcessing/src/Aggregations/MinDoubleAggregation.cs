/*
 * Finds the smallest double among models in two stages. MinDoubleAggregation runs its selector
 * over each model inside its own Aggregator and reports a ValueResult<double>. Its Next returns
 * the shared MinDoubleNextAggregation, whose Aggregator merges those results into one and skips
 * empty ones. That stage returns itself from Next, so merged results can be merged again. In both
 * stages NaN outranks every number: once NaN is taken it is never replaced, so any NaN input makes
 * the whole result NaN.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// First stage: keeps the required selector, and each GetAggregator call returns a separate
    /// Aggregator with its own running minimum.
    /// </summary>
    [DebuggerDisplay(@"<Min, double>")]
    internal sealed class MinDoubleAggregation<TModel> : IAggregation<TModel, ValueResult<double>>, IAggregation<TModel>
    {
        public MinDoubleAggregation(Func<TModel, double> selector)
        {
            if (selector == null) throw new ArgumentNullException(nameof(selector));

            this.Selector = selector;
        }

        private Func<TModel, double> Selector { get; }

        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            return MinDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return MinDoubleNextAggregation.Instance;
        }


        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(MinDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
            }

            public MinDoubleAggregation<TModel> Owner { get; }

            private double Value { get; set; }

            /// <summary>
            /// A separate flag is needed because Value starts at 0, which would otherwise beat
            /// every positive input; for inputs 6 and 9 the minimum must be 6.
            /// </summary>
            private bool Any { get; set; }

            public void Add(TModel value)
            {
                var current = this.Owner.Selector(value);
                if (this.Any)
                {
                    // current < Value is false whenever either side is NaN. The IsNaN(current)
                    // check makes an incoming NaN win, and after that no number replaces it.
                    // Traces: 3, NaN, 1 gives NaN; 1, NaN gives NaN; 2, 5 gives 2.
                    if ((current < this.Value) || double.IsNaN(current))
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

            public ValueResult<double> GetResult()
            {
                // With no Add since construction or the last Reset, the result is Empty, not 0.
                return this.Any ? AggregationResult.Value(this.Value) : ValueResult<double>.Empty;
            }

            public void Reset()
            {
                // Clears both fields, so the next Add seeds the minimum instead of comparing
                // against an old run.
                this.Value = default;
                this.Any = false;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }


    /// <summary>
    /// Combining stage, reached through the Instance singleton. It keeps no running state of its
    /// own.
    /// </summary>
    internal sealed class MinDoubleNextAggregation : IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
    {
        private MinDoubleNextAggregation()
        {
        }

        public IAggregator<ValueResult<double>, ValueResult<double>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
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


        public static MinDoubleNextAggregation Instance { get; } = new MinDoubleNextAggregation();


        private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
        {
            private double Value { get; set; }

            private bool Any { get; set; }

            public void Add(ValueResult<double> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                // Empty results are skipped, so an aggregator that saw no models adds nothing:
                // merging Empty and 7 gives 7.
                if (value.HasValue)
                {
                    if (this.Any)
                    {
                        // Uses the same NaN rule as the first stage, so one NaN partial minimum
                        // makes the merged minimum NaN.
                        if ((value.Value < this.Value) || double.IsNaN(value.Value))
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

            public ValueResult<double> GetResult()
            {
                return this.Any ? AggregationResult.Value(this.Value) : ValueResult<double>.Empty;
            }

            public void Reset()
            {
                this.Value = default;
                this.Any = false;
            }

            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // The cast throws InvalidCastException if the item is not a ValueResult<double>.
                var value = (ValueResult<double>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
