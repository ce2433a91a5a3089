namespace IxbeDor.Insight.Common
{
    public static class NullableExtensions
    {
        /// <summary>
        /// The value, or the type's default (0 for numbers) when there is none.
        /// </summary>
        public static T Coalesce<T>(this T? value) where T : struct
        {
            return value ?? default(T);
        }

        /// <summary>
        /// True only when the value is there and true.
        /// </summary>
        public static bool IsTrue(this bool? value)
        {
            return value == true;
        }
    }
}
