/*
 * Computes process-analysis results for a request: swimlane and process charts (each in trellis
 * and plain form), a process grid and an aging chart. Each public entry point hands two delegates
 * to Calculate: one builds the chart's reader parameters and one computes its data. Calculate
 * opens a named log scope and asks for the parameters; a null set or a non-critical exception
 * yields an empty new T(). Otherwise CalculateCore checks for a no-result case and gets the value
 * through the readers cache. When the request enables logging, the collected log is then applied
 * to the result's calculation statistics. The only state held between calls is the service
 * provider.
 */
using System;
using System.IO;
using System.Linq;
using System.Dynamic;
using System.Globalization;
using System.Runtime.CompilerServices;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;

using CommonTypeUtils = IxbeDor.Insight.Common.TypeUtils;
using ComponentDefinition = IxbeDor.Insight.DataDefs.Components.BaseDataDefinition;
using InsightProcessData = IxbeDor.Insight.DataDefs.Process.Process;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Components.Process;

using WcfDataService.Code.InsightService;

namespace WcfDataService.Code {
    /// <summary>
    /// The instance holds only the service provider; the chart-core methods are instance methods
    /// because they reach Services.DataProcessingService, while the parameter builders are static.
    /// </summary>
    internal sealed class ProcessProvider {
        public ProcessProvider(WebServiceProvider services) {
            // Rejecting null here means every later use of Services can assume a provider is
            // present.
            Services = services ?? throw new ArgumentNullException(nameof(services));
        }

        public WebServiceProvider Services { get; }

        public SwimlaneChartData CalculateSwimlane(SessionDocuments sessionDocuments, Project project, ProcessConfiguration request, LoginDataMap userProperties = null) {
            // Computes the trellis form and converts it with ToSwimlaneChartData, so both forms
            // share one calculation path and cache entry.
            return CalculateTrellisSwimlane(sessionDocuments, project, request, userProperties).ToSwimlaneChartData();
        }

        public TrellisSwimlaneChartData CalculateTrellisSwimlane(SessionDocuments sessionDocuments, Project project, ProcessConfiguration request, LoginDataMap userProperties = null) {
            // The four delegates build swimlane parameters, compute the data, render the result
            // for the log (empty text for a null result) and copy the log into the result's
            // CalculationStatistics.
            return Calculate(Services, sessionDocuments, project, userProperties, request,
                             builder => GetSwimlaneReaderParameters(builder, request),
                             (builder, parameters) => CalculateSwimlaneCore(builder, parameters, request),
                             result => result != null ? ProcessResultFormatter.ToLogString(result) : string.Empty,
                             (result, log) => log.ApplyTo(result?.CalculationStatistics)
                            );
        }

        public ProcessChartData CalculateProcessChart(SessionDocuments sessionDocuments, Project project, ProcessConfiguration request, LoginDataMap userProperties = null) {
            // Plain process chart data is the trellis result converted by ToProcessChartData.
            return CalculateTrellisProcessChart(sessionDocuments, project, request, userProperties).ToProcessChartData();
        }

        public TrellisProcessChartData CalculateTrellisProcessChart(SessionDocuments sessionDocuments, Project project, ProcessConfiguration request, LoginDataMap userProperties = null) {
            // Same pipeline as the swimlane, with the process-chart parameter builder and core
            // calculation.
            return Calculate(Services, sessionDocuments, project, userProperties, request,
                             builder => GetProcessChartReaderParameters(builder, request),
                             (builder, parameters) => CalculateProcessChartCore(builder, parameters, request),
                             result => result != null ? ProcessResultFormatter.ToLogString(result) : string.Empty,
                             (result, log) => log.ApplyTo(result?.CalculationStatistics)
                            );
        }

        public ComponentData CalculateProcessGrid(SessionDocuments sessionDocuments, Project project, ProcessConfiguration request, LoginDataMap userProperties = null) {
            // Unlike the chart entry points, the grid passes 100 as an extra argument to
            // ProcessResultFormatter.ToLogString when rendering the result for the log.
            return Calculate(Services, sessionDocuments, project, userProperties, request,
                             builder => GetProcessGridReaderParameters(builder, request),
                             (builder, parameters) => CalculateProcessGridCore(builder, parameters, request),
                             result => result != null ? ProcessResultFormatter.ToLogString(result, 100) : string.Empty,
                             (result, log) => log.ApplyTo(result?.CalculationStatistics)
                            );
        }

