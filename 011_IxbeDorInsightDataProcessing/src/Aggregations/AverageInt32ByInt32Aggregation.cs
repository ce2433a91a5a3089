/*
 * Computes a weighted mean of an int value, where a second selector supplies each model item's int
 * weight. An Aggregator made by GetAggregator adds value times weight to a long total and adds the
 * weight to a running weight sum. GetResult divides one by the other and returns the mean together
 * with the weight sum, or WeightedResult.Empty when the weight sum is zero. Next hands back the
 * shared AverageInt32ByInt32NextAggregation, which merges these partial results while keeping
 * their weights.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, int, int>")]
    internal sealed class AverageInt32ByInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageInt32ByInt32Aggregation(Func<TModel, int> resultSelector, Func<TModel, int> weightSelector)
        {
            // Validate.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));
            // Both selectors are required because every Add invokes each of them once per item.
            if (weightSelector == null) throw new ArgumentNullException(nameof(weightSelector));

            // Assign fields.
            this.ResultSelector = resultSelector;
            this.WeightSelector = weightSelector;
        }

        private Func<TModel, int> ResultSelector { get; }

        private Func<TModel, int> WeightSelector { get; }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            // Return new instance.
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // Return next aggregation.
            return AverageInt32ByInt32NextAggregation.Instance;
        }

        #region IAggregation

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            // Return typed conversion.
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            // Return untyped next aggregation.
            return AverageInt32ByInt32NextAggregation.Instance;
        }

        #endregion

        #region Aggregator

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            #region constructors

            public Aggregator(AverageInt32ByInt32Aggregation<TModel> owner)
            {
                // Validate.
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                // Assign fields.
                this.Owner = owner;
            }

            #endregion

            /// <summary>
            /// Gives access to the owner's two selectors; the totals below belong to this
            /// aggregator alone, so several aggregators from one owner do not share state.
            /// </summary>
            private AverageInt32ByInt32Aggregation<TModel> Owner { get; set; }

            private long Results { get; set; }

            private int Weights { get; set; }

            #region IAggregator<TModel, WeightedResult<double, int>>

            public void Add(TModel value)
            {
                // Get results and weights.
                int results = this.Owner.ResultSelector.Invoke(value);
                int weights = this.Owner.WeightSelector.Invoke(value);

                // Add the result and the weighted result.
                this.Results += (long) results * weights;
                // The product above widens to long before multiplying, so value 100000 with weight
                // 100000 gives 10000000000 instead of being computed in int arithmetic; the weight
                // sum itself is kept as an int.
                this.Weights += weights;
            }

            /// <summary>
            /// Items (value 2, weight 3) and (value 5, weight 1) give Results 11 and Weights 4, so
            /// the result is 2.75 with weight 4; the weight passed on lets a later merge weigh this
            /// group correctly.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                // If no items have been processed...
                return this.Weights == 0
                    // ...return empty instance...
                    ? WeightedResult<double, int>.Empty
                    // ...otherwise return result.
                    : AggregationResult.Weighted<double, int>((double) this.Results / (double) this.Weights, this.Weights);
            }

            /// <summary>
            /// Resets both totals so the aggregator can be reused for another group.
            /// </summary>
            public void Reset()
            {
                this.Results = 0;
                this.Weights = 0;
            }
            #endregion

            #region IAggregator<TModel>

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return this.GetResult();
            }

            #endregion
        }

        #endregion
    }
}
