/*
 * Turns dimension filters, process filters and chart series into the filter dictionaries, process
 * reader parameters and column aggregations that a reader request carries. Drill-down filters are
 * keyed by the project's drill-down keys. Process filters recurse into nested process
 * configurations, and a shared set stops cycles. For a metric series, the series' own dimension
 * filter is merged with the caller's filter and then drives the column's drill-down filters, time
 * interval and process filters. Metric groups are expanded by calling the series builder again for
 * each member metric. Any condition that makes a column unsatisfiable sets its Fake flag instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

using ColumnAggregation = IxbeDor.Insight.DataProcessing.ColumnAggregation;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;


namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        #region Methods
        
        #region Filtering

        /// <summary>
        /// Throws on a null project or filters. onlyCustom and processId are passed straight to the
        /// drill-down key lookup, so they decide which dimensions can resolve to a key. The result
        /// is read-only and is empty when no filter qualifies.
        /// </summary>
        private static ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> GetDrillDownFilters(Project project, IEnumerable<DimensionFilterValues> filters, bool onlyCustom, ObjectId? processId = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (filters == null)
            {
                throw new ArgumentNullException(nameof(filters));
            }

            // Filters with no type or null values are dropped, as are those with no drill-down
            // key; unknown (empty) ids become DBNull so they can match missing values, the others
            // are typed as the key's values (dimension ids stay strings). Several filters that
            // share one key are grouped into one list.
            return filters
                   .Where(item => (item.FilterType != EFilterType.None) && (item.Values != null))
                   .Select(item => new
                                   {
                                       dimensionFilter = item,
                                       key = DrillDownHelper.TryGetDrilldownKey(project, item.DimensionId, onlyCustom, processId)
                                   })
                   .Where(a => a.key != null)
                   .Select(a => new
                                {
                                    a, ids = a.dimensionFilter.GetIds().Select(item => string.IsNullOrEmpty(item) ? (object)DBNull.Value : ValueParser.Parse(item, a.key.Value.GetMetadataType(id => MetadataType.String).Kind))
                                })
                   .Select(a => new
                                {
                                    a, value = InterfaceConvert.GetFilterValue(a.a.dimensionFilter.FilterType, a.ids)
                                })
                   .GroupBy(a => a.a.a.key.Value, a => a.value)
                   .ToDictionary(item => item.Key, item => (IReadOnlyList<FilterValue>)Sequence.AsReadOnlyList(item.ToList()))
                   .AsReadOnly();
        }
        
        /// <summary>
        /// Builds one reader-parameter set per non-null process configuration in the filter.
        /// Configurations the recursion guard rejects come back null and are skipped. Except then
        /// removes sets equal to existingFilters under ProcessReaderParameters.EqualityComparer,
        /// and as a set difference it also collapses duplicates among the new ones.
        /// </summary>
        private IList<ProcessReaderParameters> GetProcessFilters(DimensionFilter filter, bool isLoggingEnabled, IEnumerable<ProcessReaderParameters> existingFilters = null)
        {
            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            var filters = existingFilters.OrEmpty();
            return filter
                   .ProcessFilters
                   .Where(item => item != null)
                   .Select(item => new
                                   {
                                       configuration = item,
                                       parameters = this.CreateProcessReaderParametersForFilter(item, isLoggingEnabled)
                                   })
                   .Where(a => a.parameters != null)
                   .Select(a => a.parameters)
                   .Except(filters, ProcessReaderParameters.EqualityComparer)
                   .ToList();
        }

        /// <summary>
        /// The recursion set holds every configuration already visited on this build path and is
        /// handed on to GetProcessReaderParametersCore. A configuration that reappears through
        /// nested process filters therefore yields null instead of looping. The configuration
        /// object itself is modified here, so the caller sees those changes.
        /// </summary>
        private ProcessReaderParameters CreateProcessReaderParametersForFilter(ProcessConfiguration configuration, bool isLoggingEnabled, ISet<ProcessConfiguration> recursionSet = null)
        {
            if (configuration == null)
            {
                return null;
            }

            if (recursionSet == null)
            {
                recursionSet = new HashSet<ProcessConfiguration>();
            }

            // Add returns false for a configuration already in the set; returning null here breaks
            // the cycle, and GetProcessFilters drops the null.
            if (!recursionSet.Add(configuration))
            {
                return null;
            }

            // Gives the core builder a non-null Filter to read; the empty filter stays on the
            // configuration afterwards.
            if (configuration.Filter == null)
            {
                configuration.Filter = new DimensionFilter();
            }

            configuration.StepGrid = false;
            var result = this.GetProcessReaderParametersCore(configuration, false, recursionSet);
            // A filter process needs only matching rows, so translations, sorting and the
            // properties chosen by the core builder are cleared and paging is reset.
            result.ApplyTranslations = false;
            result.Properties.Clear();
            result.SortOptions.Clear();
            result.Paging = new PagingOptions();
            result.IsLoggingEnabled = isLoggingEnabled;
            
            
            // The single property added back is the process-variable set of the project process
            // the result refers to, looked up by its ObjectId.
            var processVariablesForProcess = ProcessFilterValues.GetProperties(this.Project.Processes[result.ObjectId]);

            result.Properties.Add(processVariablesForProcess);

            return result;
        }

        #endregion Filtering

        /// <summary>
        /// Builds the column aggregation for one series. Inside this method Fake is only set or
        /// OR-ed in, never cleared; only the metric-group case, where the column is swapped for a
        /// child, can change that. Metric-group members reach this method again with a null filter.
        /// </summary>
        private ColumnAggregation GetSeriesForMetric(ReaderParameters parameters, BaseSeries series, DimensionFilter filter, DataRequestConfiguration request, BaseDataDefinition definition, bool applyGlobalFilter)
        {
            ColumnAggregation aggregation;
            MetricSeries metricSeries;
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (series == null)
            {
                throw new ArgumentNullException(nameof(series));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (definition == null)
            {
                throw new ArgumentNullException(nameof(definition));
            }

            var seriesAsMetric = series as MetricSeries;
            if (seriesAsMetric != null)
            {
                metricSeries = (MetricSeries)series;
                var column = InterfaceConvert.GetAggregation(seriesAsMetric, this.Project, definition, parameters.TimeInterval);

                //CAP-68: Performance: Dashboard retrieving data from all re-usable series for all charts in Metric/Trendline global widget
                //CAP-69: CAP-93: Performance: Metric/Trendline global widget getting data of all tabs on initial load
                if (!parameters.Paging.IsEmpty && !parameters.Paging.IsFirst)
                {
                    column.SubAggregations = null; //we don't need this for the series paging (as it's always grid) and this causes grid aggregation
                }

                // The column is marked fake when its history shift added to
                // DateTimeInterval.InfinityFrom reaches or passes the request's start.
                column.Fake |= (column.HistoryIntervalShift != null) && ((column.HistoryIntervalShift + DateTimeInterval.InfinityFrom) >= parameters.TimeInterval.From);
                var f = metricSeries.DimensionFilter;

                // filter is null on recursive calls for metric-group members, so only the series'
                // own dimension filter is used there.
                if (filter != null)
                {
                    f = DimensionFilter.Merge(f, filter);
                }

                var filters = GetDrillDownFilters(this.Project, f.DimensionValues, false);
                if (filters.Any())
                {
                    //// workaround for adding filterValues from metric drill-down to all drill downs
                    var helper = column.Filters.ChangeValueType(item => item.ToList()).ToDictionary(null);
                    foreach (var item in filters)
                    {
                        // A drill-down value that can never match makes the whole column fake.
                        column.Fake |= item.Value.Any(filterValue => filterValue.IsFalse());
                        foreach (var filterValue in item.Value)
                        {
                            helper.Add(item.Key, filterValue);
                        }
                    }

                    column.Filters = helper.ToDictionary(item => item.Key, item => (IReadOnlyList<FilterValue>)item.Value.Distinct().ToList().AsReadOnly()).AsReadOnly();
                    column.Fake |= column.Filters.Values.SelectMany(item => item).Any(item => (item.FilterType == EFilterType.Empty) && item.IsEmpty);
                }

                // The column's interval is replaced only when the merged filter yields a time
                // interval different from the request's. If that interval is invalid, the column
                // is also marked fake.
                var timeFilter = GetTimeFilter(f, parameters.TimeInterval);
                if ((timeFilter != null) && (timeFilter != parameters.TimeInterval))
                {
                    column.Fake |= timeFilter.IsInvalid;
                    column.TimeInterval = timeFilter;
                }

                // Process filters already present on the parameters are excluded, so each one is
                // applied at the request level and not repeated per column.
                column.ProcessFilters = GetProcessFilters(f, definition.IsLoggingEnabled, parameters.ProcessFilters).AsReadOnly();
                
                // A metric-group column that has no group document in the project is fake.
                // Otherwise each member metric that passes the metric-name filter is built
                // recursively, joined to the group column and de-duplicated by title.
                if (column.IsMetricGroup)
                {
                    MetricGroupDocument metricGroup;
                    if (!this.Project.MetricGroups.TryGet(column.ObjectId, out metricGroup))
                    {
                        column.Fake = true;
                    }
                    else
                    {
                        var filterMetricName = this.GetMetricNameFilter(parameters, definition, column);
                        var metrics = metricGroup.Metrics.Where(seria => filterMetricName.Invoke(seria.Appearance.Caption)).Select(seria => new
                                                                                                                                           {
                                                                                                                                               seria, child = this.GetSeriesForMetric(parameters, seria, null, request, definition, applyGlobalFilter)
                                                                                                                                           })
                                                 .Select(a => ColumnAggregation.JoinToMetricGroup(a.child, column)).Distinct(ColumnAggregationByTitleComparer).ToList();

                        // With no members left the group is fake. A metric-name drill-down keeps
                        // every member as a child, one remaining member replaces the group column,
                        // and several members without that drill-down make the group fake.
                        if (!metrics.Any())
                        {
                            column.Fake = true;
                        }
                        else if (IsMetricNameDrillDown(request))
                        {
                            ((MetricGroupColumn)column).Metrics = metrics.AsReadOnly();
                        }
                        else if (metrics.One())
                        {
                            column = metrics.Single();
                        }
                        else
                        {
                            column.Fake = true;
                        }
                    }
                }

                aggregation = column;
            }
            else
            {
                var seriesAsTrendtable = series as TTSeries;

                if (seriesAsTrendtable != null)
                {
                    // A trendtable aggregation is built from the series' position in the
                    // definition's Series list.
                    aggregation = InterfaceConvert.GetAggregation(seriesAsTrendtable, this.Project, definition.Series.IndexOf(series));
                }
                else
                {
                    // Any other series type produces a fake placeholder column, so later code
                    // still gets a non-null aggregation.
                    aggregation = new ColumnAggregation() { Fake = true };
                }
            }

            // The global filter item from the series' data definition is applied after either
            // branch, whether the column is real or fake, but only when the caller asks for it.
            if (InterfaceConvert.HasFilterItem(series.DataDefinition) && applyGlobalFilter)
            {
                var filterItem = series.DataDefinition.FilterItem;
                aggregation.ResultFilter = InterfaceConvert.GetFilterValue(filterItem);
            }

            return aggregation;
        }
        #endregion Methods
    }
}
