namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Represents an aggregation result with an optional value.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of the value.
    /// </typeparam>
    internal sealed class ValueResult<TValue> : IAggregationResult<ValueResult<TValue>, ValueResult<TValue>, TimedResult<TValue>>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueResult{TValue}"/> class.
        /// </summary>
        public ValueResult() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueResult{TValue}"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        public ValueResult(TValue value)
        {
            // Initialize instance.
            this.HasValue = true;
            // HasValue separates a real default(TValue), such as 0, from "no value"; only this
            // constructor sets it.
            this.Value = value;
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether this aggregation has determined a valid <see cref="Value"/>.
        /// </summary>
        public bool HasValue { get; private set; }

        /// <summary>
        /// Gets the underlying value.
        /// </summary>
        public TValue Value { get; private set; }

        #region static

        /// <summary>
        /// Gets a single instance of an empty <see cref="ValueResult{TValue}"/>.
        /// </summary>
        public static ValueResult<TValue> Empty { get; } = new ValueResult<TValue>();

        #endregion

        #region IAggregationResult<ValueResult<T>>

        /// <summary>
        /// Returns null when there is no value, so consumers cannot tell no value from a stored
        /// null.
        /// </summary>
        object IAggregationResult.ValueAsObject
        {
            get
            {
                return this.HasValue
                    ? (object) this.Value
                    : null;
            }
        }

        #endregion
    }
}
