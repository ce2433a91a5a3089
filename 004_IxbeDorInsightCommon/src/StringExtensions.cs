namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Helpers over strings.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The value, or other when the value is null or empty.
        /// </summary>
        public static string Or(this string value, string other)
        {
            return string.IsNullOrEmpty(value) ? other : value;
        }
    }
}