        /// <summary>
        /// Gets aging chart data.
        /// </summary>
        /// <param name="sessionDocuments">
        /// The session documents.
        /// </param>
        /// <param name="project">
        /// The project.
        /// </param>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="userProperties">
        /// The user properties.
        /// </param>
        /// <returns>
        /// <see cref="ComponentData"/>.
        /// </returns>
        public ComponentData GetAgingChartData(SessionDocuments sessionDocuments, Project project, ProcessConfiguration configuration, LoginDataMap userProperties = null) {
            // GetAgingChartReaderParameters returns null when the aging settings fail validation,
            // and Calculate then returns an empty ComponentData without reading anything.
            return Calculate(Services, sessionDocuments, project, userProperties, configuration,
                             builder => GetAgingChartReaderParameters(builder, configuration),
                             (builder, parameters) => GetAgingChartDataCore(builder, parameters, configuration),
                             result => result != null ? ProcessResultFormatter.ToLogString(result, 100) : string.Empty,
                             (result, log) => log.ApplyTo(result?.CalculationStatistics)
                            );
        }

        /// <summary>
        /// Order: validate arguments, create the builder, open the log scope, build parameters,
        /// calculate or fall back to new T(), close the scope, then apply the client log.
        /// methodName comes from CallerMemberName, so the scope is named after the public caller,
        /// for example "ProcessProvider::CalculateProcessGrid".
        /// </summary>
        private static T Calculate<T>(IServiceProvider services, SessionDocuments sessionDocuments, Project project, LoginDataMap userProperties, ProcessConfiguration request, Func<ReaderParametersBuilder, ProcessReaderParameters> createParameters, Func<ReaderParametersBuilder, ProcessReaderParameters, T> calculate, Func<T, string> logger, Action<T, LogWriter> applyClientLog, [CallerMemberName] string methodName = null) where T : new() {
            if (services == null) {
                throw new ArgumentNullException(nameof(services));
            }
            if (request == null) {
                throw new ArgumentNullException(nameof(request));
            }
            if (createParameters == null) {
                throw new ArgumentNullException(nameof(createParameters));
            }
            if (applyClientLog == null) {
                throw new ArgumentNullException(nameof(applyClientLog));
            }
            T result;
            // Component-level logging is off when the request has no ComponentDefinition;
            // ReturnCalculationLog is passed separately to the builder.
            var builder = new ReaderParametersBuilder(services, sessionDocuments, project, userProperties, request.ComponentDefinition?.IsLoggingEnabled ?? false, request.ReturnCalculationLog);
            using (builder.Log.Begin($@"{nameof(ProcessProvider)}::{methodName}")) {
                var parameters = createParameters(builder);
                if (parameters != null) {
                    try {
                        result = CalculateCore(services, builder, parameters, calculate, logger);
                    } catch (Exception e) when (!e.IsCriticalSystemException()) {
                        builder.Log.PrintComponentException(e, parameters.ComponentName);
                        result = new T();
                    }
                } else {
                    // Null parameters mean there is nothing to read, so an empty result is
                    // returned and CalculateCore is never called.
                    result = new T();
                }
            }
            // Runs after the using block has closed the scope, so the log handed to the result
            // includes the whole scope. The result may be the empty new T() from a failure.
            if (request.IsLoggingEnabled()) {
                applyClientLog(result, builder.Log);
            }
            return result;
        }

        /// <summary>
        /// Computes or fetches the value for a set of parameters that has already been built.
        /// Parameters judged to have no results return new T() without touching the cache or the
        /// calculation.
        /// </summary>
        private static T CalculateCore<T>(IServiceProvider services, ReaderParametersBuilder builder, ProcessReaderParameters parameters, Func<ReaderParametersBuilder, ProcessReaderParameters, T> calculate, Func<T, string> logger) where T : new() {
            if (services == null) {
                throw new ArgumentNullException(nameof(services));
            }
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (calculate == null) {
                throw new ArgumentNullException(nameof(calculate));
            }
            var project = builder.Project;
            var log = builder.Log;
            // The process is looked up by parameters.ObjectId; its dimensions feed the no-results
            // check below.
            var process = project.Processes[parameters.ObjectId];
            if (!parameters.IsNoResults(project, process.Dimensions())) {
                // The calculation is passed as a delegate to the cache's GetValue, together with
                // the parameters and project. When no IReadersCache service is registered,
                // ReadersCacheExtensions.Empty() stands in for it.
                var result = (services.GetService<IxbeDor.Insight.DataProcessing.IReadersCache>() ?? IxbeDor.Insight.DataProcessing.ReadersCacheExtensions.Empty()).GetValue(parameters, project, () => calculate(builder, parameters), log);
                // The result is written to the log whether it was computed or taken from the
                // cache.
                LogResult(log, result, logger);
                return result;
            } else {
                if (log.IsInfoEnabled()) {
                    // Lazy lets SetParameters and the printed message share one parameters string,
                    // which is built only on this info-enabled path.
                    var parametersString = Lazy.Create(() => parameters.ToLogString(project));
                    log.SetParameters(parametersString);
                    log.Print($@"/* There a no results for Parameters:{Environment.NewLine}{parametersString.Value} */");
                }
                return new T();
            }
        }

