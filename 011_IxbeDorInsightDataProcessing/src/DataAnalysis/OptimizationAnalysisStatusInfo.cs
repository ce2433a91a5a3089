/*
 * Progress and result holder for an optimization analysis run: total and analyzed counts, an error
 * message, the status, suggested optimizations keyed by string, and the object plan records.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Newtonsoft.Json;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataProcessing.DataAnalysis
{
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", Justification = "Instantiated by JSON serializer")]
    public sealed class OptimizationAnalysisStatusInfo
    {
        public int AllCount { get; set; }

        public int AnalyzedCount { get; set; }

        public string ErrorMessage { get; set; }

        public OptimizationAnalyzerStatus Status { get; set; }

        /// <summary>
        /// Get-only and created empty, so entries are added to this dictionary rather than
        /// replacing it.
        /// </summary>
        public IDictionary<string, SuggestedOptimization> Optimizations { get; } = new Dictionary<string, SuggestedOptimization>();

        public ObjectPlanOptimization[] ObjectPlans { get; set; }
    }
}
