using System;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Null tests and null-propagating projections written as calls on the value itself.
    /// </summary>
    internal static class FunctionalExtensions
    {
        public static bool IsNull(this object value) => value == null;

        public static bool IsNotNull(this object value) => value != null;

        /// <summary>
        /// Projects a reference; a null value gives null without calling the selector.
        /// </summary>
        public static TResult Map<T, TResult>(this T value, Func<T, TResult> selector)
            where T : class
            where TResult : class
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            return value == null ? null : selector(value);
        }

        /// <summary>
        /// Projects a nullable value to a reference; no value gives null.
        /// </summary>
        public static TResult Map<T, TResult>(this T? value, Func<T, TResult> selector)
            where T : struct
            where TResult : class
        {
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            return value.HasValue ? selector(value.Value) : null;
        }
    }
}