        /// <summary>
        /// The logger is required even when there is no log, so a missing formatter surfaces
        /// immediately. A null log skips output, and null data prints a note instead of calling the
        /// logger.
        /// </summary>
        private static void LogResult<T>(LogWriter log, T data, Func<T, string> logger) {
            if (logger == null) {
                throw new ArgumentNullException(nameof(logger));
            }
            if (log == null) {
                return;
            }
            if (data == null) {
                log.Print($@"/* Data of type {typeof(T)} in null */");
                return;
            }
            var logString = logger(data);
            // TrimEnd removes trailing whitespace and newlines from the formatted text before the
            // closing comment marker.
            log.Print($@"/* {typeof(T)} Results{Environment.NewLine}{logString.TrimEnd()} */");
        }

        /// <summary>
        /// Series are optional for the swimlane. The Step, Created and Changed properties and the
        /// Ordinal and PreviousTime attributes are appended to whatever the builder produced.
        /// </summary>
        private static ProcessReaderParameters GetSwimlaneReaderParameters(ReaderParametersBuilder builder, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            var result = builder.GetProcessReaderParameters(configuration, requireSerieses: false);
            result.Properties.Append($@"{ProcessMetadata.Step.Key}", $@"{ProcessMetadata.Created.Key}", $@"{ProcessMetadata.Changed.Key}");
            result.Attributes.Append($@"{ProcessMetadata.Ordinal.Key}", $@"{ProcessMetadata.PreviousTime.Key}");
            return result;
        }

        /// <summary>
        /// Only the DataProcessing call is timed; the trellis relabelling afterwards changes item
        /// texts in place on the returned data.
        /// </summary>
        private TrellisSwimlaneChartData CalculateSwimlaneCore(ReaderParametersBuilder builder, ProcessReaderParameters parameters, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            builder.Log.StartTimer(@"DataProcessing");
            var data = Services.DataProcessingService.GetSwimlaneValues(parameters, builder.Project, builder.Log);
            builder.Log.StopTimer(@"DataProcessing");
            FormatTrellisChartValues(builder, parameters, configuration, data);
            return data;
        }

        /// <summary>
        /// The process chart also leaves series optional. It appends Step and Changed as
        /// properties, and PreviousStep and PreviousTime as attributes, in place of the swimlane's
        /// Created and Ordinal.
        /// </summary>
        private static ProcessReaderParameters GetProcessChartReaderParameters(ReaderParametersBuilder builder, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            var result = builder.GetProcessReaderParameters(configuration, requireSerieses: false);
            result.Properties.Append($@"{ProcessMetadata.Step.Key}", $@"{ProcessMetadata.Changed.Key}");
            result.Attributes.Append($@"{ProcessMetadata.PreviousStep.Key}", $@"{ProcessMetadata.PreviousTime.Key}");
            return result;
        }

        private TrellisProcessChartData CalculateProcessChartCore(ReaderParametersBuilder builder, ProcessReaderParameters parameters, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            builder.Log.StartTimer(@"DataProcessing");
            var data = Services.DataProcessingService.GetProcessChartValues(parameters, builder.Project, builder.Log);
            builder.Log.StopTimer(@"DataProcessing");
            FormatTrellisChartValues(builder, parameters, configuration, data);
            return data;
        }

