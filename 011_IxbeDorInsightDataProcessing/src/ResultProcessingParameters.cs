using IxbeDor.Insight.Common;
using System;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Bundles one query's parameters with the project and the options used while processing its
    /// result.
    /// </summary>
    public sealed class ResultProcessingParameters
    {
        /// <summary>
        /// Convenience overload that leaves processing enabled and passes no first-chart
        /// drill-down.
        /// </summary>
        public ResultProcessingParameters(
            ObjectQueryParameters parameters,
            Project project,
            LogWriter log = null) :
            this(
                parameters,
                project,
                false,
                log: log)
        {
        }
        /// <summary>
        /// Parameters and project are required. The drill-down and the log may be null.
        /// </summary>
        public ResultProcessingParameters(
            ObjectQueryParameters parameters,
            Project project,
            bool skipProcessing,
            DrillDownKey? firstChartDrillDown = null,
            LogWriter log = null)
        {
            // The property is assigned only after the null check passes, so Parameters is never
            // null.
            Parameters        =  parameters ??                          throw new ArgumentNullException("parameters");
            this.Project      =  project ??                             throw new ArgumentNullException("project");
            SkipProcessing    =  skipProcessing;
            // A null value means no drill-down key was supplied.
            FirstChartDrillDown = firstChartDrillDown;
            // Null is allowed, so callers must check Log before writing to it.
            Log               =  log;
        }

        /// <summary>
        /// The user-defined parameters by which the query is done.
        /// </summary>
        public ObjectQueryParameters Parameters
        {
            get;
        }
        /// <summary>
        /// The <see cref="DrillDownKey"/> that was used at the first chart
        /// to drill down the data.
        /// </summary>
        public DrillDownKey? FirstChartDrillDown
        {
            get;
        }
        /// <summary>
        /// The project that specifies how the result is to be processed.
        /// </summary>
        public Project Project
        {
            get;
        }
        /// <summary>
        /// The log to report any problems to.
        /// <para>
        /// Optional.
        /// </para>
        /// </summary>
        public LogWriter Log
        {
            get;
        }
        /// <summary>
        /// Whether the processing should be skipped.
        /// </summary>
        public bool SkipProcessing
        {
            get;
        }
    }
}
