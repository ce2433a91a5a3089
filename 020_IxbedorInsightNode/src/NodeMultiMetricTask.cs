/*
 * Builds and runs a node task that answers a query over several series. It groups the series by
 * container and gives each group its own child query, and it keeps mappings that bring each
 * child's columns back into the order of the original series. It also computes totals and "others"
 * cells by running separate child queries with the filters removed or inverted. When totals are
 * requested together with filters that apply after aggregation, the rows come from an inner task
 * built without totals or paging. The outer task then adds the totals, pages the rows and runs
 * post-processing in that order.
 */
namespace Ixbedor.Insight.Node
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DataProcessing.Processes;
    using CancellationToken = System.Threading.CancellationToken;

    /// <summary>
    /// Multi-series task. Its children are an optional final-filter task, the per-group series
    /// tasks and the translation tasks, and the base class joins their outputs through the series
    /// mappings.
    /// </summary>
    internal sealed class NodeMultiMetricTask : NodeFinalTask
    {
        /// <summary>
        /// Private so that instances are built only through Create and UpdateChildren, which
        /// resolve the child tasks and mappings beforehand.
        /// </summary>
        private NodeMultiMetricTask(
            NodeCalculation calculation,
            ObjectQueryParameters parameters,
            INodeTask finalFilter,
            IReadOnlyCollection<INodeTask> serieses,
            IEnumerable<ResultSeriesMapping> mappings,
            IReadOnlyCollection<INodeTask> translations,
            bool skipPostProcessing = false)
            : base(calculation, parameters, serieses, mappings, translations, GetChildrenTasksList(finalFilter, serieses, translations), skipPostProcessing)
        {
            // Kept apart from the base children so that CalculateAsync can take its inner-task
            // path when this is set.
            this.FinalFilter = finalFilter;
        }

        /// <summary>
        /// Inner task built without totals or paging. It is null unless Create took the
        /// totals-with-final-filter path.
        /// </summary>
        private INodeTask FinalFilter { get; }

        /// <summary>
        /// Builds the flat child list passed to the base: the final filter first (when present),
        /// then the series tasks, then the translation tasks. Null collections count as empty.
        /// </summary>
        private static IReadOnlyCollection<INodeTask> GetChildrenTasksList(
            INodeTask finalFilter,
            IReadOnlyCollection<INodeTask> series,
            IReadOnlyCollection<INodeTask> translations)
        {
            if (finalFilter != null)
            {
                int calculationCount = 1 + series?.Count ?? 0 + translations?.Count ?? 0;

                var result = new List<INodeTask>(calculationCount)
                             {
                                 finalFilter
                             };

                // The final-filter branch copies both collections after the filter and uses the
                // shared empty list when either one is null.
                result.Add(series ?? NodeCalculation.EmptyTasks);
                result.Add(translations ?? NodeCalculation.EmptyTasks);

                return result;
            }

            // Without a final filter, an existing collection is returned as it is when the other
            // one is null, so no new list is allocated.
            if (series != null)
            {
                if (translations != null)
                {
                    var result = new List<INodeTask>(series.Count + translations.Count);

                    result.Add(series);
                    result.Add(translations);

                    return result;
                }

                return series;
            }

            if (translations != null)
            {
                return translations;
            }

            return NodeCalculation.EmptyTasks;
        }

        /// <summary>
        /// Public entry point. Post-processing is enabled by default, and only the inner task built
        /// for totals-with-final-filter turns it off.
        /// </summary>
        public static new NodeMultiMetricTask Create(NodeCalculation calculation, ObjectQueryParameters parameters)
        {
            return Create(calculation, parameters, false);
        }

        /// <summary>
        /// Returns null whenever any needed child task cannot be created, so callers must handle a
        /// null task and not an exception.
        /// </summary>
        private static NodeMultiMetricTask Create(NodeCalculation calculation, ObjectQueryParameters parameters, bool skipPostProcessing)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Totals combined with filters that act on aggregated rows take a two-level path: an
            // inner task produces the rows, and the totals are computed separately by this task.
            if (HasTotalsWithFinalFilter(parameters))
            {
                // The full copy has totals switched off and paging cleared. Because of that, the
                // recursive Create below goes to the else branch and does not recurse again, and
                // the inner result holds every row to total before this task applies paging.
                var finalQuery = new ObjectQueryParameters(parameters, fullCopy: true)
                {
                    CalculateTotalsMode = CalculateTotalsMode.None,
                    Paging = default(PagingOptions)
                };
                // The inner task skips post-processing because the outer CalculateAsync runs
                // ResultProcessing itself after it has added totals and paged.
                NodeMultiMetricTask final = Create(calculation, finalQuery, skipPostProcessing: true);

                if (final == null)
                {
                    return null;
                }

                // Built from the original parameters, so the outer task's series children and
                // mappings match the requested series. A null entry in the list means a task could
                // not be created.
                Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> totals = GetTotalsTasks(calculation, parameters);

                if (totals == null || totals.Item1.Any(task => task == null))
                {
                    return null;
                }

                // Translations are left empty here because the inner task already carries its own
                // translation tasks.
                return new NodeMultiMetricTask(calculation, parameters, final, totals.Item1, totals.Item2, NodeCalculation.EmptyTasks, skipPostProcessing: false);
            }
            else
            {
                // Translation tasks are built first. If any of them is null, the whole task cannot
                // be built.
                IReadOnlyList<INodeTask> translations = GetTranslationTasks(calculation, parameters);

                if (translations.Any(item => item == null))
                {
                    return null;
                }

                // A transposed request, when one is available, replaces the per-group split with a
                // single child that returns every series.
                NodeRequestTransposedTask transposedRequest = NodeRequestTransposedTask.Create(calculation, parameters);

                if (transposedRequest != null)
                {
                    // With one child, the mappings cover series 0 through Count-1 in their own
                    // order.
                    IEnumerable<ResultSeriesMapping> mappings = ResultSeriesMapping.Create(parameters.Serieses.Count);

                    return new NodeMultiMetricTask(calculation, parameters, null, new[] { transposedRequest }, mappings, translations, skipPostProcessing);
                }

                // Otherwise the series are split into one child per container group, and the
                // mappings come back ordered by original series position.
                Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> children = GetChildren(calculation, parameters);

                if (children == null)
                {
                    return null;
                }

                return new NodeMultiMetricTask(calculation, parameters, null, children.Item1, children.Item2, translations, skipPostProcessing);
            }
        }

        /// <summary>
        /// True only when totals are requested and some filter or drill-down depends on the
        /// aggregated rows: final filters, a per-series result filter, mandatory filters or process
        /// drill-downs. The Totals flag is tested as a bit, so a mode that also sets Others still
        /// qualifies.
        /// </summary>
        private static bool HasTotalsWithFinalFilter(ObjectQueryParameters parameters)
        {
            if ((parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals)
            {
                if (parameters.FinalFilters.Any())
                {
                    return true;
                }

                if (parameters.Serieses.Any(series => series.ResultFilter != null))
                {
                    return true;
                }

                if (parameters.HasMandatoryFilters())
                {
                    return true;
                }

                if (parameters.HasProcessDrillDowns())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The optional series list lets callers work on a subset, for example GetTotalsTasks
        /// passing only the series that have totals.
        /// </summary>
        private static Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> GetChildren(
            NodeCalculation calculation,
            ObjectQueryParameters parameters,
            IList<QuerySeries> serieses = null)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            return SplitAndGroupSerieses(calculation, parameters, serieses);
        }

        /// <summary>
        /// Returns null as soon as any group's task cannot be created. Otherwise it returns one
        /// task per group and one mapping per series, where the mapping gives the group's task
        /// index and the series' column within that group.
        /// </summary>
        private static Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> SplitAndGroupSerieses(
            NodeCalculation calculation,
            ObjectQueryParameters parameters,
            IList<QuerySeries> serieses = null)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Positions and mapping indexes refer to this list. When a subset is passed in, they
            // count from 0 within the subset and not within parameters.Serieses.
            serieses = serieses ?? parameters.Serieses.ToList();

            var childrenNodes = new List<INodeTask>(serieses.Count);
            // Keyed by the position of each series, so that Values come out in series order
            // whatever order the groups arrive in.
            var mappings = new SortedDictionary<int, ResultSeriesMapping>();
            Project project = calculation.GetProject(parameters.SourceId);
            // Maps each series to its position in the list. The grouper can reorder the series,
            // and these positions are used to put them back.
            Dictionary<QuerySeries, int> indexes = serieses.Indexed().ToDictionary();

            // Each group is made into a collection once and used both to build the child query and
            // to look up positions. Indexed() then adds the group's ordinal, which is the child
            // task's index.
            foreach (var item in SeriesByContainerGrouper.GroupSerieses(project, serieses).
                Select(groups => new { groups, collection = (groups as ICollection<QuerySeries>) ?? groups.ToList() }).
                Select(
                    group =>
                    new
                    {
                        group,
                        child = GetSeriesParameters(
                            calculation,
                            parameters,
                            group.collection)
                    }).
                Select(
                    source => new
                    {
                        Task = calculation.CreateTask(source.child),
                        Indexes =
                            source.group.collection.Select(
                                series => indexes[series])
                    }).
                Indexed())
            {
                // One group without a task makes the whole split fail, so a partial set of
                // children is never returned.
                if (item.Key.Task == null)
                {
                    return null;
                }

                childrenNodes.Add(item.Key.Task);

                // Despite the names, SeriesIndex is the column inside the group and
                // ChildMetricIndex is the series' original position. For example, with series A,
                // B, C grouped as {A,C},{B}, the keys are 0→(0,0), 2→(0,1), 1→(1,0), and the
                // sorted values come out as (0,0),(1,0),(0,1).
                foreach (var group in item.Key.Indexes.Select((seriesIndex, index) => new {SeriesIndex = index, ChildMetricIndex = seriesIndex}))
                {
                    var value = new ResultSeriesMapping(item.Value, group.SeriesIndex);
                    mappings.Add(group.ChildMetricIndex, value);
                }
            }

            // The sorted dictionary's values make a list where entry i is the mapping for series
            // i.
            return Tuple.Create((IReadOnlyList<INodeTask>)childrenNodes, (IReadOnlyList<ResultSeriesMapping>)mappings.Values.ToList());
        }

        /// <summary>
        /// Chooses how to build a child query from the object type of the first series' source.
        /// This relies on the grouper putting only series of the same container into one group. An
        /// empty group makes First throw.
        /// </summary>
        private static ObjectQueryParameters GetSeriesParameters(NodeCalculation calculation, ObjectQueryParameters parameters, IEnumerable<QuerySeries> serieses)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (serieses == null)
            {
                throw new ArgumentNullException(nameof(serieses));
            }

            // Materialized once because the group is read several times, both here and in the
            // builders it calls.
            ICollection<QuerySeries> toRemove = serieses as ICollection<QuerySeries> ?? serieses.ToList();
            QuerySeries source = toRemove.First();
            ObjectReference container = source.Source;
            // Records are queried as auto metrics, metrics through their pool or directly, and
            // translation tables directly. Any other type throws.
            switch (container.ObjectId.ObjectType)
            {
                case ObjectType.Record:
                    return GetAutoMetricSeriesParameters(calculation, parameters, toRemove);
                case ObjectType.Metric:
                    return GetMetricSeriesParameters(calculation, parameters, toRemove);
                case ObjectType.TranslationTable:
                    return GetTranslationTableSeriesParameters(parameters, toRemove);
                default:
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "Series type \"{0}\" does not supported. Name: \"{1}\".",
                            container.ObjectId.ObjectType,
                            source.Name));
            }
        }

        /// <summary>
        /// Builds a child query against the record itself, using the record's dimensions to decide
        /// which drill-downs can be kept.
        /// </summary>
        private static ObjectQueryParameters GetAutoMetricSeriesParameters(NodeCalculation calculation, ObjectQueryParameters parameters, ICollection<QuerySeries> serieses)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (serieses == null)
            {
                throw new ArgumentNullException(nameof(serieses));
            }

            // Only the first series is read, to find the record, since every series in the group
            // shares it.
            QuerySeries series = serieses.First();
            Project project = calculation.GetProject(parameters.SourceId);
            ObjectQueryParameters queryParameters = GetCalculateSeriesParameters(
                project.Records[series.Source.ObjectId],
                series.Source.ObjectId,
                parameters,
                serieses,
                project);

            // The intervals are set from the parent query's time interval and not from any series
            // override. Note that GetCalculateSeriesParameters sets the series-level TimeInterval
            // separately.
            queryParameters.MetricIntervalOptions = MetricIntervalOptions.Default.WithCustomIntervals(new[] {parameters.TimeInterval});

            return queryParameters;
        }

        /// <summary>
        /// Standard metrics are queried through their parent metric pool and process on-demand
        /// metrics through their own ID. Other kinds throw.
        /// </summary>
        private static ObjectQueryParameters GetMetricSeriesParameters(NodeCalculation calculation, ObjectQueryParameters parameters, ICollection<QuerySeries> serieses)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (serieses == null)
            {
                throw new ArgumentNullException(nameof(serieses));
            }

            QuerySeries series = serieses.First();
            Project project = calculation.GetProject(parameters.SourceId);
            Metric metric = project.Metrics[series.Source.ObjectId];
            ObjectId objectId;

            // The kind decides which object the child query targets, while the metric document
            // still supplies the dimensions used to filter drill-downs.
            switch (metric.Kind())
            {
                case MetricKind.StandardOnDemand:
                case MetricKind.StandardSaved:
                    objectId = ObjectId.MetricPool(project.MetricPools[metric.ParentId, null]);
                    break;
                case MetricKind.ProcessOnDemand:
                    objectId = series.Source.ObjectId;
                    break;
                default:
                    throw new InvalidOperationException(
                        string.Format(
                            CultureInfo.CurrentCulture,
                            "Metric with kind \"{0}\" does not supported. Series name: \"{1}\".",
                            metric.Kind(),
                            series.Name));
            }

            return GetCalculateSeriesParameters(metric, objectId, parameters, serieses, project);
        }

        /// <summary>
        /// Builds the child query for one group of series against the given target. Drill-downs the
        /// document cannot resolve are left out, and the filters and totals settings are copied
        /// from the parent. Throws on an empty group.
        /// </summary>
        private static ObjectQueryParameters GetCalculateSeriesParameters(
            IDimensionItemsHolder document,
            ObjectId objectId,
            ObjectQueryParameters parameters,
            ICollection<QuerySeries> serieses,
            Project project)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (serieses == null)
            {
                throw new ArgumentNullException(nameof(serieses));
            }

            if (!serieses.Any())
            {
                throw new ArgumentException("!serieses.Any()", nameof(serieses));
            }

            QuerySeries series = serieses.First();
            // The document's dimensions decide which dimension drill-downs can be kept and,
            // through their process properties, which process drill-downs can be kept.
            DimensionMetadataCollection dimensions = document.Dimensions();

            // Process IDs reachable through any dimension's process properties. Process-based
            // drill-downs are kept only for these processes.
            HashSet<ObjectId> linkedProcesses = dimensions.
                SelectMany(dimension => dimension.ProcessProperties).
                Select(processProperty => processProperty.ObjectId).
                ToHashSet();

            // Decides per drill-down whether this document can compute it. Date-time drill-downs
            // are always kept, and an unknown kind throws while the drill-downs are being
            // filtered.
            Func<DrillDownKey, bool> canBeCalculated = key =>
                                                       {
                                                           switch (key.Kind)
                                                           {
                                                               case DrillDownKind.Dimension:
                                                                   return dimensions.Contains(key.DimensionId);
                                                               case DrillDownKind.SwimlaneGroup:
                                                               case DrillDownKind.ProcessFilterDefinition:
                                                               case DrillDownKind.ProcessStep:
                                                               case DrillDownKind.ProcessTransition:
                                                                   return linkedProcesses.Contains(key.ProcessId);
                                                               case DrillDownKind.DateTime:
                                                                   return true;
                                                               default:
                                                                   throw DrillDownKey.UnsupportedKind(key);
                                                           }
                                                       };

            // A shallow copy pointing at the resolved target. The collections below are filled in
            // explicitly from the parent.
            var queryParameters = new ObjectQueryParameters(parameters, fullCopy: false)
                                  {
                                      ObjectId = objectId
                                  };

            // Drill-downs that fail canBeCalculated are dropped, so this child returns fewer
            // drill-down levels than the parent asked for.
            queryParameters.DrillDowns.Add(
                parameters.DrillDowns.Where(item => canBeCalculated(item.Key)));

            queryParameters.AllSerieses.Add(serieses);
            // A series-level interval overrides the parent's interval. Only the first series of
            // the group is consulted.
            queryParameters.TimeInterval = series.Interval ?? parameters.TimeInterval;
            queryParameters.DrillDownFilter = parameters.DrillDownFilter;
            queryParameters.DimensionIdFilters.Add(parameters.DimensionIdFilters);
            queryParameters.FinalFilters.Add(parameters.FinalFilters);
            queryParameters.UserFilters.Add(parameters.UserFilters);
            queryParameters.CalculateSubTotals = parameters.CalculateSubTotals;
            queryParameters.CalculateTotalsMode = parameters.CalculateTotalsMode;
            queryParameters.ShowAllTimeIntervals = parameters.ShowAllTimeIntervals;
            queryParameters.CustomIdFilters.Add(parameters.CustomIdFilters);
            queryParameters.CustomValueFilters.Add(parameters.CustomValueFilters);
            queryParameters.SwimlaneGroups.Add(parameters.SwimlaneGroups);
            queryParameters.ProcessFilters.Add(parameters.ProcessFilters);
            // Process filter values are worked out for the first series of the group and the
            // project, and not copied as they are from the parent.
            queryParameters.ProcessFilterValues.Add(parameters.GetProcessFilterValues(series, project));
            queryParameters.ProcessFilterDefinitions.Add(parameters.ProcessFilterDefinitions);

            return queryParameters;
        }

        /// <summary>
        /// Translation-table children receive copies of their series and, among the filters, only
        /// the parent's user filters are added.
        /// </summary>
        private static ObjectQueryParameters GetTranslationTableSeriesParameters(ObjectQueryParameters parameters, ICollection<QuerySeries> serieses)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (serieses == null)
            {
                throw new ArgumentNullException(nameof(serieses));
            }

            QuerySeries series = serieses.First();
            // The target is the translation table of the first series, which the whole group
            // shares.
            var queryParameters = new ObjectQueryParameters(parameters, false)
                                  {
                                      ObjectId = series.Source.ObjectId
                                  };

            queryParameters.AllSerieses.Add(
                serieses.Select(
                    item => new QuerySeries(item, false)));

            queryParameters.UserFilters.Add(parameters.UserFilters);

            return queryParameters;
        }

        /// <summary>
        /// Computes one total cell per series, in series order, by running a separate totals query.
        /// Series with no computable value get empty cells. Returns null if the totals tasks cannot
        /// be built.
        /// </summary>
        private async Task<IEnumerable<ResultCell>> CalculateTotals(ResultTable result, CalculateTotalsMode totalsMode, CancellationToken cancellationToken = default(CancellationToken))
        {
            // A null query means there are no partial rows to total, so empty cells fill every
            // series position.
            ObjectQueryParameters query = GetParametersForTotals(this.Parameters, result, totalsMode);

            if (query == null)
            {
                return Enumerable.Repeat(ResultCell.Empty, this.Parameters.Serieses.Count);
            }

            Project project = this.Calculation.GetProject(query.SourceId);
            // Process filter values are cut down to the processes this totals query depends on.
            // Values for other processes are dropped before the child tasks are built.
            var processes = query.GetDependedProcesses(MetadataService.Create(project)).ToHashSet();
            var values = query.ProcessFilterValues.Where(item => processes.Contains(item.Key.ProcessId)).ToList();

            query.ProcessFilterValues.Clear();
            query.ProcessFilterValues.Add(values);

            // The totals tasks are built from the totals query, so their series order matches
            // this.Parameters.Serieses and the mappings line up with it.
            Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> tasks = GetTotalsTasks(this.Calculation, query, result);

            if (tasks == null)
            {
                return null;
            }

            // Children run together, and the result array is indexed the same way as the task list
            // that ParametersIndex points into.
            ResultTable[] calculated = await NodeMultiTask.CalculateChildren(tasks.Item1, cancellationToken).ConfigureAwait(false);

            // Each mapping picks its child's table and the total cell at its column. The result is
            // lazy, so it is evaluated when the caller enumerates it.
            return tasks.Item2.
                Select(mapping => new {mapping, resultTable = calculated[mapping.ParametersIndex]}).
                Select(
                    item =>
                    {
                        // A child may return fewer total cells than expected, and an empty cell
                        // stands in for any missing column.
                        if (item.mapping.SeriesIndex < item.resultTable.TotalCells.Count)
                        {
                            return item.resultTable.TotalCells[item.mapping.SeriesIndex];
                        }

                        return ResultCell.Empty;
                    });
        }

        /// <summary>
        /// Builds a query that aggregates everything into total cells. It takes off drill-downs,
        /// final filters and series result filters, then narrows the scope to match the rows shown.
        /// Returns null if the matching partial rows are empty.
        /// </summary>
        private static ObjectQueryParameters GetParametersForTotals(ObjectQueryParameters parameters, ResultTable result, CalculateTotalsMode totalsMode)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // Full copy in which each series is copied with its result filter removed, so the
            // totals are not filtered after aggregation.
            var totals = new ObjectQueryParameters(parameters, true, series => new QuerySeries(series, true) {ResultFilter = null })
                         {
                             CalculateTotalsMode = CalculateTotalsMode.Totals,
                             DrillDownFilter = null
                         };

            // Cleared so the child returns totals and not per-drill-down rows.
            totals.DrillDowns.Clear();
            totals.FinalFilters.Clear();

            // Adds an In or NotIn filter for one dimension. It is appended to any filters that
            // dimension already has, so existing filters keep applying together with it.
            Action<string, IEnumerable<object>, bool> setFilterValues = (dimensionId, values, exclude) =>
                                                                        {
                                                                            FilterValue item = exclude ? FilterValue.NotIn(values) : FilterValue.In(values);

                                                                            if (totals.DimensionIdFilters.TryGetValue(dimensionId, out ItemCollection<FilterValue> existing))
                                                                            {
                                                                                existing.Add(item);
                                                                            }
                                                                            else
                                                                            {
                                                                                totals.DimensionIdFilters.Add(dimensionId, new FilterValue[] {item});
                                                                            }
                                                                        };

            TopBottomFilter filter = parameters.DrillDownFilter;

            // A top/bottom drill-down filter changes the totals scope. Others means every value
            // outside the kept ones, and Totals (exactly) means only the kept ones. Any other
            // mode, such as Totals|Others passed when others are included in totals, applies no
            // restriction, so the total covers all values.
            if (filter != null && filter.HasValues)
            {
                if (totalsMode == CalculateTotalsMode.Others)
                {
                    setFilterValues(filter.DimensionId(), filter.Values, true);
                }
                else if (totalsMode == CalculateTotalsMode.Totals)
                {
                    setFilterValues(filter.DimensionId(), filter.Values, false);
                }
            }

            // Partial rows narrow the totals to the rows present. This is not done for the Others
            // mode, which already uses exclusion.
            if (result.HasPartialRows && totalsMode != CalculateTotalsMode.Others)
            {
                // Takes the first partial-row key set with exactly one drill-down. First throws if
                // no such set exists.
                var partialKeys = result.PartialRows.Keys.First(key => key.Count == 1);
                ItemCollection<ResultRow> rows = result.PartialRows[partialKeys];

                // No partial rows to total means there is no query at all, and the caller then
                // returns empty cells.
                if (!rows.Any())
                {
                    return null;
                }

                DrillDownKey key = partialKeys.First();
                // Each row's single drill-down value is the value that limits the totals scope.
                var values = rows.Select(row => row.DrillDowns[0].Value).ToList();

                switch (key.Kind)
                {
                    case DrillDownKind.SwimlaneGroup:
                    case DrillDownKind.ProcessFilterDefinition:
                    case DrillDownKind.ProcessStep:
                    case DrillDownKind.ProcessTransition:
                        break;
                    // Date-time drill-downs restrict the totals to the periods of the shown rows,
                    // through custom metric intervals and not through a dimension filter.
                    case DrillDownKind.DateTime:
                    {
                        IEnumerable<DateTimeRange> intervals = GetIntervals(values, key.Frequency, parameters.Calendar);

                        totals.MetricIntervalOptions = parameters.MetricIntervalOptions.WithCustomIntervals(intervals);

                        break;
                    }
                    // Dimension drill-downs restrict the totals to the shown values through an In
                    // filter.
                    case DrillDownKind.Dimension:
                    {
                        setFilterValues(key.DimensionId, values, false);
                        break;
                    }
                    default:
                        throw DrillDownKey.UnsupportedKind(key);
                }
            }

            return totals;
        }

        /// <summary>
        /// Turns each DateTime value into a range from IntervalStart for the frequency to that
        /// start plus one interval. Values that are not DateTime are skipped.
        /// </summary>
        private static IEnumerable<DateTimeRange> GetIntervals(IEnumerable<object> values, ETimeInterval frequency, CalendarOptions calendar = default)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.
                OfType<DateTime>().
                Select(value => new { value, intervalStart = value.IntervalStart(frequency, calendar) }).
                Select(a => new { a, intervalEnd = a.intervalStart.AddInterval(frequency) }).
                Select(a => new DateTimeRange(a.a.intervalStart, a.intervalEnd));
        }

        /// <summary>
        /// Splits the series into totals children. Series from translation tables get no real
        /// totals, and a single placeholder task after the real children returns empty cells for
        /// them. The returned mappings are in original series order.
        /// </summary>
        private static Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> GetTotalsTasks(NodeCalculation calculation, ObjectQueryParameters parameters, ResultTable results = null)
        {
            if (calculation == null)
            {
                throw new ArgumentNullException(nameof(calculation));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // Every series keeps its original position. hasTotal is false only for
            // translation-table sources.
            var items = parameters.Serieses.Indexed().Select(series => new { series = series.Key, index = series.Value, hasTotal = series.Key.Source.ObjectId.ObjectType != ObjectType.TranslationTable }).ToList();
            List<QuerySeries> splitted = items.Where(item => item.hasTotal).Select(item => item.series).ToList();

            // Only series with totals are grouped, so the mappings in result.Item2 follow their
            // order within this subset.
            Tuple<IReadOnlyList<INodeTask>, IReadOnlyList<ResultSeriesMapping>> result = GetChildren(calculation, parameters, splitted);

            if (result == null)
            {
                return null;
            }

            var tasks = new List<INodeTask>(items.Count);

            tasks.AddRange(result.Item1);

            // Original positions of the translation-table series. The placeholder task only uses
            // how many there are.
            Dictionary<int, QuerySeries> fromResult =
                items.Where(item => !item.hasTotal).
                ToDictionary(item => item.index, item => item.series);

            // The placeholder is added only when at least one translation-table series exists, and
            // its index equals the count of real children.
            if (fromResult.Any())
            {
                INodeTask fromResultTask = NodeMultiMetricTask.TotalsFromResultTask.Create(parameters, fromResult, null);

                tasks.Add(fromResultTask);
            }

            var series = new List<ResultSeriesMapping>(items.Count);
            int index = 0;
            int taskIndex = 0;
            int taskCount = result.Item1.Count;

            // Mappings are rebuilt in original order. Example: [M1, T1, M2] with M1 and M2 in one
            // child gives M1→(0,0), T1→(1,0), M2→(0,1).
            foreach (var item in items)
            {
                ResultSeriesMapping map = item.hasTotal ? result.Item2[index++] : new ResultSeriesMapping(taskCount, taskIndex++);
                series.Add(map);
            }

            return Tuple.Create((IReadOnlyList<INodeTask>)tasks, (IReadOnlyList<ResultSeriesMapping>)series);
        }

        /// <summary>
        /// Returns a table with total and "others" cells added as the totals mode requires. Rows,
        /// partial rows and drill-down filter values carry over unchanged.
        /// </summary>
        private async Task<ResultTable> WithTotalsAndOthers(ResultTable result, bool includeOthersInTotals, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // With no totals mode the input table is returned as it is and no extra queries run.
            if (this.Parameters.CalculateTotalsMode == CalculateTotalsMode.None)
            {
                return result;
            }

            // Totals are computed only when the Totals flag is set, and otherwise filled with
            // empty cells. includeOthersInTotals passes the full mode so that the top/bottom
            // restriction is skipped.
            IEnumerable<ResultCell> totals = 
                (this.Parameters.CalculateTotalsMode & CalculateTotalsMode.Totals) == CalculateTotalsMode.Totals ? 
                await this.CalculateTotals(result, includeOthersInTotals ? this.Parameters.CalculateTotalsMode : CalculateTotalsMode.Totals, cancellationToken).ConfigureAwait(false) : 
                Enumerable.Repeat(ResultCell.Empty, this.Parameters.Serieses.Count);

            // Others cells use the Others mode, which excludes the values kept by the drill-down
            // filter. They stay null when the flag is not set.
            IEnumerable<ResultCell> otherses =
                (this.Parameters.CalculateTotalsMode & CalculateTotalsMode.Others) == CalculateTotalsMode.Others ?
                    await this.CalculateTotals(result, CalculateTotalsMode.Others, cancellationToken).ConfigureAwait(false) :
                    null;
            
            if (totals != null || otherses != null)
            {
                // Keeps the sub-aggregations already on the existing total cells when the
                // recomputed cells have none of their own.
                Func<ResultCell, ResultCell, ResultCell> applySubAggregations = (resultTotal, totalWithSubAggregations) =>
                                                                                {
                                                                                    if (totalWithSubAggregations.SubAggregations.Any())
                                                                                    {
                                                                                        return resultTotal.WithSubAggragations(totalWithSubAggregations.SubAggregations);
                                                                                    }

                                                                                    return resultTotal;
                                                                                };

                ItemCollection<ResultCell> totalCells = totals.AsItemCollection();

                // Cells are paired by position only when both lists have the same length.
                // Otherwise the recomputed totals are used without sub-aggregations.
                var newTotals = totalCells.Count == result.TotalCells.Count
                                    ? totalCells.Zip(result.TotalCells, (first, second) => applySubAggregations(first, second))
                                    : totalCells;

                // A new table is built because the totals and others are set through the
                // constructor. Partial rows and drill-down filter values are copied into it.
                result = new ResultTable(result.Rows, newTotals, otherses, result.ColumnIntervals, result.TotalRowCount)
                         {
                             PartialRows =
                             {
                                 result.PartialRows
                             },

                             HasDrillDownFilterValues = result.HasDrillDownFilterValues,
                             DrillDownFilterValues =
                             {
                                 result.DrillDownFilterValues
                             }
                         };
            }

            return result;
        }

        /// <summary>
        /// Every child group is passed through the updater before IsUpdated is checked. A new task
        /// is made only if something changed, and it keeps the same parameters and mappings.
        /// </summary>
        protected override INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
        {
            var updater = new NodeTaskUpdater(predicate, update);

            INodeTask finalFilter = updater.UpdateTask(this.FinalFilter);
            IReadOnlyCollection<INodeTask> calculations = updater.UpdateTasks(this.Serieses).ToReadOnlyList();
            IReadOnlyCollection<INodeTask> translations = updater.UpdateTasks(this.Translations).ToReadOnlyList();

            if (!updater.IsUpdated)
            {
                return this;
            }

            return new NodeMultiMetricTask(this.Calculation, this.Parameters, finalFilter, calculations, this.Mappings, translations, this.SkipPostProcessing);
        }

        /// <summary>
        /// With an inner task, the steps are: rows from the inner task, then totals and others,
        /// then paging, then post-processing. Otherwise the base calculation runs and others are
        /// added afterwards if requested.
        /// </summary>
        protected override async Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The inner task returns all rows without totals, so paging and totals have to be
            // applied here.
            if (this.FinalFilter != null)
            {
                var result = await this.FinalFilter.CalculateAsync(cancellationToken).ConfigureAwait(false);

                if (result == null)
                {
                    return null;
                }

                // The Totals mode (not the full mode) is used here, so with a top/bottom filter
                // the totals cover only the kept values.
                result = await this.WithTotalsAndOthers(result, false, cancellationToken).ConfigureAwait(false);
                // Paging comes after totals so the totals were computed over the unpaged rows.
                result = this.ApplyPaging(result);

                Project project = this.Calculation.GetProject(this.Parameters.SourceId);
                // Totals are already present; post-processing works on the rows.
                ResultProcessingParameters parameters = new ResultProcessingParameters(this.Parameters, project, skipProcessing: false, firstChartDrillDown: null);
                ResultTable processed = ResultProcessing.Process(result, parameters);

                return processed;
            }

            // Uses the series children and mappings set up by the non-final-filter path of Create.
            ResultTable results = await base.CalculateAsync(cancellationToken).ConfigureAwait(false);
            ResultTable resultWithOthers = results;
            
            // Totals and others are recomputed only when the Others flag is set. In that case the
            // totals include the others values.
            if ((this.Parameters.CalculateTotalsMode & CalculateTotalsMode.Others) == CalculateTotalsMode.Others)
            {
                resultWithOthers = await this.
                    WithTotalsAndOthers(
                        resultWithOthers,
                        true,
                        cancellationToken).
                    ConfigureAwait(false);
            }

            return resultWithOthers;
        }

        public override string ToString()
        {
            return "<Multi>";
        }

        /// <summary>
        /// Placeholder child for series without totals. It has no children, ignores updates and
        /// returns one empty total cell per series it stands for.
        /// </summary>
        private sealed class TotalsFromResultTask : INodeTask
        {
            /// <summary>
            /// Rejects an empty series map. Create returns null for that case before it reaches
            /// here.
            /// </summary>
            private TotalsFromResultTask(ObjectQueryParameters parameters, IReadOnlyDictionary<int, QuerySeries> indexedSerieses, ResultTable results)
            {
                if (parameters == null)
                {
                    throw new ArgumentNullException(nameof(parameters));
                }

                if (indexedSerieses == null)
                {
                    throw new ArgumentNullException(nameof(indexedSerieses));
                }

                if (!indexedSerieses.Any())
                {
                    throw new ArgumentException("!indexedSerieses.Any()", nameof(indexedSerieses));
                }

                this.Parameters = parameters;
                this.IndexedSerieses = indexedSerieses;
                this.Results = results;
            }

            /// <summary>
            /// Keyed by original series position. Only the count of entries affects the calculated
            /// result.
            /// </summary>
            private IReadOnlyDictionary<int, QuerySeries> IndexedSerieses { get; set; }

            private ResultTable Results { get; set; }

            /// <summary>
            /// Returns null and does not throw when there are no series, so callers must check the
            /// result before adding it.
            /// </summary>
            public static INodeTask Create(ObjectQueryParameters parameters, IReadOnlyDictionary<int, QuerySeries> indexedSerieses, ResultTable results = null)
            {
                if (indexedSerieses == null)
                {
                    throw new ArgumentNullException(nameof(indexedSerieses));
                }

                if (!indexedSerieses.Any())
                {
                    return null;
                }

                return new TotalsFromResultTask(parameters, indexedSerieses, results);
            }

            public override string ToString()
            {
                return "<TotalsFromResultTask> : " + string.Join(", ", this.IndexedSerieses.Select(item => new { item.Key, item.Value }));
            }

            public ObjectQueryParameters Parameters { get; private set; }

            /// <summary>
            /// Has no child tasks, so a tree update never descends into it.
            /// </summary>
            IReadOnlyList<INodeTask> INodeTask.Children => NodeCalculation.EmptyTasks;

            public INodeTask UpdateChildren(Func<INodeTask, bool> predicate, Func<INodeTask, INodeTask> update)
            {
                return this;
            }
            
            /// <summary>
            /// No rows, and exactly one empty total cell per series, so each mapping's SeriesIndex
            /// (0 to Count-1) stays within TotalCells.
            /// </summary>
            public ResultTable Calculate(CancellationToken cancellationToken = default(CancellationToken))
            {
                return new ResultTable(null, Enumerable.Repeat(ResultCell.Empty, this.IndexedSerieses.Count));
            }

            /// <summary>
            /// Runs the synchronous calculation on the thread pool with the token passed to
            /// Task.Run, so a token already cancelled prevents it from starting.
            /// </summary>
            public Task<ResultTable> CalculateAsync(CancellationToken cancellationToken = default(CancellationToken))
            {
                return Task.Run(() => this.Calculate(cancellationToken), cancellationToken);
            }
        }
    }
}
