/*
 * Turns a data request into ordered sort options for reader columns, builds the log writer used by
 * reader queries, writes request parameters and JSON to that log, and maps request-side enums to
 * their processing-side counterparts. GetSortOptions gathers sorts from two sources, the request's
 * selected drill-downs and the component's series sorting. It passes both sequences to Otherwise
 * and converts each chosen pair into SortOptions through CreateSortOptions. CreateLogWriter
 * decides whether any writer exists, which logger backs it, and whether it buffers output for the
 * client. The remaining members are stateless helpers that keep no shared state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.Processes;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.InsightDataBaseManager;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WcfDataService.Code
{
    /// <summary>
    /// ReaderParametersBuilder - helper class used in DataService
    /// to help in building reader parameters from data response
    /// </summary>
    internal sealed partial class ReaderParametersBuilder
    {
        //
        // A comparer that compares columns based on their titles.
        //
        private static readonly IEqualityComparer<ColumnAggregation> ColumnAggregationByTitleComparer =
            Comparers.Create<ReaderColumn, string>(item => item.Title);

        //
        // A comparer that compares sort parameters based on their series ids.
        //
        private static readonly IEqualityComparer<SortParameter> SortParameterBySeriesIdComparer =
            Comparers.Create<SortParameter, Guid?>(item => item.SeriesId);

        /// <summary>
        /// See DrillDownKey.TimeIntervals.
        /// </summary>
        [SuppressMessage("Style", "IDE0053:Use expression body for lambda expressions", Justification = "<Pending>")]
        public static ReadOnlyDictionary<string, ETimeInterval> TimeIntervals { get; } =
            DictionaryExtensions.AsReadOnly(DrillDownKey.TimeIntervals.ToDictionary(item => item.ToString()));

        /// <summary>
        /// TimeDrillDowns
        /// </summary>
        [SuppressMessage("Style", "IDE0053:Use expression body for lambda expressions", Justification = "<Pending>")]
        public static ReadOnlyDictionary<string, DrillDownKey> TimeDrillDowns { get; } =
            DictionaryExtensions.AsReadOnly(DrillDownKey.TimeIntervals.ToDictionary(item => item.ToString(),
                item => DrillDownKey.DateTime(item)));

        /// <summary>
        /// GetSortOptions
        /// </summary>
        private static ReadOnlyOrderedDictionary<ReaderColumn, SortOptions> GetSortOptions(DataRequestConfiguration request,
            ReaderParameters parameters,
            Project project)
        {
            // Only request and parameters are checked; project is passed on unchecked to
            // CreateDrillDownKey.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (parameters == null)
            {
                throw new ArgumentNullException(nameof(parameters));
            }

            // The inner join keeps the order of request.DrillDownIds, and ids with no matching
            // definition are dropped. Each later step then discards entries that are unsorted,
            // that yield no drill-down key, or that have no reader column.
            var drilldownSorts = request.DrillDownIds
                .Join(
                    request.ComponentDefinition.DrillDowns,
                    id => id,
                    drilldown => drilldown.Id,
                    (id, drilldown) => new
                    {
                        id,
                        drilldown
                    })
                .Select(a => new
                {
                    a.drilldown,
                    sort = a.drilldown.SortParameter
                })
                .Where(a => a.sort.IsSorted())
                .Select(a => new
                {
                    a.drilldown,
                    a.sort,
                    key = InterfaceConvert.CreateDrillDownKey(a.drilldown, project)
                })
                .Where(a => a.key.HasValue)
                .Select(a =>
                {
                    // A null result means the drill-down has no reader column in parameters; the
                    // following Where removes such entries.
                    ReaderColumn column = parameters.DrillDowns.GetItemOrDefault(a.key.Value);

                    return new
                    {
                        a.drilldown,
                        a.sort,
                        key = a.key,
                        column = column,
                    };
                })
                .Where(a => a.column != null)
                .Select(a => Pair.Create(a.column, a.sort));

            // When Sorting is null, seriesSorts is empty rather than null, so the join below runs
            // over an empty sequence.
            var sorts = request.ComponentDefinition.Sorting;
            var seriesSorts = sorts == null
                ? Enumerable.Empty<SortParameter>()
                : sorts.Distinct(SortParameterBySeriesIdComparer);

            // Drill-down and series columns are matched to sorts by parsing each column's
            // OriginalId as a Guid. Null keys never match in a LINQ join, so sorts without a
            // series id and unparsable ids are skipped. One sort can pair with several columns,
            // and output follows the order of the sorts.
            var allSorts = seriesSorts
                .Where(sort => sort.IsSorted())
                .Join(
                    parameters.DrillDowns.Cast<ReaderColumn>().Concat(parameters.Series),
                    sort => (Guid?)sort.SeriesId,
                    column => ValueParser.ParseGuid(column.OriginalId),
                    (sort, column) => Pair.Create(column, sort));

            // The resulting dictionary keeps the order of the chosen pairs, so that order becomes
            // the sort priority for the reader.
            return drilldownSorts
                .Otherwise(allSorts)
                .Select(item => new {item, options = CreateSortOptions(item.Value)})
                .Select(a => Pair.Create(a.item.Key, a.options))
                .ToOrderedDictionary()
                .AsReadOnly();
        }

        /// <summary>
        /// CreateSortOptions
        /// </summary>
        private static SortOptions CreateSortOptions(SortParameter sort)
        {
            if (sort == null)
            {
                throw new ArgumentNullException(nameof(sort));
            }

            // Only Ascending gives true; any other direction, including unknown values, is treated
            // as descending.
            return new SortOptions(sort.Direction == IxbeDor.Insight.DBCore.SQLLayer.EOrderByDirection.Ascending, sort.SortByTranslation);
        }

        /// <summary>
        /// CreateLogWriter
        /// </summary>
        public static LogWriter CreateLogWriter(Project project = null,
            Session session = null,
            ILog logger = null,
            bool enableLogging = false,
            bool returnLogToClient = false)
        {
            // A null return is possible: a project whose KPI reader logging is off yields no
            // writer unless the client asked for the log, so callers must handle null.
            if (project != null &&
                !project.ConfigurationSettings.LogKPIReaders &&
                !returnLogToClient)
            {
                return null;
            }

            // This branch runs with logging off only when returnLogToClient is set, so the writer
            // gets no logger and serves just the client buffer. Otherwise the choice falls to an
            // explicit logger, then the session's ReadersLogger name, then
            // DataProcessingModel.LoggerType. With no project, a logger is always chosen.
            var sqlLogger = project != null && !project.ConfigurationSettings.LogKPIReaders
                ? null
                : logger
                  ?? (session != null && !string.IsNullOrEmpty(session.ReadersLogger)
                      ? LogManager.GetLogger(session.ReadersLogger)
                      : LogManager.GetLogger(DataProcessingModel.LoggerType));

            // The value is true only when both global readers logging and enableLogging are off.
            // In that case the writer records only exceptions; turning on either switch gives full
            // output.
            var enableSqlLogging = !DataProcessingSettings.Instance.IsReadersLoggingEnabled() &&
                                   !enableLogging;

            //
            //! If we need to return a log to the client, we enable
            // output to the log-writer buffer
            //
            return LogWriter.Create(sqlLogger, onlyExceptions: enableSqlLogging)
                .WithBuffer(returnLogToClient);
        }

        /// <summary>
        /// LogRequestParameters
        /// </summary>
        public static void LogRequestParameters<T>(LogWriter log, T request, Func<T, string> requestLog)
        {
            // With no requestLog, or when it returns null or empty text, nothing is printed and
            // log is not touched.
            string requestText = null;
            if (requestLog != null)
            {
                requestText = requestLog(request);
            }

            if (!string.IsNullOrEmpty(requestText))
            {
                // The text is wrapped in a SQL block comment, so it can sit among logged SQL
                // statements.
                log.Print($"/* Request Parameters: {Environment.NewLine}{requestText}{Environment.NewLine}*/");
            }
        }

        /// <summary>
        /// ToJsonLogString
        /// </summary>
        private static string ToJsonLogString(object value)
        {
            // Settings come from the value itself, so converters and other options depend on its
            // type.
            var settings = value.JsonSerializerSettings();

            //
            //! Avoid datetime conversion to UTC
            //
            var dateTimeConverterIndex = settings.Converters
                .IndexOf(item => item != null && item.CanWrite && item.CanConvert(typeof(DateTime)));
            // Only the first writable DateTime converter is removed; further ones would still
            // apply.
            if (dateTimeConverterIndex >= 0)
            {
                settings.Converters.RemoveAt(dateTimeConverterIndex);
            }

            // Null properties are left out, which keeps the logged JSON short.
            settings.NullValueHandling = NullValueHandling.Ignore;

            var serializer = JsonSerializer.Create(settings);

            // Dates are written with invariant culture as year-month-day and 24-hour time to whole
            // seconds, with no fraction or offset, indented two spaces per level.
            using (var stringWriter = new StringWriter())
            using (var jsonWriter = new JsonTextWriter(stringWriter)
            {
                Culture = CultureInfo.InvariantCulture,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateFormatString = "yyyy-MM-dd HH:mm:ss",
                Formatting = Formatting.Indented,
                Indentation = 2,
                IndentChar = ' ',
            })
            {
                serializer.Serialize(jsonWriter, value);
                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// IsRegularColumn
        /// </summary>
        internal static bool IsRegularColumn(ColumnAggregation item)
        {
            // A column is regular only when all three hold: it is not fake, carries no aggregation
            // and is not a translation table.
            return !item.Fake
                   && !item.HasAggregation()
                   && !item.IsTranslationTable();
        }

        /// <summary>
        /// Convert
        /// </summary>
        internal static SingleQueryOptimizationMode Convert(EQueryOptimizationMode value)
        {
            // Each enum member maps one-to-one. Any other value, such as an undefined cast
            // integer, throws with an empty message.
            switch (value)
            {
                case EQueryOptimizationMode.Enabled:
                    return SingleQueryOptimizationMode.Enabled;

                case EQueryOptimizationMode.Disabled:
                    return SingleQueryOptimizationMode.Disabled;

                case EQueryOptimizationMode.Unconditional:
                    return SingleQueryOptimizationMode.Unconditional;

                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, string.Empty);
            }
        }

        /// <summary>
        /// Convert
        /// </summary>
        internal static ShowAllDimensionValues Convert(EShowAllDimensionValues value)
        {
            // Maps member by member and names the unsupported value in the exception message.
            switch (value)
            {
                case EShowAllDimensionValues.None:
                    return ShowAllDimensionValues.None;

                case EShowAllDimensionValues.ForEachSeries:
                    return ShowAllDimensionValues.ForEachSeries;

                case EShowAllDimensionValues.ForFirstSeries:
                    return ShowAllDimensionValues.ForFirstSeries;

                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(value), value, $"Unsupported {nameof(EShowAllDimensionValues)} value: {value}.");
            }
        }

        /// <summary>
        /// IsApplySeriesFormatting
        /// </summary>
        internal static bool IsApplySeriesFormatting(EDataRequestSource source)
        {
            // Only updatable charts and the two export sources apply series formatting; every
            // other source returns false.
            switch (source)
            {
                case EDataRequestSource.UpdatableChart:
                case EDataRequestSource.AutomaticExport:
                case EDataRequestSource.ManualExport:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Convert
        /// </summary>
        internal static TimeStatisticsKind? Convert(ETransitionTimeData data)
        {
            // None maps to null, meaning no statistic, and Minimum maps to Min. Unknown values
            // throw InvalidOperationException rather than an argument exception.
            switch (data)
            {
                case ETransitionTimeData.Mean:
                    return TimeStatisticsKind.Mean;

                case ETransitionTimeData.Median:
                    return TimeStatisticsKind.Median;

                case ETransitionTimeData.Minimum:
                    return TimeStatisticsKind.Min;

                case ETransitionTimeData.None:
                    return null;

                case ETransitionTimeData.SampleCount:
                    return TimeStatisticsKind.SampleCount;

                case ETransitionTimeData.StandardDeviation:
                    return TimeStatisticsKind.StandardDeviation;

                default:
                    throw new InvalidOperationException($"Unsupported {nameof(ETransitionTimeData)}: {data}.");
            }
        }
    }
}
