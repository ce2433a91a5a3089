/*
 * Wraps the query parameters of a data-processing request, together with its project, as a log
 * context, and decides whether per-column mandatory flags are worth logging.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxbeDor.Insight.DataDefs.Components;

namespace IxbeDor.Insight.DataProcessing
{
    [ExcludeFromCodeCoverage]
    public sealed class QueryParametersLogContext : DataProcessingLogContext
    {
        public QueryParametersLogContext(ObjectQueryParameters parameters, Project project)
            : base(project)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            Parameters = parameters;
        }

        public ObjectQueryParameters Parameters { get; private set; }

        /// <summary>
        /// True when the columns' IsMandatory values are mixed, or when there are no columns at all
        /// (zero distinct values is not one); record queries also check drill-downs, other queries
        /// only serieses.
        /// </summary>
        public bool ShouldLogIsMandatory() => (
            Parameters.IsRecordQuery()
                ? Parameters.DrillDowns.Cast<IQueryColumn>().Concat(Parameters.AllSerieses)
                : Parameters.AllSerieses)
            .Select(item => item.IsMandatory).Distinct().Count() != 1;
    }
}
