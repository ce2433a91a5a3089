/*
 * Merges partial results of type WeightedResult<double, int> from
 * AverageInt32ByNullableInt32Aggregation. The shared Instance creates Aggregator objects. Each
 * Aggregator rebuilds a partial's weighted sum as average times weight and adds it to a
 * compensated double total, and adds the int weight to an int total. GetResult divides the two.
 * Next returns the same instance, so further merge levels reuse it.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;

    internal sealed class AverageInt32ByNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageInt32ByNullableInt32NextAggregation()
        {
        }

        /// <summary>
        /// The aggregation holds no state and is shared; each Aggregator owns its totals.
        /// </summary>
        public static AverageInt32ByNullableInt32NextAggregation Instance { get; } = new AverageInt32ByNullableInt32NextAggregation();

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
            /// Only the double sum of products has a compensation value; the int weight total is
            /// added directly.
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

                // Partials without a value are skipped. Since Value is a double and Weight an int,
                // the product is a double; for example, (2.5, weight 4) rebuilds a weighted sum of
                // 10.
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
                    // A double divided by an int gives a double. For example, partials (2.5, 4)
                    // and (1.0, 2) give 12 over 6, which is 2.0. Empty is returned when the weight
                    // total is zero.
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
            /// The cast throws InvalidCastException for another result type; a null item is
            /// rejected by Add.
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
