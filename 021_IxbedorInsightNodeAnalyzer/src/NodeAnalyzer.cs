using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.DataAnalysis;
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

        /// <summary>
        /// Query timeout of the analysis; the same default the service settings give the
        /// background analysis.
        /// </summary>
        private static readonly TimeSpan SuggestionQueryTimeout = TimeSpan.FromHours(1);

        /// <summary>
        /// Scans the values of the given dimensions in the project's stored objects (only
        /// filterObjects when given, rows inside interval) and returns a suggestion per dimension
        /// key. Runs in the caller's thread; a failed analysis is thrown as an exception.
        /// </summary>
        public static IDictionary<string, SuggestedOptimization> SuggestDimensionOptimizations(Project project, IEnumerable<string> dimensions,
            IEnumerable<Guid> filterObjects, DateTimeRange? interval, LogWriter log)
        {
            var analyzer = new StorageOptimizationAnalyzer(project, new AnalyzerConfig(SuggestionQueryTimeout));

            // The filtered objects count as analyzed already, so no row-count pass runs for them.
            var objects = filterObjects ?? new Guid[0];
            analyzer.StartAnalysis(dimensions, objects, objects, interval, default(System.Threading.CancellationToken), log);

            var status = analyzer.GetStatusInfo();
            if (status.Status == OptimizationAnalyzerStatus.Failed)
                throw new InvalidOperationException(status.ErrorMessage);

            return status.Optimizations;
        }
    }
}
