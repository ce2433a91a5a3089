/*
 * Extension methods that work out the date range a metric query must load and the per-period
 * filter ranges for to-date summaries, from the drill-downs, series and interval options of an
 * ObjectQueryParameters. CalculateInterval either returns the user-defined interval as is or
 * widens the query's time interval on the left in a fixed order: series history, summary type,
 * moving average, storage time scale. GetSummaryTypeFilters steps through the interval one
 * drill-down period at a time and builds one range per step with a function chosen by
 * GetFilterFunc. CalculateCustomIntervals then intersects those ranges with the query's custom
 * intervals.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
	[ExcludeFromCodeCoverage]
	public static class ObjectQueryExtensions
	{
		/// <summary>
		/// Gathers the frequencies of the timed drill-down keys and reduces them with the
		/// Frequency() sequence extension, so the result can be null.
		/// </summary>
		public static ETimeInterval? GetFrequency(this ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return parameters.DrillDowns.Where(item => item.Key.IsTimed).Select(item => item.Key.Frequency).Frequency();
		}

		/// <summary>
		/// Requires a series that has a moving average, and asks the drill-down collection whether
		/// it contains that moving average's frequency.
		/// </summary>
		public static bool HasMovingAverageDrillDown(this ObjectQueryParameters parameters, QuerySeries series)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (series == null)
				throw new ArgumentNullException(nameof(series));
			if (series.MovingAverage.IsNullOrEmpty())
				throw new ArgumentException("series.MovingAverage.IsNullOrEmpty()", nameof(series));

			return parameters.DrillDowns.Contains(series.MovingAverage!.Value.Frequency);
		}

		/// <summary>
		/// Without a moving average the answer is false; otherwise the moving average frequency, as
		/// a time interval, is compared with the lowest timed drill-down frequency.
		/// </summary>
		public static bool IsMovingAverageAllowed(this QuerySeries series, IEnumerable<QueryDrillDown> drilldowns)
		{
			if (series == null)
				throw new ArgumentNullException(nameof(series));
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			if (series.MovingAverage == null)
				return false;

			var interval = series.MovingAverage.Value.Frequency.ToTimeInterval();
			// The cast to a nullable type makes Min return null instead of throwing when no
			// drill-down is timed.
			var min = drilldowns.Where(item => item.Key.IsTimed).Min(item => (ETimeInterval?)item.Key.Frequency);

			// A lifted comparison with null is false, so with no timed drill-downs the moving
			// average is allowed; otherwise it is allowed unless the lowest drill-down frequency
			// is below the moving average interval.
			return !(min < interval);
		}

		/// <summary>
		/// Only the three to-date summary types are mapped; any other value throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static Frequency ToFrequency(this ESummaryType summaryType)
		{
			switch (summaryType)
			{
				case ESummaryType.MonthToDate:
					return Frequency.Months;
				case ESummaryType.QuarterToDate:
					return Frequency.Quarters;
				case ESummaryType.YearToDate:
					return Frequency.Years;
				default:
					var message = $"Unsupported summary type: {summaryType}.";
					throw new ArgumentOutOfRangeException(nameof(summaryType), summaryType, message);
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when the series has no summary type; otherwise the
		/// frequency comes from ToFrequency.
		/// </summary>
		public static Frequency SummaryFrequency(this ObjectQueryParameters parameters, QuerySeries series)
		{
			if (series == null)
				throw new ArgumentNullException(nameof(series));
			if (series.SummaryType == null)
				throw new InvalidOperationException("SummaryType does not specified.");

			return series.SummaryType.Value.ToFrequency();
		}

		/// <summary>
		/// Tests the query's own summary type from its interval options.
		/// </summary>
		private static bool IsSummaryTypeOverlapped(this ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return parameters.IsSummaryTypeOverlapped(parameters.MetricIntervalOptions.SummaryType);
		}

		public static bool IsSummaryTypeOverlapped(this ObjectQueryParameters parameters, ESummaryType? summaryType)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return IsSummaryTypeOverlapped(parameters.DrillDowns.Select(item => item.Key), summaryType);
		}

		/// <summary>
		/// True when any timed drill-down has a frequency below the summary interval; a null
		/// summary type is never overlapped.
		/// </summary>
		public static bool IsSummaryTypeOverlapped(IEnumerable<DrillDownKey> drilldowns, ESummaryType? summaryType)
		{
			if (drilldowns == null)
				throw new ArgumentNullException(nameof(drilldowns));

			if (summaryType == null)
				return false;

			var frequency = summaryType.Value.ToSummaryInterval();
			return drilldowns.Any(item => item.IsTimed && item.Frequency < frequency);
		}

		/// <summary>
		/// Returns an empty list when there is no summary type, no timed drill-down, an overlap, an
		/// interval open at either end, or no filter function.
		/// </summary>
		public static IReadOnlyList<DateTimeRange> GetSummaryTypeFilters(this ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			if (parameters.MetricIntervalOptions.SummaryType == null ||
				parameters.DrillDowns.All(item => !item.Key.IsTimed) ||
				IsSummaryTypeOverlapped(parameters))
				return Sequence.EmptyReadOnlyList<DateTimeRange>();

			var interval = parameters.MetricIntervalOptions.UserDefinedInterval ?? parameters.TimeInterval;
			if (interval.IsLeftInfinity || interval.IsRightInfinity ||
				parameters.MetricIntervalOptions.SummaryType == null)
				return Sequence.EmptyReadOnlyList<DateTimeRange>();

			var intervalFunc = parameters.GetFilterFunc();
			if (intervalFunc == null)
				return Sequence.EmptyReadOnlyList<DateTimeRange>();

			// The first() call is reached only after the check above has found at least one timed
			// drill-down; the lowest-ordered frequency sets the step size.
			var drillInterval =
				parameters.DrillDowns.Where(dd => dd.Key.IsTimed).OrderBy(dd => dd.Key.Frequency).First().Key.Frequency;
			// The first step is aligned to the start of the drill-down period that contains the
			// left edge.
			var startDate = interval.Left!.Value.IntervalStart(drillInterval, parameters.Calendar);
			var result = new List<DateTimeRange>();

			// Each pass adds one range and moves to the end of the current drill-down period, so
			// every period starting before the right edge yields one range.
			while (startDate < interval.Right!.Value)
			{
				result.Add(intervalFunc(startDate));
				startDate = startDate.IntervalEnd(drillInterval, parameters.Calendar);
			}

			return result;
		}

		/// <summary>
		/// Reads TimeInterval.Right and the summary type with the null-forgiving operator, so both
		/// must be set before this is called.
		/// </summary>
		private static Func<DateTime, DateTimeRange>? GetFilterFunc(this ObjectQueryParameters parameters)
		{
			var endDate = parameters.TimeInterval.Right!.Value;
			var stInterval = parameters.MetricIntervalOptions.SummaryType!.Value.ToSummaryInterval();
			var startDate = endDate.IntervalStart(stInterval, parameters.Calendar);
			var drillInterval =
				parameters.DrillDowns
					.Where(dd => dd.Key.IsTimed)
					.OrderBy(dd => dd.Key.Frequency)
					.First()
					.Key
					.Frequency;

			// When the drill-down step equals the summary interval and the end date lies exactly
			// on a period start, no filter function is produced and the caller returns an empty
			// list.
			if (drillInterval == stInterval &&
				endDate == startDate)
			{
				return null;
			}

			var intPeriodStart = endDate.IntervalStart(drillInterval, parameters.Calendar);
			// Shifts a date forward so that it keeps its offset from intPeriodStart while
			// intPeriodStart is moved toward shiftSource.
			var shiftRightDate = Lambda.Func(
				(DateTime date, DateTime shiftSource) =>
				{
					var shiftFunc =
						Lambda.Func(
							(Tuple<DateTime, DateTime> value, ETimeInterval interval) =>
							{
								// Both members of the pair move by the same count, so the gap
								// between them is kept; a non-positive count leaves the pair
								// unchanged.
								var count = (int)TimeIntervalUtils.GetIntervalCount(value.Item1, shiftSource, interval, true);

								return count <= 0 ?
										value :
										Tuple.Create(value.Item1.AddInterval(interval, count),
													value.Item2.AddInterval(interval, count));
							});
					var result = Tuple.Create(intPeriodStart, date);

					// Whole years go first, then months, then days, so each finer step only covers
					// what the coarser ones left.
					result = shiftFunc(result, ETimeInterval.Year1);
					result = shiftFunc(result, ETimeInterval.Month1);
					result = shiftFunc(result, ETimeInterval.Day1);

					return result.Item2;
				});

			// With equal drill-down and summary intervals, each range runs from the step date to
			// its shifted date.
			if (drillInterval == stInterval)
				return Lambda.Func((DateTime date) => new DateTimeRange(date, shiftRightDate(date, endDate)));

			// Otherwise each range starts at the beginning of the summary period that holds the
			// shifted date.
			return Lambda.Func((DateTime date) =>
							{
								var dateTime = shiftRightDate(date, endDate);
								var start = dateTime.IntervalStart(stInterval, parameters.Calendar);

								// A shifted date on a period boundary would give an empty range,
								// so the start moves back one full summary period.
								if (start == dateTime)
									start = start.AddInterval(stInterval, -1);

								return new DateTimeRange(start, dateTime);
							});
		}

		/// <summary>
		/// An open left edge is returned unchanged; otherwise it moves back to the start of its
		/// stInterval period.
		/// </summary>
		public static DateTimeRange CalculateOverlappedInterval(this ObjectQueryParameters parameters,
																ETimeInterval stInterval)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var interval = parameters.MetricIntervalOptions.UserDefinedInterval ?? parameters.TimeInterval;
			return interval.Left == null ?
					interval :
					interval.ChangeLeft(interval.Left.Value.IntervalStart(stInterval, parameters.Calendar));
		}

		public static DateTimeRange CalculateInterval(this ObjectQueryParameters parameters,
													DocumentStorageSettings? storageSettings)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return parameters.CalculateInterval(parameters.MetricIntervalOptions, storageSettings);
		}

		private static DateTimeRange CalculateInterval(this ObjectQueryParameters parameters,
													MetricIntervalOptions options,
													DocumentStorageSettings? storageSettings)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (options == null)
				throw new ArgumentNullException(nameof(options));
			// A user-defined interval skips every adjustment below.
			if (options.UserDefinedInterval != null)
				return options.UserDefinedInterval.Value;

			var interval = parameters.TimeInterval;

			// An interval that reports IsInfinity is returned without adjustment.
			if (interval.IsInfinity)
				return interval;

			// Each step widens the result of the one before it, so the time-scale alignment acts
			// on the left edge left by the moving average step.
			interval = parameters.AdjustHistory(interval);
			interval = parameters.AdjustSummaryType(options, interval);
			interval = parameters.AdjustMovingAverage(options, interval);
			interval = parameters.AdjustTimeScale(options, storageSettings, interval);

			return interval;
		}

		/// <summary>
		/// Only the first series is used; its history period is subtracted from the whole interval.
		/// </summary>
		private static DateTimeRange AdjustHistory(this ObjectQueryParameters parameters, DateTimeRange interval)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var firstSeries = parameters.Serieses.FirstOrDefault();

			return firstSeries == null || firstSeries.History == null ?
						interval :
						interval - firstSeries.History.Period;
		}

		/// <summary>
		/// Nothing changes without a summary type, or when a timed drill-down is finer than the
		/// summary interval.
		/// </summary>
		private static DateTimeRange AdjustSummaryType(this ObjectQueryParameters parameters,
														MetricIntervalOptions options,
														DateTimeRange interval)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (options == null)
				throw new ArgumentNullException(nameof(options));

			if (options.SummaryType == null || parameters.IsSummaryTypeOverlapped(options.SummaryType))
				return interval;

			var hasStartPointDrillDown = parameters.DrillDowns.Any(item => item.Key.IsTimed);
			// A timed drill-down anchors the summary at the left edge; otherwise at the right
			// edge.
			var startPoint = hasStartPointDrillDown ? interval.Left : interval.Right;

			// A missing anchor opens the interval on the left.
			if (startPoint == null)
				return interval.ChangeLeft(null);

			var date = startPoint.Value;
			var stInterval = options.SummaryType.Value.ToSummaryInterval();
			var start = date.IntervalStart(stInterval, parameters.Calendar);
			// Without a timed drill-down and with Right on a period boundary, start equals date,
			// so the left edge becomes one whole summary period before Right.
			var left = hasStartPointDrillDown || start < date ? start : date.AddInterval(stInterval, -1);

			return interval.ChangeLeft(left);
		}

		private static DateTimeRange AdjustMovingAverage(this ObjectQueryParameters parameters,
														MetricIntervalOptions options,
														DateTimeRange interval)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (options == null)
				throw new ArgumentNullException(nameof(options));
			if (options.MovingAverage == null)
				return interval;

			// With a timed drill-down the left edge moves back by MovingAverage minus one, since
			// the left period itself counts; e.g. a value of 3 moves it back 2. Otherwise the
			// window of 3 is measured back from the right edge.
			var hasLeftPointDrillDown = parameters.DrillDowns.Any(item => item.Key.IsTimed);
			var left = hasLeftPointDrillDown ?
							interval.Left - (options.MovingAverage.Value - 1) :
							interval.Right - options.MovingAverage.Value;

			return interval.ChangeLeft(left);
		}

		private static DateTimeRange AdjustTimeScale(this ObjectQueryParameters parameters,
													MetricIntervalOptions options,
													DocumentStorageSettings? storageSettings,
													DateTimeRange interval)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (options == null)
				throw new ArgumentNullException(nameof(options));
			if (interval.Left == null)
				return interval;
			// Alignment applies only when granulation is set and the save mode is neither DontSave
			// nor OnDemand.
			if (storageSettings == null ||
				storageSettings.Granulation == null ||
				storageSettings.SaveToMetricsMart == EEventSavingMode.DontSave ||
				storageSettings.SaveToMetricsMart == EEventSavingMode.OnDemand)
			{
				return interval;
			}

			var frequency = storageSettings.Granulation.InitialInterval.ToFrequency();
			var nextIntervalStartFromLeft = interval.Left.Value.Add(frequency, 1);

			// An interval that already spans at least one granulation step from its left edge is
			// kept.
			if (interval.Right != null && nextIntervalStartFromLeft <= interval.Right.Value)
				return interval;

			// When the summary type overlaps, a reduced drill-down frequency below the granulation
			// frequency replaces it.
			if (parameters.IsSummaryTypeOverlapped(options.SummaryType))
			{
				var minFactFrequency =
					parameters.DrillDowns.
						Where(item => item.Key.IsTimed).
						Select(item => item.Key.Frequency).
						Frequency().
						ToFrequency();

				if (minFactFrequency < frequency)
					frequency = minFactFrequency.Value;
			}

			// The left edge is aligned to the period start using only the calendar's first day of
			// week.
			var startDate =
				TimeIntervalUtils.IntervalStart(interval.Left.Value,
												frequency.ToTimeInterval(),
												parameters.Calendar.FirstDayOfWeek,
												null);

			return interval.ChangeLeft(startDate);
		}

		public static DocumentStorageSettings? GetDocumentStorageSettings(this ObjectQueryParameters parameters,
																		Func<SourceId, Project?> projectSelector)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));
			if (projectSelector == null)
				throw new ArgumentNullException(nameof(projectSelector));

			// Only metric pool objects have storage settings; null is returned for any other
			// object, an unknown project, or an object that is not a MetricPool.
			if (parameters.ObjectId == null || parameters.ObjectId.Value.ObjectType != ObjectType.MetricPool)
				return null;

			var project = projectSelector(parameters.SourceId);
			if (project == null)
				return null;

			var metricPool = project.MetricPools.Get(parameters.ObjectId.Value) as MetricPool;
			return metricPool == null ? null : metricPool.Template.StorageSettings;
		}

		public static IReadOnlyList<DateTimeRange> CalculateCustomIntervals(this ObjectQueryParameters parameters,
																			DateTimeRange? calculationInterval = null)
		{
			if (parameters == null) throw new ArgumentNullException(nameof(parameters));

			var intervals = parameters.GetSummaryTypeFilters();

			if (!intervals.Any())
			{
				// Without summary filters the given calculation interval is the only range, or
				// none at all.
				intervals = calculationInterval.HasValue ? new[] { calculationInterval.Value } : new DateTimeRange[0];
			}

			if (!parameters.MetricIntervalOptions.CustomIntervals.IsNullOrEmpty())
			{
				var series = parameters.Serieses.FirstOrDefault();
				var history = series?.History;
				// Custom intervals are shifted by the first series' history period, as
				// AdjustHistory does for the main interval.
				var filteredCustomIntervals = history != null
						? parameters.MetricIntervalOptions.CustomIntervals!
							.Select(interval => interval - history.Period)
						: parameters.MetricIntervalOptions.CustomIntervals;

				// With an empty first set the intersection is empty, because no point is then
				// covered by both sets.
				intervals = IntersectIntervalSets(intervals, filteredCustomIntervals!);
			}

			return intervals;
		}

		/// <summary>
		/// Sweeps the start and end points of all ranges in date order and emits a range wherever
		/// every set is open at once.
		/// </summary>
		private static IReadOnlyList<DateTimeRange> IntersectIntervalSets(params IEnumerable<DateTimeRange>[] intervalSets)
		{
			if (intervalSets == null)
				throw new ArgumentNullException(nameof(intervalSets));

			// A single set is returned without being intersected.
			if (intervalSets.Length == 1)
				return intervalSets[0].ToReadOnlyList();

			var result = new List<DateTimeRange>();
			// Open ends become DateTime.MinValue and DateTime.MaxValue; index 0 of each pair marks
			// the start.
			var orderedDates =
					intervalSets
						.SelectMany(intervals => intervals,
									(intervals, interval) => new { intervals, interval })
						.Select(a => new { a, start = a.interval.Left ?? DateTime.MinValue })
						.Select(a => new { a, end = a.a.interval.Right ?? DateTime.MaxValue })
						.SelectMany(a => Sequence.Single(a.a.start).Append(a.end).Indexed(),
									(a, date) => new { a, date })
						.Select(dates => new
						{
							EventDate = dates.date.Key,
							IsIntervalStart = dates.date.Value == 0
						});

			var openIntervalsCount = 0;
			DateTime? start = null;
			DateTime? end = null;

			foreach (var item in orderedDates.OrderBy(item => item.EventDate).ToList())
			{
				if (item.IsIntervalStart)
				{
					start = item.EventDate;
					++openIntervalsCount;
				}
				else
				{
					end = item.EventDate;

					// The count only means every set covers the point if ranges within one set
					// don't overlap. E.g. {[1,5]} and {[3,8]} give events 1s, 3s, 5e, 8e; at 5e
					// the count is 2, so [3,5] is emitted.
					if (openIntervalsCount == intervalSets.Length)
					{
						// Zero-length results are dropped, and the sentinel values are turned back
						// into open ends.
						if (start != end)
						{
							result.Add(new DateTimeRange(start == DateTime.MinValue ? null : start,
														end == DateTime.MaxValue ? null : end));
						}
					}

					--openIntervalsCount;
				}
			}

			return result.AsReadOnly();
		}

		public static bool HasMandatoryFilters(this ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			var count = parameters.Serieses.Count(item => item.IsMandatory);

			// True when at least one series is mandatory and either some series are not mandatory
			// or the query is a record query.
			return count > 0 && (count < parameters.Serieses.Count || parameters.IsRecordQuery());
		}

		public static bool HasProcessDrillDowns(this ObjectQueryParameters parameters)
		{
			if (parameters == null)
				throw new ArgumentNullException(nameof(parameters));

			return parameters.DrillDowns.Any(drillDown => drillDown.Key.IsProcess);
		}

		public static bool IsTranslationSeries(this QuerySeries series)
		{
			if (series == null)
				throw new ArgumentNullException(nameof(series));

			// A series counts as a translation series when its source object is a translation
			// table.
			return series.Source.ObjectId.ObjectType == ObjectType.TranslationTable;
		}

		public static string GetDimensionName(this QuerySeries series)
		{
			if (series == null)
				throw new ArgumentNullException(nameof(series));

			// A translation series is named by itself; any other series takes its source's name.
			return series.IsTranslationSeries() ? series.Name : series.Source.Name;
		}
	}
}
