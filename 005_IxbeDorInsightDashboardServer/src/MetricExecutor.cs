/*
 * Loads metric and metric-pool data from one or more source connections into a shared staging
 * table, then copies it into the metric's storage table and, for metric pools, into its
 * pre-aggregated tables. Execute sets the execution container and loads each task's document
 * before filtering, sorting and running the tasks. ExecuteInner handles one task: it loops over
 * the source's connections, aligns each connection's date range to the metric's granulation, and
 * calls ExecuteCore, which either runs one INSERT…SELECT or streams rows through a record saver.
 * Each connection gets a metadata row recording its query, count, success or error. The source's
 * failure condition decides whether one failing connection cancels the whole metric. The remaining
 * overrides give the base class the target table, overwrite columns and delete range.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using log4net;
using IxbeDor.Insight.ApplicationResources;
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
using IxbeDor.Insight.StateEngine;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using ConnectionContainer = IxbeDor.Insight.DataDefs.ConnectionContainer;

namespace IxbeDor.Insight.DashboardServer
{
    public class MetricExecutor : ExecutorWithRewrite
    {
        /// <summary>
        /// Name of the derived field that carries a per-connection key; ExecuteCore fills it with
        /// that key and GetOverWriteColumn treats any dimension mapped from it as an overwrite
        /// column.
        /// </summary>
        private const string ConnectionIdFieldName = "__ConnectionId";

        /// <summary>
        /// Read once when the type is initialised, so week periods align to the culture's first
        /// weekday at that moment; later culture changes are not seen.
        /// </summary>
        private static readonly DayOfWeek FirstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(MetricExecutor));

        /// <summary>
        /// Passes everything to the base; no state of its own is set until Execute runs.
        /// </summary>
        public MetricExecutor(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step)
            : base(job, config, adapter, step)
        {
        }

        public override void Execute(ExecutionContainer executionContainer)
        {
            // ExecuteInner and FillPreaggregatedTables read _container, so it has to be set before
            // any task runs.
            _container = executionContainer;
            var startTime = DateTime.Now;
            Tasks.ForEach(task =>
            {
                // Documents are reloaded from the repository on every Execute, replacing whatever
                // Document each task held before.
                task.Document = Config.Repository.LoadDocument(task.Event, task.EventName, Array.Empty<string>());
            });
            FilterTasks(Tasks);
            List<SortedResultItem> sortedItems = SortRecords(Tasks);
            RunExtractors(sortedItems);
            // The logged duration covers loading, filtering, sorting and running all tasks.
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, string.Format(Resource.TaskFinish, string.Empty, Step?.Name, _job.GetTaskInfo(), Environment.MachineName, DateTime.Now - startTime)));
        }

        /// <summary>
        /// Documents that are not storable, or that have no storage settings, count as on demand,
        /// so CanExecute skips them.
        /// </summary>
        private bool isOnDemand(IIdentifiable document)
        {
            var storable = document as IStorableDocument;
            if (storable == null)
            {
                return true;
            }

            var storageSettings = storable.StorageSettings;
            return storageSettings == null || storageSettings.SaveToMetricsMart == EEventSavingMode.OnDemand;
        }

        private bool CanExecute(IIdentifiable document)
        {
            // A document passes only if it is one of the three kinds and is not on demand; a
            // MetricPool whose StorageSettings is null is skipped.
            return (document is Metric || document is MetricPool || document is IDBName) && !isOnDemand(document);
        }

        public override void ExecuteInner(Task task)
        {
            var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
            var document = task.Document;
            if (!CanExecute(document))
            {
                return;
            }

            var dbName = (IDBName)document;
            var startTime = DateTime.Now;
            // Shared per-metric record that collects the times, counts, error and temp table name
            // for this run.
            var info = _container.GetRecordContainer(document.Id, EExecuteObject.Metric, true);
            info.Name = document.Name;
            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, "Begin process for metric : " + document.Name));

            var metric = task.Document;
            bool rebuildIndexes = false;
            // The flag starts false; a StandardMetric uses its own setting and a MetricPool uses
            // its template's, before the step setting below can change it.
            if (document is StandardMetric)
            {
                rebuildIndexes = (document as StandardMetric).RebuildIndexes;
            }

            if (document is MetricPool)
            {
                rebuildIndexes = (document as MetricPool).Template.RebuildIndexes;
            }

            var metricStep = Step as MetricExecutionStep;
            if (metricStep != null)
            {
                // The step setting overrides the document: RebuildAll forces a rebuild, UseRecordSettings
                // keeps the document's flag, and any other mode turns it off.
                rebuildIndexes = metricStep.RebuildIndexesMode == ERebuildIndexesMode.RebuildAll
                                 || (metricStep.RebuildIndexesMode == ERebuildIndexesMode.UseRecordSettings && rebuildIndexes);
            }

            if (rebuildIndexes)
            {
                // Switches the target table's indexes off before loading; the finally block
                // switches them back on.
                dataLoad.SwitchExistIndexesByTableNames(new[] { dbName.DBName }, false, false);
            }

            try
            {
                // rowId stays Guid.Empty until the first metadata row is created, so a failure
                // before that reports against the empty id.
                var rowId = Guid.Empty;
                var stopwatch = Stopwatch.StartNew();
                var source = MultyDocumentExecuter.GetMapping(task.Document).GetBaseConnection();
                var connections = source.Connections;
                // A single-connection source has its lone connection wrapped in a list, so one
                // loop serves both cases.
                if (!source.IsMultipleConnection)
                {
                    connections = new List<ConnectionContainer>();
                    connections.Add(new ConnectionContainer(source.Connection));
                }

                bool connectionIdLinked = IsConnectionIdLinked(task.Document);
                var dimensionHolder = GetDimensionHolder(task);
                // One temp table serves every connection: each ExecuteCore writes into it, and
                // after the loop a single insert copies all of it into the target table.
                var tempTable = CreateTempTable(dimensionHolder, dataLoad, false);
                info.TempTableName = tempTable.GetDBTableName(dataLoad.DataConnectionInformation);
                var connectionResults = new Dictionary<Guid, MultiConnectionContainer>();
                bool allFailed = true;
                // Starts inverted, with From at MaxValue and To at MinValue, so the first Min/Max
                // replaces both ends. It grows into the union of every connection's aligned range,
                // and FillPreaggregatedTables uses that union. A connection that fails after
                // alignment still widens it.
                var allInterval = new DateTimeInterval(DateTime.MaxValue, DateTime.MinValue);

                foreach (var connectionContainer in connections)
                {
                    try
                    {
                        // From comes from stored history for this metric and connection string
                        // unless a start date is already set, history use is off and an explicit
                        // interval is defined; then the configured StartDate is used.
                        if (!_container.StartDateAllreadySet
                            && (_container.Settings.UseHistoryDate || !_container.Settings.DateIntervalIsDefined))
                        {
                            info.From = Adapter.Config.GetHistoryValue(
                                document.Id,
                                DateTime.Now,
                                _container.ExecutionPlan != null ? _container.ExecutionPlan.Scheduling : null,
                                connectionContainer.Connection.ConnectionString);
                        }
                        else
                        {
                            info.From = _container.Settings.StartDate;
                        }

                        info.To = _container.Settings.EndDate;
                        // Each connection gets its own metadata row. The row id keys
                        // connectionResults, so the success, error and FillData steps address rows
                        // per connection.
                        rowId = NewSQLAdapter.AddMetaDataInfo(_container, info, Step, null);
                        connectionResults.Add(rowId, new MultiConnectionContainer());

                        var interval = GetInterval(metric);
                        // Both ends are aligned to the metric's initial interval. The start moves
                        // back to the start of its period. The end moves to the nearest period
                        // start, and one interval further unless that nearest start equals To.
                        var periodStart = TimeIntervalUtils.GetPeriodStart(info.From, interval, 1, FirstDayOfWeek, null);
                        var periodEnd = TimeIntervalUtils.NearestStartTime(info.To, interval, FirstDayOfWeek, null);
                        if (!periodEnd.Equals(info.To))
                        {
                            periodEnd = TimeIntervalUtils.MoveTimeInterval(interval, 1, periodEnd, true);
                        }

                        allInterval.FromTicks = Math.Min(allInterval.FromTicks, periodStart.Ticks);
                        allInterval.ToTicks = Math.Max(allInterval.ToTicks, periodEnd.Ticks);
                        // Keyed by the metric name, so each connection overwrites the previous
                        // entry; after the loop it holds the last range computed.
                        info.RecordTimes[metric.Name] = new Pair<DateTime, DateTime>(periodStart, periodEnd);
                        info.TimeFieldName = metric.Name;

                        var parameters = new List<SqlParam>();
                        // @BatchId is the only value supplied; ExecuteCore passes on only the
                        // parameters that the generated insert references.
                        parameters.Add(new SqlParam("@BatchId", _container.BatchId, DbType.Guid));

                        // Rows written into the temp table for this connection: affected rows on
                        // the single-query path, rows read on the streaming path.
                        int resultCount = ExecuteCore(document, parameters, rowId, periodStart, periodEnd, connectionContainer, tempTable, source, connectionIdLinked);

                        var metricInfo = Adapter.Statistics.GetMetricInfo(document.Id);
                        ((ItemInformation)metricInfo).TotalCount = resultCount;
                        info.ResultCount = resultCount;
                        metricInfo.TotalExecutionTime = DateTime.Now - startTime;
                        Adapter.UpdateMetadataInfResult(resultCount, rowId);

                        if (_job.SaveValues)
                        {
                            // Per-connection data for FillData is kept only when values are saved
                            // and either rows were found or KeepDate is off; otherwise DocumentId
                            // is not set here and the later loop skips that row.
                            if (resultCount > 0 || !_container.KeepDate)
                            {
                                connectionResults[rowId].DocumentId = task.Event;
                                connectionResults[rowId].Time = _container.Settings.EndDate;
                                connectionResults[rowId].Second = _container.Settings.EndDate;
                                connectionResults[rowId].Connection = connectionContainer.Connection.ConnectionString;
                            }
                        }

                        // Under the All condition, or with a single connection, the row is marked
                        // successful right away. Under Any, marking waits until every connection
                        // has loaded.
                        if (source.FailureCondition == EConnectionFailure.All || !source.IsMultipleConnection)
                        {
                            NewSQLAdapter.UpdateMetadataInfSuccess(info, stopwatch.Elapsed, rowId);
                        }

                        // One successful connection is enough to clear allFailed, which gates the
                        // copy into the target table.
                        allFailed = false;
                    }
                    catch (Exception ex)
                    {
                        // On failure the metric's count is reset to zero, and the error is written
                        // to this connection's row.
                        var metricInfo = Adapter.Statistics.GetMetricInfo(document.Id);
                        metricInfo.TotalExecutionTime = DateTime.Now - startTime;
                        ((ItemInformation)metricInfo).TotalCount = 0;
                        info.Error = ex;
                        NewSQLAdapter.UpdateMetadataInfError(ex, rowId, stopwatch.Elapsed, _container, info, Step);

                        // With a multi-connection source under the All condition, the error stays
                        // recorded and the loop goes on to the next connection.
                        if (source.IsMultipleConnection)
                        {
                            if (source.FailureCondition == EConnectionFailure.Any)
                            {
                                // Under Any, one failure fails the whole metric. Every row created
                                // so far, including this one, gets the error, and the thrown
                                // exception cancels the run; the finally block still restores
                                // indexes.
                                foreach (var pair in connectionResults)
                                {
                                    NewSQLAdapter.UpdateMetadataInfError(ex, pair.Key, stopwatch.Elapsed, _container, info, Step);
                                }

                                throw new WinApp.ServerException("Cancel execution.", ex);
                            }
                        }
                        else
                        {
                            // With a single connection, the error is logged and rethrown only when
                            // the container cancels on any failing step; otherwise execution goes
                            // on after the loop with allFailed still true.
                            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Error, ex.Message, ex));
                            _logger.Error("Can`t calculate sub metric " + document, ex);
                            if (_container.CancelExecutionIfAnyStepFails)
                            {
                                throw new WinApp.ServerException("Cancel execution.", ex);
                            }
                        }
                    }
                }

                // Under All, the metric fails only when every connection failed, and the exception
                // carries no message. An empty connection list also leaves allFailed true.
                if (source.IsMultipleConnection && source.FailureCondition == EConnectionFailure.All && allFailed)
                {
                    throw new Exception();
                }

                if (!allFailed)
                {
                    // BeforeExecute runs before the copy, so rows in the overwrite window are
                    // deleted before the staged rows are inserted into the target.
                    var holder = GetDimensionHolder(task);
                    var targetTable = new TableDescription(((IDBName)holder).DBName);
                    var insertQuery = CreateInsertToTableQuery(tempTable, targetTable, (IDimensionItemsHolder)holder, false);
                    BeforeExecute(task, info);
                    dataLoad.DirectExecuteNonQuery(SqlLayerExtensions.GetSql(insertQuery, dataLoad.DataConnectionInformation), new List<ColumnValue>(), false);
                    AfterExecute(task, info);

                    bool isFirst = true;
                    // The row of a single connection is marked successful again here; under FailIfAny
                    // every row is, since under FailIfAll the successful rows were already marked inside
                    // the loop and a failed one keeps its error.
                    foreach (var pair in connectionResults)
                    {
                        if (isFirst && !source.IsMultipleConnection || (source.IsMultipleConnection && source.FailureCondition == EConnectionFailure.Any))
                        {
                            NewSQLAdapter.UpdateMetadataInfSuccess(info, stopwatch.Elapsed, pair.Key);
                            isFirst = false;
                        }

                        // Rows whose DocumentId was not set above are skipped. FillData receives
                        // the event id, the end date and the row's connection string.
                        if (pair.Value.DocumentId != Guid.Empty)
                        {
                            Utils.FillData(Config, new Pair<Guid, DateTime?>(task.Event, pair.Value.Time), pair.Value.Second, pair.Value.Connection, _container.SaveLastEventTimeAsFrom);
                        }
                    }
                }

                if (document is MetricPool)
                {
                    // Runs inside the try, after the target insert, so the pool's indexes are
                    // restored only after the pre-aggregated tables are filled.
                    FillPreaggregatedTables(document, allInterval, task, dataLoad);
                }
            }
            finally
            {
                // Indexes switched off before loading are switched back on here, also when the
                // load fails or is cancelled.
                if (rebuildIndexes)
                {
                    dataLoad.SwitchExistIndexesByTableNames(new[] { dbName.DBName }, true, true);
                }
            }

            ServerLoggerWrap.AddToLog(new LogItem(EMessageLevel.Info, string.Format("End process for metric: \"{0}\" time: {1} results: {2}", metric.Name, DateTime.Now - startTime, info.ResultCount)));
        }

        /// <summary>
        /// Handles each pre-aggregated item of the pool's template in turn. It aligns the union
        /// interval to the item's scale and fills a fresh temp table with an aggregating insert
        /// over the pool data. It then deletes the overlapping rows in the item's table and copies
        /// the temp rows in.
        /// </summary>
        private void FillPreaggregatedTables(IIdentifiable metric, DateTimeInterval allInterval, Task task, IDataLoad dataLoad)
        {
            var serviceDataLoad = GlobalServiceProvider.GetService<IDataLoad>();
            var pool = (MetricPool)metric;
            foreach (MpatItem mpat in pool.Template.Mpats)
            {
                var scale = mpat.Scale;
                // Same alignment as in ExecuteInner but by the item's scale, so a coarser scale
                // widens the range to whole periods of that scale.
                var periodStart = TimeIntervalUtils.GetPeriodStart(allInterval.From, scale, 1, FirstDayOfWeek, null);
                var periodEnd = TimeIntervalUtils.NearestStartTime(allInterval.To, scale, FirstDayOfWeek, null);
                if (!periodEnd.Equals(allInterval.To))
                {
                    periodEnd = TimeIntervalUtils.MoveTimeInterval(scale, 1, periodEnd, true);
                }

                var holder = GetDimensionHolder(task);
                // A new temp table for each item, built from the task's dimension holder.
                var tempTable = CreateTempTable(holder, dataLoad, false);
                string tempTableName = tempTable.GetDBTableName(dataLoad.DataConnectionInformation);
                var interval = new DateTimeInterval(periodStart, periodEnd);

                var preaggregatedInsert = DataProcessingQueryBuilder.BuildPreaggregatedInsert(pool, mpat, interval);
                // The generated insert is retargeted from its default table to this item's temp
                // table.
                preaggregatedInsert.Table.Name = tempTableName;
                var connectionInformation = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
                string sql = SqlLayerExtensions.GetSql(preaggregatedInsert, connectionInformation);
                var parameters = new List<SqlParam>();
                parameters.Add(new SqlParam("@BatchId", _container.BatchId, DbType.Guid));
                serviceDataLoad.DirectExecuteNonQuery(sql, parameters.ToColumnValueList(), false);

                string mpatTableName = mpat.DBName;
                var itemsHolder = mpat.GetItemsHolderWrapper(pool);
                // The overwrite columns and the separate-range flag come from the item's own
                // holder wrapper, not from the task's holder.
                var overwriteColumns = GetOverWriteColumn(pool, itemsHolder);
                bool separateDateRange = GetSeparateDateRangeByOverwriteDimension(itemsHolder);

                // A failed delete of old rows is logged and rethrown, so the insert does not run
                // and overlapping rows are not duplicated.
                try
                {
                    string dateFieldNames = GetDateFieldNames(task);
                    int deletedCount = serviceDataLoad.DeleteOldItems(mpatTableName, overwriteColumns, EColumnsScheme.Metric, new DateFilter(interval), false, dateFieldNames, _container.BatchId, separateDateRange, tempTableName);
                    // Only the log text depends on whether the pool has a time dimension; the
                    // delete always uses the aligned interval.
                    if (string.IsNullOrEmpty(((IDimensionItemsHolder)pool).TimeDimensionId))
                    {
                        _logger.InfoFormat("Deleted {0} items from '{1}' with time range All", deletedCount, mpatTableName);
                    }
                    else
                    {
                        _logger.InfoFormat("Deleted {0} items from '{1}' with time range from:{2} to: {3}", deletedCount, mpatTableName, allInterval.From, allInterval.To);
                    }
                }
                catch (FaultException<ExceptionWrapFault<IxbeDorDBException>> ex)
                {
                    _logger.Error(string.Format("Couldn't Clear Old items from ({0}).", mpatTableName), ex);
                    throw;
                }

                // The copy uses the column names of the aggregating insert, so it moves exactly
                // the columns that insert filled.
                IEnumerable<string> columnNames = preaggregatedInsert.Columns.Select(item => item.Name);
                var targetTable = new TableDescription(mpatTableName);
                var insertQuery = CreateInsertToTableQuery(tempTable, targetTable, columnNames, false);
                dataLoad.DirectExecuteNonQuery(SqlLayerExtensions.GetSql(insertQuery, dataLoad.DataConnectionInformation), new List<ColumnValue>(), false);
            }
        }

        protected virtual ETimeInterval GetInterval(IIdentifiable metric)
        {
            // The cast requires a MetricPool; any other document type raises InvalidCastException.
            // Subclasses may override this method.
            return ((MetricPool)metric).Template.StorageSettings.Granulation.InitialInterval;
        }

        /// <summary>
        /// Loads one connection's rows into the given temp table and returns the count. It stamps
        /// the connection key into the pool's connection-id field, builds the pool insert for the
        /// aligned period, keeps only the parameters that insert uses, then runs either one
        /// statement or a read-and-save loop.
        /// </summary>
        protected virtual int ExecuteCore(IIdentifiable kpiSettings, IEnumerable<SqlParam> parameters, Guid rowId, DateTime periodStart, DateTime periodEnd, ConnectionContainer connectionContainer, TableDescription tableName, DataSource source, bool connectionIdLinked)
        {
            if (kpiSettings == null)
            {
                throw new ArgumentNullException("kpiSettings");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var connectionInformation = GlobalServiceProvider.GetService<IDataLoad>().DataConnectionInformation;
            var project = new Project(Config.GetCurrentProject, Config.Repository, (IxbeDor.Insight.DataDefs.Project.LocalizationTables)null, (IFilePathSettings)null);
            var pool = (MetricPool)kpiSettings;
            // Only the first root source's derived fields are searched for the connection-id
            // field.
            var derivedFields = pool.Template.DBMapping.RootSources[0].DerivedFields;
            var connectionIdField = derivedFields.FirstOrDefault(field => field.Name == ConnectionIdFieldName);

            string keyValue = string.Empty;
            // A key is resolved only for a multi-connection source with a key query whose
            // connection id is linked; in every other case the key stays an empty string. A
            // Constant key uses the KeyQuery text itself; any other type runs KeyQuery on the
            // source connection and takes the scalar as a string.
            bool useKeyQuery = source.IsMultipleConnection && source.KeyQueryType != EKeyQueryType.None;
            if (useKeyQuery && connectionIdLinked)
            {
                if (source.KeyQueryType == EKeyQueryType.Constant)
                {
                    keyValue = connectionContainer.KeyQuery;
                }
                else
                {
                    keyValue = SqlDirectQueryExecutor.ExecuteScalar(connectionContainer.Connection, connectionContainer.KeyQuery, null, null, null).ToString();
                }
            }

            if (connectionIdField != null)
            {
                // The field's expression is replaced with a constant before the insert is built,
                // so this connection's rows carry its key. This changes the document's mapping in
                // place, and the last connection's key is what remains.
                var constant = new Constant(keyValue, source.KeyQueryReturnType);
                connectionIdField.TransformationExpression = new MathExpression(new[] { constant });
            }

            var onDemandTables = _container.GetOnDemandTables();
            var insert = DataProcessingQueryBuilder.BuildMetricPoolInsert(project, pool, new DateTimeInterval(periodStart, periodEnd), EDatabaseType.Unknown_Database, (ConfigurationSettings)null, (DateTimeOffset?)null, onDemandTables);

            var allParameters = parameters.ToList();
            var usedParameters = new List<SqlParam>();
            // Matching is by suffix: an insert parameter named BatchId matches "@BatchId". Insert
            // parameters with no match get no value, and supplied parameters the insert does not
            // use are dropped.
            foreach (var parameter in insert.GetParameters())
            {
                var found = allParameters.Find(sqlParameter => sqlParameter.Name.EndsWith(parameter.Name));
                if (found != null)
                {
                    usedParameters.Add(found);
                }
            }

            // When the source and the data store allow it, the whole insert runs as one statement
            // on the data-load connection, straight into the temp table. Its SQL and parameters
            // are recorded on the metadata row and logged.
            if (QueryExtensions.CanMakeSingleQuery(connectionContainer.Connection, connectionInformation, null))
            {
                var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
                insert.Table.Name = tableName.GetDBTableName(connectionInformation);
                string sql = insert.GetSql(new SqlQueryEnvironment(connectionInformation, connectionContainer.Connection.UseSchema));
                Adapter.UpdateMetadataInfQuery(sql, usedParameters, rowId, true);
                BaseExternalDataProvider.PrintLog(sql, usedParameters, connectionContainer.Connection);
                return dataLoad.DirectExecuteNonQueryWithReRunQuery(sql, usedParameters.ToColumnValueList());
            }

            // Otherwise rows are read from the source connection and streamed into the temp table
            // through a RemoteRecordSaver whose columns mirror the insert's columns.
            var select = insert.From as SqlSelect;
            var fastInsert = new SqlFastInsert(tableName.TableName, false);
            foreach (var column in insert.Columns)
            {
                fastInsert.AddColumn(column.Name, column.Type, null);
            }

            var saverDataLoad = GlobalServiceProvider.GetService<IDataLoad>();
            var saver = new RemoteRecordSaver(Adapter.State.Saver, tableName.GetDBTableName(connectionContainer.Connection), saverDataLoad, fastInsert.Columns.ToColumnDescriptionList(), false);
            int count = 0;
            string selectSql = SqlLayerExtensions.GetSql(select, connectionContainer.Connection);
            Adapter.UpdateMetadataInfQuery(selectSql, usedParameters, rowId, true);

            using (IDbConnection connection = ConnectionManager.GetDBConnection(connectionContainer.Connection))
            {
                ConnectionManager.OpenConnection(connection, connectionContainer.Connection);
                var parameterContainers = QueryUtils.ConvertParamToContainer(usedParameters);
                BaseExternalDataProvider.PrintLog(selectSql, usedParameters, connectionContainer.Connection);
                using (IDataReader reader = QueryUtils.ExecuteReader(connection, connectionContainer.Connection, selectSql, parameterContainers))
                {
                    while (reader.Read())
                    {
                        // Values are read by position, so the select's column order has to match
                        // the insert's column order.
                        var values = new object[select.Columns.Count];
                        reader.GetValues(values);
                        saver.AddEvent(values, Job.SessionId);
                        count++;
                    }
                }
            }

            // Save runs after the reader and connection are disposed; the returned count is the
            // number of rows read.
            saver.Save();
            return count;
        }

        /// <summary>
        /// Stores the aligned delete window on the container. Only in Overwrite mode are old rows
        /// deleted, with their count recorded; in other modes existing rows are kept.
        /// </summary>
        protected override void BeforeExecute(Task task, InfoContainer container)
        {
            DateTime to;
            container.StartOverwriteDate = GetDeleteRange(container, out to, task);
            container.EndOverwriteDate = to;
            var storageDocument = GetStorageDocument(task);
            if (storageDocument.StorageSettings != null && storageDocument.StorageSettings.SaveToMetricsMart == EEventSavingMode.Overwrite)
            {
                container.OverwriteCount = DeleteOldItems(task, container);
            }
        }

        /// <summary>
        /// Nothing runs after the copy into the target table.
        /// </summary>
        protected override void AfterExecute(Task task, InfoContainer container)
        {
        }

        protected virtual IStorableDocument GetStorageDocument(Task task)
        {
            // Storage settings, and with them the delete granulation, come from the KPI setting's
            // template.
            return task.KpiSetting.Template;
        }

        protected override EColumnsScheme GetColumnsScheme()
        {
            return EColumnsScheme.Metric;
        }

        protected override string GetTableName(Task item, out bool isTempTable)
        {
            isTempTable = false;
            // The target is always the document's own DBName, never a temp table.
            return ((IDBName)item.Document).DBName;
        }

        protected override List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item)
        {
            return GetOverWriteColumn(item.Document, (IDimensionItemsHolder)GetDimensionHolder(item));
        }

        /// <summary>
        /// Lists the name and type of each dimension that takes part in overwriting.
        /// </summary>
        private List<Pair<string, ETypeKind>> GetOverWriteColumn(IIdentifiable item, IDimensionItemsHolder collection)
        {
            var result = new List<Pair<string, ETypeKind>>();
            foreach (DimensionItem dimension in collection.Items)
            {
                var mappedElements = MultyDocumentExecuter.GetMapping(item).FindMappedElement(dimension);
                if (dimension != null)
                {
                    if (!dimension.OverwriteField)
                    {
                        // A dimension without the overwrite flag is still included when it is
                        // mapped from the connection-id field.
                        if (mappedElements.Find(tuple => tuple.Item1.Id == ConnectionIdFieldName) == null)
                        {
                            continue;
                        }
                    }

                    result.Add(new Pair<string, ETypeKind>(dimension.DBName, dimension.Type));
                }
            }

            return result;
        }

        protected override bool GetSeparateDateRangeByOverwriteDimension(Task item)
        {
            // True when any dimension is both an overwrite field and marked to separate date
            // ranges.
            return GetDimensionHolder(item).Items.Any(i => i.OverwriteField && i.SeparateDateRangeByOverwriteDimension);
        }

        private bool GetSeparateDateRangeByOverwriteDimension(IDimensionItemsHolder item)
        {
            // Same test as above on a given holder; FillPreaggregatedTables uses it for an item's
            // wrapper.
            return item.Items.Any(i => i.OverwriteField && i.SeparateDateRangeByOverwriteDimension);
        }

        protected virtual ITimedDimensionHolder GetDimensionHolder(Task item)
        {
            // By default the dimensions come from the task's KPI setting; subclasses may override
            // this.
            return item.KpiSetting;
        }

        protected override bool IsIncludeEndDate(InfoContainer container)
        {
            // GetDeleteRange returns an end that is a period start, so treating the end as
            // excluded leaves that next period's rows in place.
            return false;
        }

        protected override string GetDateFieldNames(Task item)
        {
            // Examples: a time dimension flagged overwrite returns its name; a time dimension
            // unflagged while another dimension is flagged returns null; a time dimension with no
            // flagged dimension returns its name; no time dimension returns null.
            var holder = GetDimensionHolder(item);
            var timeDimension = DocumentsExtensions.Time(holder);
            if (timeDimension != null)
            {
                if (timeDimension.OverwriteField)
                {
                    return timeDimension.DBName;
                }

                if (holder.Items.Any(dimensionItem => dimensionItem.OverwriteField))
                {
                    return null;
                }

                return timeDimension.DBName;
            }

            return null;
        }

        protected override DateTime GetDeleteRange(InfoContainer container, out DateTime to, Task task)
        {
            // Same alignment as in ExecuteInner, using the storage document's initial interval:
            // From goes back to its period start, and To goes to a period start at or past it.
            var interval = GetStorageDocument(task).StorageSettings.Granulation.InitialInterval;
            var from = TimeIntervalUtils.GetPeriodStart(container.From, interval, 1, FirstDayOfWeek, null);
            var end = TimeIntervalUtils.NearestStartTime(container.To, interval, FirstDayOfWeek, null);
            if (!end.Equals(container.To))
            {
                end = TimeIntervalUtils.MoveTimeInterval(interval, 1, end, true);
            }

            to = end;
            return from;
        }
    }
}
