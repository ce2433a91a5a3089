/*
 * Combines ValueResult<double> items into their plain mean. A stateless singleton hands out
 * aggregators that skip items without a value and count the rest in a long. They sum those values
 * through AddValueWithCompensation with a paired compensation field, and GetResult divides that
 * sum by the count.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class ByTimeAverageNextAggregation : IAggregation<ValueResult<double>, ValueResult<double>>, IAggregation<IAggregationResult>
    {
        private ByTimeAverageNextAggregation()
        {
        }
        public static ByTimeAverageNextAggregation Instance { get; } = new ByTimeAverageNextAggregation();
        public IAggregator<ValueResult<double>, ValueResult<double>> GetAggregator()
        {
            return new Aggregator();
        }
        public IAggregation<ValueResult<double>, ValueResult<double>> Next()
        {
            // Returns null in both interface views, so no further level is defined after this one.
            return null;
        }
        IAggregator<IAggregationResult> IAggregation<IAggregationResult>.GetAggregator()
        {
            return new Aggregator();
        }
        IAggregation<IAggregationResult> IAggregation<IAggregationResult>.Next()
        {
            return null;
        }
        private sealed class Aggregator : IAggregator<ValueResult<double>, ValueResult<double>>, IAggregator<IAggregationResult>
        {
            public Aggregator()
            {
            }
            private long Count { get; set; }
            private double Sum { get; set; }
            private double SumCompensation = 0;
            public void Add(ValueResult<double> value)
            {
                if (value == null) throw new ArgumentNullException(nameof(value));

                if (value.HasValue)
                {
                    this.Count++;
                    this.Sum = Aggregation.AddValueWithCompensation(this.Sum, value.Value, ref this.SumCompensation);
                }
            }
            public ValueResult<double> GetResult()
            {
                // The count, not the sum, decides emptiness, so valued items summing to 0 still
                // give a result of 0. Example: 1.5, an Empty item and 2.5 give Count 2 and mean
                // 2.0.
                if (this.Count > 0)
                    return AggregationResult.Value(this.Sum / this.Count);

                return ValueResult<double>.Empty;
            }
            public void Reset()
            {
                this.Count = 0L;
                this.Sum = 0;
                this.SumCompensation = 0;
            }
            void IAggregator<IAggregationResult>.Add(IAggregationResult item)
            {
                var typedItem = (ValueResult<double>)item;
                this.Add(typedItem);
            }
            IAggregationResult IAggregator<IAggregationResult>.GetResult()
            {
                return this.GetResult();
            }
        }
    }
}
