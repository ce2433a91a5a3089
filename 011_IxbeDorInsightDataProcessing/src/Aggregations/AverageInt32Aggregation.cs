/*
 * Computes the plain mean of an int value picked from each model item, counting every item with
 * weight one. GetAggregator hands out a new Aggregator that calls the owner's selector, sums into
 * a long and counts items. GetResult reports the mean with the item count as its weight, or
 * WeightedResult.Empty when nothing was added. Next returns the shared
 * AverageInt32NextAggregation, which merges such partial results into one mean, and the explicit
 * interface members return the same objects for untyped callers.
 */
using System;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("<Average, int>")]
    internal sealed class AverageInt32Aggregation<TModel> : IAggregation<TModel, WeightedResult<double, int>>, IAggregation<TModel>
    {
        public AverageInt32Aggregation(Func<TModel, int> resultSelector)
        {
            // Validate.
            if (resultSelector == null) throw new ArgumentNullException(nameof(resultSelector));

            // Assign fields.
            this.ResultSelector = resultSelector;
        }

        private Func<TModel, int> ResultSelector { get; }

        public IAggregator<TModel, WeightedResult<double, int>> GetAggregator()
        {
            // Return new instance.
            return new Aggregator(this);
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // Return next aggregation.
            return AverageInt32NextAggregation.Instance;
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
            return AverageInt32NextAggregation.Instance;
        }

        #endregion

        #region Aggregator

        private sealed class Aggregator : IAggregator<TModel, WeightedResult<double, int>>, IAggregator<TModel>
        {
            public Aggregator(AverageInt32Aggregation<TModel> owner)
            {
                // Validate.
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                // Assign fields.
                this.Owner = owner;
            }

            public AverageInt32Aggregation<TModel> Owner { get; }
            
            /// <summary>
            /// Running total held in a long, wider than the int values it sums, so the total can go
            /// past the int range.
            /// </summary>
            private long Results { get; set; }

            private Int32 Weights { get; set; }

            #region IAggregator<TModel, WeightedResult<double, int>>

            public void Add(TModel value)
            {
                var next = this.Owner.ResultSelector(value);
                this.Results += next;
                // Each item adds exactly one to the weight, so the result is an unweighted mean
                // and its weight is the number of items added.
                this.Weights += 1;
            }

            /// <summary>
            /// Casting the divisor to double forces floating division: values 3, 4 and 8 give
            /// Results 15 and Weights 3, so the result is 5.0 with weight 3. A count of zero
            /// returns Empty instead of dividing by zero.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                // If no items have been aggregated...
                return this.Weights == 0
                    // ...return empty result...
                    ? WeightedResult<double, int>.Empty
                    // ...otherwise return weighted average.
                    : AggregationResult.Weighted<double, int>(this.Results / (double) this.Weights, this.Weights);
            }

            /// <summary>
            /// Clears both totals so the same aggregator can start a new group; GetResult yields
            /// Empty until Add is called again.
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
