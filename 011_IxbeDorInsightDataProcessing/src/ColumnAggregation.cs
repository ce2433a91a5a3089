/*
 * Describes one aggregated column of a reader, layered on ReaderColumn: a history shift with delta
 * and percent flags, a time interval, per-key filters, a result filter, process filters,
 * cumulative, percentile-rank and moving-average options, a summary type, sub-aggregations, and
 * trendline, geo and cell painting settings. The copy constructor duplicates these settings.
 * JoinToMetricGroup builds a new column from a member column and its metric group. In it the
 * column's values win where set, the group fills the gaps, and some settings are combined or taken
 * from the group alone. Translation-table properties read and rewrite the inherited Translation,
 * and the log and ToString overrides render the settings as text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataProcessing.Processes;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	/// <summary>
	/// The settings are plain mutable properties. The three collection-valued ones never return
	/// null, because their getters fall back to an empty instance when nothing is stored.
	/// </summary>
	public class ColumnAggregation : ReaderColumn
	{
		public ColumnAggregation(string? name = null)
			: this(new ObjectId(), name)
		{
		}

		public ColumnAggregation(ObjectId objectId, string? name = null)
			: base(objectId, name)
		{
		}

		public ColumnAggregation(ColumnAggregation other)
			: base(other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			// Flags are copied directly. The durations, the time interval and each process filter
			// are cloned, and the filter dictionary and the sub-aggregation set are rebuilt, so
			// the copy does not share these objects with other. ResultFilter, GeoOptions and
			// CellPaintingItems are assigned as they are.
			Fake = other.Fake;
			RollUpMethod = other.RollUpMethod;
			HistoryIntervalShift = other.HistoryIntervalShift?.Clone();
			HistoryDelta = other.HistoryDelta;
			HistoryDeltaFromOriginal = other.HistoryDeltaFromOriginal;
			HistoryPercent = other.HistoryPercent;
			HistoryPercentFromOriginal = other.HistoryPercentFromOriginal;
			TimeInterval = other.TimeInterval?.Clone();
			// Each key gets a new list built from other's list, so the dictionary and its lists
			// are new, while the filter values inside them are carried over unchanged.
			Filters = other.Filters.ChangeValue(item => item.ToList().AsReadOnlyList()).ToDictionary().AsReadOnly();
			ResultFilter = other.ResultFilter;
			ProcessFilters = other.ProcessFilters.Select(item => item.Clone()).ToList().AsReadOnly();
			Cumulative = other.Cumulative;
			IsPercentileRank = other.IsPercentileRank;
			MovingAveragePeriod = other.MovingAveragePeriod?.Clone();
			SummaryType = other.SummaryType;
			SubAggregations = other.SubAggregations.ToHashSet().AsReadOnly();
			ShowAsTrendline = other.ShowAsTrendline;
			TrendlineProjection = other.TrendlineProjection;
			GeoOptions = other.GeoOptions;
			CellPaintingItems = other.CellPaintingItems;
		}

		public bool IsMetricGroup => this is MetricGroupColumn;

		public bool Fake { get; set; }

		public RecordRollUpMethod RollUpMethod { get; set; }

		/// <summary>
		/// False both when no shift is set and when the shift is empty, so an empty duration means
		/// no history.
		/// </summary>
		public bool HasHistory => HistoryIntervalShift != null && !HistoryIntervalShift.IsEmpty;

		public DateTimeDuration? HistoryIntervalShift { get; set; }

		public bool HistoryDelta { get; set; }

		public bool HistoryDeltaFromOriginal { get; set; }

		public bool HistoryPercent { get; set; }

		public bool HistoryPercentFromOriginal { get; set; }

		public DateTimeInterval? TimeInterval { get; set; }

		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>? filters;

		public ReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>> Filters
		{
			[DebuggerStepThrough]
			get { return filters ?? Sequence.EmptyReadOnlyDictionary<DrillDownKey, IReadOnlyList<FilterValue>>(); }
			set { filters = value; }
		}

		public FilterValue? ResultFilter { get; set; }

		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ReadOnlyCollection<ProcessReaderParameters>? processFilters;

		public ReadOnlyCollection<ProcessReaderParameters> ProcessFilters
		{
			[DebuggerStepThrough]
			get { return processFilters ?? Sequence.EmptyReadOnlyList<ProcessReaderParameters>(); }
			set { processFilters = value; }
		}

		public bool Cumulative { get; set; }

		public bool IsPercentileRank { get; set; }

		public DateTimeDuration? MovingAveragePeriod { get; set; }

		public ESummaryType? SummaryType { get; set; }

		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ReadOnlyHashSet<AggregationKind>? subaggregations;

		public ReadOnlyHashSet<AggregationKind> SubAggregations
		{
			[DebuggerStepThrough]
			get { return subaggregations ?? Sequence.EmptyReadOnlyHashSet<AggregationKind>(); }
			set { subaggregations = value; }
		}

		public bool ShowAsTrendline { get; set; }

		public int TrendlineProjection { get; set; }

		/// <summary>
		/// Set on the series that places the pins of a pin layer; null on every other series.
		/// </summary>
		public GeoSeriesOptions? GeoOptions { get; set; }

		/// <summary>
		/// The translation table of the column (its <see cref="ReaderColumn.Translation"/>); Guid.Empty
		/// when it has none. Setting it keeps the translated field; Guid.Empty removes the translation.
		/// </summary>
		public Guid TranslationTableId
		{
			get => Translation != null && Translation.Source == TranslationSource.TranslationTable ? Translation.ObjectId.Id : Guid.Empty;
			// A non-empty id reuses TranslationTableFieldName. That getter reads null unless the
			// current translation already comes from a table. So switching from another source
			// starts with no field, while replacing a table keeps its field. Guid.Empty clears
			// Translation whatever its source.
			set => Translation = value == Guid.Empty ? null : TranslationOptions.TranslationTable(ObjectId.TranslationTable(value), TranslationTableFieldName);
		}

		/// <summary>
		/// The translated field of the column's translation table; null or empty: the whole row.
		/// </summary>
		public string TranslationTableFieldName
		{
			get => Translation != null && Translation.Source == TranslationSource.TranslationTable ? Translation.FieldName : null;
			set
			{
				// Only a column with a translation table has a field to set.
				if (TranslationTableId == Guid.Empty)
					throw new InvalidOperationException("TranslationTableId is not set.");
				// The guard above ensures Translation is a table translation here, so its ObjectId
				// is kept and only the field name changes.
				Translation = TranslationOptions.TranslationTable(Translation.ObjectId, value);
			}
		}

		/// <summary>
		/// Starts as null until assigned; the copy constructor and JoinToMetricGroup take it from
		/// their source column.
		/// </summary>
		public ReadOnlyCollection<ColumnAggregationCellPaintingItem> CellPaintingItems { get; set; } = null!;

		public HistoryOptions? GetHistoryOptions()
		{
			// Returns null when IsNullOrEmpty reports the shift as missing or empty; otherwise the
			// shift is converted to a period and bundled with the four delta and percent flags.
			return !HistoryIntervalShift.IsNullOrEmpty() ? new HistoryOptions(HistoryIntervalShift.ToPeriod(), HistoryDelta, HistoryDeltaFromOriginal, HistoryPercent, HistoryPercentFromOriginal) : null;
		}

		/// <summary>
		/// Both arguments are required, and the result is a new column; neither input is modified.
		/// Filters and the time interval are merged after the initializer, because they need more
		/// than a single expression.
		/// </summary>
		public static ColumnAggregation JoinToMetricGroup(ColumnAggregation column, ColumnAggregation group)
		{
			if (column == null)
				throw new ArgumentNullException(nameof(column));
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			// Starts from a full copy of column, so any setting not listed here is column's alone.
			// Fake holds only when both are fake. A non-default fill type, a set fixed value,
			// moving-average period or summary type on column wins over the group's.
			var result = new ColumnAggregation(column)
			{
				Fake = column.Fake && group.Fake,
				AbsentValuesFillType = column.AbsentValuesFillType != default ? column.AbsentValuesFillType : group.AbsentValuesFillType,
				FixedValue = column.FixedValue ?? group.FixedValue,
				HistoryIntervalShift = column.HasHistory ? column.HistoryIntervalShift : group.HistoryIntervalShift,
				HistoryDelta = column.HasHistory ? column.HistoryDelta : group.HistoryDelta,
				HistoryDeltaFromOriginal = column.HasHistory ? column.HistoryDeltaFromOriginal : group.HistoryDeltaFromOriginal,
				HistoryPercent = column.HasHistory ? column.HistoryPercent : group.HistoryPercent,
				HistoryPercentFromOriginal = column.HasHistory ? column.HistoryPercentFromOriginal : group.HistoryPercentFromOriginal,
				IsPercentileRank = column.IsPercentileRank || group.IsPercentileRank,
				SubAggregations = column.SubAggregations.Union(group.SubAggregations).ToHashSet().AsReadOnly(),
				ProcessFilters = column.ProcessFilters.Union(group.ProcessFilters, ProcessReaderParameters.EqualityComparer).ToList().AsReadOnly(),
				MovingAveragePeriod = column.MovingAveragePeriod ?? group.MovingAveragePeriod,
				SummaryType = column.SummaryType ?? group.SummaryType,
				ShowAsTrendline = group.ShowAsTrendline,
				TrendlineProjection = group.TrendlineProjection,
				CellPaintingItems = group.CellPaintingItems,
			};

			// Each of the group's filters is added under its key to a mutable copy of column's
			// filters. Each key's list then passes through Reduce and is frozen back into
			// read-only form.
			if (group.Filters.Any())
			{
				var f = result.Filters.ChangeValueType(item => item.ToList()).ToDictionary();

				foreach (var group_item in group.Filters)
					foreach (var filter in group_item.Value)
						f.Add(group_item.Key, filter);

				result.Filters = f.ChangeValueType(item => item.Reduce().ToList().AsReadOnly().AsReadOnlyList()).ToDictionary().AsReadOnly();
			}

			// With no interval on column, the group's interval is used as is. With both set, the
			// result spans only their overlap, the later start to the earlier end.
			if (result.TimeInterval == null)
			{
				result.TimeInterval = group.TimeInterval;
			}
			else
			{
				if (group.TimeInterval != null)
				{
					Func<DateTime, DateTime, DateTime> Max = (first, second) => first >= second ? first : second;
					Func<DateTime, DateTime, DateTime> Min = (first, second) => first <= second ? first : second;

					// For example, column days 10 to 40 and group days 20 to 60 give days 20 to
					// 40. If only column has an interval, its copy from the constructor stays.
					var from = Max(result.TimeInterval.From, group.TimeInterval.From);
					var to = Min(result.TimeInterval.To, group.TimeInterval.To);

					result.TimeInterval = new DateTimeInterval(from, to);
				}
			}

			return result;
		}

		protected override string ToLogTitleCore(LogBuilder<ReaderParametersLogContext> builder)
		{
			if (builder == null)
				throw new ArgumentNullException(nameof(builder));

			// Translation-table columns omit the object id and show their name as "by" followed by
			// the quoted name.
			var isTranslationTable = this.IsTranslationTable();

			var result = new System.Text.StringBuilder();
			if (!isTranslationTable)
				result.Append(ObjectId.ToString());

			// For a metric, the metric's kind is looked up by id and name in the context project.
			// When no project is in the context, this part is skipped, and when no metric is found
			// a placeholder is written instead.
			if (ObjectId.ObjectType == ObjectType.Metric && builder.Context.Project != null)
			{
				var metricKind = builder.Context.Project.Metrics.Find(ObjectId.Id, ObjectId.Name)?.Kind();
				result.AppendSeparator(", MetricKind = ").Append(metricKind?.ToString() ?? "{ Document not found }");
			}

			if (!string.IsNullOrEmpty(Name))
			{
				result.AppendSeparator(", ");
				if (isTranslationTable)
					result.Append("by ");
				result.AppendQuoted(Name);
			}

			return result.ToString();
		}

		protected override LogBuilder ToLogStringCore(LogBuilder<ReaderParametersLogContext> builder)
		{
			return base.ToLogStringCore(builder)
					.Value("IsMetricGroup", IsMetricGroup)
					.Value("Fake", Fake)
					.Value("RollUpMethod", !RollUpMethod.IsNullOrEmpty(), RollUpMethod, item => item.ToLogString())
					.Value("History", GetHistoryOptions())
					.Value("TimeInterval", TimeInterval, item => item.ToLogString())
					.CustomFilters(builder.Context, "Filters", Filters)
					.Value("ResultFilter", ResultFilter)
					.Collection("ProcessFilters", ProcessFilters, item => item.ToLogString(builder))
					.Value("Cumulative", Cumulative)
					.Value("IsPercentileRank", IsPercentileRank)
					.Value("MovingAveragePeriod", MovingAveragePeriod)
					.Value("SummaryType", SummaryType)
					.Collection("SubAggregations", SubAggregations.OrderBy(item => item));
		}

		/// <summary>
		/// Gives the quoted title, then "[Fake]" for fake columns or otherwise the translation
		/// field name when there is one. The result is empty when none apply.
		/// </summary>
		public override string ToString()
		{
			var s = new System.Text.StringBuilder();
			if (!string.IsNullOrEmpty(Title))
				s.Append('"').Append(Title).Append('"');
			if (Fake)
				s.AppendSeparator(" ").Append("[Fake]");
			else
			{
				var dimension = Translation?.FieldName;
				if (!string.IsNullOrEmpty(dimension))
					s.AppendSeparator(", ").Append("Field = ").Append(dimension);
			}
			return s.ToString();
		}
	}

	public sealed class ColumnAggregationCellPaintingItem
	{
		/// <summary>
		/// Builds one comparer over all ten properties, so two items are equal only when every one
		/// of them matches.
		/// </summary>
		static ColumnAggregationCellPaintingItem()
		{
			var comparerBuilder = new ComparerBuilder<ColumnAggregationCellPaintingItem>();
			comparerBuilder.AddEquality(item => item.SeriesId);
			comparerBuilder.AddEquality(item => item.FilterType);
			comparerBuilder.AddEquality(item => item.SeriesPaintingType);
			comparerBuilder.AddEquality(item => item.Value);
			// Colors are compared ordinally ignoring case, so "Red" and "red" count as the same
			// color.
			comparerBuilder.AddEquality(item => item.Color, StringComparer.OrdinalIgnoreCase);
			comparerBuilder.AddEquality(item => item.BackgroundColor, StringComparer.OrdinalIgnoreCase);
			comparerBuilder.AddEquality(item => item.WholeRow);
			comparerBuilder.AddEquality(item => item.Icon);
			comparerBuilder.AddEquality(item => item.IconOnly);
			comparerBuilder.AddEquality(item => item.AlignIconToLeft);

			EqualityComparer = comparerBuilder.ToEqualityComparer();
		}

		public static EqualityComparer<ColumnAggregationCellPaintingItem> EqualityComparer { get; private set; }

		public Guid SeriesId { get; set; }

		public int FilterType { get; set; }

		public int SeriesPaintingType { get; set; }

		public object Value { get; set; }

		public string Color { get; set; }

		public string BackgroundColor { get; set; }

		public bool WholeRow { get; set; }

		public string Icon { get; set; }

		public bool IconOnly { get; set; }

		public bool AlignIconToLeft { get; set; }
	}
}
