/*
 * Wraps any aggregation whose result carries a double, so that each group's result becomes a
 * ValueResult<double>. GetAggregator builds a fresh inner aggregator, and the wrapper forwards Add
 * and Reset to it. Conversion happens only in GetResult, through AggregationResult.AsValue. Next
 * ignores the inner aggregation's own next level and returns the ByTimeAverageNextAggregation
 * singleton, so group results are combined by a plain average.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class ByTimeAverageAggregation<TModel, TResult> : IAggregation<TModel, ValueResult<double>>, 
                                                                      IAggregation<TModel>
        where TResult : IAggregationResult<double>
    {
        public ByTimeAverageAggregation(IAggregation<TModel, TResult> aggregation)
        {
            if (aggregation == null) throw new ArgumentNullException(nameof(aggregation));

            this.Aggregation = aggregation;
        }
        public IAggregation<TModel, TResult> Aggregation { get; }
        public IAggregator<TModel, ValueResult<double>> GetAggregator()
        {
            return new Aggregator(this.Aggregation.GetAggregator());
        }
        /// <summary>
        /// Each group counts once at the next level, whatever its size: group means 2 and 4 combine
        /// to 3 even if one group held ten models and the other held one.
        /// </summary>
        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            return ByTimeAverageNextAggregation.Instance;
        }
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this.Aggregation.GetAggregator());
        }
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return ByTimeAverageNextAggregation.Instance;
        }
        private sealed class Aggregator : IAggregator<TModel, ValueResult<double>>, IAggregator<TModel>
        {
            public Aggregator(IAggregator<TModel, TResult> aggregator)
            {
                if (aggregator == null) throw new ArgumentNullException(nameof(aggregator));

                this.InnerAggregator = aggregator;
            }
            private IAggregator<TModel, TResult> InnerAggregator { get; }
            public void Add(TModel value)
            {
                this.InnerAggregator.Add(value);
            }
            public ValueResult<double> GetResult()
            {
                return AggregationResult.AsValue<double>(this.InnerAggregator.GetResult());
            }
            public void Reset()
            {
                this.InnerAggregator.Reset();
            }
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
