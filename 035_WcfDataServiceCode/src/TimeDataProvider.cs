/*
 * Builds time-based component data in three forms: a single time window, one row per named period,
 * or a paged list of time buckets for a time drill-down. Every interval comes from
 * ComponentTimeCalculatorCached.Instance. GetTimeDriverData narrows that interval by the request's
 * common filters and splits it into frequency-sized pieces with GetTimeIntervals. It then orders
 * and pages the pieces and labels each one with the formatter from GetFormatTimeIntervalFunc. Each
 * data row holds one scope cell, with the interval as RawResult and its text as Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.CustomDataControlsStructure.SearchResults;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.Node.DataSlice;
using IxbeDor.Insight.Node.ExchangeTypes;
using WcfDataService.Code.InsightService;

namespace WcfDataService.Code
{
	internal class TimeDataProvider
	{
	
		/// <summary>
		/// Rejects a null project or null settings before asking the shared calculator;
		/// sessionDocuments is passed on unchecked.
		/// </summary>
		public DateTimeInterval GetTimeInterval(SessionDocuments sessionDocuments, Project project, TimeSettings timeSettings)
		{
			if (timeSettings == null)
				throw new ArgumentNullException("timeSettings");
			if (project == null)
				throw new ArgumentNullException("project");


			return ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, timeSettings, project);

		}

		public ComponentData GetTimeWindowData(SessionDocuments sessionDocuments, Project project, TimeSettings timeSettings)
		{
			var result = new ComponentData
			{
				Durations = new List<DateTimeInterval> { ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, timeSettings) }
			};

			// The last available date is looked up only for LastDate charts, for the metric named
			// in the settings and the session user; otherwise it stays unset.
			if (timeSettings.ChartDateType == EChartDateType.LastDate)
				result.LastAvailableDate = ComponentTimeCalculatorCached.Instance.GetLastAvailableDate(ObjectId.Metric(timeSettings.Metric), sessionDocuments.Session.User, project);

			return result;
		}

		public ComponentData GetPeriodDriverData(SessionDocuments sessionDocuments, Project project, PeriodDriverRequestConfigurations request)
		{
			var data = new ComponentData();

			foreach (var item in request.Items)
			{
				var row = new RowData();
				var cell = new CellData();

				var timeSettings = item.TimeSettings;
				// Each item takes the calendar-year choice of the main settings, so all rows are
				// computed on the same year basis.
				timeSettings.UseCalendarYear = request.MainTimeSettings.UseCalendarYear;
				var timeInterval = ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, timeSettings);

				cell.RawResult = timeInterval;
				cell.Value = item.Name;
				// Rows are identified by the text of their interval, while the item name is only
				// the displayed value.
				cell.Id = timeInterval.ToString();

				row.ScopeCells.Add(cell);
				data.DataRows.Add(row);
			}
			// The total row carries a default-constructed interval, not anything derived from the
			// rows.
			data.TotalRow.Cells.Add(new CellData {RawResult = new DateTimeInterval()});
			return data;

		}



		private static List<DateTimeInterval> GetTimeIntervals(DateTimeInterval timeInterval, ETimeInterval frequencyType, bool useCalendarYear, SessionDocuments sessionDocuments)
		{
			// Check
			if (timeInterval == null)
				throw new ArgumentNullException("timeInterval");

			// Stays null for calendar years, so period ends are then computed without a financial
			// year start.
			DateTime? financialYearStart = null;
			if (!useCalendarYear)
				financialYearStart =sessionDocuments.Session.User.GetFinancialYearStart();


			var dateTimeFormat =sessionDocuments.DateTimeFormat;
			var result = new List<DateTimeInterval>();
			var from = timeInterval.From;
			while (from < timeInterval.To)
			{
				var localFrom = from;
				// Each piece runs from the previous end to the next period end, and the last piece
				// is clamped to To. For example, if the monthly ends from Jan 1 are Feb 1 and Mar
				// 1 and To is Mar 15, the pieces are Jan 1–Feb 1, Feb 1–Mar 1 and Mar 1–Mar 15. An
				// interval whose From is not before To yields an empty list.
				from = TimeIntervalUtils.GetPeriodEnd(from, frequencyType, 1, dateTimeFormat.FirstDayOfWeek, financialYearStart);
				if (from > timeInterval.To)
					from = timeInterval.To;
				var localTo = from;
				var localTimeInterval = new DateTimeInterval(localFrom, localTo);

				result.Add(localTimeInterval);
			}

			return result;
		}

		internal ComponentData GetTimeDriverData(SessionDocuments sessionDocuments, Project project,
			DataRequestConfiguration request)
		{
			var componentData = request.ComponentDefinition;
			// Only the first time drill-down that names a chart dimension is used; without one, an
			// empty result is returned.
			var timeDrillDownSetting = componentData.DrillDowns.OfType<TimeDrillDown>().FirstOrDefault(item => !string.IsNullOrEmpty(item.ChartDimensionId));

			if (timeDrillDownSetting == null)
				return new ComponentData();

			var result = new ComponentData();

			var dateTimeInterval = ComponentTimeCalculatorCached.Instance.GetInterval(sessionDocuments, project, componentData.TimeSettings);
			var timeFilter = ReaderParametersBuilder.GetTimeFilter(request.CommonFilters, dateTimeInterval, true);

			var timeIntervals = GetTimeIntervals(timeFilter, timeDrillDownSetting.Frequency,
				componentData.TimeSettings.UseCalendarYear, sessionDocuments);
			// Reversing happens before paging, so in descending order the first page holds the
			// latest intervals.
			if (timeDrillDownSetting.SortParameter.Direction ==  EOrderByDirection.Desc)
				timeIntervals.Reverse();
			// The total counts every interval, not just the ones on the returned page.
			result.TotalAmount = timeIntervals.Count;

			int startItem;
			// StartResultIndex is a page number: PageSize 20 and index 2 give items 40 to 59.
			// Without an index, every interval is returned.
			if (request.StartResultIndex != null)
				startItem = request.PageSize * request.StartResultIndex.Value;
			else
				startItem = 0;

			int endItem;
			if (request.StartResultIndex != null)
				endItem = startItem + request.PageSize;
			else
				endItem = timeIntervals.Count;

			var formatTimeIntervalFunc = GetFormatTimeIntervalFunc(sessionDocuments,
				timeFilter, componentData.TimeSettings.GetTimeIntervalType(),
				componentData.DateTimeFormat, componentData.TimeSettings.UseCalendarYear);
			// The Count check trims the last page when fewer than PageSize intervals remain.
			for (var i = startItem; i < timeIntervals.Count && i < endItem; i++)
			{
				var row = new RowData();
				var cell = new CellData
				{
					RawResult = timeIntervals[i],
					Value = formatTimeIntervalFunc(timeIntervals[i], timeDrillDownSetting.Frequency),
					Id = timeIntervals[i].ToString()
				};
				row.ScopeCells.Add(cell);
				result.DataRows.Add(row);
			}

			result.TotalRow.Cells.Add(new CellData { RawResult = timeFilter });

			// Taken from the unfiltered calculator interval, so it does not depend on the common
			// filters.
			result.LastAvailableDate = dateTimeInterval.To;
			return result;
		}

		public Func<DateTimeInterval, ETimeInterval, string> GetFormatTimeIntervalFunc(SessionDocuments sessionDocuments,
			DateTimeInterval duration, ETimeInterval durationType, EDateTimeFormatType dateTimeFormat, bool useCalendarYear)
		{
			// The returned closure captures the session, the whole duration and the format
			// settings, and formats only each interval's start. It reads the user's financial year
			// start month on every call, whatever the value of useCalendarYear.
			return (interval, intervalType) =>
				DateTimeFormatAssistant.FormatDateTime(sessionDocuments.DateTimeFormat,
					new DateTimeArgument(durationType, intervalType, duration, interval.From, dateTimeFormat, useCalendarYear,
						sessionDocuments.Session.User.GetFinancialYearStart().Month, ""));
		}
	}
}
