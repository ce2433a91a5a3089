using System;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Null-propagating projections to value types; kept apart from FunctionalExtensions because
    /// they differ from its overloads only in the constraints.
    /// </summary>
    internal static class NullableValueExtensions
    {
        /// <summary>
        /// Projects a nullable value to another value type; no value gives null.
        /// </summary>
        public static TResult? Map<T, TResult>(this T? value, Func<T, TResult> selector)
            where T : struct
            where TResult : struct
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            return value.HasValue ? selector(value.Value) : (TResult?)null;
        }

        /// <summary>
        /// Projects a reference to a value type; a null reference gives null.
        /// </summary>
        public static TResult? Map<T, TResult>(this T value, Func<T, TResult> selector)
            where T : class
            where TResult : struct
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            return value == null ? (TResult?)null : selector(value);
        }
    }
}
