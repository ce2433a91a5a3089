/*
 * Rolls stored metric results up into coarser time buckets and trims rows past a retention window,
 * one metric pool per task. The outer Execute loads each task's MetricPool, clamps the recorded
 * end date to now and opens a metadata row. It may switch off the table's indexes, then runs the
 * per-task Execute. That run derives period boundaries from the template granulation. With
 * sampling switches it granulates older bands into a temp table, copies recent raw rows across,
 * and moves the temp table over the metric table. With only a retention limit it deletes old rows
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;

using log4net;

namespace IxbeDor.Insight.DashboardServer
{
	public class PostAggregateExecutor : ExecutorWithRewrite
	{
		/// <summary>
		/// Read once from the current culture when the type loads; every period-start alignment
		/// here uses it, so week buckets follow the server's culture.
		/// </summary>
		public static readonly DayOfWeek FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

		private static readonly ILog _logger = LogManager.GetLogger(typeof(MetricExecutor));

		public PostAggregateExecutor(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step)
			: base(job, config, adapter, step)
		{ }


			/// <summary>
			/// A failing metric is recorded in its metadata row and logged, and the loop goes on to
			/// the next task. The exception is rethrown as ServerException only when
			/// CancelExecutionIfAnyStepFails is set. Indexes are switched back on in finally either
			/// way.
			/// </summary>
			public override void Execute(ExecutionContainer executionContainer)
		{
			_container = executionContainer;
			var start = DateTime.Now;
			IDataLoad loader = GlobalServiceProvider.GetService<IDataLoad>();
			FilterTasks(Tasks);
			var metricExecutionStep = Step as PostAggregateStep;

			foreach (var task in Tasks)
			{
					var watch = Stopwatch.StartNew();

					var metricPool = Config.Repository.LoadDocument<MetricPool>(task.Event);
				   
				   task.Document = metricPool;

				ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Information, $@"Begin post aggregate process for Metric: {metricPool.Name}"));
				var begin = DateTime.Now;
				var infoContainer = executionContainer.GetRecordContainer(metricPool.Id, EExecuteObject.Metric);
				// MinValue, the SQL minimum and InfinityFrom all mean no end was recorded, so the
				// run's EndDate is used instead.
				if (infoContainer.To == DateTime.MinValue || infoContainer.To == SqlDateTime.MinValue.Value || infoContainer.To == DateTimeInterval.InfinityFrom)
					infoContainer.To = executionContainer.Settings.EndDate;
				// Keeps the bound from passing the current moment; an EndDate next month becomes
				// now.
				infoContainer.To = new DateTime(Math.Min(infoContainer.To.Ticks, DateTime.Now.Ticks));
				infoContainer.Name = metricPool.Name;

				// rowId keys the metadata row that the later success, error and result updates
				// write to.
				var rowId = NewSQLAdapter.AddMetaDataInfo(executionContainer, infoContainer, Step);

				var overrideMode = metricPool.Template.RebuildIndexes;
				// The step setting wins: RebuildAll forces index switching, UseRecordSettings defers to
				// the template flag, and any other mode disables it.
				if (metricExecutionStep != null)
					overrideMode = metricExecutionStep.RebuildIndexesMode == ERebuildIndexesMode.RebuildAll || metricExecutionStep.RebuildIndexesMode == ERebuildIndexesMode.UseRecordSettings && overrideMode;
				// Indexes are disabled without rebuild before the heavy writes and re-enabled with
				// rebuild in the finally block.
				if (overrideMode)
					loader.SwitchExistIndexesByTableNames(new[] {metricPool.Template.DBName}, isActiveState: false, rebuild: false);

				try
				{
					Execute(task, infoContainer, begin, rowId);
					NewSQLAdapter.UpdateMetadataInfSuccess(infoContainer, watch.Elapsed, rowId);
					
				}
				catch (Exception ex)
				{
					// On failure the metric's statistics show zero results with the elapsed time
					// up to the failure.
					var metricKpi = Adapter.Statistics.GetMetricInfo(metricPool.Id);
					metricKpi.TotalExecutionTime = DateTime.Now - begin;
					metricKpi.TotalCount = 0;
					infoContainer.Error = ex;
					NewSQLAdapter.UpdateMetadataInfError(ex, rowId, watch.Elapsed, _container, infoContainer, Step);

					ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, ex.Message, ex));
					_logger.Error("Can`t calculate post aggregate for metric " + metricPool, exception: ex);
					if (executionContainer.CancelExecutionIfAnyStepFails)
						throw new ServerException("Cancel execution.", ex);
				}
				finally
				{
					if (overrideMode)
						loader.SwitchExistIndexesByTableNames(new[] { metricPool.Template.DBName }, isActiveState: true, rebuild: true);
				}
			}

			ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Information, string.Format(Resource.TaskFinish, string.Empty, Step?.Name, _job.GetTaskInfo(), Environment.MachineName, DateTime.Now - start)));
		}

		/// <summary>
		/// infoContainer.To is read as the upper bound and overwritten with the boundary actually
		/// processed; dateTime only feeds the elapsed time in the closing log line.
		/// </summary>
		protected void Execute(Task task, InfoContainer infoContainer, DateTime dateTime, Guid rowId)
		{
			if (task == null)
				throw new ArgumentNullException(nameof(task));
			if (infoContainer == null)
				throw new ArgumentNullException(nameof(infoContainer));

			MetricPool metricPool = task.KpiSetting;
			DocumentInStorageGranulation granulation = metricPool.Template.StorageSettings.Granulation;

			// periodStart below is the start of the InitialInterval period containing end; every
			// band and retention boundary is counted from it.
			DateTime end = infoContainer.To;

			//Настройка грануляции
			DateTime periodStart = end.GetPeriodStart(granulation.InitialInterval, 1, FirstDayOfWeek);

			// Offsets periodStart by minus After.IntervalCount units of After.IntervalType, then
			// aligns the result to the start of its SwitchTo period, so a band always ends on a
			// whole coarse bucket.
			DateTime GetGranulationPeriodEnd(GranulationSwitch sampling)
			{
				return periodStart
					.GetPeriodEndByPeriodStart(sampling.After.IntervalType, -1 * sampling.After.IntervalCount)
					.GetPeriodStart(sampling.SwitchTo, 1, FirstDayOfWeek);
			}
			
			//Настройка времени хранения данных в базе 
			IDataLoad loader = GlobalServiceProvider.GetService<IDataLoad>();
			ConnectionInformation ci = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
			// The previous value is kept so the final line can set it back after forcing query
			// logging on for this run.
			var old = SqlQueryExecutor.LogQuery;
			SqlQueryExecutor.LogQuery = true;

			// Null when no DeleteAfter is configured; otherwise it is derived from periodStart the
			// same way as the band ends.
			DateTime? deleteBefore = granulation.DeleteAfter != null ? periodStart.GetPeriodEndByPeriodStart(granulation.DeleteAfter.IntervalType, -1 * granulation.DeleteAfter.IntervalCount) : (DateTime?)null;

			// Sampling2 is used when present, else Sampling1; its SwitchTo aligns the retention
			// cutoff so the cutoff falls on a bucket edge of the oldest band.
			var lastSampling = granulation.Sampling2 ?? granulation.Sampling1;
			if (lastSampling != null)
			{
				var count = 0;
				if (deleteBefore != null)
					deleteBefore = deleteBefore.Value.GetPeriodStart(lastSampling.SwitchTo, 1, FirstDayOfWeek);
				// Index recreation around the load is skipped on ClickHouse and for metrics with
				// custom indexes.
				bool overrideMode = loader.DataConnectionInformation.DatabaseType != EDatabaseType.ClickHouse && !loader.HasCustomIndexes(metricPool);

				// Collects granulated rows plus untouched recent rows, then replaces the metric
				// table's data.
				TableDescription tempTable = CreateTempTable(metricPool, loader);
				if (overrideMode)
					loader.CreateTableIndexes(metricPool, tempTable, true);
				infoContainer.TempTableName = tempTable.GetDBTableName(loader.DataConnectionInformation);

				//Применяем грануляцию
				DateTime? baseSamplingEnd = null, additionalSamplingEnd = null;

				if (granulation.Sampling2 != null)
				{
					baseSamplingEnd = GetGranulationPeriodEnd(granulation.Sampling2);
					// A null cutoff is treated as InfinityFrom, so without retention the coarse
					// band reaches back to the earliest data; it is skipped if the cutoff is not
					// before its end.
					if ((deleteBefore ?? DateTimeInterval.InfinityFrom) < (baseSamplingEnd ?? DateTimeInterval.InfinityFrom))
					{
						count += Granulate(metricPool, baseSamplingEnd.Value, ci, granulation.Sampling2.SwitchTo, deleteBefore ?? DateTimeInterval.InfinityFrom, loader, tempTable);
					}
				}
				if (granulation.Sampling1 != null)
				{
					additionalSamplingEnd = GetGranulationPeriodEnd(granulation.Sampling1);
					// The finer band starts where the coarser one ended, or at the retention
					// cutoff if there is no coarser band or the cutoff is later, so the bands do not overlap.
					DateTime finerStart = baseSamplingEnd ?? deleteBefore ?? DateTimeInterval.InfinityFrom;
					if (deleteBefore != null && deleteBefore.Value > finerStart)
						finerStart = deleteBefore.Value;
					if (finerStart < (additionalSamplingEnd ?? DateTimeInterval.InfinityFrom))
					{
						count += Granulate(metricPool, additionalSamplingEnd.Value, ci, granulation.Sampling1.SwitchTo, finerStart, loader, tempTable);
					}
				}

				//Переносим данные из вспомогательной таблицы
				infoContainer.To = additionalSamplingEnd ?? baseSamplingEnd ?? DateTimeInterval.InfinityFrom;
				// Copied columns are the metric's item columns plus __BatchId, in the same order
				// for select and insert.
				var keys = Sequence.Concat(metricPool.Items.Select(item => item.DBName), "__BatchId").ToArray();
				var temp = new SqlSelect(metricPool.DBName, keys);
				// Rows on or after the last band end are copied raw; if the finer band ends on the
				// 1st, everything from the 1st onward keeps its original granularity.
				temp.Where.AndAdd(new SqlColumn(temp.From, GetDateFieldNames(task), System.Data.DbType.Object), SqlOperator.GreaterOrEqual, new SqlParam(System.Data.DbType.DateTime, infoContainer.To));
				var insert = new SqlInsert(tempTable.TableName, temp, keys);
				var sql = insert.GetSql(ci);
				count += loader.DirectExecuteNonQuery(sql, insert.GetParameters().ToColumnValueList());
				if (overrideMode)
					loader.CreateTableIndexes(metricPool, tempTable, false);
				// overrideMode is passed through so MoveData treats indexes the same way as the
				// temp-table creation above.
				loader.MoveData(tempTable, metricPool, overrideMode);

				// Nothing counts as overwritten here; ResultCount is the sum of granulated and
				// copied rows.
				infoContainer.OverwriteCount = 0;

				infoContainer.ResultCount = count;
			}
			else if (deleteBefore != null)
			{
				// Retention without sampling: rows strictly older than deleteBefore are deleted
				// from the metric table in place.
				var delete = new SqlDelete(metricPool.DBName);
				delete.Where.AndAdd(new SqlColumn(delete.From, GetDateFieldNames(task), System.Data.DbType.Object), SqlOperator.Less, new SqlParam(System.Data.DbType.DateTime, deleteBefore));

				var sql = delete.GetSql(ci);
				var count = loader.DirectExecuteNonQuery(sql, delete.GetParameters().ToColumnValueList());
				infoContainer.OverwriteCount = count;

				infoContainer.To = deleteBefore.Value;
				ServerLoggerWrap.AddToLog(EMessageLevel.Information, $"Delete results from {DateTimeInterval.InfinityFrom} to {deleteBefore} count {count}");
			}

			// The processed range is recorded as starting at InfinityFrom, since the pass covers
			// all older data.
			infoContainer.From = DateTimeInterval.InfinityFrom;

			Adapter.UpdateMetadataInfResult(infoContainer.ResultCount, rowId);

			ServerLoggerWrap.AddToLog(EMessageLevel.Information, $"End post aggregate for metric: \"{metricPool.Name}\" time: {DateTime.Now - dateTime} results: {infoContainer.ResultCount}");
			SqlQueryExecutor.LogQuery = old;
		}

		/// <summary>
		/// Builds the aggregating insert for the start–end range at the given interval and points
		/// it at the temp table. It executes the insert and returns the inserted row count.
		/// </summary>
		private int Granulate(MetricPool kpiSettings, DateTime end, ConnectionInformation information, ETimeInterval interval, DateTime start, IDataLoad dls, TableDescription tempTable)
		{
			var insert = DataProcessingQueryBuilder.BuildGranulationInsert(kpiSettings, interval, new DateTimeInterval(start, end));

			insert.Table.Name = tempTable.GetDBTableName(information);


			var sql = insert.GetSql(information);

			var parameters = insert.GetParameters();
			// Relies on the first parameter of the built insert being the session slot; it is
			// overwritten with Config.SessionId.
			parameters[0].Value = Config.SessionId;

			var result = dls.DirectExecuteNonQuery(sql, parameters.ToColumnValueList());
			ServerLoggerWrap.AddToLog(EMessageLevel.Information, $"Granulate from {start} to {end} count {result}");
			return result;
		}

		/// <summary>
		/// The overwrite range is the container's From–To. Old rows are deleted only when
		/// SaveToMetricsMart is Save or Overwrite, and the count adds to OverwriteCount.
		/// </summary>
		protected override void BeforeExecute(Task task, InfoContainer container)
		{
			container.StartOverwriteDate = GetDeleteRange(container, out var overwriteEndDate, task);
			container.EndOverwriteDate = overwriteEndDate;

			var mode = task.KpiSetting.Template.StorageSettings.SaveToMetricsMart;
			if (mode == EEventSavingMode.Save || mode == EEventSavingMode.Overwrite)
			{
				container.OverwriteCount += DeleteOldItems(task, container);
				ServerLoggerWrap.AddToLog(EMessageLevel.Information, $"Delete old results from {container.StartOverwriteDate} to {container.EndOverwriteDate} count {container.OverwriteCount}");
			}
		}

		protected override void AfterExecute(Task task, InfoContainer container)
		{ }

		protected override EColumnsScheme GetColumnsScheme()
		{
			return EColumnsScheme.Metric;
		}

		/// <summary>
		/// Always the template's own table, never a temp table.
		/// </summary>
		protected override string GetTableName(Task item, out bool isTempTable)
		{
			isTempTable = false;
			return item.KpiSetting.Template.DBName;
		}

		/// <summary>
		/// No overwrite dimension columns, so old results are matched by date only.
		/// </summary>
		protected override List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item)
		{
			return new List<Pair<string, ETypeKind>>();
		}

		protected override bool GetSeparateDateRangeByOverwriteDimension(Task item)
		{
			return false;
		}

		/// <summary>
		/// The end date is treated as part of the range.
		/// </summary>
		protected override bool IsIncludeEndDate(InfoContainer container)
		{
			return true;
		}

		/// <summary>
		/// Time column of the metric; null when the metric has no time item.
		/// </summary>
		protected override string GetDateFieldNames(Task item)
		{
			return item.KpiSetting.Time()?.DBName;
		}

		/// <summary>
		/// The delete range is the container's From and To, unchanged.
		/// </summary>
		protected override DateTime GetDeleteRange(InfoContainer container, out DateTime to, Task task)
		{
			to = container.To;
			return container.From;
		}
	}
}