        /// <summary>
        /// Rewrites trellis item labels only when a drill-down key is set, that key is timed and
        /// TrellisData is non-null; otherwise the data is left unchanged. Items whose key is not a
        /// DateTime keep their text.
        /// </summary>
        private static void FormatTrellisChartValues<TValue>(ReaderParametersBuilder builder, ProcessReaderParameters parameters, ProcessConfiguration configuration, TrellisChartBaseData<TValue> data) where TValue: new() {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (configuration == null) {
                throw new ArgumentNullException(nameof(configuration));
            }
            if (data == null) {
                throw new ArgumentNullException(nameof(data));
            }   
            if (parameters.TrellisChartDrillDownKey.HasValue) {
                if (parameters.TrellisChartDrillDownKey.Value.IsTimed && data.TrellisData != null) {
                    var definition = configuration.ComponentDefinition;
                    var timeSettings = definition.TimeSettings;
                    var timeIntervalType = timeSettings.GetTimeIntervalType();
                    var frequency = parameters.TrellisChartDrillDownKey.Value.Frequency;
                    foreach (var item in data.TrellisData.Where(item => item.Key is DateTime)) {
                        var dateTime = (DateTime)item.Key;
                        // Each date becomes an interval argument built from the definition's
                        // interval type and format, the drill-down frequency, the request's time
                        // interval, the calendar-year setting and the calendar year-start month.
                        // It is then formatted with the session's DateTimeFormat.
                        var timeInterval = new CommonTypeUtils.DateTimeArgument(timeIntervalType, frequency, parameters.TimeInterval.ToInterval(), dateTime, definition.DateTimeFormat, timeSettings.UseCalendarYear, parameters.Calendar.YearStart.Month, "");
                        item.Text = DateTimeFormatAssistant.FormatDateTime(builder.SessionDocuments.DateTimeFormat, timeInterval);
                    }
                }
            }
        }

        /// <summary>
        /// The grid requires series. When the request gives no sort, rows are sorted by the Changed
        /// property with default(SortOptions).
        /// </summary>
        private static ProcessReaderParameters GetProcessGridReaderParameters(ReaderParametersBuilder builder, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            var result = builder.GetProcessReaderParameters(configuration, requireSerieses: true);
            if (!result.SortOptions.Any()) {
                result.SortOptions.Add(new DrillDownKey(ProcessMetadata.Changed.Key), default(SortOptions));
            }
            return result;
        }

        /// <summary>
        /// The grid is read, then formatted, then painted, each step under its own timer. Painting
        /// runs on data that FormatData has already processed.
        /// </summary>
        private ComponentData CalculateProcessGridCore(ReaderParametersBuilder builder, ProcessReaderParameters parameters, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            if (parameters == null) {
                throw new ArgumentNullException(nameof(parameters));
            }
            if (configuration == null) {
                throw new ArgumentNullException(nameof(configuration));
            }
            builder.Log.StartTimer(@"DataProcessing");
            var data = Services.DataProcessingService.GetProcessGridValues(parameters, builder.Project, builder.Log);
            builder.Log.StopTimer(@"DataProcessing");
            using (builder.Log.StartStopwatch(@"FormatData")) {
                data.FormatData(configuration, builder.SessionDocuments, builder.Project, parameters);
            }
            using (builder.Log.StartStopwatch(@"PaintCells")) {
                data.PaintCells(configuration, builder.Project);
            }
            return data;
        }

        /// <summary>
        /// The aging chart's parameters: the step aged and the age thresholds come from the
        /// request and the definition's aging ranges. Null (an empty result without reading) when
        /// the aging settings are not valid.
        /// </summary>
        private static ProcessReaderParameters GetAgingChartReaderParameters(ReaderParametersBuilder builder, ProcessConfiguration configuration) {
            if (builder == null) {
                throw new ArgumentNullException(nameof(builder));
            }
            if (configuration == null) {
                throw new ArgumentNullException(nameof(configuration));
            }

            // ModifyParameters runs on the builder's output before the aging-specific properties,
            // step filter and thresholds are added. The thresholds are the durations of the
            // definition's aging ranges, in range order.
            ProcessReaderParameters parameters = builder.GetProcessReaderParameters(configuration, requireSerieses: false);
            ProcessReader.ModifyParameters(parameters);
            parameters.Attributes.Append(ProcessMetadata.PreviousTime.Key);
            parameters.Properties.Append(ProcessMetadata.Changed.Key);
            parameters.ActualStepFilter = configuration.AgingStepIndex;
            parameters.Thresholds.Add(configuration.ComponentDefinition.ProcessAgingRanges?.Ranges.ConvertAll(item => item.Duration));

            // Validation runs after every aging field is set; returning null makes Calculate
            // return an empty ComponentData.
            if (!parameters.IsValidAgingChart()) {
                return null;
            }

            // When no sort is requested, the aging chart sorts ascending by Changed, whereas the
            // grid uses default(SortOptions).
            if (!parameters.SortOptions.Any()) {
                parameters.SortOptions.Add(new DrillDownKey(ProcessMetadata.Changed.Key), SortOptions.Ascending);
            }
            return parameters;
        }

