/*
 * Computes a weighted average where both the value and the weight read from each model are
 * nullable doubles. Nulls are turned into 0 before summing. Each GetAggregator call returns a
 * fresh Aggregator with compensated sums of weighted values and of weights, and Next returns the
 * shared merge aggregation that combines the partial results.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double?, double?>")]
    internal sealed class AverageNullableDoubleByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageNullableDoubleByNullableDoubleAggregation(Func<TModel, double?> resultSelector, Func<TModel, double?> weightSelector)
        {
            // Both selectors are required and are checked before being stored.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double?> ResultSelector { get; }
        private Func<TModel, double?> WeightSelector { get; }

        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator() => new Aggregator(this);

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
            => AverageNullableDoubleByNullableDoubleNextAggregation.Instance;

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableDoubleByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            private AverageNullableDoubleByNullableDoubleAggregation<TModel> Owner { get; set; }

            private double Results { get; set; }
            private double ResultsCompensation;

            /// <summary>
            /// Total of the weights, which is the divisor of the average and the weight of the
            /// result.
            /// </summary>
            private double Weights { get; set; }
            private double WeightsCompensation;

            public void Add(TModel value)
            {
                double? result = Owner.ResultSelector(value);
                double? weight = Owner.WeightSelector(value);

                // A null weight removes the model from both sums. A null value that has a weight
                // adds 0 to the weighted sum but still adds its weight. For example, (null, 1),
                // (3, null) and (8, 3) give 24 / 4 = 6 with weight 4.
                double weightedResult = result.GetValueOrDefault() * weight.GetValueOrDefault();

                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                Weights = Aggregation.AddValueWithCompensation(Weights, weight.GetValueOrDefault(), ref WeightsCompensation);
            }

            public WeightedResult<double, double> GetResult()
            {
                // Empty is returned when the weights total 0, which covers no items, all-null
                // weights and cancelling weights.
                if (Weights != 0d)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            public void Reset()
            {
                // Clears both sums and their compensation terms.
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0d;
                WeightsCompensation = 0d;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator() => new Aggregator(this);
        IAggregation<IAggregationResult> IAggregation<TModel>.Next() => AverageNullableDoubleByNullableDoubleNextAggregation.Instance;
    }
}
