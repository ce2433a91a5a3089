/*
 * Runs one record-type load step from start to finish. It turns a record document into a column
 * layout and a row saver, then, for each connection, works out a time window and a metadata row,
 * has the data-load service fill a temp or result table, copies the rows across and writes logs,
 * statistics and history dates. Init must run before Initialize, because Initialize reads
 * _hasRFunction. Initialize builds the _saver and _sqlColumns that GetDataLoadParameters puts into
 * _request. LoadData fills _result, which AfterLoad, WriteLog and EndLoad then read. Every
 * metadata row created along the way is kept in _rowIds so that OnError and OnFinally can update
 * all of them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Remoting;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EventMapper.MappingCalculation;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.R;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.StateEngine;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using ConnectionContainer = IxbeDor.Insight.DataDefs.ConnectionContainer;
using log4net;

namespace IxbeDor.Insight.DashboardServer
{
    /// <summary>
    /// Record-specific overrides of the Exec step hooks: connection choice, load request, post-load
    /// R calculation, overwrite deletes, copying from the temp table, and history and metadata
    /// bookkeeping.
    /// </summary>
    public class RecordExec : Exec
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(RecordExec));
        /// <summary>
        /// Set in Init. It decides whether an __ID column is added, whether the temp table is used
        /// even on an initial load, and whether AfterLoad runs the R calculation.
        /// </summary>
        private bool _hasRFunction;
        /// <summary>
        /// Starts as the task's record, but Initialize swaps in the R-modified document when the
        /// record has R functions.
        /// </summary>
        private IDBMappingDocument _record;
        private RecordInformation _info;
        /// <summary>
        /// One column per record item in item order, plus __BatchId at the end for a RecordDocument
        /// and __ID at index 0 when R functions exist.
        /// </summary>
        private List<ColumnDescription> _sqlColumns;
        private RemoteRecordSaver _saver;
        /// <summary>
        /// True only for on-demand records whose source has a single connection or linked
        /// connection ids. When true, the delete and copy steps are skipped and the temp table is
        /// the result table.
        /// </summary>
        private bool _canLoadDirectlyToResultTable;
        /// <summary>
        /// Rebuilt on each GetDataLoadParameters call, so it always describes the connection
        /// currently being loaded.
        /// </summary>
        private ExecuteRequest _request;
        /// <summary>
        /// Filled by LoadData and read by AfterLoad, WriteLog and EndLoad, so those must run after
        /// it.
        /// </summary>
        private ExecuteResult _result;
        /// <summary>
        /// Set only in R mode and passed to the R calculation in AfterLoad.
        /// </summary>
        private IReadOnlyCollection<RFunctionMapping> _rFunctionMappings;

        public RecordExec(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step, ExecutionContainer container, Task task)
            : base(job, config, adapter, step, container, task)
        {
        }

        /// <summary>
        /// Only its Scheduling is read, in GetDataLoadParameters, and a null plan is treated as
        /// having no scheduling.
        /// </summary>
        public ExecutionPlan ExecutionPlan { get; set; }

        protected override EExecuteObject DocumentType => EExecuteObject.Record;

        protected override string EventName => this._task.EventName;

        public override void Init()
        {
            base.Init();
            IDBMappingDocument record = this._task.Record;
            // On-demand records never rebuild indexes. For an event step, the step mode decides:
            // RebuildAll forces a rebuild, and UseRecordSettings rebuilds only if the record also asks for it.
            // Any other step uses only the record's flag.
            this._rebuildIndexes = !this._isOnDemandRecord && (!(this.Step is EventExecutionStep evExecStep) ? record.RebuildIndexes : (evExecStep.RebuildIndexesMode == ERebuildIndexesMode.RebuildAll || evExecStep.RebuildIndexesMode == ERebuildIndexesMode.UseRecordSettings && record.RebuildIndexes));
            // The bounds below start swapped, From at the upper infinity and To at the lower one.
            // GetDeleteRange later reads container.From and To as a fallback range.
            this._infoContainer.TimeFieldName = record.TimeDimensionId;
            this._infoContainer.From = DateTimeInterval.InfinityTo;
            this._infoContainer.To = DateTimeInterval.InfinityFrom;
            if (this._task.ConnectionInfo != null)
                this._infoContainer.ConnectionId = this._task.ConnectionInfo.Id;
            // Default target is the record's own table. Initialize replaces it with a temp table
            // for on-demand records.
            this._tableWithData = new TableDescription(record.DBName);
            this._hasRFunction = RExtensions.HasRFunctions(record);
        }

        public override bool Initialize()
        {
            this._record = this._task.Record;
            this._dataSource = this._record.DBMapping.GetBaseConnection();
            RProvider.RFunctionMappingsWithDocument<IDBMappingDocument> functionMappingsWithDocument = null;
            if (this._hasRFunction)
            {
                // In R mode the record is replaced by a modified copy, and the mappings are kept
                // for CalculateRFunctions in AfterLoad.
                functionMappingsWithDocument = RProvider.GetModifiedDocument<IDBMappingDocument>(new IxbeDor.Insight.DataProcessing.Project(this.Config.GetCurrentProject, this.Config.Repository, (LocalizationTables)null), this._record);
                this._record = functionMappingsWithDocument.Document;
                this._rFunctionMappings = functionMappingsWithDocument.RFunctionMappings;
            }
            this._sqlColumns = this._record.Items.Select(item => new ColumnDescription(item.DBName, TypeConversion.ConvertToDbType(item.Type))).ToList();
            // Column order matters for the saver. For items A and B on a RecordDocument with R
            // functions, the result is [__ID, A, B, __BatchId].
            if (this._task.Document is RecordDocument)
                this._sqlColumns.Add(new ColumnDescription("__BatchId", DbType.Guid));
            if (this._hasRFunction)
                this._sqlColumns.Insert(0, new ColumnDescription("__ID", DbType.Guid));
            // For an on-demand record, the result table itself is a fresh temp table created here.
            if (this._isOnDemandRecord)
                this._tableWithData = this.CreateTempTable(this._record, this._dataLoad, this._hasRFunction);
            // For example, an on-demand record on a multiple-connection source without linked ids
            // gives false, so every connection loads into a separate temp table first.
            this._canLoadDirectlyToResultTable = this._isOnDemandRecord && (!this._dataSource.IsMultipleConnection || this._connectionIdLinked);
            // The saver's table name starts empty and is set in GetDataLoadParameters, once the
            // target table is known.
            this._saver = new RemoteRecordSaver(this.Adapter.State.Saver, string.Empty, this._dataLoad, this._sqlColumns, this._hasRFunction);
            this._info = this.Adapter.Statistics.GetRealEventInfo(this._record.Id);
            return true;
        }

        public override TableDescription GetTable(bool real = true)
        {
            // During an initial load without R functions, data is written straight to
            // _tableWithData. In every other case the base class chooses the table.
            return this._initialLoad && !this._hasRFunction ? this._tableWithData : base.GetTable(real);
        }

        public override List<ConnectionContainer> GetConnections()
        {
            List<ConnectionContainer> connections = this._dataSource.Connections;
            // A single-connection source yields one container: the task's own connection when it
            // has one, otherwise the data source's connection.
            if (!this._dataSource.IsMultipleConnection)
            {
                connections = new List<ConnectionContainer>();
                connections.Add(this._task.ConnectionInfo != null ? new ConnectionContainer(this._task.ConnectionInfo.Connection) : new ConnectionContainer(this._dataSource.Connection));
            }
            return connections;
        }

        public override void GetDataLoadParameters(ConnectionContainer information)
        {
            // The start of the interval comes from the stored history value. The exception is when
            // no history exists for this record and connection string, an end date is set and the
            // plan is scheduled InTime; then the configured start date is used instead.
            if (!this._container.StartDateAllreadySet && this._container.Settings.UseHistoryDate)
            {
                Scheduling scheduling = this.ExecutionPlan == null ? null : this.ExecutionPlan.Scheduling;
                if (!this.Config.HistoryValueExists(this._record.Id, information.Connection.ConnectionString) && this._container.Settings.EndDate != DateTime.MinValue && scheduling != null && scheduling.SheduleType == SchedulingType.InTime)
                    this._task.TimeInterval.First = this._container.Settings.StartDate;
                else
                    this._task.TimeInterval.First = this.Config.GetHistoryValue(this._record.Id, this._container.Settings.EndDate, scheduling, information.Connection.ConnectionString);
            }
            Pair<DateTime, DateTime> timeInterval = this._task.TimeInterval;
            if (!this._isOnDemandRecord)
                this.CanApplyOptimization();
            // The temp table is created once and reused by later connections, and only when this
            // is not an initial load or R functions are present. The direct-load case reuses the
            // result table.
            if (this._tempTable == null && (!this._initialLoad || this._hasRFunction))
            {
                this._tempTable = this._canLoadDirectlyToResultTable ? this._tableWithData : this.CreateTempTable(this._record, this._dataLoad, this._hasRFunction);
                this._infoContainer.TempTableName = this._tempTable.GetDBTableName(this._connection);
            }
            // Indexes on the result table are switched off before loading. OnFinally switches them
            // back on through the same flag.
            if (!this._isOnDemandRecord && this._rebuildIndexes)
                this._dataLoad.SwitchExistIndexesByTableNames(new string[1] {this._tableWithData.GetDBTableName(this._connection)}, false, false);
            // Both bounds are shifted back by the task's TimeShift hours and clamped to
            // SqlDateTime.MinValue. With a shift of 2, a 10:00 bound becomes 08:00, and a bound
            // earlier than SQL's minimum becomes that minimum.
            DateTimeInterval interval = new DateTimeInterval()
            {
                From = new DateTime(Math.Max(timeInterval.First.AddHours((double)-this._task.TimeShift).Ticks, SqlDateTime.MinValue.Value.Ticks)),
                To = new DateTime(Math.Max(timeInterval.Second.AddHours((double)-this._task.TimeShift).Ticks, SqlDateTime.MinValue.Value.Ticks))
            };
            this._infoContainer.SetExecuteTimeRange(interval.From, interval.To);
            // Each call creates a new metadata row, and recording it in _rowIds lets OnError and
            // OnFinally update every row of this run.
            this._rowId = NewSQLAdapter.AddMetaDataInfo(this._container, this._infoContainer, this.Step, null);
            this._rowIds.Add(this._rowId, new MultiConnectionContainer());
            // The saver and the request share one table name, taken from GetTable(false).
            this._saver.TableName = this.GetTable(false).GetDBTableName(this._connection);
            // The request's TimeShift comes from the configuration description, which is separate
            // from the task TimeShift already applied to the interval above.
            this._request = new ExecuteRequest()
            {
                Saver = this._saver,
                Record = this._record,
                Interval = interval,
                Filters = this._job.Filters,
                TimeShift = this.Config.Description.TimeShift,
                RowId = this._rowId,
                TestingEnabled = false,
                Connection = information.Connection,
                IdType = this._dataSource.KeyQueryReturnType,
                BatchId = this._job.SessionId,
                RecordId = this._record.Id,
                Columns = this._sqlColumns,
                TableName = this._saver.TableName,
                OnDemandTables = this._container.GetOnDemandTables()
            };
            // A connection id is resolved only for multiple-connection sources that have a key
            // query and linked ids.
            if (!this._dataSource.IsMultipleConnection || this._dataSource.KeyQueryType == EKeyQueryType.None || !this._connectionIdLinked) return;
            // A Constant key query is used as the id text itself. Any other type runs the query as
            // a scalar on this connection.
            this._request.ConnectionId = this._dataSource.KeyQueryType == EKeyQueryType.Constant ? information.KeyQuery : SqlDirectQueryExecutor.ExecuteScalar(information.Connection, information.KeyQuery);
        }

        public override void LoadData(ConnectionContainer connection)
        {
            // A new executor is built for every connection, and the row mapper is bound to that
            // connection and to the on-demand tables currently registered.
            RecordExecutor executor = new RecordExecutor()
            {
                Provider = new BaseExternalDataProvider((IxbeDor.Insight.Storage.ExternalData.DataReadersManager)this.Config.ReadersManager),
                Repository = this.Config.Repository,
                RowMappers = this.Config.RowMappers,
                Container = this._container,
                DataLoadService = GlobalServiceProvider.GetService<IDataLoad>()
            };
            BaseEventMapperGeneratedClass eventMapperClass = this.Config.GetMapperGeneratedClass(this._record);
            IxbeDor.Insight.DataDefs.OnDemandTables onDemandTables = this._container.GetOnDemandTables();
            DataRowMapper dataRowMapper = DataRowMapper.Create(this._record, this.Config.Repository, connection.Connection, (IOnDemandTables) onDemandTables);
            executor.QueryDefinition = new ExternalQueryDefinition(dataRowMapper, eventMapperClass, dataRowMapper.Helper.IsDirectQuery());
            // The service writes rows through _request.Saver and returns counts, times and limits
            // used by the later steps.
            this._result = this._dataLoad.LoadDataForRecord(executor, this._request);
        }

        public override void AfterLoad(ConnectionContainer connection)
        {
            // R functions are computed over the loaded temp table, joined by __ID. The index on
            // __ID is created first, before the calculation reads the table.
            if (this._hasRFunction)
            {
                string dbTableName = this._tempTable.GetDBTableName(this._connection);
                SqlCreateIndex query = new SqlCreateIndex(QueryExtensions.GenerateTableName(this._connection.DatabaseType, dbTableName), dbTableName, new string[1]
                {
                    "__ID"
                });
                SqlQueryExecutor.ExecuteNonQuery(this._connection, (ISqlQuery)query);
                IxbeDor.Insight.DataProcessing.Project project = new IxbeDor.Insight.DataProcessing.Project(this.Config.GetCurrentProject, this.Config.Repository, (LocalizationTables)null);
                this.Config.RProvider.CalculateRFunctions(project, this._tempTable.GetSqlTable(), "__ID", this._rFunctionMappings);
            }
            // Record information is stored before the saver error check, so it is kept even when
            // saving failed.
            this._container.StoreRecordInformation(this._result, this._infoContainer);
            if (this._saver.HasErrors)
            {
                // Deadlock exceptions are rethrown unchanged, keeping their own type. Any other
                // saver error is wrapped in a ServerException.
                if (ConnectionManager.IsDeadLockException(this._saver.LastError, this._connection))
                    throw _saver.LastError;
                throw new ServerException("Can't save db items", _saver.LastError);
            }
            this.ThrowExceptionForTest();
        }

        public override void WriteLog(ConnectionContainer connection)
        {
            // The current metadata row gets the row count and the earliest and latest record
            // times.
            this.Adapter.UpdateMetadataInfResult(this._result.TotalCount, this._infoContainer.MinRecordTime(), this._infoContainer.MaxRecordTime(), this._rowId);
            int totalCount = this._result.TotalCount;
            this._info.QueryExecutedTime += this._result.QueryExecutedTime;
            // Each entry names a string field whose values were truncated; the value is the length
            // that the message asks for.
            foreach (KeyValuePair<string, int> keyValuePair in this._result.MaximumLimit)
            {
                string errorMessage = string.Format("Data in a string field \"{0}\" is too long and were cut off for entries in the database. Please Increase the parameter \"Length\" to a value of {1}.", keyValuePair.Key, keyValuePair.Value);
                ServerLoggerWrap.AddToLog(EMessageLevel.Warning, errorMessage);
            }
            string nullDateNote = "";
            if (this._result.RecordWithNullDateCount > 0)
                nullDateNote = string.Format("Skipped records with null date {0}", this._result.RecordWithNullDateCount);
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Debug, "Total amount " + this._result.TotalCount + " records. " + nullDateNote));
            RecordExec._logger.Debug("Execution summary " + this._result.ExecuteState);
            LogItem logItem = new LogItem(EMessageLevel.Debug, string.Format("End process for Record type \"{0}\" time: {1} Processed {2} Records.", this._record.Name, this.Watch.Elapsed, totalCount));
            // ProcessingTime is elapsed ticks minus the accumulated query time. With 50,000,000
            // elapsed ticks and 20,000,000 query ticks, it becomes 30,000,000.
            this._info.ProcessingTime = this.Watch.Elapsed.Ticks - this._info.QueryExecutedTime;
            this._info.TotalCount = totalCount;
            // ResultCount adds up across connections, while _info.TotalCount holds only the latest
            // connection's count.
            this._infoContainer.ResultCount += totalCount;
            ServerLoggerWrap.AddToLog(logItem);
        }

        public override void EndLoad(ConnectionContainer connection)
        {
            DimensionItem timeDimension = this._record.Time();
            // A history date is captured only when values are saved and either rows were loaded or
            // the container does not keep the date.
            if (this._job.SaveValues && (this._info.TotalCount > 0 || !this._container.KeepDate))
            {
                DateTime? dateTime = new DateTime?();
                // The latest time comes from the load result for the time dimension. If the result
                // has none, it is queried as the max date in the table for this session. It stays
                // null when the record has no time dimension.
                if (timeDimension != null && this._result.Times.ContainsKey(timeDimension.Id))
                    dateTime = new DateTime?(this._result.Times[timeDimension.Id].Second);
                else if (timeDimension != null)
                {
                    string dbTableName = this.GetTable(false).GetDBTableName(this._connection);
                    dateTime = this._dataLoad.GetMaxDate(dbTableName, timeDimension.DBName, this._job.SessionId);
                }
                // Setting DocumentId marks this row for StoryHistoryDate, which skips rows whose
                // DocumentId is empty.
                this._rowIds[this._rowId].DocumentId = this._task.Event;
                this._rowIds[this._rowId].Time = dateTime;
                this._rowIds[this._rowId].Second = this._task.TimeInterval.Second;
                this._rowIds[this._rowId].Connection = connection.Connection.ConnectionString;
            }
            // In All failure mode, success is written per connection here. OnFinally then
            // records only the execution time.
            if (this._dataSource.IsMultipleConnection && this._dataSource.FailureCondition == EConnectionFailure.All)
                NewSQLAdapter.UpdateMetadataInfSuccess(this._infoContainer, this._watch.Elapsed, this._rowId);
            // Reaching this point means at least one connection finished its load.
            this._allConnectionFailed = false;
            this._firstRun = false;
        }

        public override bool OnError(ConnectionContainer connection, Exception exception)
        {
            // The exception is logged and stored on both the info container and the task, whatever
            // the failure mode.
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, exception.Message, exception));
            this._infoContainer.Error = exception;
            this._task.LastException = exception;
            // In All failure mode only the current metadata row is marked failed and false is
            // returned. In every other mode every row of this run is marked failed and true is
            // returned.
            if (this._dataSource.IsMultipleConnection && this._dataSource.FailureCondition == EConnectionFailure.All)
            {
                NewSQLAdapter.UpdateMetadataInfError(exception, this._rowId, this._watch.Elapsed, this._container, this._infoContainer, this.Step);
                return false;
            }
            foreach (KeyValuePair<Guid, MultiConnectionContainer> rowId in this._rowIds)
                NewSQLAdapter.UpdateMetadataInfError(exception, rowId.Key, this._watch.Elapsed, this._container, this._infoContainer, this.Step);
            return true;
        }

        public override void DeleteOldData()
        {
            // The delete range is stored on the info container even when no delete happens, since
            // DeleteHistoryData reads EndOverwriteDate.
            DateTimeInterval deleteRange = this.GetDeleteRange(this._infoContainer, this._task);
            this._infoContainer.StartOverwriteDate = deleteRange.From;
            this._infoContainer.EndOverwriteDate = deleteRange.To;
            // Direct and initial loads have no earlier rows to replace. Otherwise old rows are
            // deleted only in Overwrite saving mode.
            if (this._canLoadDirectlyToResultTable || this._initialLoad)
                return;
            if (this._task.Record.SaveEventToRepository == EEventSavingMode.Overwrite)
                this._infoContainer.OverwriteCount = this.DeleteOldItems(this._task, this._infoContainer);
        }

        public override void SaveNewData()
        {
            // Copying is skipped when rows already sit in the result table: in a direct load, or
            // in an initial load without R functions, matching GetTable.
            if (this._canLoadDirectlyToResultTable || this._initialLoad && !this._hasRFunction)
                return;
            this.ThrowExceptionForTest();
            // All rows are copied from the temp table into the result table with one INSERT, with
            // no parameters.
            SqlInsert insertToTableQuery = this.CreateInsertToTableQuery(this._tempTable, this._tableWithData, (IDimensionItemsHolder)this._task.Record, this._dataSource.IsMultipleConnection);
            this._dataLoad.DirectExecuteNonQuery(insertToTableQuery.GetSql(this._dataLoad.DataConnectionInformation), new List<ColumnValue>());
        }

        public override void DeleteHistoryData()
        {
            // Only Overwrite-mode records that are not direct-loaded have their history cut.
            if (this._canLoadDirectlyToResultTable || this._task.Record.SaveEventToRepository != EEventSavingMode.Overwrite)
                return;
            if (this._task.Record is IStorableDocument record)
            {
                DocumentInStorageGranulation granulation = record.StorageSettings.Granulation;
                if (granulation != null && granulation.DeleteAfter != null)
                {
                    DimensionItem timeDimension = this._task.Record.Time();
                    if (timeDimension != null)
                    {
                        // The cutoff is EndOverwriteDate moved by the DeleteAfter interval type
                        // and count. Rows whose time column is below the cutoff are deleted from
                        // the record's own table.
                        DateTime operationDateTime = TimeIntervalUtils.MoveTimeInterval(granulation.DeleteAfter.IntervalType, granulation.DeleteAfter.IntervalCount, this._infoContainer.EndOverwriteDate, false);
                        string dbName = this._task.Record.Time().DBName;
                        SqlDelete query = new SqlDelete(this._task.Record.DBName);
                        query.Where.Items.Add((ISqlOperand) query.From.CreateColumn(dbName), SqlOperator.Less, (ISqlOperand) new SqlParam(operationDateTime));
                        IDataLoad service = GlobalServiceProvider.GetService<IDataLoad>();
                        IxbeDor.Insight.DBCore.ConnectionInformation conInfo = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
                        string sql = query.GetSql(conInfo);
                        this.ThrowExceptionForTest();
                        service.DirectExecuteNonQuery(sql, query.GetParameters().ToColumnValueList());
                    }
                }
            }
        }

        public override void StoryHistoryDate()
        {
            // Only rows that EndLoad marked with a DocumentId are written. On-demand records keep
            // their history through the configuration, and others through Utils.FillData.
            foreach (KeyValuePair<Guid, MultiConnectionContainer> rowId in this._rowIds)
            {
                if (!(rowId.Value.DocumentId == Guid.Empty))
                {
                    if (this._isOnDemandRecord)
                        this.Config.KeepHistoryDate(new Pair<Guid, DateTime?>(this._task.Event, rowId.Value.Time), rowId.Value.Second, rowId.Value.Connection, this._container.SaveLastEventTimeAsFrom);
                    else
                        Utils.FillData(this.Config, new Pair<Guid, DateTime?>(this._task.Event, rowId.Value.Time), rowId.Value.Second, rowId.Value.Connection, this._container.SaveLastEventTimeAsFrom);
                }
            }
        }

        public override void End()
        {
            // The previously registered on-demand table is dropped unless the load went directly
            // into it. On-demand records then register their result table after its indexes are
            // created.
            if (!this._canLoadDirectlyToResultTable)
                this._container.RemoveOnDemandTable(this._record);
            if (this._isOnDemandRecord)
            {
                this._dataLoad.CreateTableIndexes(this._record, this._tableWithData);
                this._container.AddOnDemandTable(this._record, this._tableWithData);
            }
            // Set last, so OnFinally treats the run as successful only when End completed.
            this._isSuccess = true;
        }

        public override void OnFinally()
        {
            // This re-enables the indexes disabled in GetDataLoadParameters, and it runs on both
            // success and failure.
            if (this._rebuildIndexes)
                this._dataLoad.SwitchExistIndexesByTableNames(new string[1] { this._tableWithData.GetDBTableName(this._connection) }, true, true);
            TimeSpan elapsed = this._watch.Elapsed;
            // Success per row is written only when not in multiple-connection All mode, since that
            // mode already wrote it in EndLoad. Otherwise, including on failure, only the execution
            // time of the current row is updated.
            if (this._isSuccess && !(this._dataSource.IsMultipleConnection && this._dataSource.FailureCondition == EConnectionFailure.All))
            {
                foreach (KeyValuePair<Guid, MultiConnectionContainer> rowId in this._rowIds)
                    NewSQLAdapter.UpdateMetadataInfSuccess(this._infoContainer, elapsed, rowId.Key);
            }
            else
                NewSQLAdapter.UpdateMetadataInf(new List<ColumnValue>()
                {
                    new ColumnValue(DbType.String, elapsed.ToString(), "ExecutionTime")
                }, new ColumnValue(DbType.Guid, this._rowId, "RowId"));
        }

        protected override string GetTableName(Storage.Task item, out bool isTempTable)
        {
            // Table name is always the record's DBName, and it counts as a temp table when the
            // record is on-demand.
            isTempTable = this.IsOndemand(item.Record);
            return item.Record.DBName;
        }

        protected override EColumnsScheme GetColumnsScheme()
        {
            return EColumnsScheme.Record;
        }

        protected override string GetDateFieldNames(Storage.Task item)
        {
            // Returns null with no time dimension. Otherwise it returns the time column when the
            // time dimension is itself an overwrite field, when any item separates date ranges, or
            // when no item is an overwrite field. For example, a non-overwrite time dimension plus
            // one other overwrite item, with no separation, gives null.
            DimensionItem timeDimension = item.Record.Time();
            if (timeDimension == null)
                return (string)null;
            if (timeDimension.OverwriteField)
                return timeDimension.DBName;
            if (item.Record.Items.Any(dimensionItem => dimensionItem.SeparateDateRangeByOverwriteDimension))
                return timeDimension.DBName;
            return !item.Record.Items.Any(dimensionItem => dimensionItem.OverwriteField) ? timeDimension.DBName : (string)null;
        }

        protected override List<Pair<string, ETypeKind>> GetOverWriteColumn(Storage.Task item)
        {
            // Collects items that are overwrite fields or mapped to the __ConnectionId field,
            // leaving out __ActualTime, together with each item's type.
            List<Pair<string, ETypeKind>> pairList = new List<Pair<string, ETypeKind>>();
            foreach (DimensionItem dimensionItem in (Collection<DimensionItem>)item.Record.Items)
            {
                List<Tuple<IDBField, IDBTable, DBMappingSourceBase>> tupleList = item.Record.DBMapping.FindMappedElement(dimensionItem);
                if (dimensionItem != null && (dimensionItem.OverwriteField || tupleList.Find((Predicate<Tuple<IDBField, IDBTable, DBMappingSourceBase>>)(tuple => tuple.Item1.Id == "__ConnectionId")) != null) && !dimensionItem.DBName.Equals("__ActualTime"))
                    pairList.Add(new Pair<string, ETypeKind>(dimensionItem.DBName, dimensionItem.Type));
            }
            return pairList;
        }

        protected override bool GetSeparateDateRangeByOverwriteDimension(Storage.Task item)
        {
            // True only when one single item is both an overwrite field and set to separate date
            // ranges.
            return item.Record.Items.Any(i => i.OverwriteField && i.SeparateDateRangeByOverwriteDimension);
        }

        protected override bool IsIncludeEndDate(InfoContainer container)
        {
            // The end date is included for future records, or when a time field is set and the
            // range end does not pass the latest record time.
            if (container.RecordInTheFuture)
                return true;
            return !string.IsNullOrEmpty(container.TimeFieldName) && container.To <= container.RecordTimes[container.TimeFieldName].Second;
        }

        protected DateTimeInterval GetDeleteRange(InfoContainer container, IxbeDor.Insight.Storage.Task task)
        {
            // Without a time dimension the range is unbounded.
            DimensionItem timeDimension = task.Record.Time();
            if (timeDimension == null)
                return DateTimeInterval.Infinity();
            // For insert-select records, the range is read from the loaded table for this session,
            // using the on-demand table when one is registered. If no range is found, it falls
            // back to the container bounds. The range is then stored in RecordTimes.
            if (task.Record.IsInsertSelectQuery)
            {
                string dbName = timeDimension.DBName;
                IDataLoad service = GlobalServiceProvider.GetService<IDataLoad>();
                string tableName = this._container.GetOnDemandTables().GetTableOrDefault((IIdentifiable)task.Record)?.TableName ?? task.Record.DBName;
                EColumnsScheme columnsScheme = this.GetColumnsScheme();
                DateTimeInterval dateRange = service.GetDateRange(tableName, this._job.SessionId, columnsScheme, dbName);
                DateTime startTime;
                DateTime endTime;
                if (dateRange == null)
                {
                    startTime = container.From;
                    endTime = container.To;
                }
                else
                {
                    startTime = dateRange.From;
                    endTime = dateRange.To;
                }
                if (container.RecordTimes.ContainsKey(timeDimension.Id))
                {
                    container.RecordTimes[timeDimension.Id].First = startTime;
                    container.RecordTimes[timeDimension.Id].Second = endTime;
                }
                else
                    container.RecordTimes.Add(timeDimension.Id, new Pair<DateTime, DateTime>(startTime, endTime));
            }
            else if (!container.RecordTimes.ContainsKey(timeDimension.Id))
                container.RecordTimes.Add(timeDimension.Id, new Pair<DateTime, DateTime>(container.From, container.To));
            // OverwriteByRecordTimeOnly uses the record times exactly and always marks the record
            // as in the future.
            if (task.Record is RecordDocument recordDocument && recordDocument.OverwriteByRecordTimeOnly)
            {
                DateTime first = container.RecordTimes[timeDimension.Id].First;
                DateTime second = container.RecordTimes[timeDimension.Id].Second;
                container.RecordInTheFuture = true;
                return new DateTimeInterval(first, second);
            }
            // Otherwise the result is the union of both ranges. Container 08:00–10:00 with record
            // times 07:30–09:00 gives 07:30–10:00, and the future flag is left as is because 10:00
            // is later than 09:00.
            DateTime from = new DateTime(Math.Min(container.RecordTimes[timeDimension.Id].First.Ticks, container.From.Ticks));
            DateTime to = new DateTime(Math.Max(container.RecordTimes[timeDimension.Id].Second.Ticks, container.To.Ticks));
            if (container.To <= container.RecordTimes[timeDimension.Id].Second)
                container.RecordInTheFuture = true;
            return new DateTimeInterval(from, to);
        }

        public override void DeleteLoadedData()
        {
            // Rows buffered in the saver are cleared before the base class removes loaded data.
            this._saver.Clear();
            base.DeleteLoadedData();
        }
    }
}
