/*
 * Builds the reader settings for one data request by combining the request, its component
 * definition, the project configuration and the current session user, with most values worked out
 * by helper methods of this class. The metricReaders flag switches between two modes: it turns on
 * the metric-name drill-down handling and the interval dimension id, and it changes the time,
 * final-filter and row-count inputs. Process reader parameters are built separately through a thin
 * public wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using WcfDataService.Code.InsightService;

// ReSharper disable PossibleMultipleEnumeration
namespace WcfDataService.Code
{
    internal sealed partial class ReaderParametersBuilder
    {
        /// <summary>
        /// Returns null instead of parameters when a metric-name drill-down asks for any page after
        /// the first, so callers must handle a null result; a null request throws before anything
        /// else is read.
        /// </summary>
        private ReaderParameters CreateReaderParameters(DataRequestConfiguration request, bool metricReaders)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            bool considerDrillDown = metricReaders && IsMetricNameDrillDown(request);
            if (considerDrillDown)
            {
                // A null StartResultIndex compares as not greater than zero, so a drill-down
                // request with no start index still gets parameters.
                if (request.StartResultIndex > 0)
                {
                    Log.Print("/* Not first page requested for MetricGroups drilled by MetricName. */");
                    return null;
                }
            }

            // Paging needs a start index, at most one drill-down id (unless the request is a
            // translation-table query) and no metric-name drill-down; the last condition reduces
            // to not considerDrillDown, because that flag already requires metricReaders. For
            // example, StartResultIndex 20 with PageSize 10 and one drill-down id gives
            // PagingOptions(20, 10), while two drill-down ids on a non-translation query give the
            // default options.
            var paging = request.StartResultIndex.HasValue && (request.DrillDownIds.Count <= 1
                                                                   || IsTranslationTableQuery(request))
                                                           && !(metricReaders && considerDrillDown)
                ? new PagingOptions((int)request.StartResultIndex, request.PageSize)
                : new PagingOptions();

            // Related component data is paged whenever a start index is given, overriding the
            // drill-down and translation-table conditions above.
            if (request.StartResultIndex.HasValue && request.RequestSource == EDataRequestSource.RelatedComponentData)
            {
                paging = new PagingOptions((int)request.StartResultIndex, request.PageSize);
            }

            var componentDefinition = request.ComponentDefinition;

            var customCalendar = GetCustomCalendar(componentDefinition.TimeSettings.Calendar);

            var timeFilter = GetTimeFilter(request.CommonFilters, componentDefinition.TimeSettings, request.ApplyTimeFilter, !metricReaders, customCalendar);

            // Only metric readers pass this interval dimension id into the dimension id filters;
            // for other readers null is passed.
            string intervalDimensionId = metricReaders ? "__IntervalStartTime" : null;

            var locale = Project.GetLocale(SessionDocuments.Session.User);

            var calendar = InterfaceConvert.GetCalendar(componentDefinition.TimeSettings, SessionDocuments);

            // If several Dimension1 drill-downs are listed in the request, the one that comes last
            // in the component definition's order wins.
            var drillDown = request.ComponentDefinition.DrillDowns
                .Where(item => item.ChartDimensionId == "Dimension1" && request.DrillDownIds.Contains(item.Id))
                .LastOrDefault();

            // An enum value that is not mapped here throws ArgumentOutOfRangeException, so the
            // whole build fails rather than falling back to a default mode.
            SingleQueryOptimizationMode ToSingleQueryOptimizationMode(EQueryOptimizationMode value)
            {
                switch (value)
                {
                    case EQueryOptimizationMode.Default:
                        return SingleQueryOptimizationMode.Default;

                    case EQueryOptimizationMode.Default1:
                        return SingleQueryOptimizationMode.Default1;

                    case EQueryOptimizationMode.Default2:
                        return SingleQueryOptimizationMode.Default2;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);
                }
            }

            ShowAllDimensionValues ToShowAllDimensionValues(EShowAllDimensionValues value)
            {
                switch (value)
                {
                    case EShowAllDimensionValues.Default:
                        return ShowAllDimensionValues.Default;
                    case EShowAllDimensionValues.Never:
                        return ShowAllDimensionValues.Never;
                    case EShowAllDimensionValues.Always:
                        return ShowAllDimensionValues.Always;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, $@"Unsupported {nameof(EShowAllDimensionValues)} value: {value}.");
                }
            }

            // Full-join results are turned on only for the two related-component sources and event
            // drill-down filtration; every other source gets false.
            bool GetUseFullJoinResults(EDataRequestSource source)
            {
                switch (source)
                {
                    case EDataRequestSource.RelatedComponentData:
                    case EDataRequestSource.RelatedComponentTrendData:
                    case EDataRequestSource.EventDrillDownFiltration:
                        return true;

                    default:
                        return false;
                }
            }

            // Stays null when no Dimension1 drill-down matched, which leaves FirstChartDrillDown
            // unset.
            var firstChartDrillDown = drillDown == null ? (DrillDownKey?)null : InterfaceConvert.CreateDrillDownKey(drillDown, Project);

            // CalculateTotalsMode receives the final paging value, so the related-component
            // override above must run before this point. The empty dimension value falls back to
            // the localized project-wide name through Or. FinalFilters is null for metric readers,
            // and SapBwToken is copied straight from the user properties.
            var readerParameters = new ReaderParameters(Project.SourceId, calendar)
            {
                ComponentName = GetComponentName(request, !string.IsNullOrEmpty(locale), Log),
                DoNotCache = componentDefinition.IgnoreCache,
                Locale = locale,
                IsTransposingDisabled = componentDefinition.DisableSeriesOptimization,
                SingleQueryOptimizationMode = ToSingleQueryOptimizationMode(componentDefinition.QueryOptimizationMode),
                IsLoggingEnabled = componentDefinition.IsLoggingEnabled,
                CustomCalendar = customCalendar,
                EmptyDimensionValue = componentDefinition.EmptyDimensionName.Or(Localize(Project.ConfigurationSettings.EmptyDimensionName)),
                IsScatter = request.ComponentType == EComponentType.ComparativeScatterBubblePlot,
                FirstChartDrillDown = firstChartDrillDown,
                AllowNullsInDimensionValues = Project.ConfigurationSettings.AllowNullsInDimensionValues,

                Paging = paging,
                ProcessFilters = GetProcessFilters(request.CommonFilters, componentDefinition.IsLoggingEnabled)
                    .AsReadOnly(),
                MetricIdForDrillDownToRecords = GetMetricIdForDrillDownToRecord(request),
                FlatResult = request.FlatTable,
                ShowAllTimeIntervals = componentDefinition.ShowAllTimeIntervals,
                ShowAllDimensionValues = ToShowAllDimensionValues(componentDefinition.ShowAllDimensionValues),
                CalculateSubTotals = request.CalculateSubTotals,
                CalculateTotalsMode = GetTotalsMode(request, paging),
                CalculateRowCountMode = GetCalculateRowCountMode(request, metricReaders),
                TimeInterval = timeFilter,
                CommonFilters = GetDimensionIdFilters(request.CommonFilters, intervalDimensionId, metricReaders),
                FinalFilters = !metricReaders ? GetDimensionValueFilters(request.CommonFilters) : null,

                CustomIdFilters = GetCustomDrillDownIdFilters(Project, request.CommonFilters),
                CustomValueFilters = GetCustomDrillDownValueFilters(Project, request.CommonFilters),
                UserFilters = UserFiltersExtensions.GetUserFilters(UserProperties).AsReadOnly(),
                SapBwToken = UserProperties.SAPSSO2Ticket,
                ParameterValues = GetParameterValues(request.CommonFilters, Project),
                Source = request.RequestSource,
                MaxNumberOfRows = request.MaxNumberOfRows,
                UseFullJoinForResults = GetUseFullJoinResults(request.RequestSource),
            };
            return readerParameters;
        }

        /// <summary>
        /// Public entry point for process readers; requireSerieses defaults to false and is passed
        /// unchanged to the core builder.
        /// </summary>
        public ProcessReaderParameters GetProcessReaderParameters(ProcessConfiguration configuration, bool requireSerieses = false)
        {
            return GetProcessReaderParametersCore(configuration, requireSerieses);
        }
    }
}
