/*
 * Merges partial weighted averages of type WeightedResult<double, double> coming from
 * AverageInt32ByNullableDoubleAggregation. The shared Instance creates independent Aggregator
 * objects. Each Aggregator turns an incoming average back into its weighted sum by multiplying by
 * the weight, then adds that sum and the weight into compensated totals. GetResult divides the
 * totals and keeps the total weight. Next returns this same instance for further merge levels.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class AverageInt32ByNullableDoubleNextAggregation : IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageInt32ByNullableDoubleNextAggregation()
        {
        }

        /// <summary>
        /// The aggregation holds no state, so a single instance is shared; each Aggregator carries
        /// its own totals.
        /// </summary>
        public static AverageInt32ByNullableDoubleNextAggregation Instance { get; } = new AverageInt32ByNullableDoubleNextAggregation();

        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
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

        private sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            private double ResultsCompensation;
            private double WeightsCompensation;

            private double Results
            {
                get;
                set;
            }

            private double Weights
            {
                get;
                set;
            }

            public void Add(WeightedResult<double, double> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Partials without a value add nothing. Example: (1.5, weight 2) and (3.0, weight
                // 2) give Results 3 + 6 = 9 and Weights 4, an average of 2.25.
                if (value.HasValue)
                {
                    var product = value.Value * value.Weight;
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, product, ref this.ResultsCompensation);
                    this.Weights = Aggregation.AddValueWithCompensation(this.Weights, value.Weight, ref this.WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                // Returns Empty when the merged weights total exactly zero, including when every
                // partial was skipped.
                if (this.Weights != 0)
                {
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                this.Results = default;
                this.ResultsCompensation = default;
                this.Weights = default;
                this.WeightsCompensation = default;
            }

            /// <summary>
            /// A non-matching result type fails the cast with InvalidCastException; a null item
            /// reaches Add and throws ArgumentNullException there.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, double>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
