/*
 * Computes the plain average of a nullable double read from each model, skipping nulls and
 * reporting how many values were counted as an int weight. The aggregation keeps only the
 * selector, and each Aggregator it hands out holds its own sum and count. Next leads to the shared
 * merge step for these count-weighted results.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double?>")]
    internal sealed class AverageNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageNullableDoubleAggregation(Func<TModel, double?> resultSelector)
        {
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            ResultSelector = resultSelector;
        }

        private Func<TModel, double?> ResultSelector { get; }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator() => new Aggregator(this);

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
            => AverageNullableDoubleNextAggregation.Instance;

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            public AverageNullableDoubleAggregation<TModel> Owner { get; }

            private double Results { get; set; }
            private double ResultsCompensation;
            /// <summary>
            /// Count of non-null values seen. It is both the divisor and the reported weight.
            /// </summary>
            private int Weights { get; set; }

            public void Add(TModel value)
            {
                double? result = Owner.ResultSelector(value);
                // Only non-null values add to the sum and the count. Values 2, null and 7 average
                // to 9 / 2 = 4.5 with weight 2.
                if (result.HasValue)
                {
                    Results = Aggregation.AddValueWithCompensation(Results, result.GetValueOrDefault(), ref ResultsCompensation);
                    Weights++;
                }
            }

            public WeightedResult<double, int> GetResult()
            {
                // With no non-null values the count is 0, and Empty is returned instead of
                // dividing.
                if (Weights != 0)
                {
                    return AggregationResult.Weighted(Results / Weights, Weights);
                }

                return WeightedResult<double, int>.Empty;
            }

            public void Reset()
            {
                // Zeroes the sum, its compensation and the count so the aggregator can start a new
                // group.
                Results = 0d;
                ResultsCompensation = 0d;
                Weights = 0;
            }

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator() => new Aggregator(this);
        IAggregation<IAggregationResult> IAggregation<TModel>.Next() => AverageNullableDoubleNextAggregation.Instance;
    }
}
