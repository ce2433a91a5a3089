/*
 * Combines partial weighted averages, each carrying its average and total double weight, into a
 * single weighted average. One stateless Instance is shared through a private constructor, and
 * state lives only in the Aggregator objects that GetAggregator creates. Next returns the same
 * instance, so merged results can be merged again.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageNullableDoubleByDoubleNextAggregation :
        IAggregation<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregation<IAggregationResult>
    {
        private AverageNullableDoubleByDoubleNextAggregation() { }

        public static AverageNullableDoubleByDoubleNextAggregation Instance { get; } = new AverageNullableDoubleByDoubleNextAggregation();

        public IAggregator<WeightedResult<double, double>, WeightedResult<double, double>> GetAggregator() => new Aggregator();

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next() => this;

        private sealed class Aggregator : IAggregator<WeightedResult<double, double>, WeightedResult<double, double>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }

            private double Results { get; set; }
            private double ResultsCompensation;

            private double Weights { get; set; }
            private double WeightsCompensation;

            public void Add(WeightedResult<double, double> value)
            {
                // Null input throws. A WeightedResult without a value is ignored entirely, adding
                // neither value nor weight.
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    // Each average is scaled back to its weighted sum before adding. For example,
                    // (2, weight 4) and (5, weight 2) merge to (8 + 10) / 6 = 3 with weight 6.
                    double weightedResult = value.Value * value.Weight;

                    Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                    Weights = Aggregation.AddValueWithCompensation(Weights, value.Weight, ref WeightsCompensation);
                }
            }

            public WeightedResult<double, double> GetResult()
            {
                // If no weight was accumulated, the merge result is Empty.
                if (Weights != 0d)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0d;
                WeightsCompensation = 0d;
            }

            /// <summary>
            /// The untyped Add casts to the typed result and reuses the typed rules.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item) => Add((WeightedResult<double, double>)item);
            IAggregationResult IAggregator<IAggregationResult>.GetResult() => GetResult();
        }

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator() => new Aggregator();
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next() => this;
    }
}
