using System;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Represents an aggregation result with a minimum, maximum and relative value.
    /// </summary>
    /// <typeparam name="TRange">
    /// The type of the minimum and maximum range.
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the value.
    /// </typeparam>
    internal sealed class RangeResult<TRange, TValue> : IAggregationResult<RangeResult<TRange, TValue>, RangeResult<TRange, TValue>, RangeResult<TRange, TValue>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RangeResult{TRange, TValue}"/> class.
        /// </summary>
        /// <param name="min">
        /// The minimum value of the range.
        /// </param>
        /// <param name="max">
        /// The maximum value of the range.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="max"/> is smaller than <paramref name="min"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="value"/> falls outside the specified range <c>["<paramref name="min"/>", "<paramref name="max"/>"]</c>.
        /// </exception>
        public RangeResult(TRange min, TRange max, TValue value)
        {
            // Validate.
            var comparer = SortComparer.Default;
            // SortComparer.Default compares the generic values, so TRange must be something it can
            // order.
            if (comparer.Compare(max, min) < 0)
                throw new ArgumentOutOfRangeException(nameof(min), String.Format("The value \"{0}\" must not exceed \"{1}\".", min, max));
            // Value is compared against the TRange bounds even though it is typed TValue, so both
            // types must be comparable with each other by this comparer.
            if (comparer.Compare(value, min) < 0 || comparer.Compare(value, max) > 0)
                throw new ArgumentOutOfRangeException(nameof(value), String.Format("The value \"{0}\" must fall between the range \"{1}\" and \"{2}\".", value, min, max));

            // Assign values.
            this.Min = min;
            this.Max = max;
            this.Value = value;
        }

        /// <summary>
        /// Gets the minimum value of the range.
        /// </summary>
        public TRange Min { get; private set; }

        /// <summary>
        /// Gets the maximum value of the range.
        /// </summary>
        public TRange Max { get; private set; }

        /// <summary>
        /// Gets the value which is determined to fall within the range.
        /// </summary>
        public TValue Value { get; private set; }

        #region IAggregationResult

        /// <summary>
        /// Always true, since the constructor rejects any out-of-range value and there is no empty
        /// instance.
        /// </summary>
        bool IAggregationResult.HasValue
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the whole result, so consumers see min, max and value together rather than the
        /// bare value.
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
