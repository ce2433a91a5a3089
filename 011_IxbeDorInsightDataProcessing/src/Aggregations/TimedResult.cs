using System;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Represents an aggregation result with associated time information.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of value to be aggregated
    /// </typeparam>
    internal sealed class TimedResult<TValue> : IAggregationResult<TimedResult<TValue>, ValueResult<TValue>, TimedResult<TValue>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TimedResult{TValue}"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="time">
        /// The time information.
        /// </param>
        public TimedResult(TValue value, DateTime time)
        {
            // No validation: any value and time are accepted, including defaults.
            this.Value = value;
            this.Time = time;
        }

        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        public TValue Value { get; private set; }

        /// <summary>
        /// Gets the time information associated with the <see cref="Value"/>.
        /// </summary>
        public DateTime Time { get; private set; }

        #region static

        /// <summary>
        /// Gets a single instance of an empty <see cref="TimedResult{TValue}"/>.
        /// </summary>
        public static TimedResult<TValue> Empty { get; } = new TimedResult<TValue>(default(TValue), default(DateTime));

        #endregion

        #region IAggregationResult

        /// <summary>
        /// Always true, even for Empty; an empty timed result is told apart only by its default
        /// value and default DateTime.
        /// </summary>
        bool IAggregationResult.HasValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the whole result so the time stays attached to the value.
        /// </summary>
        object IAggregationResult.ValueAsObject
        {
            get
            {
                return this;
            }
        }

        #endregion
    }
}