        /// <summary>
        /// Used to provide data for aging chart.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="parameters">The aging chart's parameters.</param>
        /// <param name="configuration">The request configuration.</param>
        /// <returns>The aging chart data.</returns>
        private ComponentData GetAgingChartDataCore(ReaderParametersBuilder builder, ProcessReaderParameters parameters, ProcessConfiguration configuration)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // The aging chart reads through a ProcessReader directly instead of the
            // DataProcessingService used by the other charts.
            ProcessReader reader = new ProcessReader(builder.Project, builder.Log);
            var items = reader.GetAgingItems(parameters);

            // Single requires exactly one timed drill-down; none or several throws, and Calculate
            // turns that into an empty result.
            var timeDrillDown = parameters.DrillDowns.Single(item => item.Key.IsTimed);
            var interval = parameters.TimeInterval.ToInterval();
            // Builds each row's interval: one frequency step from the bucket date, clipped to the
            // request interval. For example, with a monthly frequency, a bucket of Mar 1 and a
            // request of Mar 15 to Apr 10 give Mar 15 to Apr 1.
            Func<DateTime, CommonTypeUtils.DateTimeInterval> makeInterval = date =>
                {
                    var from = Comparers.Max(date, interval.From);
                    var f = CommonTypeUtils.TimeIntervalUtils.AddInterval(date, timeDrillDown.Key.Frequency, 1);
                    var to = Comparers.Min(f, interval.To);
                    return new CommonTypeUtils.DateTimeInterval(from, to);
                };

            // Items are grouped by DateTime, so each distinct bucket date becomes one row with its
            // clipped interval.
            var rows = from item in items
                       group item by item.DateTime into @group
                       let rowInterval = makeInterval(@group.Key)
                       select new
                       {
                           @group,
                           interval = rowInterval,
                       };

            var rows_ = from row in rows
                        select
                            new RowData
                                {
                                    // The single scope cell carries the row's interval as its raw
                                    // result. Cells has one entry per segment index from 0 to
                                    // Thresholds.Count, so two thresholds give three segments.
                                    ScopeCells =
                                        {
                                            new CellData
                                                {
                                                    RawResult = row.interval,
                                                },
                                        },
                                    Cells = (from modifier in Enumerable.Range(0, parameters.Thresholds.Count + 1)
                                            join item in row.@group on (int?)modifier equals item.Segment into thresholds
                                            from item in thresholds.DefaultIfEmpty()
                                            let pair = new { thresholds, item }
                                            let result = new { pair, value = pair.item != null ? pair.item.Value : 0 }
                                            select 
                                                new CellData
                                                    {
                                                        // Segments are left-joined to the group's items, so
                                                        // a segment with no item gets 0. With two thresholds
                                                        // and only segment 1 present with value 5, the cells
                                                        // are 0, 5, 0.
                                                        RawResult = result.value,
                                                        Interval = row.interval,
                                                    }).ToList()
                                };

            // The row query is deferred; ToList here makes the grouping and joining run inside the
            // "Calculate DataRows" stopwatch.
            var rows__ = LogResult(() => rows_.ToList(), builder.Log, "Calculate DataRows");
            
            // LastAvailableDate is the end of the request interval; TotalAmount is fixed at -1.
            var data = new ComponentData
                {
                    DataRows = rows__,
                    TimeInterval = interval,
                    LastAvailableDate = interval.To,
                    TotalAmount = -1,
                };

            using (builder.Log.StartStopwatch("FormatData"))
            {
                // Unlike the grid, the aging data is formatted with an extra TimeDataProvider
                // argument.
                data.FormatData(configuration, builder.SessionDocuments, builder.Project, parameters, new TimeDataProvider());
            }

            return data;
        }

        /// <summary>
        /// Runs the delegate inside a stopwatch named by prolog and args and returns its value. The
        /// method is checked for null; the log is used without a check, so it must not be null.
        /// </summary>
        private static TResult LogResult<TResult>(Func<TResult> method, LogWriter log, string prolog, params object[] args)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            TResult result;

            using (log.StartStopwatch(prolog, args))
            {
                result = method();
            }

            return result;
        }
    }
}
