/*
 * Loads data for one task's document as an abstract execution step: the base keeps the shared
 * state, and subclasses supply the load phases (connections, load, after-load, end, error, delete
 * and save) and the table-naming hooks. Init has to run before the helpers, because it starts the
 * timer, fetches the IDataLoad service and its connection, reads the on-demand and connection-id
 * flags from the document's mapping, and registers the record's info container. The shared helpers
 * create and register temp tables, build INSERT…SELECT queries, delete rows in an overwrite range,
 * and truncate the temp table after a deadlock. CanApplyOptimization decides on a first run
 * whether rows can go straight into the real table.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;


namespace IxbeDor.Insight.DashboardServer
{
    public abstract class Exec
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(Exec));

        protected Dictionary<Guid, MultiConnectionContainer> _rowIds = new Dictionary<Guid, MultiConnectionContainer>();
        protected JobSettings _job;
        protected ExecutionContainer _container;
        protected Task _task;
        protected InfoContainer _infoContainer;
        protected bool _rebuildIndexes;
        protected bool _connectionIdLinked;
        protected bool _isOnDemandRecord;
        protected IDataLoad _dataLoad;
        /// <summary>
        /// Starts true, so unless a subclass clears it, AfterLoadAll treats every connection of a
        /// multi-connection source as failed.
        /// </summary>
        protected bool _allConnectionFailed = true;
        /// <summary>
        /// CanApplyOptimization does nothing once this is false, so the optimization is only
        /// considered on the first run.
        /// </summary>
        protected bool _firstRun = true;
        protected Stopwatch _watch;
        protected DataSource _dataSource;
        /// <summary>
        /// GetTable(false) returns this table and GetTable(true) returns _tableWithData;
        /// DeleteLoadedData truncates only this one.
        /// </summary>
        protected TableDescription _tempTable;
        protected TableDescription _tableWithData;
        protected ConnectionInformation _connection;

        /// <summary>
        /// When set, the next ThrowExceptionForTest call clears it and throws a
        /// TestDeadLockException, so the simulated deadlock fires only once.
        /// </summary>
        protected bool _thr;
        protected Guid _rowId;
        /// <summary>
        /// Set to true by ApplyOptimization inside CanApplyOptimization, together with
        /// _rebuildIndexes.
        /// </summary>
        protected bool _initialLoad;
        protected bool _isSuccess;


        /// <summary>
        /// The constructor only stores its arguments; service lookup and the container registration
        /// wait until Init.
        /// </summary>
        protected Exec(JobSettings job, SQLConfig config, NewSQLAdapter adapter, ExecutionStep step, ExecutionContainer container, Task task)
        {
            Config = config;
            Adapter = adapter;
            Step = step;
            _job = job;

            _container = container;
            _task = task;
        }
        protected SQLConfig Config { get; private set; }
        protected NewSQLAdapter Adapter { get; private set; }
        protected ExecutionStep Step { get; private set; }
        protected abstract EExecuteObject DocumentType { get; }

        protected abstract string EventName { get; }

        /// <summary>
        /// Needs a non-null _task.Document that is a MetricPool or an IDBMappingDocument, since the
        /// mapping helpers cast it.
        /// </summary>
        public virtual void Init()
        {
            _watch = Stopwatch.StartNew();

            _dataLoad = GlobalServiceProvider.GetService<IDataLoad>();
            _connection = _dataLoad.DataConnectionInformation;

            // For a MetricPool the saving mode comes from its Template rather than from the pool
            // itself.
            _isOnDemandRecord = IsOndemand(GetDBMapping(_task.Document));

            _connectionIdLinked = IsConnectionIdLinked(_task.Document);
            // The record container is keyed by document id and by the subclass's DocumentType, and
            // it takes this step's EventName and the task's event name as its time field.
            _infoContainer = _container.GetRecordContainer(_task.Document.Id, DocumentType, true);
            _infoContainer.Name = EventName;
            _infoContainer.TimeFieldName = _task.EventName;
        }

        public Stopwatch Watch
        {
            get { return _watch; }
        }
        public ConnectionInformation Connection
        {
            get { return _connection; }
        }

        public abstract bool Initialize();
        public abstract List<ConnectionContainer> GetConnections();
        public abstract void GetDataLoadParameters(ConnectionContainer information);
        public abstract void LoadData(ConnectionContainer connection);
        public abstract void AfterLoad(ConnectionContainer connection);
        public abstract void WriteLog(ConnectionContainer connection);
        public abstract void EndLoad(ConnectionContainer connection);
        public abstract bool OnError(ConnectionContainer connection, Exception e);
        public abstract void DeleteOldData();
        public abstract void SaveNewData();
        public abstract void DeleteHistoryData();
        /// <summary>
        /// Either table may still be null if a subclass has not assigned it yet.
        /// </summary>
        public virtual TableDescription GetTable(bool real = true)
        {
            if (real)
            {
                return _tableWithData;
            }
            else
            {
                return _tempTable;
            }
        }
        protected bool IsOndemand(IDBMappingDocument record)
        {
            // Both OnDemand and DontSave count as on-demand saving.
            return record.SaveEventToRepository == EEventSavingMode.OnDemand ||
                   record.SaveEventToRepository == EEventSavingMode.DontSave;
        }
        /// <summary>
        /// True when the main mapping has a find-from-source mapping named "__ConnectionId";
        /// CanApplyOptimization relies on this before optimizing a multi-connection source.
        /// </summary>
        protected bool IsConnectionIdLinked(IIdentifiable document)
        {
            var mainSourceMapping = GetMapping(document);
            return mainSourceMapping.HasFindFromSourceMapping("__ConnectionId");
        }
        /// <summary>
        /// A MetricPool resolves through its Template; any other document must implement
        /// IDBMappingDocument, or the cast throws InvalidCastException.
        /// </summary>
        protected DBMapping GetMapping(IIdentifiable document)
        {
            if (document is MetricPool)
            {
                return ((MetricPool)document).Template.DBMapping;
            }
            return ((IDBMappingDocument)document).DBMapping;
        }
        protected IDBMappingDocument GetDBMapping(IIdentifiable document)
        {
            if (document is MetricPool)
            {
                return ((MetricPool)document).Template;
            }
            return ((IDBMappingDocument)document);
        }
        protected abstract string GetDateFieldNames(Task item);
        protected abstract List<Pair<string, ETypeKind>> GetOverWriteColumn(Task item);
        protected abstract bool GetSeparateDateRangeByOverwriteDimension(Task item);
        protected abstract bool IsIncludeEndDate(InfoContainer container);
        protected abstract EColumnsScheme GetColumnsScheme();
        /// <summary>
        /// Besides creating the table, it records it in CreatedRecordTable and registers it as the
        /// on-demand table for the holder, so the container tracks it.
        /// </summary>
        protected TableDescription CreateTempTable(IDimensionItemsHolder dimensionItemsHolder, IDataLoad dataLoad, bool createIdColumn = false)
        {
            if (dimensionItemsHolder == null) throw new ArgumentNullException("dimensionItemsHolder");
            if (dataLoad == null) throw new ArgumentNullException("dataLoad");

            var result = dataLoad.CreateDataLoadTable(dimensionItemsHolder, createIdColumn);

            _container.CreatedRecordTable.Add(result);

            _container.AddOnDemandTable(dimensionItemsHolder, result);

            return result;
        }

        /// <summary>
        /// Throws only for a multi-connection source whose failure condition is All when no
        /// connection cleared _allConnectionFailed, wrapping the task's last exception;
        /// single-connection sources pass through.
        /// </summary>
        public void AfterLoadAll()
        {
            if (_dataSource.IsMultipleConnection && _dataSource.FailureCondition == EConnectionFailure.All && _allConnectionFailed)
            {
                throw new ServerException("Cancel execution.", _task.LastException);
            }
        }


        /// <summary>
        /// Copies every dimension column plus "__BatchId"; for example, items with DBNames A and B
        /// give the columns A, B, __BatchId.
        /// </summary>
        protected virtual SqlInsert CreateInsertToTableQuery(TableDescription sourceTable, TableDescription resultTable, IDimensionItemsHolder dimensionItemsHolder, bool distinct = false)
        {
            if (dimensionItemsHolder == null) throw new ArgumentNullException("dimensionItemsHolder");

            var columnNames =
                dimensionItemsHolder.Items.Select(item => item.DBName).Concat("__BatchId").ToArray();

            return CreateInsertToTableQuery(sourceTable, resultTable, columnNames, distinct);
        }

        /// <summary>
        /// Produces INSERT INTO result (cols) SELECT [DISTINCT] cols FROM source, with the same
        /// names in the same order on both sides, every column typed as DbType.Object.
        /// </summary>
        protected SqlInsert CreateInsertToTableQuery(TableDescription sourceTable, TableDescription resultTable, IEnumerable<String> columnNames, bool distinct = false)
        {
            if (sourceTable == null) throw new ArgumentNullException("sourceTable");
            if (resultTable == null) throw new ArgumentNullException("resultTable");
            if (columnNames == null) throw new ArgumentNullException("columnNames");

            var enumerationColumnNames = columnNames.AsCollection();

            var sourceSqlTable = sourceTable.GetSqlTable();
            var sourceSqlColumns = enumerationColumnNames.Select(name => new SqlColumn(sourceSqlTable, name, DbType.Object, true));

            var select = new SqlSelect(sourceSqlTable, sourceSqlColumns)
            {
                Distinct = distinct
            };

            var resultSqlTable = resultTable.GetSqlTable();
            var resultSqlColumns = enumerationColumnNames.Select(name => new SqlColumn(resultSqlTable, name, DbType.Object, true)).ToArray();

            return new SqlInsert(resultSqlTable, select, resultSqlColumns);
        }

        protected virtual int DeleteOldItems(Task item, InfoContainer container)
        {
            return DeleteOldItems(item, container, GetColumnsScheme());
        }

        /// <summary>
        /// Deletes the rows of the task's table that fall inside the container's overwrite date
        /// range, scoped by the overwrite columns and the batch id, and returns the count.
        /// </summary>
        protected int DeleteOldItems(Task item, InfoContainer container, EColumnsScheme columnsScheme)
        {
            var dateFilter = new DateFilter(container.StartOverwriteDate, container.EndOverwriteDate);

            bool isTempTable;
            var tableName = GetTableName(item, out isTempTable);
            var dataLoad = GlobalServiceProvider.GetService<IDataLoad>();

            var dimension = GetOverWriteColumn(item);

            bool separateDateRangeByOverwriteDimension = GetSeparateDateRangeByOverwriteDimension(item);

            try
            {
                var itemHolder = item.GetItemHolder();
                var dateFields = GetDateFieldNames(item);
                
                // Sits before the delete, so a simulated deadlock surfaces before any row is
                // removed.
                ThrowExceptionForTest();

                var count = dataLoad.DeleteOldItems(tableName, dimension, columnsScheme, dateFilter, IsIncludeEndDate(container), dateFields, _container.BatchId, separateDateRangeByOverwriteDimension, container.TempTableName);

                // A holder without a time dimension id is logged as the range "All"; otherwise the
                // filter's bounds are logged.
                if (String.IsNullOrEmpty(itemHolder.TimeDimensionId))
                {
                    _logger.InfoFormat("Deleted {0} items from '{1}' with time range All", count, tableName);
                }
                else
                {
                    _logger.InfoFormat("Deleted {0} items from '{1}' with time range from:{2} to: {3}", count, tableName,
                        dateFilter.FromDate,
                        dateFilter.ToDate);
                }
                return count;
            }
            catch (System.ServiceModel.FaultException<ExceptionWrapFault<IxbeDorDBException>> e)
            {
                _logger.Error(string.Format("Couldn't Clear Old items from ({0}).", tableName), e);
                throw;
            }

        }

        protected abstract string GetTableName(Task item, out bool isTempTable);

        /// <summary>
        /// Maps the interval bounds to the "&lt;FromDate&gt;" and "&lt;ToDate&gt;" DateTime
        /// parameters, in that order.
        /// </summary>
        public List<ParameterContainer> GetParameters(DateTimeInterval interval)
        {
            return new List<ParameterContainer>
                                 {
                                     new ParameterContainer("<FromDate>", interval.From, ETypeKind.DateTime),
                                     new ParameterContainer("<ToDate>", interval.To, ETypeKind.DateTime)
                                 };
        }

        public abstract void StoryHistoryDate();

        /// <summary>
        /// After a deadlock it truncates only the temp table, through SqlQueryExecutor.Retry, and
        /// leaves the real table untouched; with no temp table it only logs the warning.
        /// </summary>
        public virtual void DeleteLoadedData()
        {
            _logger.Warn("DeadLock occurs. Deleting all loaded data and trying again.");
            if (_tempTable != null)
            {
                var truncate = new SqlTruncateTable(_tempTable.GetDBTableName(_connection));
                SqlQueryExecutor.Retry(_connection, () =>
                    SqlQueryExecutor.ExecuteNonQuery(_connection, truncate));
            }
        }


        public abstract void End();
        public abstract void OnFinally();

        protected void ThrowExceptionForTest()
        {
            if (_thr)
            {
                _thr = false;
                throw new TestDeadLockException();
            }

        }
        /// <summary>
        /// Returns nothing and works only through fields, checking in order: a multi-connection
        /// source without a connection-id link, a later run, or an interval of at most one day
        /// returns at once. Otherwise it may set the flags, and for ranges that cover all stored
        /// data it also truncates the real table.
        /// </summary>
        protected void CanApplyOptimization()
        {
            var document = _task.Document as IDimensionItemsHolder;
            // Marks an initial load, registers the real table as the on-demand table, and requests
            // an index rebuild.
            void ApplyOptimization()
            {
                _initialLoad = true;

                _container.AddOnDemandTable(document, _tableWithData);
                _rebuildIndexes = true;
            }

            // Stores the existing row count as OverwriteCount before truncating, so the number of
            // replaced rows is kept after the table is emptied.
            void ApplyOptimizationWithDeleteData()
            {
                ApplyOptimization();
                var query = new SqlSelect(_tableWithData.GetDBTableName(_connection), new SqlFunction("COUNT(*)"));
                _infoContainer.OverwriteCount = Int32.Parse(SqlQueryExecutor.ExecuteScalar(_connection, query).ToString());

                var truncate = new SqlTruncateTable(_tableWithData.GetDBTableName(_connection));
                SqlQueryExecutor.ExecuteNonQuery(_connection, truncate);
            }

            // Reads at most one row (TOP 1); the table counts as empty when no row comes back.
            bool IsTableEmpty()
            {
                var query = new SqlSelect(_tableWithData.GetDBTableName(_connection), SqlConstant.Star) { TopRecordsCount = 1 };
                using (var reader = SqlQueryExecutor.ExecuteReader(_connection, query))
                {
                    return !reader.Read();
                }
            }

            if (_dataSource.IsMultipleConnection && !_connectionIdLinked)
            {
                return;
            }

            if (!_firstRun)
            {
                return;
            }

            // For example, an interval from midnight Jan 1 to midnight Jan 2 is exactly one day,
            // so it returns without optimizing.
            if (_task.TimeInterval.Second - _task.TimeInterval.First <= TimeSpan.FromDays(1))
            {
                return;
            }

            // The range from 1900-01-01 to 3000-01-01 spans everything, so the stored data is
            // counted and truncated.
            if (_task.TimeInterval.First == new DateTime(1900, 1, 1) && new DateTime(3000, 1, 1) == _task.TimeInterval.Second)
            {
                ApplyOptimizationWithDeleteData();
                return;
            }

            if (document.Time() == null)
            {
                // With no time dimension and no overwrite field, the load replaces the whole
                // table, so it is counted and truncated.
                if (document.Items.All(item => !item.OverwriteField))
                {
                    ApplyOptimizationWithDeleteData();
                    return;
                }
            }

            if (document.Time() != null)
            {
                // Asks for the date span already stored in the document's time column; when no
                // span comes back, the flags are set without counting or truncating.
                var dateRange = _dataLoad.GetDateRange(_tableWithData.GetDBTableName(_connection), Guid.Empty, EColumnsScheme.Metric, document.Time().DBName);

                if (dateRange == null)
                {
                    ApplyOptimization();
                    return;
                }

                // The requested interval encloses every stored date, so the load overwrites all
                // existing rows.
                if (_firstRun && _task.TimeInterval.First <= dateRange.From && dateRange.To <= _task.TimeInterval.Second)
                {
                    var storableDocument = _task.Document as IStorableDocument;
                    // For Save (append) storage the stored rows are kept and only the flags
                    // are set, unlike the other full-cover cases.
                    if (storableDocument != null && storableDocument.StorageSettings.SaveToMetricsMart == EEventSavingMode.Save)
                    {
                        ApplyOptimization();
                        return;
                    }

                    ApplyOptimizationWithDeleteData();
                    return;
                }
            }
            else
            {
                // This branch is reached only with no time dimension and at least one overwrite
                // field; then just an empty table qualifies, and nothing is deleted.
                if (IsTableEmpty())
                {
                    ApplyOptimization();
                }
            }

        }

    }
}
