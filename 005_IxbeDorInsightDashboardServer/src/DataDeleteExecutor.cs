/*
 * Deletes stored data for the documents named by a data-delete job step's tasks. Execute loads
 * each task's document, skips on-demand ones, and sets a date range from the step's delete mode.
 * It then records start metadata, optionally disables the target table's indexes, calls
 * DeleteOldItems, re-enables the indexes and records success or error. DeleteOldItems either
 * clears a whole table or deletes by date filter, and for a metric pool it repeats this on each
 * Mpat table. The remaining overrides return fixed settings (no overwrite columns, end date
 * excluded) that DeleteOldItems and the base class read.
 */
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common;
using TypeUtils = IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DashboardServer.WinApp;
using IxbeDor.Insight.Storage;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DashboardServer
{
	public class DataDeleteExecutor : ExecutorWithRewrite
	{
		#region Static Fields

		private static readonly ILog Logger = LogManager.GetLogger(typeof(MetricExecutor));
		/// <summary>
		/// Holds the step settings Execute reads: DeleteMode, and DeleteAfter for the relative
		/// mode.
		/// </summary>
		private readonly DataDeleteStep _step;

		#endregion Static Fields

		#region Constructors

		public DataDeleteExecutor(DataDeleteStep step, JobSettings job, SQLConfig config, NewSQLAdapter adapter) : base(job, config, adapter, step)
		{
			_step = step;
		}

		#endregion Constructors

		#region Public Methods

		public override void Execute(ExecutionContainer executionContainer)
		{
			// Stored so that DeleteOldItems can pass this container's BatchId to the delete
			// service.
			_container = executionContainer;
			var start = DateTime.Now;
			FilterTasks(Tasks);

			foreach (var item in Tasks)
			{

				var doc = Config.Repository.LoadDocument(item.Event, item.EventName);
				// Documents of any other kind are passed over without a log entry.
				if (doc is Metric || doc is MetricPool || doc is IDBName)
				{
					if (IsOnDemandDocument(doc))
					{
						ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Skip data delete for OnDemand document: " + doc.Name));
						continue;
					}

					// Set before any delete work because DeleteOldItems and GetDateFieldNames read
					// the document from the task.
					item.Document = doc;
					var dataTimer = DateTime.Now;
					var subContainer = executionContainer.GetRecordContainer(Guid.NewGuid(), EExecuteObject.DataDelete, true);
					subContainer.Name = doc.Name;

					// When a document matches more than one of these types, the last matching
					// check decides the flag.
					var rebuildIndexes = false;
					if (doc is RecordDocument recordDoc)
					{
						rebuildIndexes = recordDoc.RebuildIndexes;
					}
					if (doc is StandardMetric stMetric)
					{
						rebuildIndexes = stMetric.RebuildIndexes;
					}
					if (doc is MetricPool metricPool)
					{
						rebuildIndexes = metricPool.Template.RebuildIndexes;
					}

					IDataLoad service = null;
					string dbTableName = null;
					if (rebuildIndexes)
					{
						var rebuildIndexesTableName = (doc as IDBName).DBName;
						service = GlobalServiceProvider.GetService<IDataLoad>();
						var conInfo = service.DataConnectionInformation;
						// The service and physical table name are only resolved when indexes are
						// rebuilt; otherwise both stay null and are never used.
						dbTableName = new TableDescription(rebuildIndexesTableName).GetDBTableName(conInfo);
					}

					// Stays empty if an exception occurs before AddMetaDataInfo, and the error
					// update then receives the empty id.
					Guid id = Guid.Empty;
					var indexesDisabled = false;
					var sw = Stopwatch.StartNew();
					try
					{
						var deleteMode = _step.DeleteMode;
						switch (deleteMode)
						{
							case DataDeleteMode.DeleteAll:
								// Infinite bounds on both ends make DeleteOldItems take its
								// clear-all path instead of a date-filtered delete.
								subContainer.StartOverwriteDate = subContainer.From = TypeUtils.DateTimeInterval.InfinityFrom;
								subContainer.EndOverwriteDate = subContainer.To = TypeUtils.DateTimeInterval.InfinityTo;
								break;
							case DataDeleteMode.DeleteAfter:
								subContainer.StartOverwriteDate = subContainer.From = TypeUtils.DateTimeInterval.InfinityFrom;
								var deleteAfter = _step.DeleteAfter;
								// The range starts at the infinite minimum and ends at the current
								// time moved by IntervalCount units of IntervalType. Its finite
								// end keeps DeleteOldItems on the filtered path.
								subContainer.EndOverwriteDate = subContainer.To = TypeUtils.TimeIntervalUtils.MoveTimeInterval(deleteAfter.IntervalType, deleteAfter.IntervalCount, DateTime.Now, false);
								break;
							// Falls through to default, so DeleteForPeriod and any unknown mode both use
							// the job's own start and end dates.
							case DataDeleteMode.DeleteForPeriod:

							default:
								subContainer.StartOverwriteDate = subContainer.From = executionContainer.Settings.StartDate;
								subContainer.EndOverwriteDate = subContainer.To = executionContainer.Settings.EndDate;
								break;
						}


						ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message, "Begin data delete for document : " + doc.Name));
						var taskDocument = item.Document;
						id = NewSQLAdapter.AddMetaDataInfo(_container, subContainer, Step);
						// Indexes are switched off before the delete and back on after it. If the
						// delete throws, the catch switches them back on.
						if (rebuildIndexes)
						{
							service.SwitchExistIndexesByTableNames(new string[] { dbTableName }, false);
							indexesDisabled = true;
						}

						subContainer.TimeFieldName = taskDocument.Name;

						var logQuery = SqlQueryExecutor.LogQuery;
						// Query logging is forced on for the delete, and the previous setting is
						// written back once the delete returns.
						SqlQueryExecutor.LogQuery = true;

						subContainer.OverwriteCount = DeleteOldItems(item, subContainer);
						SqlQueryExecutor.LogQuery = logQuery;

						if (rebuildIndexes)
						{
							service.SwitchExistIndexesByTableNames(new[] { dbTableName }, true, true);
							indexesDisabled = false;
						}

						ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message,
							$"End data delete for document: \"{taskDocument.Name}\" time: {DateTime.Now - dataTimer} results: {subContainer.OverwriteCount}"));

						NewSQLAdapter.UpdateMetadataInfSuccess(subContainer, sw.Elapsed, id);
					}
					catch (Exception e)
					{
						subContainer.Error = e;

						NewSQLAdapter.UpdateMetadataInfError(e, id, sw.Elapsed, _container, subContainer, Step);
						ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, e.Message, e));

						Logger.Error("Can`t delete data for " + doc, e);
						// The flag is true only between the disable call and the re-enable call,
						// so indexes are re-enabled here only when that span threw. A failure here
						// is logged and not rethrown, so the original error handling continues.
						if (indexesDisabled)
						{
							try
							{
								service.SwitchExistIndexesByTableNames(new[] { dbTableName }, true, true);
							}
							catch (Exception indexException)
							{
								Logger.Error("Can`t enable indexes for " + doc, indexException);
							}
						}
						// Without this setting, the loop moves on to the next task after a
						// failure.
						if (executionContainer.CancelExecutionIfAnyStepFails)
						{
							throw new ServerException("Cancel execution.", e);
						}
					}
				}
			}

			// Logged once after every task is handled, with the elapsed time of the whole step.
			ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Message,
				string.Format(Resource.TaskFinish, string.Empty, Step?.Name, _job.GetTaskInfo(), Environment.MachineName, DateTime.Now - start)));
		}

		#endregion

		#region ExecutorWithRewrite

		protected override int DeleteOldItems(Task item, InfoContainer container)
		{
			// Documents without a table name delete nothing and report zero rows.
			var repositoryObject = item.Document as IDBName;
			if (repositoryObject == null)
			{
				return 0;
			}

			var schema = EColumnsScheme.Record;
			if (item.Document is TranslationTable)
			{
				schema = EColumnsScheme.Record;
			}

			// Metrics and metric pools use the metric column scheme; every other document keeps
			// the record scheme.
			if (item.Document is MetricPool || item.Document is Metric)
			{
				schema = EColumnsScheme.Metric;
			}

			var service = GlobalServiceProvider.GetService<IDataLoad>();
			var overwriteColumns = GetOverWriteColumn(item);
			var byOverwriteDimension = GetSeparateDateRangeByOverwriteDimension(item);
			var fieldName = GetDateFieldNames(item);
			var dateFilter = new DateFilter(container.StartOverwriteDate, container.EndOverwriteDate);

			// True only when both ends are infinite, which happens only in DeleteAll mode as set
			// by Execute.
			var clearAll = dateFilter.FromDate == TypeUtils.DateTimeInterval.InfinityFrom && dateFilter.ToDate == TypeUtils.DateTimeInterval.InfinityTo;
			// Only the main table's count is returned; counts from the Mpat tables are not added
			// to it.
			var rezult = DeleteItems(repositoryObject.DBName);
			if (item.Document is MetricPool pool)
			{
				foreach (var mpat in pool.Template.Mpats)
				{
					DeleteItems(mpat.DBName);
				}
			}
			return rezult;

			// Captures the service, filter and settings computed above, so each table is handled
			// with the same range and scheme.
			int DeleteItems(string tableName)
			{
				if (!clearAll)
				{
					return service.DeleteOldItems(tableName, overwriteColumns, schema, dateFilter, IsIncludeEndDate(container),
						fieldName, _container.BatchId, byOverwriteDimension, null);
				}
				return service.ClearAllItems(tableName);
			}
		}

		protected override EColumnsScheme GetColumnsScheme()
		{
			return EColumnsScheme.Record;
		}


		protected override string GetTableName(Task item, out bool isTempTable)
		{
			isTempTable = false;
			return ((IDBName)item.Document).DBName;
		}

		protected override List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item)
		{
			// An empty list means the delete is not split by any overwrite column.
			return new List<Pair<string, ETypeKind>>();
		}

		protected override bool GetSeparateDateRangeByOverwriteDimension(Task item)
		{
			return false;
		}

		protected override bool IsIncludeEndDate(InfoContainer container)
		{
			// Passed to the service as the include-end-date flag, so the range's end date is
			// excluded.
			return false;
		}

		protected override string GetDateFieldNames(Task item)
		{
			// Translation tables get a null date field name.
			if (item.Document is TranslationTable) return null;
			DimensionItem time = null;

			// A metric pool takes its time dimension from the task's KPI setting; other documents
			// take it from the task's record.
			if (item.Document is MetricPool) time = ((ITimedDimensionHolder)item.KpiSetting).Time();
			else time = ((IDimensionItemsHolder)item.Record).Time();

			return time?.DBName;
		}

		protected override DateTime GetDeleteRange(InfoContainer container, out DateTime to, Task task)
		{
			// Returns the From and To values that Execute wrote into the container for the chosen
			// delete mode.
			to = container.To;
			return container.From;
		}

		/// <summary>
		/// The base-class hooks around execution do nothing for a data delete.
		/// </summary>
		protected override void BeforeExecute(Task task, InfoContainer container)
		{
		}

		protected override void AfterExecute(Task task, InfoContainer container)
		{
		}

		#endregion
	}
}
