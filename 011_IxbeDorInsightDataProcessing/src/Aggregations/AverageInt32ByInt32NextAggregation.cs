/*
 * Merges partial weighted means, such as those from AverageInt32ByInt32Aggregation, into one
 * weighted mean. Each partial is turned back into a total by multiplying its value by its weight,
 * the totals are summed through Aggregation.AddValueWithCompensation, and the weights are added
 * up. GetResult divides the summed total by the summed weight. One shared object is exposed
 * through Instance, and Next returns that same object, so every further merge level uses this
 * merger again.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class AverageInt32ByInt32NextAggregation : IAggregation<WeightedResult<double, int>, WeightedResult<double, int>>, IAggregation<IAggregationResult>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AverageInt32ByInt32NextAggregation"/> class.
        /// </summary>
        private AverageInt32ByInt32NextAggregation() { }

        #endregion

        #region singleton

        /// <summary>
        /// The private constructor makes this the only instance; it holds no totals itself, since
        /// those live in each Aggregator it creates.
        /// </summary>
        public static AverageInt32ByInt32NextAggregation Instance { get; } = new AverageInt32ByInt32NextAggregation();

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
            /// Plain field rather than a property because it is passed by ref to
            /// Aggregation.AddValueWithCompensation, which can update it between calls; it must be
            /// cleared together with Results.
            /// </summary>
            private double ResultsCompensation;

            private double Results { get; set; }

            private int Weights { get; set; }

            #region IAggregator<WeightedResult<double, int>, WeightedResult<double, int>>

            public void Add(WeightedResult<double, int> value)
            {
                // Validate.
                if (value == null) { throw new ArgumentNullException(nameof(value)); }
                // Partials without a value, such as WeightedResult.Empty from a group with zero
                // weight, are skipped so they change neither the total nor the weight.
                if (!value.HasValue) { return; }

                // Apply value.
                double next = value.Value * value.Weight;
                // Partials 2.5 with weight 4 and 4.0 with weight 2 add totals 10 and 8, so Results
                // reaches 18 and Weights 6.
                this.Results = Aggregation.AddValueWithCompensation(this.Results, next, ref this.ResultsCompensation);
                this.Weights += value.Weight;
            }

            /// <summary>
            /// Continuing the example, 18 divided by 6 gives a merged mean of 3.0 with weight 6;
            /// zero total weight returns Empty.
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
            /// The compensation is cleared too, so no correction left from the previous group
            /// carries into the next one.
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
            /// Untyped entry point: the cast throws InvalidCastException for any other result type,
            /// and a null item reaches the typed Add, which throws ArgumentNullException.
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
