/*
 * Computes a weighted average of an int value per model item, weighted by a nullable double from
 * the same item. Aggregator objects from GetAggregator read both selectors for each item and treat
 * a null weight as 0. They keep compensated running sums of value times weight and of the weights;
 * GetResult divides these and returns the total weight as well. Next hands the partial results to
 * the shared AverageInt32ByNullableDoubleNextAggregation for merging.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Average, int, double?>")]
    internal sealed class AverageInt32ByNullableDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required; a null one throws at construction.
        /// </summary>
        public AverageInt32ByNullableDoubleAggregation(Func<TModel, int> resultSelector, Func<TModel, double?> weightSelector)
        {
            if (resultSelector == null)
            {
                throw new ArgumentNullException(nameof(resultSelector));
            }

            if (weightSelector == null)
            {
                throw new ArgumentNullException(nameof(weightSelector));
            }

            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }

        private Func<TModel, int> ResultSelector
        {
            get;
        }

        private Func<TModel, double?> WeightSelector
        {
            get;
        }

        /// <summary>
        /// Each call gives an independent Aggregator; the aggregators share only the selectors of
        /// this instance.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageInt32ByNullableDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageInt32ByNullableDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            /// <summary>
            /// Correction values handed by ref to AddValueWithCompensation, one per running sum,
            /// and cleared together with their sums in Reset.
            /// </summary>
            private double ResultsCompensation;
            private double WeightsCompensation;

            public Aggregator(AverageInt32ByNullableDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            private AverageInt32ByNullableDoubleAggregation<TModel> Owner
            {
                get;
                set;
            }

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

            public void Add(TModel value)
            {
                var result = this.Owner.ResultSelector(value);
                var weight = this.Owner.WeightSelector(value);

                // A null weight becomes 0, so the item adds nothing to either sum, though its
                // result selector still runs. Example: items (4, 2.5) and (7, null) give Results
                // 10 and Weights 2.5, an average of 4.
                var product = result * (weight ?? 0);
                this.Results = Aggregation.AddValueWithCompensation(this.Results, product, ref this.ResultsCompensation);
                this.Weights = Aggregation.AddValueWithCompensation(this.Weights, weight ?? 0, ref this.WeightsCompensation);
            }

            public WeightedResult<double, double> GetResult()
            {
                // Returns Empty when the weights sum to exactly zero, for example with no items,
                // with only null or zero weights, or with weights that cancel. Otherwise the
                // average is returned with its total weight.
                if (this.Weights != 0)
                {
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Clears both sums and their compensation values so the aggregator starts fresh.
            /// </summary>
            public void Reset()
            {
                this.Results = default;
                this.ResultsCompensation = default;
                this.Weights = default;
                this.WeightsCompensation = default;
            }

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
