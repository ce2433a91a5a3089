namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Small string helpers callers use in extension form.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The string itself, or the other one when it is null or empty.
        /// </summary>
        public static string Or(this string value, string other)
        {
            return string.IsNullOrEmpty(value) ? other : value;
        }

        /// <summary>
        /// The first length characters; the whole string when it is shorter (null stays null).
        /// </summary>
        public static string Left(this string value, int length)
        {
            if (value == null || value.Length <= length)
                return value;

            return value.Substring(0, length < 0 ? 0 : length);
        }

        /// <summary>
        /// Extension form of string.IsNullOrEmpty.
        /// </summary>
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
