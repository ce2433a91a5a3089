/*
 * Lists the subset of CategoryDocument names that the later XML update steps handle. Each value is
 * copied from CategoryDocument at compile time, so the two always agree after a rebuild. Code
 * built against an older value keeps it until it is compiled again.
 */
namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    /// <summary>
    /// Document categories the later XML update steps work on (the same names as CategoryDocument).
    /// </summary>
    public static class UpdateTypes
    {
        public const string Calendar = CategoryDocument.Calendar;
        public const string DataSource = CategoryDocument.DataSource;
        public const string ExecutionPlan = CategoryDocument.ExecutionPlan;
        public const string MetricDerived = CategoryDocument.MetricDerived;
        public const string MetricPool = CategoryDocument.MetricPool;
        public const string MetricStandard = CategoryDocument.MetricStandard;
        public const string Parameter = CategoryDocument.Parameter;
        public const string Record = CategoryDocument.Record;
        public const string SolutionConfigDocument = CategoryDocument.SolutionConfigDocument;
        public const string TranslationTable = CategoryDocument.TranslationTable;
        public const string View = CategoryDocument.View;
    }
}
