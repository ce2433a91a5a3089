/*
 * Counts the items for which the selector returns a string that is neither null nor empty. The
 * constructor rejects a null selector. Each Aggregator is created fresh by GetAggregator, keeps
 * its owner and calls the owner's selector once per Add. Next returns CountAllNextAggregation,
 * which adds the partial counts of several aggregators together.
 */
using System;
using System.Diagnostics;
using static IxbeDor.Insight.DataProcessing.Aggregations.AggregationResult;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay(@"<Count, string>")]
    internal sealed class CountStringAggregation<TModel> : IAggregation<TModel, ValueResult<int>>, IAggregation<TModel>
    {
        public Func<TModel, string> Selector { get; }
        public CountStringAggregation(Func<TModel, string> selector)
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            Selector = selector;
        }

        #region IAggregation

        public IAggregator<TModel, ValueResult<int>> GetAggregator()
        {
            return new Aggregator(this);
        }

        public IAggregation<ValueResult<int>, ValueResult<int>> Next()
        {
            return CountAllNextAggregation.Instance;
        }

        IAggregator<TModel> IAggregation<TModel>.GetAggregator()
        {
            return new Aggregator(this);
        }

        IAggregation<IAggregationResult> IAggregation<TModel>.Next()
        {
            return CountAllNextAggregation.Instance;
        }

        #endregion IAggregation

        //  ================================================================
        //  Вычисления
        //  ================================================================

        private sealed class Aggregator : IAggregator<TModel, ValueResult<int>>, IAggregator<TModel>
        {
            public Aggregator(CountStringAggregation<TModel> owner)
            {
                // This guard lets Add always reach the owner's selector.
                if (owner == null)
                    throw new ArgumentNullException(nameof(owner));
                Owner = owner;
            }

            public CountStringAggregation<TModel> Owner { get; }

            private int Value { get; set; }

            public void Add(TModel value)
            {
                // If the selector throws, the exception leaves Add before anything is counted.
                string localValue = Owner.Selector(value);
                // Both null and the empty string are skipped, but whitespace still counts: outputs
                // of null, an empty string, a single space and a letter give 2.
                if (!string.IsNullOrEmpty(localValue))
                    Value++;
            }

            public ValueResult<int> GetResult()
            {
                return AggregationResult.Value(Value);
            }

            public void Reset()
            {
                // Resets only the count; the owner and its selector are kept.
                Value = 0;
            }

            #region IAggregator

            IAggregationResult IAggregator<TModel>.GetResult()
            {
                return GetResult();
            }

            #endregion IAggregator
        }
    }
}
