/*
 * Records file-parser jobs, job files, log entries and download task logs in a relational
 * data-loader database, and reads configuration documents from a document storage: batches,
 * parsing templates, data sources and the solution configuration. Assigning a storage reloads
 * DataLoaderSettings at once, and the staging-connection lookups depend on those settings, so a
 * storage must be set before staging work. SaveJob and SaveTaskLog insert rows and read back their
 * generated keys inside one retried transaction. Other methods update or query rows by job id, job
 * file id or log id. DeleteJob can first clear staged rows tagged with the job id from every table
 * the batch's templates map to, and then removes the job row. Every query is built as a SqlSelect,
 * SqlInsert, SqlUpdate or SqlDelete object tree and run through SqlQueryExecutor.
 */
#region Usings

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataFileProcessor.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.Storage.DataAccess;
using IxbeDor.Insight.Storage.ExternalData;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

#endregion

namespace IxbeDor.Insight.DataFileProcessor
{
    public class DataAccessManager
    {
        #region Static fields and constructors
        
        /// <summary>
        /// Used only in GetTaskLog, to log a warning for a task log row that cannot be read, so
        /// that one bad row does not abort the whole read.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DataAccessManager));

        /// <summary>
        /// Table names used by every query in this class. FileParserTables returns them in upper
        /// case.
        /// </summary>
        public const string JobsTableName = "FileParserJobs";
        public const string JobFilesTableName = "FileParserJobFiles";
        public const string PendingJobsTableName = "FileParserJobs";
        public const string ParsingLogTableName = "FileParserParsingLog";
        public const string ErrorLogTableName = "FileParserErrorLog";
        public const string TaskLogTableName = "FileParserTaskLog";

        public const string JobsIndexJobId = "IDX_FileParserJobsJobId";
        public const string JobsIndexStatus = "IDX_FileParserJobsStatus";
        public const string JobsIndexExecutionTime = "IDX_FPJobsExecutionTime";
        public const string JobsIndexBatchId = "IDX_FileParserJobsBatchId";

        public const string JobFilesIndexJobFileId = "IDX_FPJobFilesJobFileId";
        public const string JobFilesIndexJobId = "IDX_FileParserJobFilesJobId";

        public const string ParsingLogIndexJobId = "IDX_FileParserParsingLogJobId";

        public const string ErrorLogIndexJobId = "IDX_FileParserErrorLogJobId";
        public const string ErrorLogIndexJobFileId = "IDX_FPErrorLogJobFileId";

        public const string PendingJobsIndexJobId = "IDX_FileParserPendingJobsJobId";

        public const string TaskLogsIndexCheckFile = "IDX_FPTaskLogsCheckFile";
        public const string TaskLogsIndexEventType = "IDX_FPTaskLogsEventType";
        public const string TaskLogsIndexCreated = "IDX_FileParserTaskLogsCreated";
        public const string TaskLogsIndexLogId = "IDX_FileParserTaskLogsLogId";

        public const string JobIdColumnName = "JobId";
        /// <summary>
        /// Resolves to "__JobId". This is the staging-table column that tags each staged row with
        /// the job that loaded it. DeleteJob deletes staged rows by it, and CopyTableInformation
        /// copies rows from one value of it to another.
        /// </summary>
        public const string ExportJobIdColumnName = "__" + JobIdColumnName;
        public const string IdColumnName = "Id";
        public const string LogIdColumnName = "LogId";
        public const string StatusColumnName = "Status";
        public const string BatchIdColumnName = "BatchId";
        public const string TemplateIdColumnName = "TemplateId";
        public const string ExecutionTimeColumnName = "ExecutionTime";
        public const string DurationColumnName = "Duration";
        public const string JobFileIdColumnName = "JobFileId";
        public const string FileNameColumnName = "FileName";
        public const string DateColumnName = "Date";
        public const string LevelColumnName = "Level";
        public const string MessageColumnName = "Message";
        public const string ExceptionColumnName = "Exception";
        public const string SourceFileIdColumnName = "SourceFileId";
        public const string FileSourceColumnName = "FileSource";
        public const string FileSizeColumnName = "FileSize";
        public const string RowCountColumnName = "RowCount";
        public const string RecordCountColumnName = "RecordCount";
        public const string ParsedRecordCountColumnName = "ParsedRecordCount";
        public const string ErrorCountColumnName = "ErrorCount";

        /// <summary>
        /// Columns of the task log table. SaveTaskLog writes them, and GetTaskLog selects them in a
        /// fixed order that its positional reader depends on.
        /// </summary>
        public const string TaskIdColumnName = "TaskId";
        public const string SourceFileColumnName = "SourceFile";
        public const string SourceSizeColumnName = "SourceSize";
        public const string TargetFolderColumnName = "TargetFolder";
        public const string EventTypeColumnName = "EventType";
        public const string EventTypeTextColumnName = "EventTypeText";
        public const string DetailsTextColumnName = "Details";
        public const string TaskNameColumnName = "TaskName";
        public const string ServerNameColumnName = "ServerName";
        public const string CreatedColumnName = "Created";

        #endregion

        #region Fields

        /// <summary>
        /// This is the data-loader connection. It is not readonly because SetDataLoadConnection can
        /// replace it. Every instance method that takes no connection argument reads it through
        /// GetDataLoaderConnection, so a replacement affects all later calls.
        /// </summary>
        private ConnectionInformation _connectionInformation;
        private readonly ProjectDefinition _currentProject;
        /// <summary>
        /// Passed inverted to FilePathSettings.Create in GetFilePathSettings.
        /// </summary>
        private readonly bool _allowFullPath;

        #endregion

        #region Methods

