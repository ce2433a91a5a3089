/*
 * Builds chart component data for one data request. Time-window and time-driver components are
 * handed straight to TimeDataProvider. Every other request is changed in place: its filter flags
 * are narrowed, drilldown and parent filters are merged into CommonFilters, and reader parameters
 * are built from it. Values come from ReadersCache through a factory that reads either metric
 * results (trendlines applied, metric groups expanded) or plain processing-service results. The
 * factory then clusters and thins scatter rows, builds painted rows and runs optional regression.
 * Each call formats and logs whatever data the cache returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.ClusterAnalysis;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataProcessing;
using ScatterClusterAnalysis.Engine;
using Telerik.Windows.Documents.Model;
using WcfDataService.Code.Regression;
using WcfDataService.Code.Reduction;

namespace WcfDataService.Code
{
	/// <summary>
	/// Holds the WebServiceProvider, which supplies the data processing service and readers cache,
	/// and a TimeDataProvider that is used for time components and also passed to row formatting.
	/// </summary>
	internal class DataProvider
	{
		internal DataProvider(WebServiceProvider services)
		{
			if (services == null) throw new ArgumentNullException("services");

			Services = services;
			TimeDataProvider = new TimeDataProvider();
		}

		private WebServiceProvider Services
		{
			get; set;
		}

		internal TimeDataProvider TimeDataProvider
		{
			get; private set;
		}

		/// <summary>
		/// Mutates the request: filter flags, CommonFilters and, for record components with a
		/// parent, TimeSettings. Returns an empty ComponentData when the parameter builder yields
		/// null or the factory gets no result.
		/// </summary>
		internal ComponentData GetData(InsightService.SessionDocuments sessionDocuments, Project project,
			DataRequestConfiguration request,
			LoginDataMap customUserProperties = null)
		{
			if (project == null) throw new ArgumentNullException("project");
			if (request == null) throw new ArgumentNullException("request");

			#region TIME
			// These three component types return here, so they skip filter adjustment, caching,
			// formatting and logging.
			switch (request.ComponentType)
			{
				case EComponentType.METRIC_TIME_WINDOW:
					return TimeDataProvider.GetTimeWindowData(sessionDocuments, project, request.ComponentDefinition);
				case EComponentType.METRIC_DRIVER_PERIODS:
					return TimeDataProvider.GetPeriodDriverData(sessionDocuments, project, request.PeriodItems, request.ComponentDefinition.TimeSettings.UseCalendarYear);
				case EComponentType.METRIC_DRIVER_TIME:
					return TimeDataProvider.GetTimeDriverData(sessionDocuments, project, request);
			}
			#endregion

			// Must run before the builder reads the request, since it switches ApplyGridFilter,
			// ApplyDrilldownFilter and ApplyTimeFilter off.
			SetFilterOptions(request);

			// A null ComponentType is tested as the enum's default value.
			if (ComponentDescriptor.IsRecordComponent(request.ComponentType.GetValueOrDefault()))
			{
				if (request.ParentMetricComponentDefinition != null)
				{
					// When a component is a RecordComponent than we should apply drilldown and simple filters of a parent
					// but we do not apply Drilldown filter because it filters out all records.

					ApplyDrillDownToRecordsFilters(request);
					// The record component uses the parent's time settings, so its records cover
					// the same period as the parent chart.
					request.ComponentDefinition.TimeSettings = request.ParentMetricComponentDefinition.TimeSettings;
				}
			}

			var componentDefinition = request.ComponentDefinition;
			var drillDownFilter = GetDrillDownFilter(componentDefinition);
			// Values selected on this component's own dimension drilldowns are merged in ahead of
			// the existing common filters.
			request.CommonFilters = DimensionFilter.Merge(drillDownFilter, request.CommonFilters);

			var builder = new ReaderParametersBuilder(sessionDocuments, project, customUserProperties,
				componentDefinition.IsLoggingEnabled);
			var log = builder.Log;
			var parameters = builder.Build(request);

			if (parameters == null)
			{
				return new ComponentData();
			}

			// Factory passed to ReadersCache.GetValue together with the parameters and project;
			// everything in it works on the fresh reader result.
			Func<ComponentData> getData = () =>
			{
				// GetMetricResult can return null when metric groups are real but the drilldown
				// layout is not a single "Metric Name" drilldown; that falls into the empty-data
				// branch below.
				var result = parameters.UseMetricReaders
					? GetMetricResult(sessionDocuments, project, request, parameters, log)
					: Services.DataProcessingService.GetValues(parameters, project, log);

				if (result == null)
				{
					return new ComponentData();
				}

				if (log != null)
				{
					log.LogResults(result, null,
						@"DataProvider::GetData Readers Finished");
				}
				// -1 stands for an unreported total; FormatScatterData may replace it for scatter
				// charts.
				int totalResultsCount = result.TotalRowCount ?? -1;

				ClusterResult clusterResult;

				totalResultsCount = FormatScatterData(project, request, result, totalResultsCount, out clusterResult);

				var componentData = GetComponentData(result, request, project, parameters);
				if (request.ComponentDefinition.TimeSettings.ChartDateType ==
					EChartDateType.LAST_DATA_AVAILABLE_DATE)
				{
					componentData.LastAvailableDate = ComponentTimeCalculatorCached.Instance.GetLastAvailableDate(
						ObjectId.Metric(request.ComponentDefinition.TimeSettings.Metric),
						sessionDocuments.Session.User, project);
				}

				componentData.ClusterResult = clusterResult;
				// One duration per result column, in the order of parameters.Results.
				var durations = from column in parameters.Results
								select parameters.GetTimeInterval(column);
				componentData.Durations.AddRange(durations);
				componentData.TotalAmount = totalResultsCount;
				
				if (request.CalculateRegression)
				{
					Regression.RegressionCalculator.CalculateRegression(sessionDocuments, componentData, request);
				}

				return componentData;
			};

			var data = Services.ReadersCache.GetValue(parameters, project, getData);

			FormatData(sessionDocuments, project, data, request, parameters.TimeInterval);

			LogComponentData(log, data);

			return data;
		}

		/// <summary>
		/// Only switches flags off, never on. Grid filtering stays on only while no dimension
		/// drilldown has selected values; for example, one drilldown with two chosen values turns
		/// it off. The drilldown flag is left unchanged when the targeted drilldown is missing or
		/// is not a dimension drilldown.
		/// </summary>
		private static void SetFilterOptions(DataRequestConfiguration request)
		{
			if (request == null) throw new ArgumentNullException("request");
			BaseDataDefinition componentDefinition = request.ComponentDefinition;

			if (request.ApplyGridFilter)
			{
				request.ApplyGridFilter =
					componentDefinition.DrillDowns
						.OfType<DimensionDrillDown>()
						.All(item => item.DimensionFilterValues.Count == 0);
			}
			if (request.ApplyDrilldownFilter)
			{
				var drillDown = componentDefinition.FindDrillDown(componentDefinition.DrillDownFilter.DrillDownId) as DimensionDrillDown;
				if (drillDown != null)
				{
					request.ApplyDrilldownFilter = drillDown.DimensionFilterValues.Count == 0;
				}
			}
			if (request.ApplyTimeFilter)
			{
				request.ApplyTimeFilter = !componentDefinition.TimeSettings.IgnoreTimeFilter;
			}
		}

		/// <summary>
		/// Reads the main result first with the unmodified parameters, and every read goes through
		/// GetMetricResultCore, so each one gets trendlines.
		/// </summary>
		private ResultTable GetMetricResult(InsightService.SessionDocuments sessionDocuments, Project project,
			DataRequestConfiguration request, ReaderParameters parameters, LogWriter log = null)
		{
			if (request == null) throw new ArgumentNullException("request");
			if (parameters == null) throw new ArgumentNullException("parameters");
			if (project == null) throw new ArgumentNullException("project");

			Func<ReaderParameters, ResultTable> getResultTable = @params
				=> GetMetricResultCore(sessionDocuments, project, request, @params, log);

			var mainResult = getResultTable(parameters);

			// All is true on an empty list, so requests without metric groups also return the main
			// result here; Any then keeps the builder from running.
			if (parameters.MetricGroups.All(item => item.Fake))
			{
				if (parameters.MetricGroups.Any())
				{
					var builder = new MetricGroupResultBuilder(parameters);
					builder.InsertFakeMgResults(parameters.Series, mainResult);
				}

				return mainResult;
			}

			if (parameters.DrillDowns.Count == 1 && parameters.DrillDowns[0].Name == @"Metric Name")
			{
				// Each expanded pair carries a key in Item1 and per-group parameters in Item2; one
				// read is made per group and the results are keyed for the builder.
				var loadData = parameters.ExpandByMetricGroups();

				var data = loadData.Select(
					item => new
					{
						item = item,
						result = getResultTable(item.Item2)
					})
					.Select(a => Pair.Create(a.item.Item1, a.result))
					.ToDictionary();

				var mgBuilder = new MetricGroupResultBuilder(parameters);
				return mgBuilder.Build(parameters.Series, mainResult, data, project);
			}

			return null;
		}

		/// <summary>
		/// Reads values from the processing service and rewrites trendline columns of the returned
		/// table in place.
		/// </summary>
		private ResultTable GetMetricResultCore(InsightService.SessionDocuments sessionDocuments, Project project,
			DataRequestConfiguration request, ReaderParameters parameters, LogWriter log = null)
		{
			var result = Services.DataProcessingService.GetValues(parameters, project, log);

			if (result != null)
			{
				ProcessTrendlines(sessionDocuments, result, request);
				return result;
			}
			return null;
		}

		/// <summary>
		/// Returns the input total unchanged for non-scatter components. For scatter it returns 1
		/// when rows fit within MaxDataPoints, or -1 after thinning if rows remain and 1 if none
		/// remain. Example: MaxDataPoints 500 and 800 rows with a known record leaves the cleaner
		/// to reduce the rows, and the total becomes -1.
		/// </summary>
		private static int FormatScatterData(Project project, DataRequestConfiguration dataRequestConfiguration, ResultTable result, int totalResultsCount,
			out ClusterResult clusterResult)
		{
			clusterResult = null;
			if (dataRequestConfiguration.ComponentType == EComponentType.Scatter)
			{
				if (dataRequestConfiguration.ClusterConfiguration != null)
				{
					var series = dataRequestConfiguration.ComponentDefinition.Series.OfType<RecordSeries>().FirstOrDefault();
					if (series != null && series.Record != null)
					{
						var record = project.Records.Find(series.Record.Id, series.Record.Name);
						if (record != null)
						{
							// Clustering needs the first record series and its record; the series
							// IDs passed include cluster dimension series appended after the
							// series filters.
							clusterResult = Engine.Run(result.Rows, record,
								dataRequestConfiguration.ClusterConfiguration,
								DataProvider.GetSeriesIds(dataRequestConfiguration),
								dataRequestConfiguration.ComponentDefinition);
						}
					}

					// Runs whenever a cluster configuration exists, even when clustering was
					// skipped for lack of a record.
					CleanResult(result, dataRequestConfiguration);
				}
				if (dataRequestConfiguration.ComponentDefinition.MaxDataPoints < result.Rows.Count)
				{
					var series = dataRequestConfiguration.ComponentDefinition.Series.OfType<RecordSeries>().FirstOrDefault();
					var record = series != null && series.Record != null
						? project.Records.Find(series.Record.Id, series.Record.Name)
						: null;

					if (record != null)
					{
						var ids = dataRequestConfiguration.SeriesFilters.Select(filter => filter.SeriesId);
						var cleaner = new ScatterPointsCleaner(dataRequestConfiguration.ComponentDefinition, ids.ToList(), record);
						cleaner.Clean(result, dataRequestConfiguration.ComponentDefinition.MaxDataPoints, dataRequestConfiguration.ComponentDefinition.MaxScatterChunks);
					}
					else
					{
						// Without a record the points cannot be thinned, so all rows are dropped.
						result.Rows.Clear();
					}
					totalResultsCount = result.Rows.Count > 0 ? -1 : 1;
				}
				else
				{
					totalResultsCount = 1;
				}
			}
			return totalResultsCount;
		}

		/// <summary>
		/// Keeps the first SeriesFilters.Count cells of every row and of the total cells and
		/// removes the rest. Example: 3 series filters and 5 cells removes index 4, then 3. A row
		/// with fewer cells gives a negative count, so nothing is removed.
		/// </summary>
		private static void CleanResult(ResultTable result, DataRequestConfiguration dataRequestConfiguration)
		{
			if (result == null) throw new ArgumentNullException("result");
			if (dataRequestConfiguration == null) throw new ArgumentNullException("dataRequestConfiguration");

			int start = dataRequestConfiguration.SeriesFilters.Count;

			var clear = new Action<IList<ResultCell>, int>(
				(values, count) =>
				{
					// Removing from the highest index down keeps the lower indexes valid while the
					// list shrinks.
					for (var j = start + count - 1; j >= start; --j)
					{
						values.RemoveAt(j);
					}
				});

			foreach (var row in result.Rows)
			{
				clear(row.Values, row.Values.Count - start);
			}

			clear(result.TotalCells, result.TotalCells.Count - start);
		}

		/// <summary>
		/// Trendlines are skipped for more than two drilldowns, or when the first in-use Dimension1
		/// drilldown is a series drilldown. Any exception is logged and swallowed, so the reader
		/// result is still returned and may already be partly rewritten.
		/// </summary>
		private void ProcessTrendlines(InsightService.SessionDocuments sessionDocuments, ResultTable readerResult, DataRequestConfiguration dataRequestConfiguration)
		{
			try
			{
				if (dataRequestConfiguration.DrillDownIds.Count > 2)
				{
					return;
				}

				foreach (BaseDrillDown drillDown in dataRequestConfiguration.ComponentDefinition.DrillDowns)
				{
					if (drillDown.InUse && drillDown.ChartDimensionId == "Dimension1")
					{
						if (drillDown is SeriesDrillDown)
						{
							return;
						}

						// Only the first in-use Dimension1 drilldown decides; later ones are not
						// checked.
						break;
					}
				}

				BaseDrillDown xAxisDrillDown = null;
				BaseDrillDown yAxisDrillDown = null;

				// The first Dimension1 drilldown found becomes the x axis and the first Dimension2
				// drilldown the y axis; IDs with no matching drilldown are ignored.
				foreach (string drillDownId in dataRequestConfiguration.DrillDownIds)
				{
					var drillDown = dataRequestConfiguration.ComponentDefinition.FindDrillDown(drillDownId);
					if (drillDown == null)
					{
						continue;
					}
					if (drillDown.ChartDimensionId == "Dimension1" && xAxisDrillDown == null)
					{
						xAxisDrillDown = drillDown;
					}
					if (drillDown.ChartDimensionId == "Dimension2" && yAxisDrillDown == null)
					{
						yAxisDrillDown = drillDown;
					}
				}

				if (xAxisDrillDown == null)
				{
					return;
				}

				// Returns how many projection rows were appended; it is 0 whenever a y-axis
				// drilldown exists.
				int maxTrendlineProject = AddFakeTrendLine(sessionDocuments, readerResult, xAxisDrillDown, yAxisDrillDown, dataRequestConfiguration);

				for (int i = 0; i < dataRequestConfiguration.SeriesFilters.Count; i++)
				{
					var seriesFilter = dataRequestConfiguration.SeriesFilters[i];
					var series = dataRequestConfiguration.ComponentDefinition.FindSeries(seriesFilter.SeriesId);
					if (series == null || series.DataDefinition.Trendline == false)
					{
						continue;
					}

					ProcessTrendlines(readerResult, xAxisDrillDown, yAxisDrillDown, i, dataRequestConfiguration, maxTrendlineProject, series.DataDefinition.TrendlineProject);
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Couldn't calculate trendline.", ex);
			}
		}

		/// <summary>
		/// Appends empty future rows only for a time x axis with no y axis and a non-empty result.
		/// The count is the largest TrendlineProject among series that have trendlines enabled.
		/// </summary>
		private int AddFakeTrendLine(InsightService.SessionDocuments sessionDocuments, ResultTable readerResult, BaseDrillDown xAxisDrillDown, BaseDrillDown yAxisDrillDown, DataRequestConfiguration configuration)
		{
			var maxTrendlineProject = 0;
			if (yAxisDrillDown == null && xAxisDrillDown is TimeDrillDown && readerResult.Rows.Count > 0)
			{
				for (int i = 0; i < configuration.SeriesFilters.Count; i++)
				{
					var seriesFilter = configuration.SeriesFilters[i];
					var series = configuration.ComponentDefinition.FindSeries(seriesFilter.SeriesId);
					if (series == null || series.DataDefinition.Trendline == false)
					{
						continue;
					}

					maxTrendlineProject = Math.Max(maxTrendlineProject, series.DataDefinition.TrendlineProject);
				}

				var xAxisTimeDrillDown = (TimeDrillDown)xAxisDrillDown;
				var lastRowDate = DateTime.MinValue;
				bool first = true;
				foreach (ResultRow row in readerResult.Rows)
				{
					if (row.DrillDowns.Count != 1)
						continue;
					var drillDown = row.DrillDowns[0];
					if (!drillDown.IsTimed)
						continue;
					var date = drillDown.Time.Value;
					// The first timed single-drilldown row is snapped to its period start; later
					// rows only replace the date when they are later.
					if (first)
					{
						lastRowDate = date.GetPeriodStart(xAxisTimeDrillDown.Frequency,
							1, sessionDocuments.DateTimeFormat.FirstDayOfWeek);
						first = false;
					}
					else if (date > lastRowDate)
					{
						lastRowDate = date;
					}
				}
				// Moves the latest date to its period end, which becomes the date of the first
				// appended row.
				lastRowDate = lastRowDate.GetPeriodEnd(xAxisTimeDrillDown.Frequency,
					1, sessionDocuments.DateTimeFormat.FirstDayOfWeek);

				for (int i = 0; i < maxTrendlineProject; i++)
				{
					var rowDate = lastRowDate.GetPeriodEnd(xAxisTimeDrillDown.Frequency,
						1, sessionDocuments.DateTimeFormat.FirstDayOfWeek);
					var resultCell = new ResultCell(null, null);
					var resultDrillDown = new ResultDrillDown(lastRowDate, xAxisTimeDrillDown.Frequency);
					var resultDrillDowns = new ItemCollection<ResultDrillDown> { resultDrillDown };
					// Each appended row has a null cell for every series filter; the fitted values
					// are written into these cells later.
					var resultRow = new ResultRow(resultDrillDowns, Enumerable.Repeat(resultCell, configuration.SeriesFilters.Count), true);
					readerResult.Rows.Add(resultRow);
					lastRowDate = rowDate;
				}

			}

			return maxTrendlineProject;
		}

		/// <summary>
		/// With no y axis, the rows that have exactly one drilldown (projection rows included) form
		/// one line. With a y axis, each distinct y value gets its own line over the rows that
		/// carry it.
		/// </summary>
		private static void ProcessTrendlines(ResultTable readerResult, BaseDrillDown xAxisDrillDown, BaseDrillDown yAxisDrillDown, int seriesIndex, DataRequestConfiguration dataRequestConfiguration, int maxTrendlineProject, int trendlineProject)
		{
			if (yAxisDrillDown == null)
			{
				var xAxisRows = readerResult.Rows.Where(item => item.DrillDowns.Count == 1).ToList();
				ProcessTrendline(xAxisRows, seriesIndex, maxTrendlineProject, trendlineProject);
			}
			else
			{
				var drillDowns = new List<ResultDrillDown>();
				var yAxisDrillDownIndex = dataRequestConfiguration.DrillDownIds.IndexOf(yAxisDrillDown.Id);
				var xAxisDrillDownIndex = dataRequestConfiguration.DrillDownIds.IndexOf(xAxisDrillDown.Id);
				foreach (ResultRow row in readerResult.Rows)
				{
					// Contains uses Equals, so y values are collected once each, in first-seen
					// order.
					if (row.DrillDowns.Count > yAxisDrillDownIndex && drillDowns.Contains(row.DrillDowns[yAxisDrillDownIndex]) == false)
					{
						drillDowns.Add(row.DrillDowns[yAxisDrillDownIndex]);
					}
				}

				foreach (ResultDrillDown drillDown in drillDowns)
				{
					var xAxisRows = new List<ResultRow>();
					foreach (ResultRow row in readerResult.Rows)
					{
						if (row.DrillDowns.Count > yAxisDrillDownIndex && row.DrillDowns.Count > xAxisDrillDownIndex &&
							drillDown.Equals(row.DrillDowns[yAxisDrillDownIndex]))
						{
							xAxisRows.Add(row);
						}
					}

					ProcessTrendline(xAxisRows, seriesIndex, maxTrendlineProject, trendlineProject);
				}
			}
		}

		/// <summary>
		/// Fits over the first rows.Count - maxTrendlineProject rows, which excludes the appended
		/// projection rows; null results stay null. The fitted value at 1-based position i+1 then
		/// overwrites the cells. Example: 10 rows with 3 appended, series projection 2 gives a fit
		/// over 7 values written to rows 0–8, and row 9 stays null.
		/// </summary>
		private static void ProcessTrendline(IList<ResultRow> rows, int seriesIndex, int maxTrendlineProject, int trendlineProject)
		{
			var valueList = new List<double?>(rows.Count - maxTrendlineProject);
			for (int i = 0; i < rows.Count - maxTrendlineProject; i++)
			{
				ResultCell cell = rows[i].Values[seriesIndex];
				double? value = cell.Result() == null ? null : (double?)Convert.ToDouble(cell.Result());
				valueList.Add(value);
			}

			var trendline = new Trendline(valueList);
			for (int i = 0; i < rows.Count - maxTrendlineProject + trendlineProject; i++)
			{
				double calculatedValue = trendline.Intercept + trendline.Slope * (i + 1);
				rows[i].Values[seriesIndex] = new ResultCell(calculatedValue, null);
			}
		}

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataProvider));

		/// <summary>
		/// Does nothing when no parent metric series is found. Otherwise it merges, in this order:
		/// that series' dimension filter, the parent's selected filter, and one filter for each
		/// parent dimension drilldown that has chosen values.
		/// </summary>
		private static void ApplyDrillDownToRecordsFilters(DataRequestConfiguration request)
		{
			var recordSeries = request.FindParentMetricSeries();
			if (recordSeries == null)
			{
				return;
			}

			request.CommonFilters = DimensionFilter.Merge(request.CommonFilters, recordSeries.DimensionFilter);

			// Add to the filter the filter of the parent component
			if (request.ParentMetricComponentDefinition.SelectedFilter != null)
			{
				request.CommonFilters = DimensionFilter.Merge(request.CommonFilters,
					request.ParentMetricComponentDefinition.SelectedFilter);
			}

			// Add to the filter the filter drilldowns of the parent component
			foreach (DimensionDrillDown drillDown in request.ParentMetricComponentDefinition.DrillDowns.OfType<DimensionDrillDown>())
			{
				if (drillDown.DimensionFilterValues.Count > 0)
				{
					var valuesEntry = new DimensionFilter();
					valuesEntry.DimensionValues.Add(new DimensionFilterValues(drillDown.Id, drillDown.DimensionFilterValues));
					request.CommonFilters = DimensionFilter.Merge(request.CommonFilters, valuesEntry);
				}
			}
		}

		private void FormatData(InsightService.SessionDocuments sessionDocuments, Project project,
			ComponentData componentData, DataRequestConfiguration requestConfiguration,
			DateTimeInterval duration)
		{
			DataRowFormatter.FormatData(componentData, requestConfiguration,
				project, sessionDocuments, duration, TimeDataProvider);
		}

		/// <summary>
		/// Builds one DimensionFilterValues entry, keyed by drilldown ID, for each dimension
		/// drilldown with selected values; with none selected, the list is empty.
		/// </summary>
		private static DimensionFilter GetDrillDownFilter(BaseDataDefinition dataDefinition)
		{
			if (dataDefinition == null)
			{
				throw new ArgumentNullException("dataDefinition");
			}

			var drilldownsValues = Enumerable
				.Select(dataDefinition.DrillDowns.OfType<DimensionDrillDown>().Where(
					item => item.DimensionFilterValues.Any()),
					item => new DimensionFilterValues(item.Id, item.DimensionFilterValues));

			return new DimensionFilter { DimensionValues = drilldownsValues.ToList() };
		}

		private static ComponentData GetComponentData(ResultTable readerResult, DataRequestConfiguration request, Project project, ReaderParameters parameters)
		{
			if (readerResult == null) throw new ArgumentNullException("readerResult");
			if (request == null) throw new ArgumentNullException("request");
			if (project == null) throw new ArgumentNullException("project");
			if (parameters == null) throw new ArgumentNullException("parameters");

			// Any record series switches to the record row builder; otherwise the plain builder is
			// used.
			var rowsBuilder =
				request.ComponentDefinition.Series.OfType<RecordSeries>().Any()
					? new RecordDataRowBuilder(parameters) as IDataRowBuilder
					: new DataRowsBuilder(parameters);

			var componentData = new ComponentData
			{
				TimeInterval = parameters.TimeInterval,
				DataRows = rowsBuilder.GetRows(readerResult),
				TotalRow =
					rowsBuilder.GetRow(new ResultRow(null, readerResult.TotalCells, false), readerResult)
			};

			var ids = request.SeriesFilters.Select(item => item.SeriesId).ToList();

			componentData.PaintCells(request, project);

			return componentData;
		}

		/// <summary>
		/// The checks run in order: metric-group series give Num. A translation-table series gives
		/// its attribute's type, or String if the table or attribute is not found. A metric series
		/// gives Num, and a record series without a field path gives Bool. A record field or
		/// process attribute gives String when it has a translation table and its own type
		/// otherwise. Anything else, including any exception during lookup, yields null.
		/// </summary>
		public static ETypeKind? GetSeriesType(BaseSeries series,
			DocumentReference<IxbeDor.Insight.DataDefs.Process.Process> processRef, Project project)
		{
			if (series == null) throw new ArgumentNullException("series");
			if (project == null) throw new ArgumentNullException("project");

			try
			{
				if (series.IsMetricGroupSeries())
				{
					return ETypeKind.Num;
				}
				if (series is TTSeries)
				{
					var ttSerios = (TTSeries)series;

					TranslationTable tTable;
					if (ttSerios.TranslationTable != null &&
						project.TranslationTables.TryGet(ttSerios.TranslationTable.Id,
						ttSerios.TranslationTable.Name, out tTable))
					{
						DimensionItem tTAttr;
						if (tTable.Items.TryGetItem(ttSerios.TTAttributeName, out tTAttr))
						{
							return tTAttr.Type;
						}
					}
					return ETypeKind.String;
				}
				if (series is MetricSeries)
				{
					return ETypeKind.Num;
				}
				DimensionItem item = null;
				if (series is RecordSeries)
				{
					if (String.IsNullOrEmpty(((RecordSeries)series).FieldPath))
					{
						return ETypeKind.Bool;
					}

					var recordRef = ((RecordSeries)series).Record;
					if (recordRef != null)
					{
						var record = project.Records[recordRef.Id, recordRef.Name];
						var fieldId = ((RecordSeries)series).FieldPath;
						item = record.Items.FirstOrDefault(el => el.Id == fieldId);
					}
				}
				if (series is ProcessAttributeSeries && processRef != null)
				{
					var proc = project.Processes[processRef];
					var fieldId = ((ProcessAttributeSeries)series).AttributePath;
					item = proc.Items.FirstOrDefault(el => el.Id == fieldId);
				}

				if(item != null)
				{
					return item.TranslationTable != null ? ETypeKind.String : item.Type;
				}
				
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Series filter IDs keep their order, and cluster dimension series not already present are
		/// appended. Example: filters [A, B] with cluster dimensions [B, C] give [A, B, C].
		/// </summary>
		public static List<Guid> GetSeriesIds(DataRequestConfiguration request)
		{
			if (request == null) throw new ArgumentNullException("request");

			var result =
				request.SeriesFilters.Select(filter => filter.SeriesId).ToList();
			if (request.ClusterConfiguration != null)
			{
				foreach (var dimension in request.ClusterConfiguration.Dimensions)
				{
					if (result.Contains(dimension.SeriesId) == false)
					{
						result.Add(dimension.SeriesId);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Writes the total count, at most 100 data rows (noting for example "logged first 100 rows
		/// from 250"), the time interval, and then the total row, one row per line.
		/// </summary>
		public static void LogComponentData(StringBuilder builder, ComponentData data)
		{
			if (builder == null) throw new ArgumentNullException("builder");
			if (data == null) throw new ArgumentNullException("data");

			IEnumerable<RowData> rows = data.DataRows;
			builder.Append(@"Total rows count: ").Append(data.TotalAmount);
			if (data.DataRows.Count > 100)
			{
				builder.AppendFormat(@" (logged first {0} rows from {1})",
					100, data.DataRows.Count);

				rows = rows.Take(100);
			}
			builder.AppendLine();
			builder.AppendFormat("TimeInterval: {0}", data.TimeInterval).AppendLine();

			if (data.TotalRow != null)
			{
				rows = rows.Append(data.TotalRow);
			}

			rows.Aggregate(builder, (b, r) => b.Append(r).AppendLine());
		}

		/// <summary>
		/// Builds and prints the text only when the writer reports that it is enabled.
		/// </summary>
		public static void LogComponentData(LogWriter parameter, ComponentData data)
		{
			if (parameter.IsEnabled())
			{
				var builder = new StringBuilder();
				LogComponentData(builder, data);
				parameter.Print(builder.ToString());
			}
		}
	}
}
