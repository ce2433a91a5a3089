/*
 * Forwards data-load and data-service operations to two remote service clients resolved from
 * ServiceProvider, tagging most calls with the current session id. Only a few methods decide
 * anything locally: IsDeployConnection, LoadDataForRecord and DataLoadForDimension. The session id
 * is set by the constructor or StartSession, carried on later calls, and cleared by EndSession.
 * Dispose and the finalizer end the session only while the id is non-empty. DataLoadForDimension
 * can pass this instance as IUpdateRow to a local reader, so row updates from that reader still
 * travel through the service.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.TranslationTablesStorage;
using log4net;
using Ixbedor.Insight.DocumentServiceClient;
using ColumnValue = IxbeDor.Insight.DataDefs.ColumnValue;
using Process = IxbeDor.Insight.DataDefs.Process.Process;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using DateFilter = IxbeDor.Insight.DataDefs.DateFilter;

namespace IxbeDor.Insight.DashboardServer
{
    public class ServiceDataLoad : IDataLoad, IUpdateRow, IDisposable
    {
        /// <summary>
        /// Shared by all instances; written to only when closing a session during Dispose fails.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServiceDataLoad));

        /// <summary>
        /// Guid.Empty means no open session, which is what Dispose checks before calling
        /// EndSession.
        /// </summary>
        private Guid _sessionId;
        /// <summary>
        /// Only read by IsDeployConnection, where it loosens the match to the database name.
        /// </summary>
        private readonly bool _isCloud;
        /// <summary>
        /// Sent instead of the session id by UpdateRow, and together with it by LoadDataForRecord,
        /// DataLoadForDimension and RemoveInvalidRows.
        /// </summary>
        private ComponentToken _token;

        private ConnectionInformation _dataConnectionInformation;

        private IDataLoadServiceClient DataLoadClient { get; set; }

        private IDataServiceClient DataClient { get; set; }

        public Guid ServerLogPId { get; set; }

        #region Init

        /// <summary>
        /// Only stores state and resolves the clients; no remote session is opened here, so the
        /// given session id is assumed to be live already or to be replaced by StartSession.
        /// </summary>
        public ServiceDataLoad(ConnectionInformation dataConnection, Guid sessionId, bool isCloud, ComponentToken token)
        {
            _dataConnectionInformation = dataConnection;
            _sessionId = sessionId;
            _isCloud = isCloud;
            _token = token;

            DataLoadClient = ServiceProvider.GetService<IDataLoadServiceClient>();
            DataClient = ServiceProvider.GetService<IDataServiceClient>();
        }

        ~ServiceDataLoad()
        {
            // Passing false makes a failure while ending the session be swallowed without logging.
            Dispose(false);
        }

        public void SetUseOneConnection(bool value)
        {
            DataLoadClient.SetUseOneConnection(_sessionId, value);
        }

        public ComponentToken ComponentToken
        {
            get { return _token; }
            set { _token = value; }
        }

        #region IDispose
		/// <summary>
		/// Ends the session only if one is recorded. Because EndSession clears the id first, a
		/// later finalizer run after Dispose() sees Guid.Empty and does nothing. Any exception is
		/// caught, and it is logged only when disposing is true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (_sessionId != Guid.Empty && DataLoadClient != null)
                {
                    EndSession();
                }
            }
            catch (Exception ex)
            {
                if (disposing)
                    Logger.Error("Data load session close", ex);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #endregion

        #region Session part

        /// <summary>
        /// Replaces the connection and the session id before asking the service to start the
        /// session, so every later forwarded call carries the new id.
        /// </summary>
        public void StartSession(Guid sessionId, ConnectionInformation dataConnection, IDocumentLoader documentLoader, IDocumentStorage repository, Guid dataConnectionId)
        {
            _dataConnectionInformation = dataConnection;

            _sessionId = sessionId;

            DataLoadClient.StartDataLoadSession(sessionId);
        }

        public void EndSession()
        {
            // The id is cleared before the remote call, so if EndDataLoadSession throws, Dispose
            // will not try to end the same session again.
            var sess = _sessionId;
            _sessionId = Guid.Empty;
            DataLoadClient.EndDataLoadSession(sess);
        }

        #endregion

        public void MergeDimension(Guid ttDefinitionId, IEvent[] events)
        {
            DataLoadClient.MergeDimension(_sessionId, ttDefinitionId, events);
        }

        public ProcessLoadResult CalculateProcess(DateTimeInterval interval, Process process, bool includeRightBorder)
        {
            // Only the process id crosses to the service, so process must not be null.
            return DataLoadClient.CalculateProcess(_sessionId, interval, process.Id, includeRightBorder);
        }

        public void CreateTableWithoutIndexes(IDimensionItemsHolder masterRecord, string tablename)
        {
            // Only the master record's Id is sent; the table name is passed through unchanged.
            DataLoadClient.CreateTableWithoutIndexes(_sessionId, masterRecord.Id, tablename);
        }

        public void CreateTableIndexes(IDimensionItemsHolder masterRecord, string tablename)
        {
            DataLoadClient.CreateTableIndexes(_sessionId, masterRecord.Id, tablename);
        }

        public void AddServerLog(LogItem item)
        {
            // ServerLogPId is not set by this class, so it stays Guid.Empty unless the caller
            // assigns it first.
            DataClient.AddServerLog(ServerLogPId, item, _sessionId);
        }

        public void ClearServerLog(int indays)
        {
            DataClient.ClearServerLog(indays, _sessionId);
        }

        public List<HistoryItem> LoadHistoryData()
        {
            // An unrestricted, newly created filter is passed, so any narrowing is left to the
            // service.
            return DataClient.LoadHistory(new HistoryItemsFilter());
        }

        public void SaveHistoryDate(HistoryItem item)
        {
            // Reuses the list-based SaveHistory by wrapping the single item in a one-element list.
            DataClient.SaveHistory(new [] { item }.ToList());
        }

        public void SwitchExistIndexesByTableNames(IEnumerable<string> tableName, bool isActiveState, bool rebuild)
        {
            DataLoadClient.SwitchExistIndexesByTableNames(_sessionId, tableName, isActiveState, rebuild);
        }

        public DateTimeInterval GetDateRange(string tableName, Guid batchId, EColumnsScheme columnsScheme,
            string timeColumnName, bool isTemporary)
        {
            return DataLoadClient.GetDateRange(_sessionId, tableName, batchId, columnsScheme, timeColumnName, isTemporary);
        }

        public int DeleteOldItems(string tableName, List<Pair<string, ETypeKind>> overwriteColumns, EColumnsScheme columnsScheme,
            DateFilter overwriteDateFilter, bool includeEndDate, string fromColumnName, Guid batchId, bool byOverwriteDimension)
        {
            return DataLoadClient.DeleteOldItems(_sessionId, tableName, overwriteColumns, columnsScheme, overwriteDateFilter,
                includeEndDate, fromColumnName, batchId, byOverwriteDimension);
        }

        public void UpdateItems(string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme)
        {
            DataLoadClient.UpdateItems(_sessionId, tableName, isTempTable, bathId, columnsScheme);
        }

        public void DeleteItems(string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme)
        {
            DataLoadClient.DeleteItems(_sessionId, tableName, isTempTable, bathId, columnsScheme);
        }

        public void InsertRow(string tableName, List<ColumnValue> values)
        {
            DataLoadClient.InsertRow(_sessionId, tableName, values);
        }

        public void UpdateRow(string tableName, List<ColumnValue> values, ColumnValue key)
        {
            // Identifies the caller by the component token rather than the session id, so this
            // works for the local reader in DataLoadForDimension whatever session state this
            // object holds.
            DataLoadClient.UpdateRow(_token, tableName, values, key);
        }

        public void SetProperty(string name, string value)
        {
            // Properties are read and written against the data connection, not
            // MetaConnectionInformation.
            DataClient.SetProperty(name, value, DataConnectionInformation);
        }

        public string GetProperty(string name)
        {
            return DataClient.GetProperty(name, DataConnectionInformation);
        }

        public int DirectExecuteNonQuery(string sql, List<SQLParameter> parameters, bool useOneConnection)
        {
            return DataLoadClient.DirectExecuteNonQuery(_sessionId, sql, parameters, useOneConnection);
        }

        public int DirectExecuteNonQueryWithReRunQuery(string sql, List<SQLParameter> par)
        {
            return DataLoadClient.DirectExecuteNonQueryWithReRunQuery(_sessionId, sql, par);
        }

        public bool IsQueryReturnRow(string query, List<SQLParameter> parameters)
        {
            return DataLoadClient.IsQueryReturnRow(_sessionId, query, parameters);
        }

        public bool IsTableExist(string tableName)
        {
            return DataLoadClient.IsTableExist(_sessionId, tableName);
        }

        public void DropTable(string tableName)
        {
            DataLoadClient.DropTable(_sessionId, tableName);
        }

        public void RenameTable(string tableName, string newTableName)
        {
            DataLoadClient.RenameTable(_sessionId, tableName, newTableName);
        }

        public bool IsDeployConnection(DataSource connectionInformation)
        {
            // In cloud mode a match on database name is enough. For example, two connections both
            // naming database "Sales" count as the deploy connection even when other connection
            // fields differ. Otherwise the whole connection must be Equal.
            if (_isCloud && _dataConnectionInformation.DatabaseName == connectionInformation.Connection.DatabaseName)
            {
                return true;
            }

            return _dataConnectionInformation.Equals(connectionInformation.Connection);
        }

        public void Insert(Guid masterRecordId, Guid eventBatchId, List<object[]> events, string tableName, List<ColumnDescription> columnList = null)
        {
            // columnList defaults to null and is forwarded as is; the literal false is always sent
            // for the service's sixth argument.
            DataLoadClient.InsertEvents(_sessionId, masterRecordId, eventBatchId, events, tableName, false, columnList);
        }

        public ConnectionInformation DataConnectionInformation
        {
            get { return _dataConnectionInformation; }
        }

        public ConnectionInformation MetaConnectionInformation { get; set; }

        public ExecuteResult LoadDataForRecord(RecordExecutor executor, ExecuteRequest request)
        {
            // Insert-select records run entirely on the service side; every other record is
            // executed locally by the given executor.
            if (request.Record.IsInsertSelectQuery)
            {
                return DataLoadClient.LoadDataForRecord(ComponentToken, _sessionId, request);
            }
            return executor.Execute(request);
        }

        public IEvent[] DataLoadForDimension(IDocumentStorage storage, TranslationTable translationTable, List<ParameterContainer> getParameters, ExecutionContainer executionContainer, List<DataLoadFilter> filters, Guid rowId)
        {
            // Flattens the root sources together with their joined sources. If any source in that
            // tree is not a DBMappingDataSource, the whole dimension load is sent to the service.
            if (!translationTable.DBMapping.RootSources.TreeAsEnumerable(s => s.JoinedSources).All(s => s is DBMappingDataSource))
            {
                return DataLoadClient.DataLoadForDimension(ComponentToken, _sessionId, translationTable, getParameters,
                     executionContainer.BatchId, filters, rowId);
            }

            // When every source is a DBMappingDataSource, the events are read locally, and this
            // instance is supplied as the IUpdateRow sink.
            return TranslationTablesReader.ReadMappingEvents(storage, translationTable, getParameters, executionContainer, filters, rowId, (IUpdateRow)this);
        }

        /// <summary>
        /// Ends the given session without touching _sessionId, so ending the current id here still
        /// leaves Dispose to try ending it again.
        /// </summary>
        public void TerminateSession(Guid id)
        {
            DataLoadClient.EndDataLoadSession(id);
        }

        public IEnumerable<long> RunBatch(Guid batchId, ProjectDefinition project)
        {
            // Only the batch id is forwarded; no session id is sent, and the project argument is
            // not passed on.
            return DataLoadClient.RunBatch(batchId);
        }


        public void RunJob(long jobId, ProjectDefinition project)
        {
            // Forwarded by job id alone, outside the current session.
            DataLoadClient.RunJob(jobId);
        }

        public string GetJobErrors(long jobId, int count)
        {
            // count is forwarded unchanged to the service, which produces the error text.
            return DataLoadClient.GetJobErrors(jobId, count);
        }

        public void RunTask(Guid taskId)
        {
            DataLoadClient.RunTask(taskId);
        }

        public EMailNotificationsSettings GetMailNotificationsSettings()
        {
            return DataClient.GetMailNotificationsSettings();
        }

        public int RemoveInvalidRows(string dbName)
        {
            // Sends both the component token and the session id together with the database name,
            // and returns the count the service reports.
            return DataLoadClient.RemoveInvalidRows(ComponentToken, _sessionId, dbName);
        }
    }
}
