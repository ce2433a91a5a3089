/*
 * Builds the parameter objects that data readers receive. One path turns a
 * DataRequestConfiguration into ReaderParameters for metric or non-metric readers; the other turns
 * a ProcessConfiguration into ProcessReaderParameters for process data. Both combine request
 * settings with session state (the user's locale, financial-year start and first day of week) and
 * with the project and connection held by the partial class. Process drill-downs are mapped to
 * keys by type, time frequency or dimension id, and those keys drive both the process drill-down
 * list and its sort options.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.FilterOptions;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DataProcessing.Queries;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// The metricReaders flag goes to the ReaderParameters constructor, is inverted as the last
        /// argument of GetTimeFilter, and selects the date filter name that GetDimensionIdFilters
        /// excludes.
        /// </summary>
        private ReaderParameters CreateReaderParameters(DataRequestConfiguration request, bool metricReaders)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            // Paging needs a start index, at most one drill-down unless this is a translation
            // table query, and no metric name drill-down. For example, start index 20 with two
            // drill-downs on a non-translation query gives null paging, and that null also reaches
            // GetTotalsMode.
            var paging = request.StartResultIndex != null && (request.DrillDownIds.Count <= 1 || IsTranslationTableQuery(request)) && !IsMetricNameDrillDown(request)
                ? new PagingOption(request.StartResultIndex.Value, request.PageSize)
                : null;

            // Maps each request enum value to its data-processing counterpart one to one. Any
            // other value throws, so a new enum member needs a case here.
            Func<EShowAllDimensionValues, ShowAllDimensionValues> convertShowAllDimensionValues
                = value =>
                {
                    switch (value)
                    {
                        case EShowAllDimensionValues.None:
                            return ShowAllDimensionValues.None;
                        case EShowAllDimensionValues.ValuesFromFilter:
                            return ShowAllDimensionValues.ValuesFromFilter;
                        case EShowAllDimensionValues.All:
                            return ShowAllDimensionValues.All;
                        default:
                            var message = string.Format("Unsupported EShowAllDimensionValues value: {0}.", value);
                            throw new ArgumentOutOfRangeException("value", value, message);
                    }
                };

            var definition = request.ComponentDefinition;

            var timeCondition = GetTimeFilter(request.CommonFilters, definition.TimeSettings, request.ApplyTimeFilter, !metricReaders);

            // Only metric readers pass "__IntervalStartTime" as an exclusion to
            // GetDimensionIdFilters; other readers exclude nothing.
            var excludeDateFilters = metricReaders ? "__IntervalStartTime" : null;

            var locale = Project.GetLocale(SessionDocuments.Session.User);

            // When a parent metric series is found, its metric becomes
            // MetricIdForDrillDownToRecords; otherwise that property stays null.
            var parent = request.FindParentMetricSeries();

            // Calendar-year time settings use the default financial-year start, otherwise the
            // user's own. GetProcessReaderParameters applies the same rule.
            var parameters = new ReaderParameters(metricReaders)
            {
                ProjectId = Project.Id,

                ConnectionInformation = Connection,

                FinancialYearStart = (definition.TimeSettings.UseCalendarYear ? Filter.DefaultFinancialYearStart : SessionDocuments.Session.User.GetFinancialYearStart()),
                FirstDayOfWeek = SessionDocuments.DateTimeFormat.FirstDayOfWeek,

                FlatResult = request.FlatTable,

                Geo = SessionDocuments.Session.User.GeoDatabaseObject,
                ComponentName = GetComponentName(request.ComponentId, localize: !string.IsNullOrEmpty(locale)),
                DoNotCache = definition.IgnoreCache,
                IsNodeProcessingDisabled = definition.DisableInMemoryProcessing,
                IsTransposingDisabled = definition.DisableSeriesOptimization,

                Locale = locale,
                IsLoggingEnabled = definition.IsLoggingEnabled,

                EmptyDimensionValue = definition.EmptyDimensionName.Or(Localize(Project.ConfigurationSettings.EmptyDimensionName)),

                TimeCondition = timeCondition,

                IsScatter = (request.ComponentType == EComponentType.Scatter),
                ClusterConfiguration = request.ClusterConfiguration,

                AllowNullsInDimensionValues = Project.ConfigurationSettings.AllowNullsInDimensionValues,

                MetricIdForDrillDownToRecords = (parent == null ? null : (ObjectId?)ObjectId.Metric(parent.Metric)),

                ShowAllTimeIntervals = definition.ShowAllTimeIntervals,
                ShowAllDimensionValues = convertShowAllDimensionValues(definition.ShowAllDimensionValues),

                Paging = paging,

                CalculateTotalsMode = GetTotalsMode(request, paging),
                CalculateSubTotals = request.CalculateSubTotals,

                CommonFilters = GetDimensionIdFilters(request.CommonFilters, excludeDateFilters, metricReaders),
                FinalFilters = GetDimensionValueFilters(request.CommonFilters),
                UserFilters = UserProperties.GetUserFilters(),
                ParameterValues = GetParameterValues(request.CommonFilters),
            };

            return parameters;
        }

        public ProcessReaderParameters GetProcessReaderParameters(ProcessConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            Log.Print(string.Format("/* Process parameters: {0}{1}{0} */", configuration.ToLogString(), Environment.NewLine));

            var definition = configuration.ComponentDefinition;
            // Cast throws if any series is not a ProcessAttributeSeries, and ToDictionary throws
            // on a duplicate SeriesId.
            var series = definition.Series.Cast<ProcessAttributeSeries>().ToDictionary(item => item.SeriesId);
            // For processes the time filter is always applied, and its From and To become the
            // reader interval.
            var filter = this.GetTimeFilter(configuration.Filter, definition.TimeSettings, true, true);

            // An explicit StepGrid value picks StepGrid (true) or Grid (false). With no value, a
            // set AgingStepIndex gives StepGrid and anything else gives Numbers.
            var itemKind = configuration.StepGrid.HasValue ? (configuration.StepGrid.Value ? ProcessItemKind.StepGrid : ProcessItemKind.Grid)
                : (configuration.AgingStepIndex.HasValue ? ProcessItemKind.StepGrid : ProcessItemKind.Numbers);

            var calendar = new CalendarOptions(definition.TimeSettings.UseCalendarYear ? Filter.DefaultFinancialYearStart : SessionDocuments.Session.User.GetFinancialYearStart(), SessionDocuments.DateTimeFormat.FirstDayOfWeek);

            // Inner join on the id's string form, in DrillDownIds order. Ids without a matching
            // drill-down are dropped, and a repeated id yields the drill-down once per occurrence.
            var drilldowns = configuration.DrillDownIds.Join(configuration.ComponentDefinition.DrillDowns, key => key.ToString(), drilldown => drilldown.Id, (key, drilldown) => drilldown).ToList();

            var locale = Project.GetLocale(SessionDocuments.Session.User);

            var processId = ObjectId.Process(configuration.Process);

            var parameters = new ProcessReaderParameters(Project.Id, Connection, processId, itemKind, calendar, configuration.IsSimulation)
            {
                ComponentName = GetComponentName(configuration.ComponentId, localize: !string.IsNullOrEmpty(locale)),

                Locale = locale,
                IsLoggingEnabled = definition.IsLoggingEnabled,

                Interval = new DateTimeInterval(filter.From, filter.To),
                Paging = configuration.StartResultIndex.HasValue ? new PagingOption(configuration.StartResultIndex.Value, configuration.PageSize) : null,

                ApplyTranslations = configuration.StepGrid.HasValue,
            };
            // Each requested series id is looked up in the series dictionary and contributes its
            // attribute path as a property, in SeriesIds order.
            parameters.Properties.Add(configuration.SeriesIds.Select(seriesId => new { seriesId, item = series.GetValue(seriesId) }).Select(a => a.item.AttributePath));
            // Drill-downs that are neither time nor dimension drill-downs get an empty key,
            // produce null and are left out.
            parameters.DrillDowns.Add(drilldowns.Select(drilldown => new { drilldown, item = CreateProcessDrillDown(drilldown) }).Where(a => a.item != null).Select(a => a.item));
            parameters.CollapsePaths = configuration.CollapsePaths;
            // With StepGrid set, sorts come from the definition's series-sorted entries, keyed by
            // that series' attribute path. Otherwise each joined drill-down supplies its own sort
            // parameter. That sort is keyed by the sorted series' attribute path when the
            // dictionary holds it, and by the drill-down's own key when it does not.
            parameters.SortOptions.Add(configuration.StepGrid.HasValue
                ? definition.Sorting.Where(sort => sort.IsSortedBySeries()).Select(sort => new { sort, item = series.GetValue(sort.SeriesId.Value) }).Select(a => Pair.Create(new DrillDownKey(a.item.AttributePath), CreateSortOptions(a.sort)))
                : drilldowns.Select(drilldown => new { drilldown, sort = drilldown.SortParameter }).Where(a => a.sort.IsSorted()).Select(a => Pair.Create(a.sort.IsSortedBySeries() && series.ContainsKey(a.sort.SeriesId.Value) ? (DrillDownKey)series[a.sort.SeriesId.Value].AttributePath : GetDrillDownKey(a.drilldown), CreateSortOptions(a.sort))));
            // Both step filters are handed over as read-only wrappers, or null when the
            // configuration has none.
            parameters.ExcludeStepsFilter = configuration.StepsFilter != null ? configuration.StepsFilter.AsReadOnly() : null;
            parameters.ActualStepFilter = configuration.AgingStepIndex;
            parameters.StepsPatternFilter = configuration.StepsPatternFilter != null ? configuration.StepsPatternFilter.AsReadOnly() : null;
            parameters.InstanceFilter = DataProcessingFacade.ToInstanceFilter(configuration.FilterOptions);
            parameters.SelectionFilter = DataProcessingFacade.ToSelectionFilter(configuration.SelectionOptions, configuration.AgingSectorSelection);
            parameters.DimensionIdFilters = GetDimensionIdFilters(configuration.Filter, null, false).AsReadOnly();
            parameters.DimensionValueFilters = GetDimensionValueFilters(configuration.Filter).AsReadOnly();
            parameters.UserFilters = UserProperties.GetUserFilters();
            // Thresholds are the aging range durations, kept in range order.
            parameters.Thresholds = definition.ProcessAgingRanges.Ranges.ConvertAll(item => item.Duration).AsReadOnly();

            // Both calls run on the fully populated parameters, after every filter and the locale
            // have been assigned.
            FilterUserFilters(parameters);
            UpdateLocale(parameters);

            return parameters;
        }

        /// <summary>
        /// Time drill-downs are tested first, then dimension drill-downs. Any other type returns
        /// DrillDownKey.Empty, which callers treat as having no key.
        /// </summary>
        private static DrillDownKey GetDrillDownKey(BaseDrillDown drilldown)
        {
            if (drilldown == null)
                throw new ArgumentNullException("drilldown");

            var timeDrillDown = drilldown as TimeDrillDown;
            if (timeDrillDown != null)
                return new DrillDownKey(timeDrillDown.Frequency);

            var dimensionDrillDown = drilldown as DimensionDrillDown;
            if (dimensionDrillDown != null)
                return new DrillDownKey(dimensionDrillDown.DimensionId);

            return DrillDownKey.Empty;
        }

        /// <summary>
        /// A null drill-down throws inside GetDrillDownKey. A timed key becomes a time drill-down
        /// by frequency, and every other non-empty key becomes a property drill-down by dimension
        /// id.
        /// </summary>
        private static ProcessDrillDown CreateProcessDrillDown(BaseDrillDown drilldown)
        {
            var key = GetDrillDownKey(drilldown);
            if (key.IsEmpty)
                return null;

            if (key.IsTimed)
                return new ProcessTimeDrillDown(key.Frequency);

            return new ProcessPropertyDrillDown(key.DimensionId);
        }

        private string GetComponentName(Guid componentId, bool localize)
        {
            return string.Empty;
        }

        /// <summary>
        /// Looks the text up in the project's localization tables for the current session user.
        /// CreateReaderParameters uses it for the project's empty dimension name.
        /// </summary>
        private string Localize(string value)
        {
            return Project.LocalizationTables.GetValue(value, SessionDocuments.Session.User);
        }
    }
}
