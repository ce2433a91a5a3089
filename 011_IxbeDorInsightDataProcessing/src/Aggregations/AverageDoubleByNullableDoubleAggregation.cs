/*
 * Computes a weighted average of a double read from each model, weighted by a nullable double from
 * the same model. Each GetAggregator call returns a fresh Aggregator with its own running sums, so
 * one aggregation can serve many independent groups. Next points to the shared merge aggregation
 * that combines their partial results.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, double, double?>")]
    internal sealed class AverageDoubleByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        public AverageDoubleByNullableDoubleAggregation(Func<TModel, double> resultSelector, Func<TModel, double?> weightSelector)
        {
            // Both selectors are checked here, so a null one fails at construction rather than on
            // the first Add.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            ResultSelector = resultSelector;
            WeightSelector = weightSelector;
        }

        private Func<TModel, double> ResultSelector { get; }
        private Func<TModel, double?> WeightSelector { get; }

        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator() => new Aggregator(this);

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
            => AverageDoubleByNullableDoubleNextAggregation.Instance;

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            public Aggregator(AverageDoubleByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            private AverageDoubleByNullableDoubleAggregation<TModel> Owner { get; set; }

            /// <summary>
            /// Running sum of result times weight. The helper updates its compensation field
            /// through ref on every addition.
            /// </summary>
            private double Results { get; set; }
            private double ResultsCompensation;

            /// <summary>
            /// Running total of the weights, with its own compensation term. It is the divisor of
            /// the average and the weight reported with it.
            /// </summary>
            private double Weights { get; set; }
            private double WeightsCompensation;

            public void Add(TModel value)
            {
                double result = Owner.ResultSelector(value);
                double? weight = Owner.WeightSelector(value);

                // A null weight becomes 0, so that model changes neither sum. For example, result
                // 5 with a null weight leaves both totals as they were.
                double weightedResult = result * weight.GetValueOrDefault();

                Results = Aggregation.AddValueWithCompensation(Results, weightedResult, ref ResultsCompensation);
                Weights = Aggregation.AddValueWithCompensation(Weights, weight.GetValueOrDefault(), ref WeightsCompensation);
            }

            public WeightedResult<double, double> GetResult()
            {
                // A zero total comes from no items or from weights that cancel, such as 2 and -2,
                // and gives Empty instead of a division by zero. Otherwise (4, weight 1) and (10,
                // weight 3) give 34 / 4 = 8.5 with weight 4.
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

            IAggregationResult IAggregator<TModel>.GetResult() => GetResult();
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator() => new Aggregator(this);
        IAggregation<IAggregationResult> IAggregation<TModel>.Next() => AverageDoubleByNullableDoubleNextAggregation.Instance;
    }
}
