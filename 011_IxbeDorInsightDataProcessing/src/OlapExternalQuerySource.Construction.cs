using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    internal sealed partial class OlapExternalQuerySource
    {
        /// <summary>
        /// One source for the OLAP metrics of keys read together; the first key gives the
        /// drill-downs and filters. Each series' result filter is kept for the metric of the key
        /// at the same position, and subsets are used when the query builder finds them usable.
        /// </summary>
        public OlapExternalQuerySource(IReadOnlyList<MetricResultKey> keys, ReaderParameters parameters, Project project, IReadOnlyList<ColumnAggregation> series = null, bool canUseSubsetIfAvailable = false)
            : base(keys?.FirstOrDefault(), parameters)
        {
            if (keys == null || keys.Count == 0)
                throw new ArgumentException("No keys.", nameof(keys));

            Project = project ?? throw new ArgumentNullException(nameof(project));
            Metrics = keys.Select(item => (OlapMetric)item.Metric).ToReadOnlyList();
            ResultFilters = (series ?? Array.Empty<ColumnAggregation>())
                .Zip(Metrics, (column, metric) => new { filter = column.ResultFilter, metric })
                .Where(a => a.filter != null)
                .GroupBy(a => a.metric)
                .Select(group => Pair.Create(group.Key, group.First().filter))
                .ToDictionary()
                .AsReadOnly();
            CanUseSubset = canUseSubsetIfAvailable;
        }
    }
}
