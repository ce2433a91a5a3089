/*
 * Holds an aggregation result that may be absent, together with the time it refers to, and exposes
 * it through both the typed and the untyped result interfaces.
 */
namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    using System;
    using System.Diagnostics;


    [DebuggerDisplay("{DebuggerDisplay, nq}")]
    internal sealed class TimedResult<TValue>
      : IAggregationResult<TValue>, IAggregationResult
    {
        /// <summary>
        /// Used only for the shared Empty instance, which has HasValue false and leaves Value and
        /// Time at their defaults.
        /// </summary>
        private TimedResult()
        {
            HasValue = false;
        }
        public TimedResult(TValue value, DateTime time)
        {
            HasValue = true;

            Value = value;
            Time = time;
        }


        private string DebuggerDisplay
        {
            get
            {
                if (!HasValue) return "<Has Not Value>";

                return string.Format("Value = {0}, Time = {1}", Value, Time);
            }
        }


        public static TimedResult<TValue> Empty { get; } = new TimedResult<TValue>();


        public DateTime Time { get; }


        public bool HasValue { get; }


        public TValue Value { get; }


        object IAggregationResult.Value
        {
            get
            {
                // The untyped view returns null when there is no value, so an Empty result never
                // exposes the default TValue.
                if (!HasValue) return null;

                return Value;
            }
        }
    }
}
