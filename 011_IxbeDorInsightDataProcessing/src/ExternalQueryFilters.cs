/*
 * Holds the drill-down and process filter values for an external query. It can also return a copy
 * whose value lists are cut to a maximum length for logging.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Processes;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ExternalQueryFilters
    {
        public ExternalQueryFilters() : this(null)
        {
        }

        public ExternalQueryFilters(DrillDownFilterValues drillDownFilterValues = null, 
            IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> processFilterValues = null)
        {
            DrillDownFilterValues = drillDownFilterValues;
            // Only the process values are replaced when null, so DrillDownFilterValues may still
            // be null after construction.
            ProcessFilterValues = processFilterValues ?? Sequence.EmptyReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues>();
        }

        public DrillDownFilterValues DrillDownFilterValues { get; set; }
        public IReadOnlyDictionary<ProcessFilterKey, ProcessFilterValues> ProcessFilterValues { get; set; }

        /// <summary>
        /// For example, with maxItemCount 100 and one process filter holding 150 rows, this returns
        /// a new instance. In that instance both the drill-down values and the process filters are
        /// cut to 100 items.
        /// </summary>
        public ExternalQueryFilters PrepareForLogging(int maxItemCount = QueryExecution.MaxLoggedResults)
        {
            // The null-conditional makes a null DrillDownFilterValues count as not over the limit.
            // The non-short-circuit | evaluates both sides every time.
            if (DrillDownFilterValues?.Values.Count > maxItemCount |
                ProcessFilterValues.Values.Any(item => item.Rows.Count > maxItemCount))
            {
                var drilldonwFilterValues = DrillDownFilterValues.WithMaxValuesCount(maxItemCount);
                var processFilterValues = ProcessFilterValues.ChangeValue(item => item.WithMaxItemsCount(maxItemCount)).ToDictionary();
                return new ExternalQueryFilters(drilldonwFilterValues, processFilterValues);
            }

            // When nothing exceeds the limit, this same instance is returned rather than a copy.
            return this;
        }
    }
}
