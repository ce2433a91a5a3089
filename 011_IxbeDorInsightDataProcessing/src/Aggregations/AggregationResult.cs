using System;

using IxbeDor.Insight.DataProcessing.Aggregations;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    /// <summary>
    /// Factory and conversion helpers for the result types. The conversions map a null or valueless
    /// input to the shared Empty instance of the target type.
    /// </summary>
    internal static class AggregationResult
    {
        #region constructors

        /// <summary>
        /// Represents an aggregation result with no supporting metadata.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type to be aggregated.
        /// </typeparam>
        /// <param name="value">
        /// The aggregation value.
        /// </param>
        /// <returns>
        /// An instance of <see cref="ValueResult{TValue}"/>.
        /// </returns>
        public static ValueResult<TValue> Value<TValue>(TValue value)
        {
            // Return new instance.
            return new ValueResult<TValue>(value);
        }

        /// <summary>
        /// Represents an aggregation result with supporting weight metadata.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type to be aggregated.
        /// </typeparam>
        /// <typeparam name="TWeight">
        /// The type of the weight metadata.
        /// </typeparam>
        /// <param name="value">
        /// The aggregation value.
        /// </param>
        /// <param name="weight">
        /// The aggregation weight.
        /// </param>
        /// <returns>
        /// An instance of <see cref="WeightedResult{TValue, TWeight}"/>.
        /// </returns>
        public static WeightedResult<TValue, TWeight> Weighted<TValue, TWeight>(TValue value, TWeight weight)
        {
            // No check is made on the weight; a zero or negative weight is stored as given.
            return new WeightedResult<TValue, TWeight>(value, weight);
        }

        /// <summary>
        /// Represents an aggregation result with supporting range metadata.
        /// </summary>
        /// <typeparam name="TRange">
        /// The type of the range metadata.
        /// </typeparam>
        /// <typeparam name="TValue">
        /// The type to be aggregated.
        /// </typeparam>
        /// <param name="min">
        /// The minimum of the range.
        /// </param>
        /// <param name="max">
        /// The maximum of the range.
        /// </param>
        /// <param name="value">
        /// The aggregation value.
        /// </param>
        /// <returns>
        /// An instance of <see cref="RangeResult{TRange, TValue}"/>.
        /// </returns>
        public static RangeResult<TRange, TValue> Range<TRange, TValue>(TRange min, TRange max, TValue value)
        {
            // Return new instance.
            return new RangeResult<TRange, TValue>(min, max, value);
        }

        /// <summary>
        /// Represents an aggregation result with supporting time metadata.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type to be aggregated.
        /// </typeparam>
        /// <param name="value">
        /// The aggregation value.
        /// </param>
        /// <param name="time">
        /// The time metadata.
        /// </param>
        /// <returns>
        /// An instance of <see cref="TimedResult{TValue}"/>.
        /// </returns>
        public static TimedResult<TValue> Timed<TValue>(TValue value, DateTime time)
        {
            // Return new instance.
            return new TimedResult<TValue>(value, time);
        }

        #endregion

        #region extensions

        /// <summary>
        /// Creates a new <see cref="ValueResult{TValue}"/> with the same <see cref="ValueResult{TValue}.Value"/> property.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the <see cref="ValueResult{TValue}.Value" />.
        /// </typeparam>
        /// <param name="result">
        /// The aggregation result which <see cref="ValueResult{TValue}.Value"/> will be used.
        /// </param>
        /// <returns>
        /// An instance of <see cref="ValueResult{TValue}"/>, or <see cref="ValueResult{TValue}.Empty"/> if <paramref name="result"/> is <c>null</c> or does not have a <see cref="ValueResult{TValue}.Value"/> assigned.
        /// </returns>
        public static ValueResult<TValue> AsValue<TValue>(this IAggregationResult<TValue> result)
        {
            // Always returns a new instance when there is a value, so the result is never the same
            // object as the input.
            return result != null && result.HasValue
                ? Value(result.Value)
                : ValueResult<TValue>.Empty;
        }

        /// <summary>
        /// Creates a new <see cref="WeightedResult{TValue, TWeight}"/> with the same <see cref="ValueResult{TValue}.Value"/> property.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the <see cref="ValueResult{TValue}.Value" />.
        /// </typeparam>
        /// <typeparam name="TWeight">
        /// The type of the <see cref="WeightedResult{TValue, TWeight}.Weight" />.
        /// </typeparam>
        /// <param name="result">
        /// The aggregation result which <see cref="ValueResult{TValue}.Value"/> will be used.
        /// </param>
        /// <returns>
        /// An instance of <see cref="WeightedResult{TValue, TWeight}"/>, or <see cref="WeightedResult{TValue, TWeight}.Empty"/> if <paramref name="result"/> is <c>null</c> or does not have a <see cref="ValueResult{TValue}.Value"/> assigned.
        /// </returns>
        public static WeightedResult<TValue, TWeight> AsWeighted<TValue, TWeight>(this IAggregationResult<TValue> result, TWeight count)
        {
            // An input with no value yields WeightedResult.Empty, which still reports HasValue
            // true with default value and weight.
            return result != null && result.HasValue
                ? Weighted(result.Value, count)
                : WeightedResult<TValue, TWeight>.Empty;
        }

        /// <summary>
        /// Creates a new <see cref="TimedResult{TValue}"/> with the same <see cref="ValueResult{TValue}.Value"/> property.
        /// </summary>
        /// <typeparam name="TValue">
        /// The type of the <see cref="ValueResult{TValue}.Value" />.
        /// </typeparam>
        /// <param name="result">
        /// The aggregation result which <see cref="ValueResult{TValue}.Value"/> will be used.
        /// </param>
        /// <param name="time">
        /// The time at which the underlying value was evaluated.
        /// </param>
        /// <returns>
        /// An instance of <see cref="TimedResult{TValue}"/>, or <see cref="TimedResult{TValue}.Empty"/> if <paramref name="result"/> is <c>null</c> or does not have a <see cref="ValueResult{TValue}.Value"/> assigned.
        /// </returns>
        public static TimedResult<TValue> AsTimed<TValue>(this IAggregationResult<TValue> result, DateTime time)
        {
            // An input with no value yields TimedResult.Empty, which reports HasValue true with
            // default value and a default DateTime.
            return result != null && result.HasValue
                ? Timed(result.Value, time)
                : TimedResult<TValue>.Empty;
        }

        #endregion
    }
}
