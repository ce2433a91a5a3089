/*
 * Builds the ProcessReaderParameters for one process component request from its
 * ProcessConfiguration, the component definition and session state. Lookups from the definition
 * (series by id, selected drill-downs, time settings) feed a single parameter object whose
 * collections are filled step by step. That object then goes through
 * WithSwimlaneGroupsAndProcessFilterDefinitions, and the returned instance receives the last
 * additions (the trellis property, selection filter and user-filter pruning). Drill-down ids found
 * in TimeIntervals are keyed by their time-interval entry; others are keyed by entity id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using ProcessConfiguration = IxbeDor.Insight.DataDefs.DataService.RequestConfigurations.ProcessConfiguration;
using IxbeDor.Insight.Common.DataService;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
  internal sealed partial class ReaderParametersBuilder
    {
        private ProcessReaderParameters GetProcessReaderParametersCore(ProcessConfiguration configuration, bool requireSerieses = false, ISet<ProcessConfiguration> recursionSet = null)
        {
            if (configuration == null) { throw new ArgumentNullException(nameof(configuration)); }

            // The configuration is logged before any validation, so a request that later throws
            // still appears in the log.
            LogRequestParameters(Log, configuration, c => ToJsonLogString(c));

            BaseDataDefinition component = configuration.ComponentDefinition;
            ObjectId componentId = configuration.Process.ObjectId();
            // ToDictionary throws on two series with the same EntityId, and Cast throws if any
            // series is not a ProcessAttributeSeries. Later lookups such as dictionarySeries[sid]
            // throw KeyNotFoundException when a requested series id is not in the component.
            Dictionary<Guid, ProcessAttributeSeries> dictionarySeries = component.Series.Cast<ProcessAttributeSeries>().ToDictionary(s => s.EntityId.Value);

            var calendar = GetCustomCalendar(component.TimeSettings.Calendar);
            var timeInterval = GetTimeFilter(configuration.Filter, component.TimeSettings, true, true, calendar).ToRange();
            // A null StepGrid gives Default, true gives StepSeries and false gives NonStepSeries.
            ProcessItemKind stepGrid = (configuration.StepGrid == null) ? ProcessItemKind.Default : (configuration.StepGrid.Value ? ProcessItemKind.StepSeries : ProcessItemKind.NonStepSeries);
            CalendarOptions calendarOptions = InterfaceConvert.GetCalendar(component.TimeSettings, this.SessionDocuments);
            // The join keeps only drill-downs whose attribute entity id, as a string, equals a
            // requested id, in request order. Unknown ids are dropped without error, and a
            // repeated id yields the drill-down twice.
            List<BaseDrillDown> drillDowns = configuration.DrillDownIds.Join(
                configuration.ComponentDefinition.DrillDowns,
                did => did,
                dd => dd.Attribute.EntityId.ToString(),
                (did, dd) => dd)
                .ToList();

            string locale = Project.GetLocale(SessionDocuments.Session.User);

            // Translations are applied for step grids and trellis requests only. ComponentName is
            // told whether a non-empty locale exists.
            var readerParameters = new ProcessReaderParameters(Project.SourceId, componentId, stepGrid, calendarOptions) {
                ComponentName = GetComponentName(configuration, !string.IsNullOrEmpty(locale), Log),
                DoNotCache = component.IgnoreCache,
                ApplyTranslations = (configuration.StepGrid != null || !string.IsNullOrEmpty(configuration.TrellisDrillDownId)), Locale = locale, IsLoggingEnabled = component.IsLoggingEnabled, TimeInterval = timeInterval, IntervalMatching = component.TimeSettings.IntervalMatching, Paging = GetPagingOptions(configuration.StartResultIndex, configuration.PageSize), CustomCalendar = calendar };

            // Only step grids request properties, one per requested series entity id. Other
            // requests add none here.
            readerParameters.Properties.Add((configuration.StepGrid != null) ? configuration.SeriesIds.Select(sid => dictionarySeries[sid]).Select(s => s.EntityId.ToString()) : Enumerable.Empty<string>());
            // Each drill-down is keyed as described above. Any key whose dimension id equals the
            // encoded step-name metadata key is left out of the query drill-downs.
            readerParameters.DrillDowns.Add(drillDowns.Select(dd => new {dd, dk = TimeIntervals.ContainsKey(dd.Id) ? new DrillDownKey(TimeIntervals[dd.Id]) : new DrillDownKey(dd.EntityId.ToString())}).Where(dd => dd.dk.DimensionIdOrNull() != XmlConvert.EncodeLocalName(ProcessMetadata.StepName.Key)).Select(dd => new QueryDrillDown(dd.dk)));
            // Series queries are added only when requireSerieses is set. Each one references the
            // series by component id and series entity id.
            readerParameters.Serieses.Add(requireSerieses ? configuration.SeriesIds.Select(sid => dictionarySeries[sid]).Select(s => new {SeriesIdentifier = s.EntityId, formula = new ObjectReference(componentId, s.EntityId.ToString())}).Select(s => new QuerySeries(s.formula)) : Enumerable.Empty<QuerySeries>());

            // trellis chart drilldown

            readerParameters.TrellisChartDrillDownKey = String.IsNullOrEmpty(configuration.TrellisDrillDownId) ? null : (TimeIntervals.ContainsKey(configuration.TrellisDrillDownId) ? new DrillDownKey(TimeIntervals[configuration.TrellisDrillDownId]) : new DrillDownKey(configuration.TrellisDrillDownId));
            // Transition statistics also depend on the swimlane transition coloring, not only on
            // the requested statistics.
            readerParameters.TransitionTimeStatistics.Add(GetTransitionTimeStatistics(configuration.TransitionTimeStatistics, configuration.SwimlaneTransitionColoring));    
            readerParameters.SwimlaneTimeStatistics.Add(GetSwimlaneTimeStatistics(configuration.LaneTimeStatistics));

            readerParameters.CalculateTrellisChartTotals = configuration.CalculateTotals;
            readerParameters.CollapsePaths = configuration.CollapsePaths;
            // Step grids sort by the series' properties, and only sorting entries by a series are
            // used. Other requests sort by the selected drill-downs' own sort parameters, keyed as
            // the drill-downs above.
            readerParameters.SortOptions.Add((configuration.StepGrid != null) ? component.Sorting.Where(s => s.IsSortedBySeries()).Select(s => new {s, q = dictionarySeries[s.SeriesId]}).Select(v => new KeyValuePair<DrillDownKey, SortOptions>(new DrillDownKey(v.q.EntityId.ToString()), CreateSortOptions(v.s)))
                : drillDowns.Where(d => d.SortParameter.IsSorted()).Select(d => new KeyValuePair<DrillDownKey, SortOptions>(TimeIntervals.ContainsKey(d.Id) ? new DrillDownKey(TimeIntervals[d.Id]) : new DrillDownKey(d.EntityId.ToString()), CreateSortOptions(d.SortParameter))));
            // Null step filters become empty sets rather than being skipped, so Add always
            // receives a sequence.
            readerParameters.ExcludeStepsFilter.Add(configuration.StepsFilter ?? Enumerable.Empty<int>());

            readerParameters.StepsPatternFilter.Add(configuration.StepsPatternFilter ?? Enumerable.Empty<int>());
            readerParameters.DimensionIdFilters.Add(GetDimensionIdFilters(configuration.Filter));
            readerParameters.DimensionValueFilters.Add(GetDimensionValueFilters(configuration.Filter));
            readerParameters.CustomIdFilters.Add(GetCustomDrillDownIdFilters(Project, configuration.Filter, componentId));
            readerParameters.CustomValueFilters.Add(GetCustomDrillDownValueFilters(Project, configuration.Filter, componentId));
            readerParameters.InstanceFilter = DataProcessingFacade.ToExpression(configuration.FilterOptions, Project, componentId);
            readerParameters.UserFilters.Add(UserProperties.GetUserFilters());

            // Parameter values are computed once and used twice: added here and passed to the
            // color conditions below.
            var parameterValues = GetParameterValues(configuration.Filter, Project);
            readerParameters.ParameterValues.Add(parameterValues);

            // Options without a Metric are skipped, and a null option list adds nothing. Each
            // remaining bottleneck is keyed by its ProcessStep and queries the metric series
            // parsed with ObjectId.Create.
            readerParameters.Bottlenecks.Add(configuration.BottleneckOptions?.Where(p => p.Metric != null).Select(b => new {b, sid = ObjectId.Create(b.Metric)}).Select(s => new {s, selection = GetBottleneckSelection(s.sid, s.b)}).Select(b => new KeyValuePair<int, ProcessBottleneck>(b.s.b.ProcessStep, new ProcessBottleneck(b.selection, GetBottleneckConditions(b.s.b), new QuerySeries(b.s.sid))))
                             ?? Enumerable.Empty<KeyValuePair<int, ProcessBottleneck>>());

            readerParameters.TransitionColorConditions.Add(GetColorConditions(configuration.SwimlaneTransitionColoring, parameterValues, Project));
            // MetricByProcessChart is resolved against the same component id as the series and
            // filters.
            readerParameters.MetricByProcessChart = GetMetricByProcessChart(configuration.Metric, componentId);
            readerParameters.ProcessFilters.Add(GetProcessFilters(configuration.Filter, component.IsLoggingEnabled, null));

            // Every step after this works on the returned instance, not on readerParameters. The
            // trellis key set earlier is read back from this result.
            ProcessReaderParameters readerParametersResult = readerParameters.WithSwimlaneGroupsAndProcessFilterDefinitions(Project);
            var drillDownKey = readerParametersResult.TrellisChartDrillDownKey;
            if (drillDownKey != null) {
                // If the trellis key has no dimension id, the Changed metadata key is used
                // instead. For example, a time-interval trellis key with no dimension id appends
                // Changed.Key to the properties.
                var key = drillDownKey.Value.DimensionIdOrNull() ?? ProcessMetadata.Changed.Key;
                readerParametersResult.Properties.Append(key);
            }
            // The selection filter is initialized only after the swimlane groups and filter
            // definitions are in place.
            readerParametersResult.SelectionFilter.InitializeFromOptions(configuration.SelectionOptions);
            readerParametersResult.FilterUserFilters(Project);

            return readerParametersResult;
        }
    }
}
