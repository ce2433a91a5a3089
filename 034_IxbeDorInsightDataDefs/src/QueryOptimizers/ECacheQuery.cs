namespace IxbeDor.Insight.DataDefs.QueryOptimizers
{
    /// <summary>
    /// Whether a query result is cached or loaded one row at a time.
    /// </summary>
    public enum ECacheQuery
    {
        /// <summary>
        /// Cache keeps the result of a query.
        /// </summary>
        Cache,
        /// <summary>
        /// OneRowLoad loads a single row.
        /// </summary>
        OneRowLoad,

        // Names the service (012/035) reads
        CacheFinalization
    }
}
