/*
 * Wraps another aggregation and pairs each group's result with a DateTime taken from the models.
 * The wrapper's Aggregator creates its inner aggregator once, in its constructor. It forwards each
 * model to that inner aggregator and then records the model's time. GetResult combines both
 * through AggregationResult.AsTimed. The constructor's flag picks which shared
 * ByTimeFirstLastNextAggregation instance, First or Last, Next returns for combining these timed
 * results.
 */
using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    internal sealed class ByTimeFirstLastAggregation<TModel, TResult, TValue> :
                          IAggregation<TModel, TimedResult<TValue>>, IAggregation<TModel> where TResult : IAggregationResult<TValue>
    {
        public ByTimeFirstLastAggregation(IAggregation<TModel, TResult> aggregation, Func<TModel, DateTime> timeSelector, Boolean first)
        {
            if (aggregation == null) throw new ArgumentNullException(nameof(aggregation));
            if (timeSelector == null) throw new ArgumentNullException(nameof(timeSelector));

            this.Aggregation = aggregation;
            this.TimeSelector = timeSelector;

            // Chosen once here, so every aggregator and every Next call from this instance uses
            // the same First or Last choice.
            this.NextAggregation = first ? ByTimeFirstLastNextAggregation<TResult, TValue>.First :
                                           ByTimeFirstLastNextAggregation<TResult, TValue>.Last;
        }
        public IAggregation<TModel, TResult> Aggregation { get; }
        public Func<TModel, DateTime> TimeSelector { get; }
        private ByTimeFirstLastNextAggregation<TResult, TValue> NextAggregation { get; }
        public IAggregator<TModel, TimedResult<TValue>> GetAggregator()
        {
            return new Aggregator(this);
        }
        public IAggregation<TimedResult<TValue>, TimedResult<TValue>> Next()
        {
            return this.NextAggregation;
        }
        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }
        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return this.NextAggregation;
        }
        private sealed class Aggregator : IAggregator<TModel, TimedResult<TValue>>, IAggregator<TModel>
        {
            public Aggregator(ByTimeFirstLastAggregation<TModel, TResult, TValue> owner)
            {
                if (owner == null) throw new ArgumentNullException(nameof(owner));

                this.Owner = owner;
                this.InnerAggregator = owner.Aggregation.GetAggregator();
            }
            public ByTimeFirstLastAggregation<TModel, TResult, TValue> Owner { get; }
            public IAggregator<TModel, TResult> InnerAggregator { get; }
            private DateTime Time { get; set; }
            public void Add(TModel value)
            {
                this.InnerAggregator.Add(value);
                // Overwritten on every Add, so Time holds the time of the most recently added
                // model, not the earliest or latest time. The order in which models are added
                // therefore decides which time the result carries.
                this.Time = this.Owner.TimeSelector(value);
            }
            public TimedResult<TValue> GetResult()
            {
                return AggregationResult.AsTimed(this.InnerAggregator.GetResult(), this.Time);
            }
            public void Reset()
            {
                this.InnerAggregator.Reset();
                // default is DateTime.MinValue, which is also the time GetResult reports for a
                // group that received no models.
                this.Time = default;
            }
            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }
        }
    }
}
