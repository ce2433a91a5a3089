/*
 * Merges partial averages carrying int weights into one weighted average whose weight stays an
 * int. Instance is the single shared, stateless object, and the sums live in each Aggregator that
 * GetAggregator creates. Next returns this same instance, so the merge can be applied to its own
 * output.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageNullableDoubleByNullableInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        private AverageNullableDoubleByNullableInt32NextAggregation() { }

        public static AverageNullableDoubleByNullableInt32NextAggregation Instance { get; } = new AverageNullableDoubleByNullableInt32NextAggregation();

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
                // Null throws, and a result with no value is skipped.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // Each part is turned back into value times weight. For example, (2, weight 3)
                    // and (7, weight 1) merge to (6 + 7) / 4 = 3.25 with weight 4.
                    double weightedResult = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                    Weights += value.Weight;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                // With a zero int total the merge yields Empty.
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
            /// The untyped Add casts to the int-weighted result and forwards it to the typed Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, int>)item);
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator() => new Aggregator();
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next() => this;
    }
}