        /// <summary>
        /// Loads a document of any marker type by id from the storage that is currently set.
        /// </summary>
        public TValue Get<TValue>(Guid id) where TValue : IDocumentMarker
        {
            return GetStorage().LoadDocument<TValue>(id);
        }

        /// <summary>
        /// Stays null until LoadSettings runs with a non-null storage. GetStagingConnection and
        /// GetStagingDataSource dereference it through ParsingManager, so they need settings to
        /// have been loaded.
        /// </summary>
        public ConfigurationSettings DataLoaderSettings { get; private set; }

        /// <summary>
        /// Setting this directly does not reload DataLoaderSettings. SetStorage does both, which
        /// keeps settings in step with the storage.
        /// </summary>
        internal IReadDocumentStorage Storage { get; set; }

        /// <summary>
        /// The storage goes through SetStorage, so the configuration is read during construction.
        /// The project and the full-path flag are stored only for GetFilePathSettings.
        /// </summary>
        public DataAccessManager(ConnectionInformation connectionInformation,
            IReadDocumentStorage storage, ProjectDefinition project, bool allowFullPath)
        {
            _connectionInformation = connectionInformation;
            SetStorage(storage);
            _currentProject = project;
            _allowFullPath = allowFullPath;
        }

        #endregion

        #region Properties

        public ProjectDefinition CurrentProject => _currentProject;

        #endregion

        #region storage work

        /// <summary>
        /// DeleteJob uses this to reach the batch's file list, and SelectJob uses it to copy the
        /// batch name onto the job.
        /// </summary>
        public BatchDS SelectBatch(Guid batchId)
        {
            return GetStorage().LoadDocument<BatchDS>(batchId);
        }

        /// <summary>
        /// When Storage is null nothing is assigned, so DataLoaderSettings keeps its previous
        /// value, which is null if no settings were ever loaded.
        /// </summary>
        public void LoadSettings()
        {
            if (Storage != null)
            {
                DataLoaderSettings = Storage.LoadOrCreateDocument<SolutionConfiguration>().Configuration;
            }
        }

        public IReadDocumentStorage GetStorage()
        {
            return Storage;
        }

        /// <summary>
        /// The configuration is reloaded on every storage change. Settings therefore always come
        /// from the most recently assigned non-null storage.
        /// </summary>
        public void SetStorage(IReadDocumentStorage storage)
        {
            Storage = storage;
            LoadSettings();
        }

        #endregion

        #region db work

        /// <summary>
        /// Only the instance methods see this change. The static SaveJob and SetJobStatus overloads
        /// use whatever connection they are given.
        /// </summary>
        public void SetDataLoadConnection(ConnectionInformation connection)
        {
            _connectionInformation = connection;
        }

        public ConnectionInformation GetDataLoaderConnection()
        {
            return _connectionInformation;
        }

        /// <summary>
        /// An empty StagingConnectionGuid means no staging source is configured. An
        /// ArgumentNullException named after that setting is thrown before any storage lookup.
        /// Otherwise the DataSource document with that id supplies its connection.
        /// </summary>
        public ConnectionInformation GetStagingConnection()
        {
            if (DataLoaderSettings.ParsingManager.StagingConnectionGuid == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(DataLoaderSettings.ParsingManager.StagingConnectionGuid));
            }
            return GetStorage().LoadDocument<DataSource>(DataLoaderSettings.ParsingManager.StagingConnectionGuid).Connection;
        }

