/*
 * Runs one metric pool calculation per source connection and stores the results in the metric
 * table. It does this by loading rows into a temporary or direct table, replacing the old rows in
 * the overwrite range, and then refilling the preaggregated tables. The overrides share instance
 * state. _rowId and _rowIds hold the metadata rows. _count, _dateTimeInterval and _allInterval
 * hold the row count and time windows. _rebuildIndexes and _isSuccess decide whether indexes have
 * to be switched back on. Initialize must succeed before GetDataLoadParameters runs, and
 * GetDataLoadParameters sets the window and metadata row that LoadData, EndLoad and OnError then
 * use for that connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EventMapper;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Query2;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using ConnectionContainer = IxbeDor.Insight.DataDefs.ConnectionContainer;
using log4net;
using IxbeDor.Insight.StateEngine;
using MetricPool = IxbeDor.Insight.DataDefs.DocumentModels.MetricPool;
using StandardMetric = IxbeDor.Insight.DataDefs.DocumentModels.StandardMetric;
using Task = IxbeDor.Insight.Storage.Task;

namespace IxbeDor.Insight.DashboardServer
{
    public class MetricExec : Exec
    {
        /// <summary>
        /// Statistics entry for this metric, fetched in Initialize; EndLoad and OnError write the
        /// row count and elapsed time into it.
        /// </summary>
        private MetricInformation _info;
        /// <summary>
        /// Union of the normalized windows of every connection. It starts inverted (MaxValue to
        /// MinValue) so that the first Min/Max in GetDataLoadParameters replaces both ends. End
        /// passes it to FillPreaggregatedTables.
        /// </summary>
        private DateTimeInterval _allInterval;
        /// <summary>
        /// Normalized window of the connection being processed, set in GetDataLoadParameters and
        /// passed to the insert query built in LoadData.
        /// </summary>
        protected DateTimeInterval _dateTimeInterval;
        /// <summary>
        /// Rows loaded. The direct path assigns the value returned by the executed statement, and
        /// the streaming path adds one per row read.
        /// </summary>
        protected int _count;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MetricExec));
        /// <summary>
        /// Read once from the current culture when the type is loaded, and passed to every period
        /// calculation in NormalizeInterval.
        /// </summary>
        private static readonly DayOfWeek FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
        public MetricExec(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step,
            ExecutionContainer container, Task task)
            : base(job, config, adapter, step, container, task)
        {
        }

        protected override EExecuteObject DocumentType => EExecuteObject.Metric;

        /// <summary>
        /// The event is named after the executed document.
        /// </summary>
        protected override string EventName
        {
            get { return _task.Document.Name; }
        }

        /// <summary>
        /// A document counts as on-demand when it is not an IStorableDocument, has no storage
        /// settings, or is set to DontSave; such documents are never executed here.
        /// </summary>
        private bool isOnDemand(IIdentifiable document)
        {
            var storableDocument = document as IStorableDocument;
            if (storableDocument == null)
                return true;
            var settings = storableDocument.StorageSettings;
            return settings == null || settings.SaveToMetricsMart == EEventSavingMode.DontSave;
        }

        /// <summary>
        /// Only Metric, MetricPool or IDBName documents that are saved to the metrics mart qualify;
        /// Initialize returns false for anything else.
        /// </summary>
        private bool CanExecute(IIdentifiable document)
        {
            return (document is DataDefs.DocumentModels.Metric || document is DataDefs.DocumentModels.MetricPool || document is IDBName) &&
                   !isOnDemand(document);
        }

        public override void Init()
        {
            base.Init();
            _rebuildIndexes = false;
            // The flag starts from the document's own setting. For a pool it comes from the
            // template, and the pool check runs second, so it wins if both casts succeed.
            var metric = _task.Document as StandardMetric;
            if (metric != null)
            {
                _rebuildIndexes = metric.RebuildIndexes;
            }
            var pool = _task.Document as MetricPool;
            if (pool != null)
            {
                _rebuildIndexes = pool.Template.RebuildIndexes;
            }
            var metricStep = Step as MetricExecutionStep;
            if (metricStep != null)
            {
                // An explicit RebuildAll mode on the step forces index switching. UseRecordSettings keeps the
                // document's setting, and any other mode turns switching off.
                _rebuildIndexes = metricStep.RebuildIndexesMode == ERebuildIndexesMode.RebuildAll ||
                                  (metricStep.RebuildIndexesMode == ERebuildIndexesMode.UseRecordSettings && _rebuildIndexes);
            }
        }

        public override bool Initialize()
        {
            var document = _task.Document;
            // Returns before any state is set, so a rejected document leaves _dataSource null;
            // OnFinally checks for that.
            if (!CanExecute(document)) return false;
            var dbDocument = (IDBName) document;
            // The mapping's base connection becomes the data source that GetConnections,
            // GetDataLoadParameters and the failure-mode checks read.
            _dataSource = GetMapping(_task.Document).GetBaseConnection();
            if (_rebuildIndexes)
            {
                // Switches off the existing indexes on the metric table before loading. End
                // switches them back on, or OnFinally when the run fails before that.
                _dataLoad.SwitchExistIndexesByTableNames(new[] {dbDocument.DBName}, false, false);
            }

            var dimensions = GetDimensionHolder(_task);
            // Target used while _initialLoad is set: GetTable returns it, and rows are loaded
            // straight into it.
            _tableWithData = new TableDescription(((IDBName) dimensions).DBName);
            _info = Adapter.Statistics.GetMetricInfo(document.Id);
            _allInterval = new DateTimeInterval(DateTime.MaxValue, DateTime.MinValue);
            return true;
        }

        /// <summary>
        /// During an initial load every caller gets the dimension holder's table, whatever the real
        /// flag; otherwise the base class decides.
        /// </summary>
        public override TableDescription GetTable(bool real = true)
        {
            if (_initialLoad) return _tableWithData;
            return base.GetTable(real);
        }

        /// <summary>
        /// A multi-connection source returns its own list. A single connection is wrapped in a new
        /// one-element list, so callers can always iterate.
        /// </summary>
        public override List<ConnectionContainer> GetConnections()
        {
            var connections = _dataSource.Connections;
            if (!_dataSource.IsMultipleConnection)
            {
                connections = new List<ConnectionContainer>();
                connections.Add(new ConnectionContainer(_dataSource.Connection));
            }

            return connections;
        }

        public override void GetDataLoadParameters(ConnectionContainer information)
        {
            var document = _task.Document;
            // From is set only while the container has not fixed a start date. It takes the stored
            // history value when history dates are requested or no interval is defined, and the
            // configured StartDate otherwise.
            if (!_container.StartDateAllreadySet)
            {
                if (_container.Settings.UseHistoryDate || !_container.Settings.DateIntervalIsDefined)
                    _infoContainer.From = Adapter.Config.GetHistoryValue(document.Id, DateTime.Now, _container.ExecutionPlan?.Scheduling,
                        information.Connection.ConnectionString);
                else
                    _infoContainer.From = _container.Settings.StartDate;
            }

            _infoContainer.To = _container.Settings.EndDate;

            bool useToAsCurrentTime = false;
            // When the time dimension comes from a record that produced rows in this batch, the
            // window is widened to cover them. useToAsCurrentTime is true when the configured end
            // does not pass the record's last time. For example, with an end of 10:00 and a record
            // maximum of 12:00, To becomes 12:00 and the normalized end is pushed one interval
            // further.
            var metricInformation = GetIntervalFromRecord();
            if (metricInformation != null)
            {
                useToAsCurrentTime = _infoContainer.To <= metricInformation.To;
                _infoContainer.From = new DateTime(Math.Min(metricInformation.From.Ticks, _infoContainer.From.Ticks));
                _infoContainer.To = new DateTime(Math.Max(metricInformation.To.Ticks, _infoContainer.To.Ticks));
            }

            // Each connection gets its own metadata row. Its entry in _rowIds starts empty and is
            // filled by EndLoad only when values are saved.
            _rowId = NewSQLAdapter.AddMetaDataInfo(_container, _infoContainer, Step, null);
            _rowIds.Add(_rowId, new MultiConnectionContainer());

            var baseInterval = GetInterval(document);
            // The window is aligned to the pool's initial granulation, and the overall window
            // grows to include it.
            _dateTimeInterval = NormalizeInterval(_infoContainer.From, _infoContainer.To, baseInterval, useToAsCurrentTime);
            _allInterval.FromTicks = Math.Min(_allInterval.FromTicks, _dateTimeInterval.From.Ticks);
            _allInterval.ToTicks = Math.Max(_allInterval.ToTicks, _dateTimeInterval.To.Ticks);

            _infoContainer.RecordTimes[document.Name] = new Pair<DateTime, DateTime>(_dateTimeInterval.From, _dateTimeInterval.To);

            _infoContainer.SetExecuteTimeRange(_dateTimeInterval.From, _dateTimeInterval.To);
            CanApplyOptimization();

            // The temporary table is created once, for the first connection, and reused by later
            // ones. No temporary table is made during an initial load because rows go straight to
            // _tableWithData.
            if (_tempTable == null && !_initialLoad)
            {
                _tempTable = CreateTempTable(GetDimensionHolder(_task), _dataLoad, false);
                _infoContainer.TempTableName = _tempTable.GetDBTableName(_dataLoad.DataConnectionInformation);
            }

            // Looks for a derived field named __ConnectionId on the first root source of the pool
            // template's mapping.
            var mappingSource = ((MetricPool) _task.Document)
                .Template.DBMapping.RootSources.Cast<DBMappingSourceBase>().First();
            var derivedField = mappingSource.DerivedFields.FirstOrDefault(field => field.Name == "__ConnectionId");
            var connectionId = string.Empty;
            // The id is only filled for a multi-connection source with a key query type and
            // _connectionIdLinked set. A Query type runs KeyQuery as a scalar on this connection;
            // any other type uses the KeyQuery text itself. In every other case the id stays an
            // empty string.
            if (_dataSource.IsMultipleConnection && _dataSource.KeyQueryType != EKeyQueryType.None &&
                _connectionIdLinked)
            {
                if (_dataSource.KeyQueryType == EKeyQueryType.Query)
                {
                    connectionId = SqlDirectQueryExecutor.ExecuteScalar(information.Connection,
                        information.KeyQuery).ToString();
                }
                else
                {
                    connectionId = information.KeyQuery;
                }
            }

            // Replaces the derived field's expression on the template's mapping in place with a
            // constant of the key query's return type. The value stays until the next connection
            // overwrites it.
            if (derivedField != null)
            {
                var operand = new Constant(connectionId, _dataSource.KeyQueryReturnType);
                derivedField.TransformationExpression = new MathExpression(operand);
            }
        }

        /// <summary>
        /// Returns the min and max record times when the time dimension maps to a record document
        /// whose container has results; returns null otherwise, and the caller then keeps its own
        /// window.
        /// </summary>
        private DateTimeInterval GetIntervalFromRecord()
        {
            var timeItem = GetDimensionHolder(_task).Time();
            if (timeItem != null)
            {
                var mappingDocument = GetDBMapping(_task.Document);
                var mappingSource = mappingDocument.FindLink(timeItem.Id)?.MappingSource(mappingDocument);
                if (mappingSource?.SourceDocument.Document is RecordDocument recordDocument)
                {
                    var containerForRecord =
                        _container.GetRecordContainer(recordDocument.Id, EExecuteObject.Record, false);
                    if (containerForRecord.ResultCount > 0)
                    {
                        var minDateTime = containerForRecord.MinRecordTime();
                        var maxDateTime = containerForRecord.MaxRecordTime();
                        return new DateTimeInterval(minDateTime, maxDateTime);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the metric pool insert for the current window and the on-demand tables, then
        /// either runs it entirely on the target connection or streams the select from the source
        /// into the target table.
        /// </summary>
        public override void LoadData(ConnectionContainer connection)
        {
            var metricPool = (MetricPool) _task.Document;
            var sqlParameters = new List<SqlParam>();
            sqlParameters.Add(new SqlParam("@BatchId", _container.BatchId, DbType.Guid));

            var project = new Project(Config.GetCurrentProject, Config.Repository, null, null);
            var onDemandTables = _container.GetOnDemandTables();
            var sqlQuery = DataProcessingQueryBuilder.BuildMetricPoolInsert(project, metricPool, _dateTimeInterval,
                EDatabaseType.MS_SQL_Server, null, null, onDemandTables);
            var tempParams = sqlParameters.ToList();
            var sqlParameters2Execution = new List<SqlParam>();
            // Only @BatchId is available. A query parameter is kept when the supplied name ends
            // with its name, so a query parameter named either BatchId or @BatchId picks it up.
            foreach (var parameter in sqlQuery.GetParameters())
            {
                var findParameter = tempParams.Find(sqlParameter => sqlParameter.Name.EndsWith(parameter.Name));
                if (findParameter != null)
                {
                    sqlParameters2Execution.Add(findParameter);
                }
            }

            var from = connection.Connection;
            // When one statement can reach both the source and the target connection, the insert
            // runs there. The target table is swapped for GetTable(false), _count takes the
            // statement's result, and the method returns before the streaming path.
            if (from.CanMakeSingleQuery(_connection, null))
            {
                var dataLoadLocal = GlobalServiceProvider.GetService<IDataLoad>();
                sqlQuery.Table.Name = GetTable(false).GetDBTableName(_connection);
                string query = sqlQuery.GetSql(new SqlQueryEnvironment(_connection, from.UseSchema));
                Adapter.UpdateMetadataInfQuery(query, sqlParameters2Execution, _rowId, true);
                BaseExternalDataProvider.PrintLog(query, sqlParameters2Execution, from);
                _count = dataLoadLocal.DirectExecuteNonQueryWithReRunQuery(query,
                    sqlParameters2Execution.ToColumnValueList());
                return;
            }

            // Otherwise only the select part runs on the source, and each row is copied through a
            // RemoteRecordSaver.
            var sourceSelect = sqlQuery.From as SqlSelect;
            var sqlFastInsert = new SqlFastInsert(GetTable(false).GetDBTableName(from), false);
            // Saver columns mirror the query columns in order, and row values are read by
            // position, so the select column order must match.
            foreach (var sqlColumn in sqlQuery.Columns)
            {
                sqlFastInsert.AddColumn(sqlColumn.Name, sqlColumn.Type);
            }

            var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
            var remoteRecordSaver = new RemoteRecordSaver(Adapter.State.Saver, GetTable(false).GetDBTableName(from),
                dataLoad, sqlFastInsert.Columns.ToColumnDescriptionList(), false);
            var sqlFastQuery = sourceSelect.GetSql(from);
            Adapter.UpdateMetadataInfQuery(sqlFastQuery, sqlParameters2Execution, _rowId, true);
            using (var sourceConnection = ConnectionManager.GetDBConnection(from))
            {
                ConnectionManager.OpenConnection(sourceConnection, from);
                var parameters = QueryUtils.ConvertParamToContainer(sqlParameters2Execution);
                BaseExternalDataProvider.PrintLog(sqlFastQuery, sqlParameters2Execution, from);
                using (var dataReader = QueryUtils.ExecuteReader(sourceConnection, from, sqlFastQuery, parameters))
                {
                    while (dataReader.Read())
                    {
                        // The buffer is sized from the select's column count, and values are added
                        // with the job's session id.
                        var values = new object[sourceSelect.Columns.Count];
                        dataReader.GetValues(values);
                        remoteRecordSaver.AddEvent(values, _job.SessionId);
                        _count++;
                    }
                }
            }

            // Writes the collected rows after the source reader and connection have been disposed.
            remoteRecordSaver.Save();
        }

        public override void AfterLoad(ConnectionContainer connection)
        {
        }

        public override void WriteLog(ConnectionContainer connection)
        {
        }

        /// <summary>
        /// Writes the row count and elapsed time to the statistics and to the connection's metadata
        /// row.
        /// </summary>
        public override void EndLoad(ConnectionContainer connection)
        {
            ((ItemInformation) _info).TotalCount = _count;
            _infoContainer.ResultCount = _count;
            _info.TotalExecutionTime = _watch.Elapsed;
            Adapter.UpdateMetadataInfResult(_count, _rowId);
            if (_job.SaveValues)
            {
                // The history entry is filled when rows were loaded or the container does not keep
                // its date. Entries left unfilled keep an empty DocumentId and are skipped by
                // StoryHistoryDate.
                if (_count > 0 || !_container.KeepDate)
                {
                    _rowIds[_rowId].DocumentId = _task.Event;
                    _rowIds[_rowId].Time = _container.Settings.EndDate;
                    _rowIds[_rowId].Second = _container.Settings.EndDate;
                    _rowIds[_rowId].Connection = connection.Connection.ConnectionString;
                }
            }

            // In All mode (fail only when all connections fail), each connection's metadata row is marked successful as
            // soon as it finishes, because a later connection's failure must not roll it back.
            if (_dataSource.IsMultipleConnection && _dataSource.FailureCondition == EConnectionFailure.All)
            {
                NewSQLAdapter.UpdateMetadataInfSuccess(_infoContainer, _watch.Elapsed, _rowId);
            }

            // A finished connection clears _allConnectionFailed and marks that the first run is
            // over.
            _allConnectionFailed = false;
            _firstRun = false;
        }

        /// <summary>
        /// Logs the error, stores it on the info container, and zeroes the statistics count.
        /// </summary>
        public override bool OnError(ConnectionContainer connection, Exception e)
        {
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, e.Message, e));
            _infoContainer.Error = e;
            _info.TotalExecutionTime = _watch.Elapsed;
            ((ItemInformation) _info).TotalCount = 0;
            // In All mode (fail only when all connections fail), only the failing connection's row is marked as failed, and
            // false is returned so the remaining connections are still processed. In other modes
            // every recorded row gets the error and true is returned.
            if (_dataSource.IsMultipleConnection && _dataSource.FailureCondition == EConnectionFailure.All)
            {
                NewSQLAdapter.UpdateMetadataInfError(e, _rowId, _watch.Elapsed, _container, _infoContainer, Step);
                return false;
            }

            // Outside All mode the error also goes to this class's logger, and every metadata row
            // recorded so far gets it, including rows of connections that had already finished.
            _logger.Error(("Can`t calculate metric " + _task.Document.Name), e);
            foreach (var pair in _rowIds)
            {
                NewSQLAdapter.UpdateMetadataInfError(e, pair.Key, _watch.Elapsed, _container, _infoContainer, Step);
            }

            return true;
        }

        /// <summary>
        /// The overwrite range is the loaded window aligned to the storage document's granulation.
        /// It is recorded on the info container even during an initial load, but rows are only
        /// deleted in Overwrite mode.
        /// </summary>
        public override void DeleteOldData()
        {
            var deleteRange = GetDeleteRange(_infoContainer, _task);
            _infoContainer.StartOverwriteDate = deleteRange.From;
            _infoContainer.EndOverwriteDate = deleteRange.To;
            if (_initialLoad)
                return;

            var document = GetStorageDocument(_task);
            if (document.StorageSettings != null && document.StorageSettings.SaveToMetricsMart ==
                EEventSavingMode.Overwrite)
            {
                _infoContainer.OverwriteCount = DeleteOldItems(_task, _infoContainer);
            }
        }

        /// <summary>
        /// Copies the temporary table into the real table in one statement. It is skipped during an
        /// initial load, because LoadData already wrote to the table GetTable returned.
        /// </summary>
        public override void SaveNewData()
        {
            if (_initialLoad)
                return;

            var dimensions = GetDimensionHolder(_task);
            var dataLoadQuery = CreateInsertToTableQuery(_tempTable, GetTable(true), dimensions, false);
            _dataLoad.DirectExecuteNonQuery(dataLoadQuery.GetSql(_dataLoad.DataConnectionInformation),
                new List<ColumnValue>(), false);
        }

        public override void DeleteHistoryData()
        {
        }

        public override void StoryHistoryDate()
        {
            var isFirstRecord = true;
            foreach (var metadata in _rowIds)
            {
                // Success is written for the row of a single connection, and for every row in
                // multi-connection Any mode; under All a failed row keeps its error. Operator
                // precedence groups the condition as (isFirstRecord && single) || (multiple && Any).
                if (isFirstRecord && !_dataSource.IsMultipleConnection || _dataSource.IsMultipleConnection &&
                    _dataSource.FailureCondition == EConnectionFailure.Any)
                {
                    NewSQLAdapter.UpdateMetadataInfSuccess(_infoContainer, _watch.Elapsed, metadata.Key);
                    isFirstRecord = false;
                }

                // Only rows that EndLoad filled are written to history, using the task's event,
                // the configured end date and the row's connection string.
                if (metadata.Value.DocumentId != Guid.Empty)
                {
                    Utils.FillData(Config,
                        new Pair<Guid, DateTime?>(_task.Event, metadata.Value.Time),
                        metadata.Value.Second, metadata.Value.Connection, _container.SaveLastEventTimeAsFrom);
                }
            }
        }

        /// <summary>
        /// Preaggregated tables are refilled only for metric pools, over the union window of all
        /// connections. Indexes are switched back on after that.
        /// </summary>
        public override void End()
        {
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, "Begin process for metric : " + _task.Document.Name));
            if (_task.Document is DataDefs.DocumentModels.MetricPool)
            {
                FillPreaggregatedTables(_task.Document, _allInterval, _task, _dataLoad);
            }

            if (_rebuildIndexes)
            {
                var doc = (IDBName) _task.Document;
                _dataLoad.SwitchExistIndexesByTableNames(new[] {doc.DBName}, true, true);
            }

            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info,
                $"End process for metric: \"{_task.Document.Name}\" time: {_watch.Elapsed} results: {_infoContainer.ResultCount}"));
            // Set last, so an exception in the preaggregation or index step leaves it false and
            // OnFinally switches the indexes back on.
            _isSuccess = true;
        }

        public override void OnFinally()
        {
            // A null _dataSource means Initialize stopped before assigning it, and so before the
            // indexes were switched off.
            if (_rebuildIndexes && !_isSuccess && _dataSource != null)
            {
                _dataLoad.SwitchExistIndexesByTableNames(new[] {((IDBName) _task.Document).DBName}, true, true);
            }

            var span = _watch.Elapsed;
            // Rows are marked successful here only when All mode is not in effect,
            // since in that mode EndLoad or OnError has already set their status. In every other
            // case only the execution time of the last row is written.
            if (_isSuccess && _dataSource.FailureCondition != EConnectionFailure.All)
            {
                foreach (var pair in _rowIds)
                {
                    NewSQLAdapter.UpdateMetadataInfSuccess(_infoContainer, span, pair.Key);
                }
            }
            else
            {
                NewSQLAdapter.UpdateMetadataInf(new List<ColumnValue>
                {
                    new ColumnValue(DbType.String, span.ToString(), "ExecutionTime")
                }, new ColumnValue(DbType.Guid, _rowId, "RowId"));
            }
        }

        private void FillPreaggregatedTables(IIdentifiable metric, DateTimeInterval allInterval, Task task,
            IDataLoad dataLoad)
        {
            var dataLoadLocal = GlobalServiceProvider.GetService<IDataLoad>();
            var metricPool = (MetricPool) metric;
            foreach (var mpatItem in metricPool.Template.Mpats)
            {
                var dateTimeInterval = NormalizeInterval(allInterval.From, allInterval.To, mpatItem.Scale);
                var dimensionHolder = GetDimensionHolder(task);
                var tempTable = CreateTempTable(dimensionHolder, dataLoad, false);
                var tempTableDbName = tempTable.GetDBTableName(dataLoad.DataConnectionInformation);
                var dataProcessingQueryBuilder = DataProcessingQueryBuilder.BuildPreaggregatedInsert(metricPool, mpatItem,
                    dateTimeInterval);
                dataProcessingQueryBuilder.Table.Name = tempTableDbName;
                var connectionInformation = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
                var sql = dataProcessingQueryBuilder.GetSql(connectionInformation);
                var sqlParameters = new List<SqlParam>();
                sqlParameters.Add(new SqlParam("@BatchId", _container.BatchId, DbType.Guid));
                dataLoadLocal.DirectExecuteNonQuery(sql, sqlParameters.ToColumnValueList());
                var dbName = mpatItem.DBName;
                var itemsWrapper = mpatItem.GetItemsHolderWrapper(metricPool);
                // Overwrite columns and the separate-range flag come from the item's own dimension
                // wrapper, not from the task's dimension holder.
                var overwriteColumn = GetOverWriteColumn(metricPool, itemsWrapper);
                var separateDateRangeByOverwriteField = GetSeparateDateRangeByOverwriteDimension(itemsWrapper);
                // Failing to clear old preaggregated rows is logged and rethrown, so the insert
                // below does not add rows next to the ones that were not deleted.
                try
                {
                    var dateFieldNames = GetDateFieldNames(task);
                    var deletedCount = dataLoadLocal.DeleteOldItems(dbName, overwriteColumn, EColumnsScheme.Metric,
                        new DateFilter(dateTimeInterval), false, dateFieldNames, _container.BatchId,
                        separateDateRangeByOverwriteField, tempTableDbName);
                    // The log shows the range as All when the pool has no time dimension;
                    // otherwise it shows the overall window, not the item's aligned one.
                    if (string.IsNullOrEmpty(((IDimensionItemsHolder) metricPool).TimeDimensionId))
                    {
                        _logger.InfoFormat("Deleted {0} items from '{1}' with time range All", deletedCount, dbName);
                    }
                    else
                    {
                        _logger.InfoFormat("Deleted {0} items from '{1}' with time range from:{2} to: {3}",
                            deletedCount, dbName, allInterval.From, allInterval.To);
                    }
                }
                catch (FaultException<ExceptionWrapFault<IxbeDorDBException>> ex)
                {
                    _logger.Error(($"Couldn't Clear Old items from ({dbName})."), ex);
                    throw;
                }

                // The final insert copies only the columns produced by the preaggregated query.
                var strings = dataProcessingQueryBuilder.Columns.Select(item => item.Name);
                var tableDescription = new TableDescription(dbName);
                var sqlInsert = CreateInsertToTableQuery(tempTable, tableDescription, strings, false);
                dataLoad.DirectExecuteNonQuery(sqlInsert.GetSql(dataLoad.DataConnectionInformation),
                    new List<ColumnValue>(), false);
            }
        }

        /// <summary>
        /// The pool template's initial granulation; GetDataLoadParameters aligns each connection's
        /// window to it.
        /// </summary>
        protected virtual ETimeInterval GetInterval(IIdentifiable metric)
        {
            return ((MetricPool)metric).Template.StorageSettings.Granulation.InitialInterval;
        }

        /// <summary>
        /// The storage settings that decide overwrite mode and the delete range come from the
        /// task's KPI template.
        /// </summary>
        protected virtual IStorableDocument GetStorageDocument(Task task)
        {
            return task.KpiSetting.Template;
        }

        protected override EColumnsScheme GetColumnsScheme()
        {
            return EColumnsScheme.Metric;
        }

        /// <summary>
        /// Always the document's DB name, and never reported as a temporary table.
        /// </summary>
        protected override string GetTableName(Task item, out bool isTempTable)
        {
            isTempTable = false;
            return ((IDBName)item.Document).DBName;
        }

        protected override List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item)
        {
            return GetOverWriteColumn(item.Document, GetDimensionHolder(item));
        }

        /// <summary>
        /// A dimension becomes an overwrite column when it is flagged OverwriteField or is mapped
        /// to the __ConnectionId element, so the connection id column is passed along with the
        /// overwrite columns.
        /// </summary>
        private List<Pair<string, ETypeKind>> GetOverWriteColumn(IIdentifiable item, IDimensionItemsHolder collection)
        {
            var result = new List<Pair<string, ETypeKind>>();
            foreach (var dimensionItem in (Collection<DimensionItem>) collection.Items)
            {
                var mappedElements = GetMapping(item).FindMappedElement(dimensionItem);
                if (dimensionItem != null)
                {
                    if (dimensionItem.OverwriteField || mappedElements.Find(tuple => tuple.Item1.Id== "__ConnectionId") != null)
                    {
                        result.Add(new Pair<string, ETypeKind>(dimensionItem.DBName, dimensionItem.Type));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when any dimension is both an overwrite field and set to separate the date range by
        /// that dimension; an empty dimension list gives false.
        /// </summary>
        protected override bool GetSeparateDateRangeByOverwriteDimension(Task item)
        {
            return GetDimensionHolder(item).Items
                .Any(i => i.OverwriteField && i.SeparateDateRangeByOverwriteDimension);
        }

        private bool GetSeparateDateRangeByOverwriteDimension(IDimensionItemsHolder item)
        {
            return item.Items.Any(i => i.OverwriteField && i.SeparateDateRangeByOverwriteDimension);
        }

        protected virtual ITimedDimensionHolder GetDimensionHolder(Task item)
        {
            return item.KpiSetting;
        }

        protected override bool IsIncludeEndDate(InfoContainer container)
        {
            return false;
        }

        /// <summary>
        /// Returns the time column when it is itself an overwrite field, or when no other dimension
        /// is. It returns null when another dimension is the overwrite field, and also when there
        /// is no time dimension.
        /// </summary>
        protected override string GetDateFieldNames(Task item)
        {
            var dimensionHolder = GetDimensionHolder(item);
            var dimensionItem = dimensionHolder.Time();
            if (dimensionItem != null)
            {
                if (dimensionItem.OverwriteField)
                {
                    return dimensionItem.DBName;
                }

                if (dimensionHolder.Items.Any(dimensionItem1 => dimensionItem1.OverwriteField))
                {
                    return null;
                }

                return dimensionItem.DBName;
            }

            return null;
        }

        /// <summary>
        /// Unlike the load window, this range is never extended into the future.
        /// </summary>
        protected DateTimeInterval GetDeleteRange(InfoContainer container, Task task)
        {
            var initialInterval = GetStorageDocument(task).StorageSettings.Granulation.InitialInterval;
            return NormalizeInterval(container.From, container.To, initialInterval);
        }

        /// <summary>
        /// The start is the start of the period containing from. The end is the nearest start time
        /// for to, moved forward one interval when that differs from to or when isExtendedToFuture
        /// is set. The non-short-circuit | evaluates both operands, which have no side effects, so
        /// it behaves like ||.
        /// </summary>
        private DateTimeInterval NormalizeInterval(DateTime from, DateTime to, ETimeInterval intervalType, bool isExtendedToFuture = false)
        {
            var periodStart = TimeIntervalUtils.GetPeriodStart(from, intervalType, 1, FirstDayOfWeek,
                null);
            var time = TimeIntervalUtils.NearestStartTime(to, intervalType,
                FirstDayOfWeek, null);
            if (!time.Equals(to) | isExtendedToFuture)
            {
                time = TimeIntervalUtils.MoveTimeInterval(intervalType, 1, time, true);
            }

            return new DateTimeInterval(periodStart, time);
        }
    }
}
