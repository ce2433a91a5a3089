/*
 * Renders data-processing results as plain-text log output. Each ToLogString extension creates a
 * StringBuilder, hands it to the Log overload for its result type and returns the text with its
 * end trimmed. The overload that takes a response picks the right one by runtime type. Trellis
 * chart results are walked item by item, and each value is logged by the swimlane or process
 * overload, both of which end with the shared step listing. Only component and map results take
 * the optional row limit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.SpatialTypes;

namespace IxbeDor.Insight.DataProcessing
{
    public static class ResultFormatter
    {
        /// <summary>
        /// Logs only the single value the chart data holds, with no trellis headers.
        /// </summary>
        public static string ToLogString(this SwimlaneChartData data)
        {
            var builder = new StringBuilder();
            Log(builder, data.Value);
            return builder.TrimEnd().ToString();
        }

        public static string ToLogString(this TrellisSwimlaneChartData data)
        {
            var builder = new StringBuilder();
            Log(builder, data);
            return builder.TrimEnd().ToString();
        }

        public static string ToLogString(this ProcessChartData data)
        {
            var builder = new StringBuilder();
            Log(builder, data.Value);
            return builder.TrimEnd().ToString();
        }

        public static string ToLogString(this TrellisProcessChartData data)
        {
            var builder = new StringBuilder();
            Log(builder, data);
            return builder.TrimEnd().ToString();
        }

        public static string ToLogString(this ComponentData data, int? maxRows = null)
        {
            var builder = new StringBuilder();
            Log(builder, data, maxRows);
            return builder.TrimEnd().ToString();
        }

        public static string ToLogString(this MapData data, int? maxRows = null)
        {
            var builder = new StringBuilder();
            Log(builder, data, maxRows);
            return builder.TrimEnd().ToString();
        }

        /// <summary>
        /// Dispatches on the runtime type; maxRows reaches only the component and map overloads, a
        /// null response yields an empty string, and any other type throws.
        /// </summary>
        public static string ToLogString(this IDataProcessingResponse response, int? maxRows = null)
        {
            switch (response)
            {
                case ComponentData d:
                    return d.ToLogString(maxRows);
                case SwimlaneChartData d:
                    return d.ToLogString();
                case TrellisSwimlaneChartData d:
                    return d.ToLogString();
                case ProcessChartData d:
                    return d.ToLogString();
                case TrellisProcessChartData d:
                    return d.ToLogString();
                case MapData d:
                    return d.ToLogString(maxRows);
                case null:
                    return string.Empty;
                default:
                    throw new InvalidOperationException($"Not supported response type: {response.GetType()}.");
            }
        }

        #region Helpers

        /// <summary>
        /// Shared walk for trellis charts: each trellis item's value goes to the supplied per-value
        /// logger, so one method serves both swimlane and process charts.
        /// </summary>
        private static void Log<TValue>(StringBuilder builder, TrellisChartBaseData<TValue> data, Action<StringBuilder, TValue> log)
            where TValue : new()
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (log == null)
            {
                throw new ArgumentNullException(nameof(log));
            }

            // A single item with a null key is treated as a plain chart and gets no header; with
            // keys "A" and "B" each value is preceded by its own "* Trellis Value" line, and an
            // empty list writes nothing.
            var isSimpleData = data.TrellisData.Count == 1 && data.TrellisData[0].Key == null;
            foreach (var item in data.TrellisData)
            {
                if (!isSimpleData)
                {
                    builder.Append($"* Trellis Value: \"{item.Key}\"").AppendLine();
                }
                log(builder, item.Value);
            }
        }

        public static void Log(this StringBuilder builder, TrellisSwimlaneChartData data)
        {
            // The Log method group binds to the SwimlaneChartValue overload, because TValue is
            // inferred from the data.
            Log(builder, data, Log);
        }

        public static void Log(this StringBuilder builder, TrellisProcessChartData data)
        {
            Log(builder, data, Log);
        }

        public static void Log(this StringBuilder builder, SwimlaneChartValue data)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.ProcessPaths != null && data.ProcessPaths.Any())
            {
                // Sorting ascending lets min and max be read from the ends of the list.
                var transitionCounts = data.ProcessPaths.Select(item => item.Transitions.Count).OrderBy(item => item).ToList();
                var min = transitionCounts.First();
                var max = transitionCounts.Last();
                // Index (Count - 1) / 2 takes the lower middle value: counts 2, 3, 5, 8 give index
                // 1, so the median is 3; with five counts it is index 2.
                var median = transitionCounts[(transitionCounts.Count - 1) / 2];

                builder
                    .Append(
                        $"ProcessPaths {data.ProcessPaths.Count} item(s), {data.InstancesCount} instance(s), " +
                        $"Min: {min}; Max: {max}; Median: {median};")
                    .AppendLine();
                // The count column's width is the digit count of the first path's InstancesCount,
                // for example 3 for 120, and each path's count is right-aligned to it.
                var indexWidth = data.ProcessPaths.First().InstancesCount.ToString().Length;
                // {1, 7:P} prints Percent as a percentage right-aligned in 7 characters, so 0.25
                // shows as about "25.00 %" in the current culture.
                var format = "  {0, " + indexWidth + "}|{1, 7:P}: {2} [Cost: {3}] [Avg Duration: {4}]";
                foreach (var processPath in data.ProcessPaths)
                {
                    builder.AppendFormat(format, processPath.InstancesCount, processPath.Percent,
                            string.Join(", ", processPath.Transitions.Select(item => item.ToString())),
                            processPath.Cost, processPath.TimeStatistics.AverageTime)
                        .AppendLine();
                }
            }
            else
            {
                // Null or empty paths still produce a header line with zero items but no
                // statistics, and the steps are logged below it either way.
                builder.Append($"ProcessPaths {0} item(s), {data.InstancesCount} instance(s)")
                    .AppendLine();
            }

            Log(builder, data.StepsData);
        }

        public static void Log(this StringBuilder builder, ProcessChartValue data)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Transitions != null && data.Transitions.Any())
            {
                builder.Append($"Transitions {data.Transitions.Count} item(s)").AppendLine();
                foreach (var item in data.Transitions)
                {
                    // A transition with no source step is shown as "*"; both step indexes are
                    // right-aligned to width 2 and the count to width 8.
                    var from = item.From?.ToString() ?? "*";
                    builder.Append($"  {from,2} -> {item.To,2} {item.Count,8} item(s) (" +
                                   $"Min = {item.TimeStatistics.MinTime}, Max = {item.TimeStatistics.MaxTime}, Average = {item.TimeStatistics.AverageTime}, " +
                                   $"StDev = {item.TimeStatistics.StdDevTime}, Median = {item.TimeStatistics.MedianTime}, " +
                                   $"Percintile75 = {item.TimeStatistics.Percentile75Time}, Percintile90 = {item.TimeStatistics.Percentile90Time}" +
                                   (item.MetricValue == null ? string.Empty : $", Metric Value = {item.MetricValue}") +
                            ")")
                        .AppendLine();
                }
            }
            else
            {
                builder.Append($"Transitions {0} item(s)").AppendLine();
            }

            Log(builder, data.StepsData);
        }

        /// <summary>
        /// Shared tail of both chart value overloads: one line per step with optional subprocess,
        /// condition and metric parts; null or empty data writes "Steps 0 item(s)".
        /// </summary>
        private static void Log(this StringBuilder builder, IReadOnlyCollection<ProcessStepData> data)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (data != null && data.Any())
            {
                builder.Append($"Steps {data.Count} item(s)").AppendLine();
                foreach (var item in data)
                {
                    builder.Append($"  {item.Index,2}: {item.InstancesCount} instances");
                    if (item.SubInstancesCount != null)
                    {
                        builder.Append($" ({item.SubInstancesCount} with subprocesses)");
                    }
                    if (item.ConditionIndex != null)
                    {
                        builder.Append($", [condition #{item.ConditionIndex}]");
                    }

                    if (item.MetricValue != null)
                    {
                        builder.Append($", Metric Value = {item.MetricValue}");
                    }
                    builder.AppendLine();
                }
            }
            else
            {
                builder.Append($"Steps {0} item(s)").AppendLine();
            }
        }

        public static void Log(this StringBuilder builder, ComponentData data, int? maxRows = null)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The original count is shown only when it is set and differs from the number of data
            // rows (null rows count as 0): 500 original with 100 rows gives "Original / Total row
            // count: 500 / " followed by TotalAmount.
            if ((data.OriginalRowCount != null) && (data.OriginalRowCount != (data.DataRows?.Count ?? 0)))
            {
                builder.Append($"Original / Total row count: {data.OriginalRowCount.Value} / {data.TotalAmount}");
            }
            else
            {
                builder.Append($"Total row count: {data.TotalAmount}");
            }

            builder.AppendLine();

            // A null interval leaves the text after the colon empty; the last available date is
            // formatted with the invariant culture so it does not change between machines.
            builder.Append($"Time Interval: {data.TimeInterval?.ToLogString()}");
            if (data.LastAvailableDate != null)
            {
                builder.Append($", Last Available Date: {data.LastAvailableDate.Value.ToString(CultureInfo.InvariantCulture)}");
            }

            builder.AppendLine();

            // The durations line is written only if at least one duration is finite.
            if (data.Durations != null && data.Durations.Any(item => !item.IsInfinity))
            {
                builder.Append($"{nameof(data.Durations)}: {string.Join(", ", data.Durations.Select(item => item.ToLogString()))}");
                builder.AppendLine();
            }

            // Null or empty lists write nothing, not even their header.
            void LogRowDataList(List<RowData> values, string name, int? maxItems)
            {
                if (values == null || !values.Any())
                {
                    return;
                }

                builder.Append($"{name} ({values.Count} item(-s)");
                // Take returns a different object than the list, so ReferenceEquals below tells
                // whether truncation happened: 250 rows with a limit of 100 logs "only first 100
                // logged", while exactly 100 rows are logged in full.
                var loggedValues = maxItems != null && values.Count > maxItems.Value ? values.Take(maxItems.Value) : values;
                if (!ReferenceEquals(loggedValues, values))
                {
                    builder.Append($", only first {maxItems} logged");
                }
                builder.Append("):")
                    .AppendLine();

                foreach (var item in loggedValues)
                {
                    LogRowData(item);
                    builder.AppendLine();
                }
            }

            // Writes one row as "[scope cells] <mode> => {cells}", and the mode part appears only
            // when the aggregation mode is not None.
            void LogRowData(RowData value)
            {
                builder.Append('[');
                LogCellDataList(value.ScopeCells);
                builder.Append(']');
                if (value.AggregationMode != ESubAggregationMode.None)
                {
                    builder.Append($" <{value.AggregationMode}>");
                }
                builder.Append(" => ");
                builder.Append('{');
                LogCellDataList(value.Cells);
                builder.Append('}');
            }

            void LogCellDataList(List<CellData> values)
            {
                // The counter puts ", " before every cell except the first.
                var i = 0;
                foreach (var item in values)
                {
                    if (i > 0)
                    {
                        builder.Append(", ");
                    }
                    i++;
                    LogCellData(item);
                }
            }

            void LogCellData(CellData value)
            {
                // Fake cells print a placeholder instead of their value.
                builder.Append(value.Fake ? "<Fake>" : value.Value);
            }

            // Order of sections: limited data rows, the total row on its own line with no header,
            // limited subtotal rows, then sub-aggregations, which always appear in full.
            LogRowDataList(data.DataRows, nameof(data.DataRows), maxRows);

            if (data.TotalRow != null)
            {
                LogRowData(data.TotalRow);
                builder.AppendLine();
            }

            LogRowDataList(data.SubTotalsRows, nameof(data.SubTotalsRows), maxRows);
            LogRowDataList(data.SubAggregations, nameof(data.SubAggregations), maxItems: null);
        }

        public static void Log(this StringBuilder builder, MapData data, int? maxRows = null)
        {
            // Maps the layer ids defined by GeoDatabaseDocument to readable names; for any other
            // id it returns empty, and then no name is printed.
            string GetLayerName(Guid layerId)
            {
                if (layerId == GeoDatabaseDocument.CountriesLayerId)
                {
                    return "Countries";
                }

                if (layerId == GeoDatabaseDocument.StatesLayerId)
                {
                    return "States";
                }

                if (layerId == GeoDatabaseDocument.CountiesLayerId)
                {
                    return "Counties";
                }

                if (layerId == GeoDatabaseDocument.ZipCodesLayerId)
                {
                    return "ZipCodes";
                }

                if (layerId == GeoDatabaseDocument.CitiesLayerId)
                {
                    return "Cities";
                }

                if (layerId == GeoDatabaseDocument.BaseMapLayerId)
                {
                    return "BaseMap";
                }

                if (layerId == GeoDatabaseDocument.LabelsLayerId)
                {
                    return "Labels";
                }

                return string.Empty;
            }

            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.MapRect != null)
            {
                builder.Append($"Rectangle: {data.MapRect}, ");
            }

            // Unlike the component overload, the date here uses default formatting.
            builder.Append($"LastAvailableDate: {data.LastAvailableDate}")
                .AppendLine();

            if (data.Layer != null)
            {
                var layer = data.Layer;
                builder.Append($"Layer: {layer.Id}");
                var name = GetLayerName(layer.Id);
                if (!string.IsNullOrEmpty(name))
                {
                    builder.Append($" ({name})");
                }
                if (layer.RealCountOfShapes != null)
                {
                    builder.Append($", RealCountOfShapes = {layer.RealCountOfShapes}");
                }
                builder.Append($", CountOfShapes = {layer.GeometryShapes.Length}")
                    .AppendLine();

                var rows = layer.GeometryShapes;
                if (rows.Any())
                {
                    // Several sort keys give a stable order for the logged shapes, so the same
                    // layer always produces the same log.
                    IEnumerable<GeometryShape> shapes = layer.GeometryShapes.OrderBy(row => row.Id).ThenBy(row => row.Name).ThenBy(row => row.Key).ThenBy(row => row.Value)
                        .ThenBy(row => row.MinScale);
                    // A null maxRows makes this lifted comparison false, so nothing is cut. With
                    // 1200 shapes and a limit of 500, the note goes on its own line below the
                    // count line and only 500 shapes are kept; without truncation the next
                    // AppendLine writes an empty line.
                    if (rows.Length > maxRows)
                    {
                        builder.Append($" (logged first {maxRows} shapes from {rows.Length})");
                        shapes = shapes.Take(maxRows.Value);
                    }

                    builder.AppendLine();

                    if (rows.Length > 0)
                    {
                        // Column names in the order the fields are written below; the number for
                        // each column is what the callback passed to Start returns for that key.
                        var headers =
                            new Dictionary<string, int>
                                {
                                    {"Id", 2},
                                    {"Name", 0},
                                    {"Key", 0},
                                    {"Value", 2},
                                    {"MinScale", 2},
                                    {"Center", 0},
                                    {"Bounds", 0},
                                    {"GeometryText", 0}
                                };
                        var logger = new TableLogging();
                        logger.Start(headers.Keys.ToList(), (_, key) => headers[key], maxRows ?? 0);
                        foreach (var row in shapes)
                        {
                            // Field order must match the header order; a missing center or bounds
                            // becomes a null field.
                            string[] fields =
                            {
                                row.Id.ToString(),
                                row.Name,
                                row.Key,
                                row.Value.ToString(),
                                row.MinScale.ToString(),
                                row.Center?.ToString(),
                                row.Bounds?.ToString(),
                                row.GeometryText
                            };
                            logger.Add(fields);
                        }

                        // Writes the collected table into the builder after all rows have been
                        // added.
                        logger.Write(builder);
                    }
                }
            }
        }

        #endregion
    }
}
