/*
 * Loads the data of record documents for one job step and writes it into database tables. Execute
 * loads the job's record documents to collect their ids. It warms the batch caches, filters and
 * sorts the tasks, runs the extractors, then clears the caches. ExecuteInner handles one task. It
 * loads each connection of the record's data source into a temporary or on-demand table. It then
 * copies the rows into the record table. The BeforeExecute/AfterExecute pair wraps that copy with
 * overwrite deletes and retention cleanup, and writes run metadata and history dates through the
 * shared execution container.
 */
namespace IxbeDor.Insight.DashboardServer
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlTypes;
	using System.Diagnostics;
	using System.Linq;
    using System.Threading;
    using log4net;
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
	using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
	using IxbeDor.Insight.DataDefs.EngineStorageSchema;
	using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
	using IxbeDor.Insight.DataDefs.Project;
	using IxbeDor.Insight.DataDefs.Query2;
	using IxbeDor.Insight.DataDefs.QueryOptimizers;
	using IxbeDor.Insight.DataProcessing;
	using IxbeDor.Insight.DataProcessing.R;
	using IxbeDor.Insight.DBCore;
	using IxbeDor.Insight.DBCore.SqlLayer;
	using IxbeDor.Insight.StateEngine;
	using IxbeDor.Insight.Storage;
	using IxbeDor.Insight.Storage.ExternalData;
	using ConnectionContainer = IxbeDor.Insight.DataDefs.ConnectionContainer;

    /// <summary>
    /// Executor for record documents. It fills the ExecutorWithRewrite hooks (table name, column
    /// scheme, overwrite columns, delete range) that decide which old rows a new load replaces.
    /// </summary>
    public class RecordExecutorWrap : ExecutorWithRewrite
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(RecordExecutorWrap));

		public RecordExecutorWrap(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step) : base(job, config, adapter, step)
		{
		}

		/// <summary>
		/// Only its Scheduling is read, when ExecuteInner picks a history start date. A null plan
		/// is treated the same as having no scheduling.
		/// </summary>
		public ExecutionPlan ExecutionPlan { get; set; }

		/// <summary>
		/// Stores the container in _container, which every other method reads, so it must run
		/// before them. Failures are logged with elapsed time and rethrown. On failure the
		/// batch-end cache clear is skipped.
		/// </summary>
		public override void Execute(ExecutionContainer executionContainer)
		{
			_container = executionContainer;
			DateTime startTime = DateTime.Now;
			try
			{
				ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Debug, string.Format(_job.Automatic ? Resource.AutomaticTaskStart : Resource.ManualTaskStart, _job)));

				// Each task's event is loaded as a RecordDocument only to get its Id. These ids
				// scope the batch cache create and clear calls.
				var eventsToProcess = Tasks.Select(task => Config.Repository.LoadDocument<RecordDocument>(task.Event, task.EventName)).Select(realEvent => realEvent.Id).ToList();

				var baseQueryParams = new List<SqlParam>
				                  {
					                  new SqlParam("<FromDate>", _job.StartDate, DbType.DateTime),
					                  new SqlParam("<ToDate>", _job.EndDate, DbType.DateTime)
				                  };

				// The <FromDate>/<ToDate> parameters here cover the whole job range. The per-task
				// range is passed later through GetParameters in ExecuteInner.
				Config.ReadersManager.ExecuteCaches(ECreateLifecycle.OnBatchStart, eventsToProcess, baseQueryParams); //optimization

				//it is better if ExecutorWithRewrite was not abstract class so it could be created separately and not through inheritance but now this solution is also possible, however ugly
				FilterTasks(Tasks);
				// Filtering runs first, so removed tasks are never sorted or extracted.
				var sortedEvents = SortRecords(Tasks);

                RunExtractors(sortedEvents);

				// Clears only the caches that expire at batch end for the same event ids that were
				// warmed above.
				Config.ReadersManager.ClearCache(EExpireLifecycle.OnBatchEnd, eventsToProcess);

				ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Debug, string.Format(Resource.TaskFinish, string.Empty, Step?.Name, _job.GetTaskInfo(), Environment.MachineName, DateTime.Now - startTime)));
			}
			catch (Exception e)
			{
				ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, string.Format(Resource.TaskFailed, string.Empty, Step?.Name, _job.GetTaskInfo(), Environment.MachineName, DateTime.Now - startTime), e));

				throw;
			}
		}

		#region PrivateMethods

		/// <summary>
		/// Acts only when this step is the job's own step. It then drops tasks whose event name is
		/// already in ExecutedDocuments and whose record stores data to the database. Other tasks,
		/// and every task of other steps, are kept.
		/// </summary>
		public override void FilterTasks(List<Task> tasks)
		{
			if (Step != null && Step.Name == Job.StepName)
            {
                tasks.RemoveAll(task => Job.ExecutedDocuments.Contains(task.EventName) 
                    && task.Record.StoreDataToDatabase);
            }
		}

		/// <summary>
		/// Loads one task's record across all of its connections into a staging table. It then
		/// moves the data to its final table and records success or error metadata per connection
		/// row. Index switching is undone in the finally block, whatever the outcome.
		/// </summary>
		public override void ExecuteInner(Task task)
		{
			// The local record may be replaced by the R-modified document below. task.Record stays
			// the original and is what the insert and the overwrite hooks use.
			IDBMappingDocument record = task.Record;
			var container = _container.GetRecordContainer(record.Id, EExecuteObject.Record, true);
			DateTime startTime = DateTime.Now;
			var sw = Stopwatch.StartNew();
			// This flag makes on-demand multi-connection loads use a single table, and it gates
			// the key-query connection id below.
			var generateTimeInterval = IsConnectionIdLinked(task.Document);
			var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();


			// The DontSave and OnDemand saving modes both count as on-demand; see IsOndemand.
			bool isOndemand = IsOndemand(record);
			bool isRebuildIndex;
			var eventExecutionStep = Step as EventExecutionStep;
			if (eventExecutionStep != null)
			{
				// On-demand records never rebuild indexes. UseRecordSettings defers to the record's own
				// setting.
				isRebuildIndex = !isOndemand && (eventExecutionStep.RebuildIndexesMode == ERebuildIndexesMode.RebuildAll ||
												 eventExecutionStep.RebuildIndexesMode == ERebuildIndexesMode.UseRecordSettings && record.RebuildIndexes);
			}
			else
				isRebuildIndex = !isOndemand && record.RebuildIndexes;
			
			// Starts as the record's own table. For on-demand records it is replaced by a new temp
			// table that becomes the final target.
			TableDescription tableDescription = new TableDescription(record.DBName);
			ConnectionInformation connectionInformation = null;
            try
			{
				ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Debug, "Begin process for Record type: " + record.Name));

				DataSource dataSource = record.DBMapping.GetBaseConnection();
				IDataLoad customData = GlobalServiceProvider.GetService<IDataLoad>();

				RProvider.RFunctionMappingsWithDocument<IDBMappingDocument> functionMappings = null;
				// With R functions the load uses the modified document and an extra __ID column,
				// and the functions are computed after each load.
				bool needToModifyRecord = record.HasRFunctions();
				connectionInformation = customData.DataConnectionInformation;
				if (needToModifyRecord)
				{
					functionMappings = RProvider.GetModifiedDocument(new Project(Config.GetCurrentProject, Config.Repository, null, null), record);
					record = functionMappings.Document as IDBMappingDocument;
				}
				if (isOndemand)
				{
					tableDescription = CreateTempTable(record, customData, needToModifyRecord);
				}
				else
					if (isRebuildIndex)
					{
						// Indexes on the record table are switched off before loading. The finally
						// block switches them back on even if the load fails.
						customData.SwitchExistIndexesByTableNames(new[] {tableDescription.GetDBTableName(connectionInformation)}, false, false);
					}
				//unnecessary operation (disable index building and create a temporary table without adding indexes) for the ondemand event if there is one connection 
				bool createOnlyOneTable = isOndemand && (!dataSource.IsMultipleConnection || generateTimeInterval);
				// On-demand with one connection, or with a linked connection id, loads straight
				// into the final table. For example, an on-demand record with three unlinked
				// connections gets a separate staging table that is copied later. Records that are
				// not on-demand always stage into a temp table.
				TableDescription tableDescriptionTemp = createOnlyOneTable ? tableDescription : CreateTempTable(record, customData, needToModifyRecord);
				container.TempTableName = tableDescriptionTemp.GetDBTableName(connectionInformation);
				
				// Per-task range used only to create the caches for this record on first use.
				var realParams = GetParameters(new DateTimeInterval(task.TimeInterval.First, task.TimeInterval.Second));
				Config.ReadersManager.ExecuteCaches(ECreateLifecycle.OnFirstUse,
													new List<Guid>
													{
														record.Id
													},
													QueryUtils.ConvertParamFromContainer(realParams));

				container.TimeFieldName = record.TimeDimensionId;
				// From and To start from the swapped infinity values. SetExecuteTimeRange sets
				// them again for each connection before loading.
				container.From = DateTimeInterval.InfinityTo;
				container.To = DateTimeInterval.InfinityFrom;
				if (task.ConnectionInfo != null)
				{
					container.ConnectionId = task.ConnectionInfo.Id;
				}
				container.Name = task.EventName;
				RecordInformation realEventInfo = Adapter.Statistics.GetRealEventInfo(record.Id);
				List<ConnectionContainer> connections = dataSource.Connections;
				// A single-connection source is reduced to one entry: the task's own connection if
				// it has one, else the source's default connection.
				if (!dataSource.IsMultipleConnection)
				{
					connections = new List<ConnectionContainer>();
					if (task.ConnectionInfo != null)
					{
						container.ConnectionId = task.ConnectionInfo.Id;
						connections.Add(new ConnectionContainer(task.ConnectionInfo.Connection));
					}
					else
						connections.Add(new ConnectionContainer(dataSource.Connection));
				}
                

				var multiConnectionContainers = new Dictionary<Guid, MultiConnectionContainer>();
				// Stays true only if every connection iteration fails. Any success clears it.
				bool flagAllConnectionsHasErrors = true;

                // The column order must match the staging table. It is the record items, then
                // __BatchId, with __ID put first when R functions are used.
                List<ColumnDescription> columns = record.Items.Select(item => new ColumnDescription(item.DBName, TypeConversion.ConvertToDbType(item.Type))).ToList();
				columns.Add(new ColumnDescription("__BatchId", DbType.Guid));
				if (needToModifyRecord)
				{
					columns.Insert(0, new ColumnDescription("__ID", DbType.Guid));
				}
				// One saver writes all connections into the same staging table. Its HasErrors flag
				// is checked after each connection's load.
				var saver = new RemoteRecordSaver(Adapter.State.Saver, tableDescriptionTemp.GetDBTableName(connectionInformation), customData, columns, needToModifyRecord);
				foreach (ConnectionContainer connection in connections)
                {
					// Remains Guid.Empty if the failure happens before metadata is added. The
					// error metadata call then receives the empty id.
					Guid rowId = Guid.Empty;
					try
					{
                        int totalRecordCount = 0;
						Pair<DateTime, DateTime> timeInterval = task.TimeInterval;
						// A history start date is picked only when the start date has not already
						// been set and the settings ask for history dates.
						if (!_container.StartDateAllreadySet && _container.Settings.UseHistoryDate)
						{
							var scheduling = ExecutionPlan == null ? null : ExecutionPlan.Scheduling;
							//check if history value exists for event 
							if (!Config.HistoryValueExists(record.Id, connection.Connection.ConnectionString) &&
								_container.Settings.EndDate != DateTime.MinValue &&
								scheduling != null &&
								scheduling.SheduleType == SchedulingType.Off)
							{
								// With no stored history for this connection, an end date set and
								// scheduling off, the run starts at the configured start date.
								// Otherwise the stored history value is used.
								task.TimeInterval.First = _container.Settings.StartDate;
							}
							else
							{
								task.TimeInterval.First = Config.GetHistoryValue(record.Id, _container.Settings.EndDate, scheduling, connection.Connection.ConnectionString);
							}
						}

						// Both bounds move back by TimeShift hours and are clamped to the smallest
						// SQL Server datetime. For example, a shift of 3 turns a 12:00 bound into
						// 09:00, and a bound that would fall below the SQL minimum becomes that
						// minimum.
						var timeIntervalLoad = new DateTimeInterval
						                       {
							                       From = new DateTime(Math.Max((timeInterval.First.AddHours(-task.TimeShift)).Ticks, SqlDateTime.MinValue.Value.Ticks)),
							                       To = new DateTime(Math.Max((timeInterval.Second.AddHours(-task.TimeShift)).Ticks, SqlDateTime.MinValue.Value.Ticks))
						                       };
						container.SetExecuteTimeRange(timeIntervalLoad.From, timeIntervalLoad.To);
						// Adds a metadata row for this connection. Its id keys the per-connection
						// results, and Dictionary.Add throws if the same id comes back twice.
						rowId = NewSQLAdapter.AddMetaDataInfo(_container, container, Step);
						multiConnectionContainers.Add(rowId, new MultiConnectionContainer());

						var calculationManager = CreateExecutor(record, connection.Connection);
						var request = new ExecuteRequest
						              {
							              Saver = saver,
							              Record = record,
							              Interval = timeIntervalLoad,
							              Filters = _job.Filters,
							              TimeShift = Config.Description.TimeShift,
							              RowId = rowId,
							              TestingEnabled = false,
							              Connection = connection.Connection,
							              IdType = dataSource.KeyQueryReturnType,
							              BatchId = Job.SessionId,
							              RecordId = record.Id,
							              Columns = columns,
							              TableName = tableDescriptionTemp.GetDBTableName(connectionInformation),
							              OnDemandTables = _container.GetOnDemandTables()
						              };
					
						// For multi-connection sources with a key query and a linked connection
						// id, the connection id is either the constant key text or the scalar that
						// the key query returns on this connection.
						if (dataSource.IsMultipleConnection && dataSource.KeyQueryType != EKeyQueryType.None && generateTimeInterval)
						{
							request.ConnectionId = dataSource.KeyQueryType == EKeyQueryType.Constant
														? connection.KeyQuery
														: SqlDirectQueryExecutor.ExecuteScalar(connection.Connection, connection.KeyQuery);
						}

						ExecuteResult executeInfo = dataLoad.LoadDataForRecord(calculationManager, request);

                    	//recalculate rFunctions
						if (needToModifyRecord)
						{
							string tableName = tableDescriptionTemp.GetDBTableName(connectionInformation);
							
							// An index on __ID is built on the staging table before the R
							// functions are calculated against that column.
							SqlCreateIndex createIndex = new SqlCreateIndex(QueryExtensions.GenerateTableName(connectionInformation.DatabaseType, tableName), tableName, new[] { "__ID" });
							SqlQueryExecutor.ExecuteNonQuery(connectionInformation, createIndex);
							
							var project = new Project(Config.GetCurrentProject, Config.Repository, null, null);
							Config.RProvider.CalculateRFunctions(project, tableDescriptionTemp.GetSqlTable(), "__ID", functionMappings.RFunctionMappings);
						}

						// Must run before MinRecordTime/MaxRecordTime are read for the metadata
						// update below.
						_container.StoreRecordInformation(executeInfo, container);
	 


						// A save error becomes an exception, so this connection takes the error
						// path in the catch below.
						if (saver.HasErrors)
						{
							throw new ServerException("Can't save db items", saver.LastError);
						}

						Adapter.UpdateMetadataInfResult(executeInfo.TotalCount, container.MinRecordTime(),
														container.MaxRecordTime(), rowId);

                        // The count restarts for each connection. The container's ResultCount adds
                        // up all connections, while realEventInfo.TotalCount keeps only the latest
                        // one.
                        totalRecordCount += executeInfo.TotalCount;

                        realEventInfo.QueryExecutedTime += executeInfo.QueryExecutedTime;
						// Each entry names a string field whose values were cut off and the length
						// that field needed; each is logged as a warning.
						foreach (var key in executeInfo.MaximumLimit)
						{
							string msg = $"Data in a string field \"{key.Key}\" is too long and were cut off for entries in the database. Please Increase the parameter \"Length\" to a value of {key.Value}.";
							ServerLoggerWrap.AddToLog(EMessageLevel.Warning, msg);
						}
						
						string skipedRecordWithNullDate = String.Empty;
						if (executeInfo.RecordWithNullDateCount > 0)
						{
							skipedRecordWithNullDate = $"Skipped records with null date {executeInfo.RecordWithNullDateCount}";
						}
						ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Debug, $"Total amount {executeInfo.TotalCount} records. {skipedRecordWithNullDate}"));

						_logger.Debug("Execution summary " + executeInfo.ExecuteState);

						TimeSpan processingTime = DateTime.Now - startTime;
						LogItem workItem = new LogItem(EMessageLevel.Debug,
													   string.Format(
														   @"End process for Record type ""{0}"" time: {1} Processed {2} Records.",
														   record.Name, processingTime, totalRecordCount));

						// Query time builds up over all connections, while processing time runs
						// from the start of ExecuteInner. For example, 10 s elapsed with 4 s spent
						// in queries stores 6 s of ticks.
						realEventInfo.ProcessingTime = processingTime.Ticks - realEventInfo.QueryExecutedTime;
						realEventInfo.TotalCount = totalRecordCount;
						container.ResultCount += totalRecordCount;
						
						ServerLoggerWrap.AddToLog(workItem);

						DimensionItem timeDimension = record.Time();

						if (_job.SaveValues)
						{
							// A history candidate is kept only when values are saved and either
							// rows arrived or KeepDate is off. Rows without a candidate get no
							// history update later.
							if (totalRecordCount > 0 || !_container.KeepDate)
							{
								DateTime? maxDate = null;
								if (timeDimension != null && executeInfo.Times.ContainsKey(timeDimension.Id))
								{
									maxDate = executeInfo.Times[timeDimension.Id].Second;
								}
								else if (timeDimension != null)
								{
									// Without reported times, the max date is read from the table
									// this load writes to, for this session.
									maxDate = customData.GetMaxDate(tableDescriptionTemp.GetDBTableName(connectionInformation), timeDimension.DBName, Job.SessionId);
								}
							   
								multiConnectionContainers[rowId].DocumentId = task.Event;
								multiConnectionContainers[rowId].Time = maxDate;
								multiConnectionContainers[rowId].Second = timeInterval.Second;
								multiConnectionContainers[rowId].Connection = connection.Connection.ConnectionString;
							}
						}

						// In multi-connection Any mode, success is written only after every
						// connection has loaded, in the loop near the end.
						if (dataSource.FailureCondition == EConnectionFailure.All || !dataSource.IsMultipleConnection)
						{
							//we don't need to update metadata only for multiconnection with "Cancel execution if failure occurs" option selected;
							//for other cases we need to update such statistic as time of execution of this step on remote server 
							NewSQLAdapter.UpdateMetadataInfSuccess(container, sw.Elapsed, rowId);
						}
						flagAllConnectionsHasErrors = false;
					}
					catch (Exception ex)
					{
						// The error is stored on the container and the task, and this connection's
						// metadata row is marked failed.
						container.Error = ex;
						ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, ex.Message, ex));
						task.LastException = ex;
						NewSQLAdapter.UpdateMetadataInfError(ex, rowId, sw.Elapsed, _container, container, Step);

						// Any mode marks every row added so far as failed and cancels the task.
						// All mode moves on to the next connection. A single connection cancels
						// only if the container asks to stop on any failure; otherwise the error
						// is kept and the loop ends.
						if (dataSource.IsMultipleConnection)
						{
							if (dataSource.FailureCondition == EConnectionFailure.Any)
							{
								foreach (var multiConnectionContainer in multiConnectionContainers)
								{
									NewSQLAdapter.UpdateMetadataInfError(ex, multiConnectionContainer.Key, sw.Elapsed, _container, container, Step);
								}
								throw new ServerException("Cancel execution.", ex);
							}
						}
						else if (_container.CancelExecutionIfAnyStepFails)
						{
							throw new ServerException("Cancel execution.", ex);
}
}
                }
                // Clears the record's after-use caches once all connections are done. A cancel
                // thrown above skips this.
                Config.ReadersManager.ClearCache(EExpireLifecycle.AfterUse, new List<Guid> { record.Id }); //optimization - clear cache

				// In All mode, failure of every connection is turned into an exception that goes
				// to the outer catch. container.Error already holds the last connection error
				// there.
				if (dataSource.IsMultipleConnection && dataSource.FailureCondition == EConnectionFailure.All && flagAllConnectionsHasErrors)
				{
					throw new Exception();
				}

				// The copy, index creation and history updates need at least one successful
				// connection.
				if (!flagAllConnectionsHasErrors)
				{
					if (!createOnlyOneTable)
					{
						// Builds the INSERT ... SELECT from the staging table into the final
						// table, using the original task record.
						SqlInsert insertDataToEventTableQuery = CreateInsertToTableQuery(tableDescriptionTemp, tableDescription, task.Record as IDimensionItemsHolder, dataSource.IsMultipleConnection);

						// BeforeExecute sets the overwrite range and deletes old rows.
						// AfterExecute runs retention cleanup. This order keeps deletes from
						// touching the rows just copied.
						BeforeExecute(task, container);
						customData.DirectExecuteNonQuery(insertDataToEventTableQuery.GetSql(customData.DataConnectionInformation), new List<ColumnValue>(), false);
						AfterExecute(task, container);

						_container.RemoveOnDemandTable(record); //if event is transforming - we don't need temp table for it anymore
					}
					if (isOndemand)
					{
						// Indexes are added to the on-demand table, which is then registered.
						// CreateExecutor passes the registered tables to later records' row
						// mappers.
						customData.CreateTableIndexes(record, tableDescription);
						_container.AddOnDemandTable(record, tableDescription);
					}
					
					// The first row always gets a success mark here, and in Any mode every row
					// does. For example, in Any mode with rows A and B, both are marked. A single
					// connection marks its one row.
					bool isFailedStatus = true;
					foreach (KeyValuePair<Guid, MultiConnectionContainer> info in multiConnectionContainers)
					{
						if (isFailedStatus || dataSource.IsMultipleConnection && dataSource.FailureCondition == EConnectionFailure.Any)
						{
							NewSQLAdapter.UpdateMetadataInfSuccess(container, sw.Elapsed, info.Key);
							isFailedStatus = false;
						}
						// DocumentId is set only for rows that stored a history candidate above.
						// On-demand records keep the history date; others go through
						// Utils.FillData.
						if (info.Value.DocumentId != Guid.Empty)
						{
							if (isOndemand)
							{
								Config.KeepHistoryDate(new Pair<Guid, DateTime?>(task.Event, info.Value.Time), info.Value.Second, info.Value.Connection, _container.SaveLastEventTimeAsFrom);
							}
							else
							{
								Utils.FillData(Config, new Pair<Guid, DateTime?>(task.Event, info.Value.Time), info.Value.Second, info.Value.Connection, _container.SaveLastEventTimeAsFrom);
							}
						}						
					}
				}
			}
			catch (ThreadAbortException)
			{
				//canceled event shouldn't log errors to DB all event executions containers in ThreadExecutor will be logged as cancelled of any of execution failed 
				return;
            }
            catch (Exception ex)
			{
				// This also catches the "Cancel execution." exceptions thrown inside. With
				// stop-on-failure set, the Failed status is written and the error is wrapped
				// again. Otherwise it is logged and kept on the container.
				if (_container.CancelExecutionIfAnyStepFails)
				{
					DataLoad.WriteStatus(_container.Settings, EDataLoadStatus.Failed, sw.Elapsed, ex);
					throw new ServerException("Cancel execution.", ex);
				}
				ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, ex.Message, ex));
				// Keeps a connection error already stored rather than replacing it with the outer
				// one.
				container.Error = container.Error ?? ex;
			}
			finally
			{
				// Reverses the index switch-off made for rebuild runs, using the final table's
				// name.
				if (isRebuildIndex)
				{
					dataLoad.SwitchExistIndexesByTableNames(new[] { tableDescription.GetDBTableName(connectionInformation) }, true, true);
				}
			}
		}

        /// <summary>
        /// True for the DontSave and OnDemand saving modes, which use temp or on-demand tables
        /// instead of the record table.
        /// </summary>
        private static bool IsOndemand(IDBMappingDocument record)
		{
			return record.SaveEventToRepository == EEventSavingMode.DontSave ||
				   record.SaveEventToRepository == EEventSavingMode.OnDemand;
		}

		/// <summary>
		/// Builds a RecordExecutor for one connection. Its row mapper sees the on-demand tables
		/// registered so far, so records that depend on earlier on-demand records can read them.
		/// </summary>
		private RecordExecutor CreateExecutor(IDBMappingDocument record, ConnectionInformation information)
		{
			RecordExecutor executor = new RecordExecutor
			                          {
				                          Provider = new BaseExternalDataProvider((DataReadersManager)Config.ReadersManager),
				                          Repository = Config.Repository,
				                          RowMappers = Config.RowMappers,
				                          Container = _container,
				                          DataLoadService = GlobalServiceProvider.GetService<IDataLoad>()
			                          };

			var eventMapper = Config.GetMapperGeneratedClass(record);
			var tables = _container.GetOnDemandTables();
			DataRowMapper rowMapper = DataRowMapper.Create(record, Config.Repository, information, tables);
			executor.QueryDefinition = new ExternalQueryDefinition(rowMapper, eventMapper, rowMapper.Helper.IsDirectQuery());

			return executor;
		}

		/// <summary>
		/// Fills the container's overwrite range from GetDeleteRange. That call may also update
		/// RecordTimes and RecordInTheFuture. It runs just before the staging data is inserted.
		/// </summary>
		protected override void BeforeExecute(Task task, InfoContainer container)
		{
			DateTime to;
			var from = GetDeleteRange(container, out to, task);
			container.StartOverwriteDate = from;
			container.EndOverwriteDate = to;
			// Old rows in the range are deleted only in Overwrite mode. The range
			// is always stored on the container.
			if (task.Record.SaveEventToRepository == EEventSavingMode.Overwrite)
			{
				// Stores how many old rows DeleteOldItems removed for this range.
				container.OverwriteCount = DeleteOldItems(task, container);
			}
		}

		/// <summary>
		/// Retention cleanup for Overwrite records. It runs only when the document is storable, its
		/// granulation has DeleteAfter and the record has a time dimension.
		/// </summary>
		protected override void AfterExecute(Task task, InfoContainer container)
		{
			if (task.Record.SaveEventToRepository == EEventSavingMode.Overwrite)
			{
				var storableDocument = task.Record as IStorableDocument;
				if (storableDocument != null)
				{
					DocumentInStorageGranulation granulation = storableDocument.StorageSettings.Granulation;

					if (granulation != null && granulation.DeleteAfter != null && task.Record.Time() != null)
					{
						var interval = granulation.DeleteAfter;
						// The cutoff is computed from the overwrite end date using DeleteAfter's
						// interval type and count. Rows in the record table whose time column is
						// less than the cutoff are deleted.
						DateTime moveTimeInterval = TimeIntervalUtils.MoveTimeInterval(interval.IntervalType, interval.IntervalCount, container.EndOverwriteDate, false);

						string fieldName = task.Record.Time().DBName;

						SqlDelete deleteStatement = new SqlDelete(task.Record.DBName);
						deleteStatement.Where.Items.Add(deleteStatement.From.CreateColumn(fieldName), SqlOperator.Less, new SqlParam(moveTimeInterval));

						IDataLoad customData = GlobalServiceProvider.GetService<IDataLoad>();
						var connectionInformation = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
						string sql = deleteStatement.GetSql(connectionInformation);

						customData.DirectExecuteNonQuery(sql, deleteStatement.GetParameters().ToColumnValueList(), false);
					}
				}
			}
		}

		/// <summary>
		/// Same placeholders as the batch parameters in Execute, but bound to a single task's
		/// interval and typed as ETypeKind.DateTime.
		/// </summary>
		private static List<ParameterContainer> GetParameters(DateTimeInterval interval)
		{
			return new List<ParameterContainer>
				{
					new ParameterContainer("<FromDate>", interval.From, ETypeKind.DateTime),
					new ParameterContainer("<ToDate>", interval.To, ETypeKind.DateTime)
				};
		}

		/// <summary>
		/// Always returns the record's DB name. The temp-table flag is true for on-demand records.
		/// </summary>
		protected override string GetTableName(Task item, out bool isTempTable)
		{
			isTempTable = IsOndemand(item.Record);
			return item.Record.DBName;
		}

		protected override EColumnsScheme GetColumnsScheme()
		{
			return EColumnsScheme.Record;
		}
		
		/// <summary>
		/// Returns the date column used to scope overwrites, or null for none.
		/// </summary>
		protected override string GetDateFieldNames(Task item)
		{
			var time = item.Record.Time();
			if (time != null)
			{
				// The time column is used when it is an overwrite field itself, or when some item
				// splits date ranges by overwrite dimension.
				if (time.OverwriteField)
				{
					return time.DBName;
				}

				if (item.Record.Items.Any(dimensionItem => dimensionItem.SeparateDateRangeByOverwriteDimension))
				{
					return time.DBName;
				}

				// If other items are overwrite fields but none splits ranges, no date column is
				// used. For example, a record whose only overwrite field is a region column
				// returns null, while a record with no overwrite fields returns the time column.
				if (item.Record.Items.Any(dimensionItem => dimensionItem.OverwriteField))
				{
					return null;
				}

				return time.DBName;
			}

			return null;
		}

		/// <summary>
		/// Collects the columns that identify the rows a load replaces. These are the overwrite
		/// items plus any item mapped to the __ConnectionId field, in record item order.
		/// </summary>
		protected override List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item)
		{
			var columns = new List<Pair<string, ETypeKind>>();
			foreach (DimensionItem dimensionItem in item.Record.Items)
			{
				List<Tuple<IDBField, IDBTable, DBMappingSourceBase>> fieldTuples = item.Record.DBMapping.FindMappedElement(dimensionItem);
				if (dimensionItem != null && (dimensionItem.OverwriteField || fieldTuples.Find(tuple => tuple.Item1.Id == "__ConnectionId") != null))
				{
					//Actual Time field should not be included in where, as it is related to a particular iteration, also not optimal
					if (!dimensionItem.DBName.Equals("__ActualTime"))
					{
						columns.Add(new Pair<string, ETypeKind>(dimensionItem.DBName, dimensionItem.Type));
					}
				}
			}


			return columns;
		}

		/// <summary>
		/// True only when one item is both an overwrite field and set to split date ranges; two
		/// items that each have one flag do not count.
		/// </summary>
		protected override bool GetSeparateDateRangeByOverwriteDimension(Task item)
		{
			return item.Record.Items.Any(i => i.OverwriteField && i.SeparateDateRangeByOverwriteDimension);
		}

		/// <summary>
		/// The end date is included when the record reaches into the future. With no time field it
		/// is excluded. Otherwise it is included when the run's To is at or before the latest
		/// recorded time; for example, To 12:00 against a recorded max of 14:00 gives true.
		/// </summary>
		protected override bool IsIncludeEndDate(InfoContainer container)
		{
			if (container.RecordInTheFuture)
			{
				return true;
			}
			if (string.IsNullOrEmpty(container.TimeFieldName))
			{
				return false;
			}
			return container.To <= container.RecordTimes[container.TimeFieldName].Second;
		}

		/// <summary>
		/// Returns the start of the range to delete and sends out its end. With no time dimension
		/// the range is unbounded. Otherwise it works from the record's time range stored in
		/// RecordTimes under the time dimension id.
		/// </summary>
		protected override DateTime GetDeleteRange(InfoContainer container, out DateTime to, Task task)
		{
			DimensionItem timeDimension = task.Record.Time();
			if (timeDimension == null)
			{
				to = DateTimeInterval.InfinityTo;
				return DateTimeInterval.InfinityFrom;
			}
			
			// For INSERT ... SELECT records, the real date range for this session is read from the
			// target table. It falls back to the container's From/To when none is returned and
			// replaces any stored range.
			if (task.Record.IsInsertSelectQuery)
			{
				var vieFieldName = timeDimension.DBName;
				var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
				
				// An on-demand record reads from its registered on-demand table if one exists,
				// else from its DB name.
				var tableName = IsOndemand(task.Record)
					? (_container.GetOnDemandTables().GetTableOrDefault(task.Record)?.TableName ?? task.Record.DBName)
					: task.Record.DBName;
				var dateRange = dataLoad.GetDateRange(tableName, Job.SessionId, GetColumnsScheme(), vieFieldName);
				DateTime firstDate;
				DateTime secondDate;
				if (dateRange == null)
				{
					firstDate = container.From;
					secondDate = container.To;
				}
				else
				{
					firstDate = dateRange.From;
					secondDate = dateRange.To;
				}
				if (container.RecordTimes.ContainsKey(timeDimension.Id))
				{
					container.RecordTimes[timeDimension.Id].First = firstDate;
					container.RecordTimes[timeDimension.Id].Second = secondDate;
				}
				else
				{
					container.RecordTimes.Add(timeDimension.Id, new Pair<DateTime, DateTime>(firstDate, secondDate));
				}
			}
			else if (!container.RecordTimes.ContainsKey(timeDimension.Id))
			{
				// Other records keep an existing range and only add the run's From/To when none is
				// stored.
				container.RecordTimes.Add(timeDimension.Id, new Pair<DateTime, DateTime>(container.From, container.To));
			}
			
			// OverwriteByRecordTimeOnly uses the record's own range as is and always marks the
			// record as reaching into the future.
			if (task.Record is RecordDocument record && record.OverwriteByRecordTimeOnly)
			{
				DateTime fromRecord = container.RecordTimes[timeDimension.Id].First;
				to = container.RecordTimes[timeDimension.Id].Second;
				container.RecordInTheFuture = true;

				return fromRecord;
			}
			// Otherwise the range is the union of the record range and the run range. For example,
			// record 10:00–14:00 and run 09:00–12:00 give 09:00–14:00. RecordInTheFuture is set
			// because 12:00 is not after 14:00.
			DateTime from = new DateTime(Math.Min(container.RecordTimes[timeDimension.Id].First.Ticks, container.From.Ticks));
			to = new DateTime(Math.Max(container.RecordTimes[timeDimension.Id].Second.Ticks, container.To.Ticks));
			if (container.To <= container.RecordTimes[timeDimension.Id].Second)
			{
				container.RecordInTheFuture = true;
			}
			return from;
		}

		#endregion
	}
}