        /// <summary>
        /// This applies the same empty-guid check as GetStagingConnection, but returns the whole
        /// DataSource document instead of only its connection.
        /// </summary>
        public DataSource GetStagingDataSource()
        {
            if (DataLoaderSettings.ParsingManager.StagingConnectionGuid == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(DataLoaderSettings.ParsingManager.StagingConnectionGuid));
            }
            return GetStorage().LoadDocument<DataSource>(DataLoaderSettings.ParsingManager.StagingConnectionGuid);
        }

        /// <summary>
        /// Reads Storage directly, which is the same object GetStorage returns.
        /// </summary>
        public ParsingTemplateDS GetTemplate(Guid templateId)
        {
            return Storage.LoadDocument<ParsingTemplateDS>(templateId);
        }

        /// <summary>
        /// Works in two phases, each on its own connection and transaction. The first, optional
        /// phase deletes staged rows in the staging database. The second detaches file references
        /// in the job database and deletes the job row. The second phase starts only after the
        /// first returns, so the two phases do not commit together.
        /// </summary>
        public void DeleteJob(ConnectionInformation connectionInformation, long jobId, bool isDeleteLoadedData, ConnectionInformation stagingConnectionInfo)
        {
            if (isDeleteLoadedData)
            {
                // The job row must exist when isDeleteLoadedData is true, because SelectJob
                // returns null for an unknown id.
                JobDS job = SelectJob(connectionInformation, jobId);
                var batch = SelectBatch(job.BatchId);
                
                // Collects the distinct mapping tables across all records of all templates used by
                // the batch's files. Records without a MappingTable are dropped. Example: two
                // batch files share a template whose records map to T1, T1 and an empty table, so
                // tables is [T1].
                List<string> tables = batch.BatchFileList.Select(batchFile => GetTemplate(batchFile.TemplateId))
                    .SelectMany(template => template.Records, (template, record) => new { template, record })
                    .Where(a => !string.IsNullOrEmpty(a.record.MappingTable)).Select(a => a.record.MappingTable)
                    .Distinct().ToList();
                
                // The staging connection is required, and null-checked, only when at least one
                // mapping table exists. With no tables, a null stagingConnectionInfo is accepted.
                if (tables.Count > 0)
                {
                    if (stagingConnectionInfo == null)
                    {
                        throw new ArgumentNullException(nameof(stagingConnectionInfo));
                    }
                    using (IDbConnection connection = ConnectionManager.GetDBConnection(stagingConnectionInfo))
                    {
                        // Every table's delete runs inside one transaction that the delegate
                        // commits itself, so the staged rows of all tables are removed together.
                        SqlQueryExecutor.Retry(stagingConnectionInfo, delegate(IDbTransaction transaction)
                        {
                            foreach (string table in tables)
                            {
                                // Removes only the rows whose __JobId equals this job id. Rows
                                // staged by other jobs in the same table are kept.
                                SqlDelete deleteFromQuery = new SqlDelete(table);
                                deleteFromQuery.Where.Items.Add(new SqlColumn(deleteFromQuery.From, ExportJobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                                    new SqlConstant(jobId));
                                SqlQueryExecutor.ExecuteNonQuery(stagingConnectionInfo, deleteFromQuery, transaction);
                            }
                            transaction.Commit();
                        }, connection, IsolationLevel.Unspecified);
                    }
                }
            }
            using (IDbConnection connection = ConnectionManager.GetDBConnection(connectionInformation))
            {
                SqlQueryExecutor.Retry(connectionInformation, delegate(IDbTransaction transaction)
                {
                    // Before the job row is deleted, SourceFileId is set to NULL on any job file
                    // whose SourceFileId refers to one of this job's files. Other rows then no
                    // longer point at this job's file ids. This is the UPDATE whose WHERE clause
                    // is the IN subquery built below.
                    SqlUpdate updateQuery = new SqlUpdate(JobFilesTableName);
                    updateQuery.AddColumn(new SqlColumn(updateQuery.Table, SourceFileIdColumnName, DbType.Object, nullable: true),
                        SqlConstant.Null);
                    SqlSelect requestFiles = new SqlSelect(JobFilesTableName, new[] {JobFileIdColumnName});
                    requestFiles.Where.Items.Add(new SqlColumn(requestFiles.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                        new SqlConstant(jobId));
                    updateQuery.Where = SqlOperator.GetIn(new SqlColumn(updateQuery.Table, SourceFileIdColumnName, DbType.Object, nullable: true), requestFiles, false).ToSqlMath();
                    SqlQueryExecutor.ExecuteNonQuery(connectionInformation, updateQuery, transaction);
                    // Only the Jobs row is deleted by this statement. Both statements share the
                    // transaction that is committed after them.
                    SqlDelete deleteForm = new SqlDelete(JobsTableName);
                    deleteForm.Where.Items.Add(new SqlColumn(deleteForm.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(jobId));
                    SqlQueryExecutor.ExecuteNonQuery(connectionInformation, deleteForm, transaction);

                    transaction.Commit();
                }, connection, IsolationLevel.Unspecified);
            }
        }

        /// <summary>
        /// Copies one job's staged rows inside the same staging table, relabelling them with a new
        /// job id. The column list is read from the staging schema, and a single INSERT ... SELECT
        /// runs without an explicit transaction.
        /// </summary>
        public void CopyTableInformation(string tableName, long newJobId, long oldJobId, IConnectionTestProvider provider)
        {
            List<DataSourceField> fields =
                new DirectDataAccessService().GetTableFields(GetStagingConnection(), tableName);
            List<string> columnNames = new List<string>(fields.Count);

            // The staged job id field (__JobId) is excluded by its Id, while the copied columns are
            // listed by DBName. It is then appended last to both the insert list and the select
            // list, so the two stay aligned column by column. For example, with fields A, B and
            // __JobId, the statement inserts (A, B, __JobId) from a select of (A, B, newJobId)
            // where __JobId = oldJobId.
            columnNames.AddRange(fields.Where(field => !field.Id.Equals(ExportJobIdColumnName)).Select(field => field.DBName));
            string[] columns = columnNames.ToArray();

            // When the table has no columns besides __JobId, there is nothing to list, so no
            // statement is run.
            if (columns.Any())
            {
                SqlSelect select = new SqlSelect(tableName, columns);
                SqlInsert insert = new SqlInsert(tableName, select, columns);
                insert.AddColumn(ExportJobIdColumnName);
                select.AddColumn(new SqlConstant(newJobId));
                select.Where.Items.Add(new SqlColumn(select.From, ExportJobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                    new SqlConstant(oldJobId));
                SqlQueryExecutor.ExecuteNonQuery(GetStagingConnection(), insert);
            }
        }

        /// <summary>
        /// Returns jobs whose ExecutionTime lies between the bounds, optionally limited to the
        /// given statuses. A missing lower bound becomes 1753-01-01, the earliest value SQL
        /// Server's datetime type accepts, and a missing upper bound becomes DateTime.MaxValue.
        /// </summary>
        public MultiSortingList<JobDetails> GetJobList(ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo)
        {
            MultiSortingList<JobDetails> result = new MultiSortingList<JobDetails>();
            bool useStatuses = statuses != null && statuses.Length > 0;
            // Statuses become distinct, ascending integer strings for the IN list. Example:
            // statuses with underlying values 3, 1 and 3 give "1" and "3". A null or empty array
            // adds no status filter.
            IEnumerable<string> processStatuses = useStatuses
                ? statuses.Cast<IConvertible>().Select(x => x.ToInt32(CultureInfo.InvariantCulture)).Distinct().OrderBy(x => x)
                    .Select(x => x.ToString(CultureInfo.InvariantCulture))
                : null;
            SqlSelect requestJobs = new SqlSelect(JobsTableName, new[]
            {
                JobIdColumnName, BatchIdColumnName, ExecutionTimeColumnName, DurationColumnName, StatusColumnName,
            });
            requestJobs.Where = SqlOperator.GetBetween(new SqlColumn(requestJobs.From, ExecutionTimeColumnName, DbType.Object, nullable: true),
                    new SqlConstant(executedFrom ?? new DateTime(1753, 01, 01)),
                    new SqlConstant(executedTo ?? DateTime.MaxValue)).ToSqlMath();
            ConnectionInformation connectionInformation = GetDataLoaderConnection();
            if (useStatuses)
            {
                requestJobs.Where.Items.Add(SqlOperator.And);
                requestJobs.Where.Items.Add(
                    SqlOperator.GetIn(new SqlColumn(requestJobs.From, StatusColumnName, DbType.Object, nullable: true),
                        processStatuses, connectionInformation.DatabaseType));
            }
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(connectionInformation, requestJobs))
            {
                IReadDocumentStorage storage = GetStorage();
                while (reader.Read())
                {
                    // Reader indexes follow the select list: 0 JobId, 1 BatchId, 2 ExecutionTime,
                    // 3 Duration, 4 Status. BatchId is parsed from its string form, so any column
                    // type that prints as a guid works.
                    Guid batchId = Guid.Parse(Convert.ToString(reader[1]));
                    // For each job row this scans all batch documents for a match. If no batch
                    // matches, Batch is set to an empty string rather than null.
                    BatchDS batch = storage.GetAllDocuments<BatchDS>().FirstOrDefault(b => b.Id == batchId);
                    result.Add(new JobDetails(Convert.ToInt32(reader[0]), batchId)
                    {
                        ExecutionTime = reader.IsDBNull(2) ? (DateTime?)null : (DateTime?)reader.GetValue(2),
                        Duration = reader.IsDBNull(3) ? (int?)null : Convert.ToInt32(reader[3]),
                        Status = (ExecutionStatus)Convert.ToByte(reader[4]),
                        Batch = batch == null ? string.Empty : batch.Name,
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Supports incremental reading: a caller passes the previous lastId as fromId and receives
        /// only entries with a larger Id. lastId becomes the largest Id read, or stays fromId when
        /// nothing new arrives. Example: fromId 10 and rows 11 and 12 give lastId 12; no rows give
        /// lastId 10. No ordering is requested, so items come in whatever order the database
        /// returns them.
        /// </summary>
        public List<JobLogItemDS> GetJobLog(long jobId, out long lastId, long fromId = 0)
        {
            lastId = 0;
            List<JobLogItemDS> items = new List<JobLogItemDS>();
            string[] columnNames = { IdColumnName, DateColumnName, MessageColumnName };
            SqlSelect query = new SqlSelect(ParsingLogTableName, columnNames);
            query.Where.Items.Add(new SqlColumn(query.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(jobId));
            query.Where.Items.Add(SqlOperator.And);
            query.Where.Items.Add(new SqlColumn(query.From, IdColumnName, DbType.Object, nullable: true), SqlOperator.Greater, new SqlConstant(fromId));
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetDataLoaderConnection(), query))
            {
                while (reader.Read())
                {
                    lastId = Math.Max(lastId, reader.GetInt32(0));
                    JobLogItemDS item = new JobLogItemDS(reader.GetDateTime(1), reader.GetString(2));
                    items.Add(item);
                }
            }
            if (lastId == 0)
            {
                lastId = fromId;
            }
            return items;
        }

        /// <summary>
        /// Resolves the tenant's folder through the global service provider, then builds path
        /// settings for the current project. The full-path flag is negated, and true is passed as
        /// the final argument.
        /// </summary>
        public IFilePathSettings GetFilePathSettings()
        {
            string tenantFolder = GlobalServiceProvider.GetService<ITenantFolderProvider>().GetFolderForTenant(_currentProject.TenantId);
            return FilePathSettings.Create(CurrentProject, tenantFolder, !_allowFullPath, true);
        }

        /// <summary>
        /// Only SqlException is converted to DataAccessException, keeping the original as the inner
        /// exception. All other exceptions pass through unchanged.
        /// </summary>
        public List<JobLogItemDS> GetJobErrors(long jobId, int count, out long lastId, long fromId = 0)
        {
            try
            {
                return GetJobErrorsCore(jobId, count, out lastId, fromId);
            }
            catch (SqlException exc)
            {
                throw new DataAccessException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Returns at most count error entries newer than fromId, ordered by Date. lastId is the
        /// largest LogId among the returned rows, or fromId when none are returned. Example: fromId
        /// 0, count 2 and error rows with LogIds 5, 6 and 7 in date order return two items with
        /// lastId 6, so the next call with fromId 6 returns the entry with LogId 7.
        /// </summary>
        private List<JobLogItemDS> GetJobErrorsCore(long jobId, int count, out long lastId, long fromId)
        {
            lastId = 0;
            List<JobLogItemDS> items = new List<JobLogItemDS>();
            string[] columnNames = { LogIdColumnName, DateColumnName, MessageColumnName };
            SqlSelect query = new SqlSelect(ErrorLogTableName, columnNames);
            query.TopRecordsCount = count;
            query.Where.Items.Add(new SqlColumn(query.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(jobId));
            query.Where.Items.Add(SqlOperator.And);
            query.Where.Items.Add(new SqlColumn(query.From, LogIdColumnName, DbType.Object, nullable: true), SqlOperator.Greater, new SqlConstant(fromId));
            query.AddOrderByColumn(DateColumnName);
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetDataLoaderConnection(), query))
            {
                while (reader.Read())
                {
                    // LogId is parsed from its string form, so the value is accepted whatever
                    // numeric type the provider returns.
                    lastId = Math.Max(lastId, int.Parse(reader.GetValue(0).ToString()));
                    JobLogItemDS item = new JobLogItemDS(reader.GetDateTime(1), reader.GetString(2));
                    items.Add(item);
                }
            }
            if (lastId == 0)
            {
                lastId = fromId;
            }
            return items;
        }

        /// <summary>
        /// Checks for a Completed task log entry with the same remote path, size and modification
        /// time. The time is compared as its round-trip "o" string in the Details column, so it
        /// matches only if the Details value was stored in exactly that format. Returns that
        /// entry's Created time, or default(DateTime), which equals DateTime.MinValue, when there
        /// is no match.
        /// </summary>
        public DateTime HasBeenDownloaded(string remotePath, long size, DateTime modified)
        {
            SqlSelect queryLog = new SqlSelect(TaskLogTableName);
            queryLog.AddColumn(CreatedColumnName);
            // The trailing And at the end of this first group joins it to the size and details
            // conditions added next, giving four ANDed conditions.
            queryLog.Where.Items.Add(new SqlColumn(queryLog.From, SourceFileColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                new SqlConstant(remotePath), SqlOperator.And,
                new SqlColumn(queryLog.From, EventTypeColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(
                    (int) TaskLogEventType.Completed), SqlOperator.And);
            queryLog.Where.Items.Add(new SqlColumn(queryLog.From, SourceSizeColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                new SqlConstant(size), SqlOperator.And,
                new SqlColumn(queryLog.From, DetailsTextColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(modified.ToString("o")));
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetDataLoaderConnection(), queryLog))
            {
                if (reader.Read())
                {
                    return reader.GetDateTime(0);
                }
            }
            return new DateTime();
        }

        /// <summary>
        /// A null message or null details, or a status of Unknown, leaves the matching column
        /// unchanged. A status is written both as its integer value and as its enum name.
        /// </summary>
        public void UpdateTaskLog(int logId, TaskLogEventType status, string message, string details)
        {
            SqlUpdate queryUpdate = new SqlUpdate(TaskLogTableName);
            if (message != null) queryUpdate.AddColumn(MessageColumnName, new SqlConstant(message));
            if (details != null) queryUpdate.AddColumn(DetailsTextColumnName, new SqlConstant(details));
            if (status != TaskLogEventType.Unknown)
            {
                queryUpdate.AddColumn(EventTypeColumnName, new SqlConstant(DbType.Int32, (int) status));
                queryUpdate.AddColumn(EventTypeTextColumnName, new SqlConstant(DbType.String, status.ToString()));
            }
            queryUpdate.Where.Items.Add(new SqlColumn(queryUpdate.Table, LogIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                new SqlConstant(logId));
            SqlQueryExecutor.ExecuteNonQuery(GetDataLoaderConnection(), queryUpdate);
        }

        /// <summary>
        /// Inserts a task log row and returns its generated LogId. The identity select runs on the
        /// same connection and in the same transaction as the insert, so the id it reads comes from
        /// this insert. The event type is stored both as a number and as its name, as UpdateTaskLog
        /// does.
        /// </summary>
        public int SaveTaskLog(TaskLog log, string serverName)
        {
            SqlInsert query = CreateAutoIncrementInsert(TaskLogTableName, LogIdColumnName);
            query.AddColumnAndValue(TaskIdColumnName, DbType.Guid, log.Task.Id);
            query.AddColumnAndValue(SourceFileColumnName, DbType.String, log.SourceFile);
            query.AddColumnAndValue(SourceSizeColumnName, DbType.Int64, log.SourceSize);
            query.AddColumnAndValue(TargetFolderColumnName, DbType.String, log.TargetFolder);
            query.AddColumnAndValue(EventTypeColumnName, DbType.Int32, log.EventType);
            query.AddColumnAndValue(EventTypeTextColumnName, DbType.String, log.EventType.ToString());
            query.AddColumnAndValue(MessageColumnName, DbType.String, log.Message);
            query.AddColumnAndValue(DetailsTextColumnName, DbType.String, log.Details);
            query.AddColumnAndValue(CreatedColumnName, DbType.DateTime, log.Created);
            query.AddColumnAndValue(TaskNameColumnName, DbType.String, log.Task.Name);
            query.AddColumnAndValue(ServerNameColumnName, DbType.String, serverName);
            ConnectionInformation information = GetDataLoaderConnection();
            int logId = 0;
            using (IDbConnection connection = ConnectionManager.GetDBConnection(information))
            {
                SqlQueryExecutor.Retry(information, delegate(IDbTransaction transaction)
                    {
                        SqlQueryExecutor.ExecuteNonQuery(information, query, connection, transaction);
                        SqlSelect requestJobId = CreateAutoIncrementSelect(information, TaskLogTableName, LogIdColumnName);
                        logId = Convert.ToInt32(SqlQueryExecutor.ExecuteScalar(information, requestJobId, connection, transaction));
                        transaction.Commit();
                    }, connection
                );
                return logId;
            }
        }

        /// <summary>
        /// Deletes the single task log row whose LogId matches, typed as Int32.
        /// </summary>
        public void DeleteTaskLog(int id)
        {
            SqlDelete delete = new SqlDelete(TaskLogTableName);
            delete.Where = new SqlMathExpression(new ISqlOperand[]
            {
                new SqlColumn(delete.From, LogIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(DbType.Int32, id)
            });
            SqlQueryExecutor.ExecuteNonQuery(GetDataLoaderConnection(), delete);
        }

        /// <summary>
        /// Each filter is optional, and with none given all task log rows are returned. Created
        /// bounds are inclusive at both ends.
        /// </summary>
        public List<TaskLog> GetTaskLog(TaskDS task, ICollection<TaskLogEventType> events, DateTime? createdFrom, DateTime? createdTo)
        {
            List<TaskLog> result = new List<TaskLog>();
            SqlSelect query = new SqlSelect(TaskLogTableName);

            query.AddColumn(LogIdColumnName);
            query.AddColumn(TaskIdColumnName);
            query.AddColumn(SourceFileColumnName);
            query.AddColumn(SourceSizeColumnName);
            query.AddColumn(TargetFolderColumnName);
            query.AddColumn(EventTypeColumnName);
            query.AddColumn(MessageColumnName);
            query.AddColumn(DetailsTextColumnName);
            query.AddColumn(CreatedColumnName);
            query.AddColumn(TaskNameColumnName);
            query.AddColumn(ServerNameColumnName);

            // The task, the event types and each Created bound filter only when given.
            if (task != null)
                query.Where.AndAdd(new SqlColumn(query.From, TaskIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(task.Id));
            if (events != null && events.Count > 0)
                query.Where.AndAdd(SqlOperator.GetIn(new SqlColumn(query.From, EventTypeColumnName, DbType.Object, nullable: true),
                    (ISqlExpression) new SqlList(events.Select(type => new SqlConstant((int) type)))));
            if (createdFrom.HasValue)
                query.Where.AndAdd(new SqlColumn(query.From, CreatedColumnName, DbType.Object, nullable: true), SqlOperator.GreaterOrEqual,
            new SqlConstant(createdFrom));
            if (createdTo.HasValue)
                query.Where.AndAdd(new SqlColumn(query.From, CreatedColumnName, DbType.Object, nullable: true), SqlOperator.LessOrEqual,
                new SqlConstant(createdTo));

            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetDataLoaderConnection(), query))
            {
                while (reader.Read())
                {
                    try
                    {
                        // Columns are read by position in the select order: 0 LogId, 1 TaskId, 2
                        // SourceFile, 3 SourceSize, 4 TargetFolder, 5 EventType, 6 Message, 7
                        // Details, 8 Created, 9 TaskName, 10 ServerName. SourceFile reads index 2
                        // without advancing it, and the SourceSize line then advances to 3.
                        // Reordering the AddColumn calls would shift every read.
                        int index = 0;
                        // Only the task's Id is filled in here; its name is copied to TaskName
                        // separately. A NULL SourceFile gives a null Uri, and a NULL SourceSize
                        // gives 0.
                        TaskLog item = new TaskLog
                        {
                            Id = reader.GetInt32(index++),
                            Task = new TaskDS
                            {
                                Id = reader.GetGuid(index++),
                            },
                            SourceFile = reader.IsDBNull(index) ? null : new Uri(reader.GetString(index)),
                            SourceSize = reader.IsDBNull(++index) ? 0 : reader.GetInt64(index),
                            TargetFolder = reader.GetString(++index),
                            EventType = (TaskLogEventType) Convert.ToInt32(reader[++index]),
                            Message = reader.GetString(++index, ""),
                            Details = reader.GetString(++index, ""),
                            Created = reader.GetDateTime(++index),
                            TaskName = reader.GetString(++index, ""),
                            ServerName = reader.GetString(++index, "")
                        };
                        result.Add(item);
                    }
                    catch (Exception exc)
                    {
                        Logger.Warn("Can`t read log item", exc);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the instance's current data-loader connection.
        /// </summary>
        public void SaveJob(JobDS job)
        {
            SaveJob(GetDataLoaderConnection(), job);
        }

        /// <summary>
        /// Inserts the job row with status Pending, whatever status the job carries, and then
        /// inserts one row per job file. Everything runs in one transaction that is committed only
        /// after the last file. The generated ids are written back into the passed objects, so
        /// afterwards job.JobId and each file's JobFileId hold the new keys.
        /// </summary>
        public static void SaveJob(ConnectionInformation information, JobDS job)
        {
            SqlInsert query = CreateAutoIncrementInsert(JobsTableName, JobIdColumnName);
            query.AddColumnAndValue(BatchIdColumnName, DbType.Guid, job.BatchId);
            query.AddColumnAndValue(StatusColumnName, DbType.Int32, ExecutionStatus.Pending);
            using (IDbConnection connection = ConnectionManager.GetDBConnection(information))
            {
                SqlQueryExecutor.Retry(information, delegate(IDbTransaction transaction)
                    {
                        SqlQueryExecutor.ExecuteNonQuery(information, query, connection, transaction);

                        SqlSelect requestJobId = CreateAutoIncrementSelect(information, JobsTableName, JobIdColumnName);
                        // Each identity is read right after its own insert on the same connection
                        // and transaction. The files inserted below are then linked to this job
                        // through the JobId read here.
                        job.JobId = Convert.ToInt32(SqlQueryExecutor.ExecuteScalar(information, requestJobId, connection, transaction));

                        foreach (JobFileDS file in job.JobFileList)
                        {
                            SqlInsert fileQuery = CreateAutoIncrementInsert(JobFilesTableName, JobFileIdColumnName);
                            fileQuery.AddColumnAndValue(JobIdColumnName, DbType.Int32, job.JobId);
                            fileQuery.AddColumnAndValue(FileSourceColumnName, DbType.String, file.FileSource);
                            fileQuery.AddColumnAndValue(FileNameColumnName, DbType.String, file.FileName);
                            fileQuery.AddColumnAndValue(TemplateIdColumnName, DbType.Guid, file.TemplateId);
                            fileQuery.AddColumnAndValue(StatusColumnName, DbType.Int32, file.Status);
                            fileQuery.AddColumnAndValue(SourceFileIdColumnName, DbType.Int32, file.SourceFileId);
                            fileQuery.AddColumnAndValue(FileSizeColumnName, DbType.Int64, file.FileSize);
                            fileQuery.AddColumnAndValue(RowCountColumnName, DbType.Int32, file.RowCount);
                            fileQuery.AddColumnAndValue(RecordCountColumnName, DbType.Int32, file.RecordCount);
                            fileQuery.AddColumnAndValue(ParsedRecordCountColumnName, DbType.Int32, file.ParsedRecordCount);
                            fileQuery.AddColumnAndValue(ErrorCountColumnName, DbType.Int32, file.ErrorCount);

                            SqlQueryExecutor.ExecuteNonQuery(information, fileQuery, connection, transaction);

                            SqlSelect requestFileId = CreateAutoIncrementSelect(information, JobFilesTableName, JobFileIdColumnName);
                            file.JobFileId = Convert.ToInt32(SqlQueryExecutor.ExecuteScalar(information, requestFileId, connection, transaction));
                        }
                        transaction.Commit();
                    }, connection
                );
            }
        }

        /// <summary>
        /// Overwrites the status and the four counters of one job file, matched by jobFileId. The
        /// other columns, such as file name and template, are left as they are. Status is written
        /// as a byte.
        /// </summary>
        public void UpdateJobFileStats(JobFileDS s, long jobFileId)
        {
            SqlUpdate query = new SqlUpdate(JobFilesTableName);
            query.AddColumn(StatusColumnName, DbType.Byte, (byte) s.Status);
            query.AddColumn(RowCountColumnName, DbType.Int32, s.RowCount);
            query.AddColumn(RecordCountColumnName, DbType.Int32, s.RecordCount);
            query.AddColumn(ParsedRecordCountColumnName, DbType.Int32, s.ParsedRecordCount);
            query.AddColumn(ErrorCountColumnName, DbType.Int32, s.ErrorCount);
            query.Where = new SqlMathExpression(new ISqlOperand[]
            {
                new SqlColumn(query.Table, JobFileIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(jobFileId)
            });
            SqlQueryExecutor.ExecuteNonQuery(GetDataLoaderConnection(), query);
        }

        public JobDS SelectJob(long jobId)
        {
            return SelectJob(GetDataLoaderConnection(), jobId);
        }

        /// <summary>
        /// Returns null when no job row exists. Otherwise it loads the batch id, takes the job name
        /// from the batch document, and then reads every job file row for the job. The Status
        /// column is selected in the first query but is not copied onto the result.
        /// </summary>
        public JobDS SelectJob(ConnectionInformation information, long jobId)
        {
            JobDS result = new JobDS();
            result.JobId = jobId;
            SqlConstant paramJobId = new SqlConstant(jobId);

            SqlSelect sqlGet = new SqlSelect(JobsTableName);
            sqlGet.AddColumn(BatchIdColumnName);
            sqlGet.AddColumn(StatusColumnName);
            sqlGet.Where = new SqlMathExpression(new ISqlOperand[]
            {
                new SqlColumn(sqlGet.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, paramJobId
            });

            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(information, sqlGet))
            {
                if (!reader.Read())
                {
                    return null;
                }
                result.BatchId = reader.GetGuid(0);
                result.Name = SelectBatch(result.BatchId).Name;
            }

            sqlGet = new SqlSelect(JobFilesTableName);
            sqlGet.AddColumn(JobFileIdColumnName);
            sqlGet.AddColumn(FileSourceColumnName);
            sqlGet.AddColumn(FileNameColumnName);
            sqlGet.AddColumn(TemplateIdColumnName);
            sqlGet.AddColumn(StatusColumnName);
            sqlGet.AddColumn(SourceFileIdColumnName);
            sqlGet.AddColumn(FileSizeColumnName);
            sqlGet.AddColumn(RowCountColumnName);
            sqlGet.AddColumn(RecordCountColumnName);
            sqlGet.AddColumn(ParsedRecordCountColumnName);
            sqlGet.AddColumn(ErrorCountColumnName);
            sqlGet.Where = new SqlMathExpression(new ISqlOperand[]
            {
                new SqlColumn(sqlGet.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(jobId)
            });
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(information, sqlGet))
            {
                while (reader.Read())
                {
                    JobFileDS file = result.AddFile(new JobFileDS());
                    int i = 0;
                    // The reads follow the select order from JobFileId to ErrorCount. FileSource
                    // and Status are parsed from their string form, so any integer column type
                    // maps onto the enums.
                    file.JobFileId = reader.GetInt32(i);
                    ++i;
                    file.FileSource = (FileSource) int.Parse(reader.GetValue(i).ToString());
                    ++i;
                    file.FileName = reader.GetString(i);
                    ++i;
                    file.TemplateId = reader.GetGuid(i);
                    ++i;
                    file.Status = (ExecutionStatus) int.Parse(reader.GetValue(i).ToString());
                    ++i;
                    file.SourceFileId = reader.GetInt32(i);
                    ++i;
                    file.FileSize = reader.GetInt64(i);
                    ++i;
                    file.RowCount = reader.GetInt32(i);
                    ++i;
                    file.RecordCount = reader.GetInt32(i);
                    ++i;
                    file.ParsedRecordCount = reader.GetInt32(i);
                    ++i;
                    file.ErrorCount = reader.GetInt32(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the instance's current data-loader connection.
        /// </summary>
        public void SetJobStatus(long jobId, ExecutionStatus status)
        {
            SetJobStatus(GetDataLoaderConnection(), jobId, status);
        }

        /// <summary>
        /// Always writes the new status as an integer. Execution also stamps ExecutionTime with the
        /// local DateTime.Now. Parsed and ParsedWithErrors store Duration as the whole seconds
        /// between the stored ExecutionTime and now. Example: a start at 10:00:00 and a parse
        /// finishing at 10:02:30 give Duration 150. Other statuses change only Status.
        /// </summary>
        public static void SetJobStatus(ConnectionInformation connectionInformation, long jobId, ExecutionStatus status)
        {
            SqlUpdate queryUpdate = new SqlUpdate(JobsTableName);
            queryUpdate.Where.Items.Add(new SqlColumn(queryUpdate.Table, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                new SqlConstant(jobId));

            queryUpdate.AddColumn(StatusColumnName, new SqlConstant((int) status));

            switch (status)
            {
                case ExecutionStatus.Execution:
                    queryUpdate.AddColumn(ExecutionTimeColumnName, new SqlConstant(DateTime.Now));
                    break;
                case ExecutionStatus.Parsed:
                case ExecutionStatus.ParsedWithErrors:
                    queryUpdate.AddColumn(DurationColumnName, new SqlFunction("DATEDIFF", new SqlDirectExpression("second"),
                        new SqlColumn(queryUpdate.Table, ExecutionTimeColumnName, DbType.Object, nullable: true),
                        new SqlConstant(DateTime.Now)));
                    break;
            }
            SqlQueryExecutor.ExecuteNonQuery(connectionInformation, queryUpdate);
        }

        /// <summary>
        /// Returns every job file of every job in the batch, found through an inner join on JobId
        /// and ordered by the job's ExecutionTime. No status filter is applied. ExecutionTime is
        /// selected for the ordering only and is not copied into the result. With no matching rows
        /// the result is an empty array.
        /// </summary>
        public ParsedJobFile[] GetParsedFileList(Guid batchId)
        {
            List<ParsedJobFile> files = new List<ParsedJobFile>();
            SqlTable table = new SqlTable(JobsTableName, null);
            SqlSelect select = new SqlSelect(JobFilesTableName);
            select.AddJoin(SqlJoinType.Inner, table,
                new SqlMathExpression(new ISqlOperand[]
                {
                    new SqlColumn(table, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                    new SqlColumn(select.From, JobIdColumnName, DbType.Object, nullable: true)
                }));
            select.Columns.AddRange(new[]
            {
                new SqlColumn(select.From, JobIdColumnName, DbType.Object, nullable: true), new SqlColumn(select.From, JobFileIdColumnName, DbType.Object, nullable: true),
                new SqlColumn(select.From, FileNameColumnName, DbType.Object, nullable: true),
                new SqlColumn(table, ExecutionTimeColumnName, DbType.Object, nullable: true)
            });
            // The batch id is sent as a SqlParam, not as an inline SqlConstant as in most other
            // queries here.
            select.Where = new SqlMathExpression(new ISqlOperand[]
            {
                new SqlColumn(table, BatchIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlParam(batchId)
            });
            select.OrderItems.Add(new SqlOrderBy(new SqlColumn(table, ExecutionTimeColumnName, DbType.Object, nullable: true)));
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetDataLoaderConnection(), select))
            {
                while (reader.Read())
                {
                    ParsedJobFile file = new ParsedJobFile
                    {
                        JobId = Convert.ToInt32(reader[0]),
                        JobFileId = Convert.ToInt32(reader[1]),
                        Name = reader.GetString(2),
                    };
                    files.Add(file);
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Returns the raw integer Status of the job row, read as a scalar.
        /// </summary>
        public int GetJobStatus(long jobId)
        {
            SqlSelect sqlGet = new SqlSelect(JobsTableName, new[] {StatusColumnName});
            sqlGet.Where.Items.Add(new SqlColumn(sqlGet.From, JobIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal, new SqlConstant(jobId));
            return Convert.ToInt32(SqlQueryExecutor.ExecuteScalar(GetDataLoaderConnection(), sqlGet));
        }

        /// <summary>
        /// Returns 0 when no job file has the given id.
        /// </summary>
        public int GetJobId(int jobFileId)
        {
            int jobId = 0;
            SqlSelect sqlGet = new SqlSelect(JobFilesTableName, new[] {JobIdColumnName});
            sqlGet.Where.Items.Add(new SqlColumn(sqlGet.From, JobFileIdColumnName, DbType.Object, nullable: true), SqlOperator.Equal,
                new SqlConstant(jobFileId));
            using (ReaderWrapper reader = SqlQueryExecutor.ExecuteReader(GetDataLoaderConnection(), sqlGet))
            {
                if (reader.Read())
                {
                    jobId = Convert.ToInt32(reader[0]);
                }
            }
            return jobId;
        }

        /// <summary>
        /// Builds a new array of upper-cased table names, for example "FILEPARSERJOBS", on every
        /// access.
        /// </summary>
        public static string[] FileParserTables =>
            new[]
            {
                JobsTableName.ToUpper(),
                JobFilesTableName.ToUpper(),
                JobsTableName.ToUpper(),
                ParsingLogTableName.ToUpper(),
                ErrorLogTableName.ToUpper(),
                TaskLogTableName.ToUpper()
            };

        /// <summary>
        /// Builds a SELECT of the last generated key of the table. SaveJob and SaveTaskLog run it
        /// on the same connection and transaction as the insert. For Oracle it selects FROM DUAL,
        /// because an Oracle SELECT needs a FROM clause.
        /// </summary>
        public static SqlSelect CreateAutoIncrementSelect(ConnectionInformation connectionInformation, string table, string pk)
        {
            SqlSelect requestJobId = new SqlSelect {UseAlias = false};
            if (EDatabaseType.Oracle == connectionInformation.DatabaseType)
            {
                requestJobId.From = new SqlTable("DUAL");
            }
            requestJobId.AddColumn(new SqlAutoIncrementColumn(new SqlTable(table), pk, DbType.Object, nullable: true));
            return requestJobId;
        }

        /// <summary>
        /// Starts an INSERT whose first column is the auto-increment key, with a matching
        /// auto-increment value. Callers add the remaining columns and values with
        /// AddColumnAndValue.
        /// </summary>
        public static SqlInsert CreateAutoIncrementInsert(string table, string pk)
        {
            SqlInsert query = new SqlInsert(table);
            query.Columns.Add(new SqlAutoIncrementColumn(query.Table, pk, DbType.Object, nullable: true));
            query.Values.Add(new SqlAutoIncrementValue(query.Table));
            return query;
        }

        #endregion
    }
}
