/*
 * Merges count-weighted averages into one overall average whose weight is the total count. A
 * single stateless Instance is shared, and GetAggregator creates an Aggregator that holds the
 * sums. Next returns the same instance, so merges can repeat.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageNullableDoubleNextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageNullableDoubleNextAggregation() { }

        public static AverageNullableDoubleNextAggregation Instance { get; } = new AverageNullableDoubleNextAggregation();

        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator() => new Aggregator();

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next() => this;

        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }

            private double Results { get; set; }
            private double ResultsCompensation;

            private int Weights { get; set; }

            public void Add(WeightedResult<double, int> value)
            {
                // Null throws. A result without a value is skipped and adds no count.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // Scaling each average by its count recovers the group sum. For example, (4,
                    // count 2) and (10, count 1) merge to (8 + 10) / 3 = 6 with weight 3.
                    double weightedResult = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                    Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                // A zero total count returns Empty instead of dividing.
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0;
            }

            /// <summary>
            /// The untyped entry casts the item to the int-weighted result, then runs the typed
            /// Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, int>)item);
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator() => new Aggregator();
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next() => this;
    }
}
