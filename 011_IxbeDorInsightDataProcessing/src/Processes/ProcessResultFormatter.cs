/*
 * Extension methods that turn swimlane, process chart and component data into multi-line text for
 * logs. Each ToLogString makes a StringBuilder and passes it to a matching Log overload. Trellis
 * data goes through a generic helper that walks each trellis item and hands its value to the
 * per-value overload. The per-value overloads then log their steps through a shared steps logger.
 * Log only appends, so one builder can be passed through several calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataProcessing.Processes {

	public static class ProcessResultFormatter {

		/// <summary>
		/// Only data.Value is logged, so a null Value raises ArgumentNullException from the
		/// per-value overload.
		/// </summary>
		public static string ToLogString(this SwimlaneChartData data) {
			var logBuilder = new StringBuilder();
			Log(logBuilder, data.Value);
			return logBuilder.ToString();
		}

		public static string ToLogString(this TrellisSwimlaneChartData data) {
			var logBuilder = new StringBuilder();
			Log(logBuilder, data);
			return logBuilder.ToString();
		}

		public static string ToLogString(this ProcessChartData data) {
			var logBuilder = new StringBuilder();
			Log(logBuilder, data.Value);
			return logBuilder.ToString();
		}

		public static string ToLogString(this TrellisProcessChartData data) {
			var logBuilder = new StringBuilder();
			Log(logBuilder, data);
			return logBuilder.ToString();
		}

		/// <summary>
		/// A null maxRows means at most 100 rows are written.
		/// </summary>
		public static string ToLogString(this ComponentData data, int? maxRows = null) {
			var logBuilder = new StringBuilder();
			Log(logBuilder, data, maxRows);
			return logBuilder.ToString();
		}

		/// <summary>
		/// The log delegate formats one trellis value, so this helper only adds the per-key header
		/// lines. An empty TrellisData writes nothing.
		/// </summary>
		private static void Log<TValue>(StringBuilder builder, TrellisChartBaseData<TValue> data, Action<StringBuilder, TValue> log) where TValue : new() {
			if(builder == null)
				throw new ArgumentNullException("builder");
			if(data == null)
				throw new ArgumentNullException("data");
			if(log == null)
				throw new ArgumentNullException("log");

			// A single item with a null key means the data is not split by trellis, so no header
			// is printed. With keys "A" and "B", each value is preceded by its own "* Trellis
			// Value:" line.
			bool hasUniqueKey = data.TrellisData.Count == 1 && data.TrellisData[0].Key == null;
			foreach(var trellisItem in data.TrellisData) {
				if(!hasUniqueKey)
					builder.Append(string.Format("* Trellis Value: \"{0}\"", trellisItem.Key)).AppendLine();
				log(builder, trellisItem.Value);
			}
		}

		public static void Log(StringBuilder builder, TrellisSwimlaneChartData data) {
			// The Log method group binds to the per-value overload whose parameter matches the
			// trellis value type.
			Log(builder, data, Log);
		}

		public static void Log(StringBuilder builder, TrellisProcessChartData data) {
			Log(builder, data, Log);
		}

		public static void Log(StringBuilder builder, SwimlaneChartValue data) {
			if(builder == null)
				throw new ArgumentNullException("builder");
			if(data == null)
				throw new ArgumentNullException("data");

			if(data.ProcessPaths != null && data.ProcessPaths.Any()) {
				// Sorting the transition counts puts the minimum first and the maximum last.
				List<int> lengths = data.ProcessPaths.Select(item => item.Transitions.Count).OrderBy(item => item).ToList();
				int min = lengths.First();
				int max = lengths.Last();
				// For an even count this index picks the lower middle value. For [2,3,5,8] it
				// gives index 1, which is 3. For [2,3,5] it also gives index 1, which is 3.
				int median = lengths[(lengths.Count - 1) / 2];
				builder
					.Append(string.Format(
						"ProcessPaths {0} item(s), {1} instance(s), ",
						data.ProcessPaths.Count,
						data.InstancesCount
					) +
						string.Format(
							"Min: {0}; Max: {1}; Median: {2};",
							min,
							max,
							median
						)
					)
					.AppendLine();

				// The width of the count column is the number of digits in the first path's
				// InstancesCount. For 1234 the format becomes "  {0, 4}|…". {1, 7:P} prints
				// Percent as a percentage right-aligned in seven characters.
				int maxIndexLength = data.ProcessPaths.First().InstancesCount.ToString().Length;
				string format = "  {0, " + maxIndexLength + "}|{1, 7:P}: {2} [Cost: {3}] [Avg Duration: {4}]";
				foreach(var item in data.ProcessPaths) {
					builder.AppendFormat(format, item.InstancesCount, item.Percent, string.Join(", ", item.Transitions.Select(transition => transition.ToString())),
						item.Cost, item.TimeStatistics.AverageTime
					)
					.AppendLine();
				}
			}
			// Steps are logged even when there are no process paths.
			Log(builder, data.StepsData);
		}

		public static void Log(StringBuilder builder, ProcessChartValue data) {
			if(builder == null)
				throw new ArgumentNullException("builder");
			if(data == null)
				throw new ArgumentNullException("data");

			if(data.Transitions != null && data.Transitions.Any()) {
				builder
					.Append(string.Format("Transitions {0} item(s)", data.Transitions.Count))
					.AppendLine();

				foreach(var item in data.Transitions) {
					// A transition with no From value is shown as "*".
					string from = item.From?.ToString() ?? "*";
					builder.Append(
						string.Format("  {0,2} -> {1,2} {2,8} item(s) (", from, item.To, item.Count) +
							string.Format("Min = {0}, Max = {1}, Average = {2}, ", item.TimeStatistics.MinTime, item.TimeStatistics.MaxTime, item.TimeStatistics.AverageTime) +
							string.Format("StDev = {0}, Median = {1}, ", item.TimeStatistics.StdDevTime, item.TimeStatistics.MedianTime) +
							string.Format("Percintile75 = {0}, Percintile90 = {1}", item.TimeStatistics.Percentile75Time, item.TimeStatistics.Percentile90Time) +
							(item.MetricValue.HasValue ? string.Format(", Metric Value = {0}", item.MetricValue) : string.Empty) +
							")"
					).AppendLine();
				}
			}
			Log(builder, data.StepsData);
		}

		/// <summary>
		/// A null or empty collection writes nothing. Only the builder is required.
		/// </summary>
		private static void Log(StringBuilder builder, IReadOnlyCollection<ProcessStepData> data) {
			if(builder == null)
				throw new ArgumentNullException("builder");

			if(data != null && data.Any()) {
				builder
					.Append(string.Format("Steps {0} item(s)", data.Count))
					.AppendLine();

				foreach(var item in data) {
					builder.Append(string.Format(
						"  {0,2}: {1} instances",
						item.Index,
						item.InstancesCount
					));

					// Each optional count, condition and metric is added to the same line before
					// the line break.
					if(item.SubInstancesCount.HasValue)
						builder.Append(string.Format(" ({0} with subprocesses)", item.SubInstancesCount));

					if(item.ConditionIndex.HasValue)
						builder.Append(string.Format(", [condition #{0}]", item.ConditionIndex));

					if(item.MetricValue.HasValue)
						builder.Append(string.Format(", Metric Value = {0}", item.MetricValue));

					builder.AppendLine();
				}
			}
		}

		public static void Log(StringBuilder builder, ComponentData data, int? maxRows = null) {
			if(builder == null)
				throw new ArgumentNullException("builder");
			if(data == null)
				throw new ArgumentNullException("data");

			// The original count is printed only when it is set and differs from the number of
			// rows held.
			if(data.OriginalRowCount != null && data.OriginalRowCount != data.DataRows.Count)
				builder.Append(string.Format("Original row count: {0}", data.OriginalRowCount.Value)).AppendLine();
			builder.Append(string.Format("Total rows count: {0}", data.TotalAmount));

			IEnumerable<RowData> rows = data.DataRows;
			// With 250 rows and no maxRows, this writes " (logged first 100 rows from 250)" and
			// keeps only 100 rows.
			int maxRowsNonNull = maxRows ?? 100;
			if(data.DataRows.Count > maxRowsNonNull) {
				builder.Append(string.Format(" (logged first {0} rows from {1})", maxRowsNonNull, data.DataRows.Count));
				rows = rows.Take(maxRowsNonNull);
			}
			builder.AppendLine();

			builder.Append(string.Format("TimeInterval: {0}", data.TimeInterval)).AppendLine();

			// The total row is added after truncation, so it is printed even when rows were cut.
			if(data.TotalRow != null)
				rows = rows.Append(data.TotalRow);

			// Rows are only enumerated here. Each one is written through its ToString on its own
			// line.
			rows.Aggregate(builder, (b, r) => b.Append(r).AppendLine());
		}
	}

}
