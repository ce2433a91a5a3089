using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
namespace Ixbedor.Insight.Node.Analyzer
{
    public static class NodeAnalyzer
    {
        public const string ProcessStepsNestedRowCountsTableName = "ProcessSteps";
        /// <summary>
        /// Only forwards to QueryAnalyzer.CreatePlan, so parameter checks and failures come from
        /// there.
        /// </summary>
        public static GlobalPlan CreatePlan(QueryAnalyzerParameters parameters)
        {
            return QueryAnalyzer.CreatePlan(parameters);
        }
    }
}
