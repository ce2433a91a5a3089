namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Represents an aggregation result with an optional value and associated weight.
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of value to be aggregated.
    /// </typeparam>
    /// <typeparam name="TWeight">
    /// The type of weight value.
    /// </typeparam>
    internal sealed class WeightedResult<TValue, TWeight> : IAggregationResult<WeightedResult<TValue, TWeight>, WeightedResult<TValue, TWeight>, WeightedResult<TValue, TWeight>>
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WeightedResult{TValue, TWeight}"/> class.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="weight">
        /// The weight.
        /// </param>
        public WeightedResult(TValue value, TWeight weight)
        {
            // Initialize instance.
            this.HasValue = true;
            // Empty is built through this constructor with default value and weight, and then
            // clears HasValue.
            this.Value = value;
            this.Weight = weight;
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

        /// <summary>
        /// Gets the underlying weight.
        /// </summary>
        public TWeight Weight { get; private set; }
        
        #region static

        /// <summary>
        /// Gets a single instance of an empty <see cref="WeightedResult{TValue, TWeight}"/>.
        /// </summary>
        public static WeightedResult<TValue, TWeight> Empty { get; } = new WeightedResult<TValue, TWeight>(default(TValue), default(TWeight)) { HasValue = false };
        
        #endregion

        #region IAggregationResult<WeightedResult<TValue, TWeight>>

        /// <summary>
        /// Returns Value even when the result is Empty, so an empty weighted result surfaces as
        /// default(TValue), such as 0.0.
        /// </summary>
        object IAggregationResult.ValueAsObject
        {
            get
            {
                return this.Value;
            }
        }

        #endregion
    }
}
