namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Debugging helpers, imported with <c>using static IxbeDor.Insight.Common.Diagnostics</c>.
    /// </summary>
    public static class Diagnostics
    {
        /// <summary>
        /// Checks made only in debug builds.
        /// </summary>
        public static class Dbg
        {
            [System.Diagnostics.Conditional("DEBUG")]
            public static void Assert(bool condition)
            {
                System.Diagnostics.Debug.Assert(condition);
            }
        }
    }
}
