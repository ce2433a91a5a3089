/*
 * Merges partial means produced by AverageInt32Aggregation, where each partial's weight is its
 * item count, into one overall mean. Every partial is converted back to a total as value times
 * weight, totals are summed through Aggregation.AddValueWithCompensation and weights are added.
 * GetResult divides total by weight, or returns WeightedResult.Empty if nothing with a value was
 * added. Instance is the only object, and Next returns it again, so merging can repeat at any
 * number of levels.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AverageInt32NextAggregation"/> class.
        /// </summary>
        private AverageInt32NextAggregation() { }

        #endregion

        #region singleton

        /// <summary>
        /// Holds no totals itself, so one shared instance serves every caller; the state lives in
        /// each Aggregator.
        /// </summary>
        public static AverageInt32NextAggregation Instance { get; } = new AverageInt32NextAggregation();

        #endregion

        #region IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>

        public IAggregator<WeightedResult<double, int>, WeightedResult<double, int>> GetAggregator()
        {
            // Return new instance.
            return new Aggregator();
        }

        public IAggregation<WeightedResult<double, int>, WeightedResult<double, int>> Next()
        {
            // Return self.
            return this;
        }

        #endregion

        #region IAggregation

        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator();
        }

        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return this;
        }

        #endregion

        #region Aggregator

        private sealed class Aggregator : IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregator<IAggregationResult>
        {
            /// <summary>
            /// Kept as a field so it can be passed by ref to Aggregation.AddValueWithCompensation
            /// on each Add; it persists between calls and is reset with Results.
            /// </summary>
            private double ResultsCompensation;

            private double Results { get; set; }

            private int Weights { get; set; }

            #region IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>

            public void Add(WeightedResult<double, int> value)
            {
                // Validate.
                if (value == null) { throw new ArgumentNullException(nameof(value)); }
                // Partials without a value are ignored, so an empty group does not pull the mean
                // towards zero or add weight.
                if (!value.HasValue) { return; }

                // Apply value.
                double next = value.Value * value.Weight;
                // Partials 5.0 from 3 items and 2.0 from 1 item give totals 15 and 2, so Results
                // becomes 17 and Weights 4.
                this.Results = Aggregation.AddValueWithCompensation(this.Results, next, ref this.ResultsCompensation);
                this.Weights += value.Weight;
            }

            /// <summary>
            /// In that example the merged mean is 17 / 4 = 4.25 with weight 4, matching the mean of
            /// all four original items.
            /// </summary>
            public WeightedResult<double, int> GetResult()
            {
                // If no items have been processed...
                return this.Weights == 0
                    // ...return empty instance...
                    ? WeightedResult<double, int>.Empty
                    // ...otherwise return result.
                    : AggregationResult.Weighted<double, int>(this.Results / this.Weights, this.Weights);
            }

            /// <summary>
            /// Clears the compensation as well as the totals so a reused aggregator starts with no
            /// leftover correction.
            /// </summary>
            public void Reset()
            {
                this.Results = 0.0d;
                this.ResultsCompensation = 0.0d;
                this.Weights = 0;
            }

            #endregion

            #region IAggregator

            /// <summary>
            /// The cast requires a WeightedResult&lt;double, int&gt;; other result types throw
            /// InvalidCastException, and null ends in ArgumentNullException from the typed Add.
            /// </summary>
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                // Add 
                var typed = (WeightedResult<double, int>) item;
                this.Add(typed);
            }

            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }

            #endregion
        }

        #endregion
    }
}
