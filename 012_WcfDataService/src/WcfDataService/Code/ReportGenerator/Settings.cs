namespace WcfDataService.Code.ReportGenerator
{
    /// <summary>
    /// Chart dimension ids the report code reads.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// The chart dimension of a chart's legend (its series breakdown); "Dimension1" is the
        /// category axis.
        /// </summary>
        internal const string DimensionLegend = "Dimension2";
    }
}
