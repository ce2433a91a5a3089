/*
 * Computes a weighted average of an int value per model item, weighted by a double taken from the
 * same item. The aggregation holds the two selectors and hands out Aggregator objects. Each
 * Aggregator reads both selectors in Add and keeps a running sum of value times weight and a
 * running sum of weights; GetResult divides the first by the second. Next supplies the shared
 * AverageInt32ByDoubleNextAggregation, which merges the partial results this stage produces. Both
 * sums go through Aggregation.AddValueWithCompensation, each with its own compensation field.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("<Average, int, double>")]
    internal sealed class AverageInt32ByDoubleAggregation<TModel> : IAggregation<TModel, WeightedResult<double, double>>, IAggregation<TModel>
    {
        /// <summary>
        /// Both selectors are required, so a null one fails here at construction rather than later
        /// on the first Add.
        /// </summary>
        public AverageInt32ByDoubleAggregation(Func<TModel, int> resultSelector, Func<TModel, double> weightSelector)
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

        private Func<TModel, double> WeightSelector
        {
            get;
        }

        /// <summary>
        /// Each call returns a new Aggregator with its own sums, so separate groups never share
        /// running state; all of them read the selectors of this instance.
        /// </summary>
        public IAggregator<TModel, WeightedResult<double, double>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, double>, WeightedResult<double, double>> Next()
        {
            return AverageInt32ByDoubleNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return AverageInt32ByDoubleNextAggregation.Instance;
        }

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, double>>, IAggregator<TModel>
        {
            /// <summary>
            /// Compensation values passed by ref to AddValueWithCompensation alongside Results and
            /// Weights. Each belongs to one sum, and Reset clears it together with that sum.
            /// </summary>
            private double ResultsCompensation;
            private double WeightsCompensation;

            public Aggregator(AverageInt32ByDoubleAggregation<TModel> owner)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException(nameof(owner));
                }

                this.Owner = owner;
            }

            private AverageInt32ByDoubleAggregation<TModel> Owner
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

                // An int times a double gives a double. For example, value 3 with weight 0.5 adds
                // 1.5 to Results and 0.5 to Weights.
                var product = result * weight;
                this.Results = Aggregation.AddValueWithCompensation(this.Results, product, ref this.ResultsCompensation);
                this.Weights = Aggregation.AddValueWithCompensation(this.Weights, weight, ref this.WeightsCompensation);
            }

            public WeightedResult<double, double> GetResult()
            {
                // The weights sum to exactly zero when nothing was added, when every weight was 0,
                // or when positive and negative weights cancelled. In that case Empty is returned
                // instead of dividing by zero. The total weight travels with the average so the
                // next stage can rebuild the weighted sum.
                if (this.Weights != 0)
                {
                    return AggregationResult.Weighted(this.Results / this.Weights, this.Weights);
                }

                return WeightedResult<double, double>.Empty;
            }

            /// <summary>
            /// Clears both sums and their compensation values so the aggregator can be reused from
            /// scratch.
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
