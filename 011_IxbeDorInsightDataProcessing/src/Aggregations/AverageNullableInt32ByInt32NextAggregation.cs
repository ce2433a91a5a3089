/*
 * Merges partial results of type WeightedResult<double, int> from
 * AverageNullableInt32ByInt32Aggregation. The shared Instance creates Aggregator objects. Each
 * Aggregator multiplies an incoming average by its int weight to recover the weighted sum, adds
 * that to a compensated double total, and adds the weight to an int total. GetResult divides the
 * two totals. Next returns this instance for further merge levels.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class AverageNullableInt32ByInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {

        private AverageNullableInt32ByInt32NextAggregation()
        {
        }

        /// <summary>
        /// The aggregation holds no state, so one shared instance serves every merge.
        /// </summary>
        public static AverageNullableInt32ByInt32NextAggregation Instance { get; } = new AverageNullableInt32ByInt32NextAggregation();

        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator()
        {
            return new Aggregator();
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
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

        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            /// <summary>
            /// The compensation applies only to the double Results; Weights is summed as an int.
            /// </summary>
            private double ResultsCompensation;

            private double Results
            {
                get;
                set;
            }

            private int Weights
            {
                get;
                set;
            }

            public void Add(WeightedResult<double, int> value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Partials without a value are skipped. Example: (1.6, weight 5) and (4.0, weight
                // 1) give Results 8 + 4 = 12 and Weights 6, an average of 2.0.
                if (value.HasValue)
                {
                    var result = (value.Value * value.Weight);
                    this.Results = Aggregation.AddValueWithCompensation(this.Results, result, ref this.ResultsCompensation);
                    this.Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                if (this.Weights != 0)
                {
                    // The double total divided by the int total yields a double. Empty is returned
                    // when the weights total zero.
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                this.Results = default;
                this.ResultsCompensation = default;
                this.Weights = default;
            }

            /// <summary>
            /// A wrong result type throws InvalidCastException at the cast; null is rejected by
            /// Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var value = (WeightedResult<double, int>)item;
                this.Add(value);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
