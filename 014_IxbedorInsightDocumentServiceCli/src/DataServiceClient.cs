/*
 * Client for the data service that forwards scheduling, history, logging, table and data-load
 * operations, passing the client's component token where the service takes one. Short calls use
 * the component channel, long ones the long-operation channel. Large payloads are first serialised
 * over the streamed channel by TransferObject, and the following insert or merge call passes the
 * returned id instead of the data. Every call runs through Do. The ProcessException override turns
 * a session-expired fault into a relogin, reopens any data-load session cached by
 * StartDataLoadSession, and lets Do rerun the call once. Calls given a method name are also traced
 * at debug level on entry and exit.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using IxbeDor.Insight.Storage;
using log4net;
using Pair = IxbeDor.Insight.Common.Pair<string, IxbeDor.Insight.Common.ETypeKind>;

namespace Ixbedor.Insight.DocumentServiceClient
{
    using IxbeDor.Insight.DataDefs.DataLoad;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.Process.Interfaces;
    using System.Linq;

    public class DataServiceClient : ServiceClient
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (DataServiceClient));
        /// <summary>
        /// These hold the tenant and session of the open data-load session, so a relogin can reopen
        /// it; Guid.Empty means none is open.
        /// </summary>
        private string cashedDataLoadTenantId;

        private Guid cashedDataLoadSessionId = Guid.Empty;

        public DataServiceClient(string url)
            : base(url)
        {
            // Only this constructor logs the url; the overload taking a timeout does not.
            Logger.Debug("Service url= " + url);
        }

        public DataServiceClient(string url, int longTimeOperationsTimeoutInSeconds)
            : base(url, longTimeOperationsTimeoutInSeconds)
        {
        }

        /// <summary>
        /// Like most members below, this is a thin wrapper: the lambda is handed to Do, so a
        /// session-expired fault leads to a relogin and one rerun.
        /// </summary>
        public void SetJobStatus(long jobId, ExecutionStatus status)
        {
            Do(
                () => _componentDataService.SetJobStatus(_token, jobId, status)
                );
        }

        public string GetJobErrors(long jobId, int count)
        {
            return Do(
                () => _componentDataService.GetJobErrors(_token, jobId, count)
                );
        }

        public void RunJob(long jobId)
        {
            Do(
                () => _componentDataService.RunJob(_token, jobId)
                );
        }

        public void AddServerLog(Guid id, LogItem item, Guid sessionId)
        {
            // Members that pass a name, like this one, get ">>>" and "<<<" debug lines around the
            // remote call.
            Do(
                () => _componentDataService.AddServerLog(_token, id, item, sessionId), "AddServerLog"
                );
        }

        public void ClearServerLog(int indays, Guid sessionId)
        {
            Do(
                () => _componentDataService.ClearServerLog(_token, indays, sessionId), "ClearServerLog"
                );
        }

        public List<HistoryItem> LoadHistory(HistoryItemsFilter filter)
        {
            return Do(
                () => _componentDataService.LoadHistory(_token, filter)
                );
        }

        public void SaveHistory(List<HistoryItem> historyItems)
        {
            Do(
                () => _componentDataService.SaveHistory(_token, historyItems)
                );
        }

        public void SetProperty(string propertyName, string value, ConnectionInformation connectionInfo = null)
        {
            Do(
                () => _componentDataService.SetProperty(_token, propertyName, value, connectionInfo)
                );
        }

        public bool IsDatabaseExistsOld(ConnectionInformation connectionInformation)
        {
            return Do(
                () => _componentDataService.IsDatabaseExistsOld(_token, connectionInformation)
                );
        }

        public void CheckDbVersion()
        {
            Do(
                () => _componentDataService.CheckDbVersion(Token)
                );
        }

        public virtual EMailNotificationsSettings GetMailNotificationsSettings()
        {
            return Do(
                () => _componentDataService.GetMailNotificationsSettings(_token)
                );
        }

        public virtual void DataLoadComplete(InfoContainer[] infos)
        {
            Do(
                () => _componentDataService.DataLoadComplete(_token, infos)
                );
        }

        public void UpdateLicense(ComponentToken token, string tenantId)
        {
            Do(
                () => _componentDataService.UpdateLicense(token, tenantId)
                );
        }

        public ProjectDefinition[] GetAllProjectForScheduler()
        {
            return Do(
                () => _componentDataService.GetAllProjectForScheduler(_token)
                );
        }

        public DistributionOptions GetDistributionOptions()
        {
            return Do(
                () => _componentDataService.GetDistributionOptions(_token)
                );
        }

        public List<TaskItem> GetScheduledTasks(DateTime now, string tenantId)
        {
            return Do(
                () => _componentDataService.GetScheduledTasks(_token, now, tenantId)
                );
        }
        public List<DataLoadInfo> GetDataLoadInfo(DataLoadInfoFilter dataLoadInfoFilter)
        {
            return Do(
                () => _componentDataService.GetDataLoadInfo(_token, dataLoadInfoFilter)
                );
        }

        public List<TaskItem> ReadScheduledTasks(DataLoadInfoFilter filter, string tenantId)
        {
            return Do(() => _componentDataService.ReadScheduledTasks(_token, filter, tenantId));
        }

        public void UpdateReportTask(ComponentToken token, List<ColumnValue> values, ColumnValue key)
        {
            // This writes to the ReportTasks table through the generic row update, using the
            // caller's token instead of the client's.
            Do(
                () => _componentDataService.UpdateRow(token, "ReportTasks", values, key)
                );
        }

        public void GenerateAndDistributeReport(Guid reportId, Guid projectId, string instanceId, DimensionFilterValue dimensionFilterValue, string tenantId)
        {
            Do(
                () => _componentDataService.GenerateAndDistributeReport(_token, reportId, projectId, instanceId, dimensionFilterValue, tenantId)
                );
        }

        public List<DimensionFilterValue> GetReportDimensionValues(Guid reportId, Guid projectId, string tenantId)
        {
            return Do(
                () => _componentDataService.GetReportDimensionValues(_token, reportId, projectId, tenantId)
                );
        }

        public void ProcessAlerts(Guid projectId)
        {
            Do(
                () => _componentDataService.ProcessAlerts(_token, projectId)
                );
        }

        public void ProcessAlert(Guid alertId, Guid projectId, string tenantId)
        {
            Do(() => _componentDataService.ProcessAlert(_token, alertId, projectId, tenantId));
        }

        public List<string> GetSchedulerSettings(string name)
        {
            return Do(() => _componentDataService.GetSchedulerSettings(_token, name));
        }

        public void StoreSchedulerHost(string hostName, int schedulerPort)
        {
            Do(() => _componentDataService.StoreSchedulerHost(_token, hostName, schedulerPort));
        }

        public int ClearAllItems(Guid sessionId, string tableName)
        {
            return Do(() => _componentDataService.ClearAllItems(sessionId, tableName));
        }

        public bool IsHighAvailabilityEnabled()
        {
            return Do(() => _componentDataService.IsHighAvailabilityEnabled(_token));
        }

        public void UpdateRow(string tableName, List<ColumnValue> values, ColumnValue key)
        {
            Do(() => _componentDataService.UpdateRow(_token, tableName, values, key), "UpdateRow");
        }

        public List<TaskItem> FindFailedDataloadForHAMode(string tenantId)
        {
            return Do(() => _componentDataService.FindFailedDataloadForHAMode(_token, tenantId));
        }

        public virtual string GetTenantFolder(string tenantId)
        {
            return Do(() => _componentDataService.GetTenantFolder(_token, tenantId));
        }

        public void StartDataLoadSession(Guid sessionId, string tenantId)
        {
            // The ids are cached before the remote call, so ProcessException can reopen this
            // session after any later relogin.
            cashedDataLoadSessionId = sessionId;
            cashedDataLoadTenantId = tenantId;
            Do(() => _componentDataService.StartDataLoadSession(_token, sessionId, tenantId), "StartDataLoadSession");
        }

        public void EndDataLoadSession(Guid sessionId)
        {
            // The cache is cleared only after the remote call returns, so if ending fails the
            // session stays cached and a later relogin reopens it.
            Do(() => _componentDataService.EndDataLoadSession(sessionId), "EndDataLoadSession");
            cashedDataLoadSessionId = Guid.Empty;
            cashedDataLoadTenantId = null;
        }

        /// <summary>
        /// Serialises value, sends it over the streamed channel, and returns the id the server
        /// assigns for later calls. A retry serialises value again, so it sends a fresh stream.
        /// </summary>
        protected Guid TransferObject<T>(T value)
        {
            var stream = StreamedObjectUtils.Serialize(value);
            // The lambda captures this flag, so when Do reruns the lambda the flag is already
            // false and a new stream is built.
            bool firstAttempt = true;
            return Do(() =>
            {
                var current = firstAttempt ? stream : StreamedObjectUtils.Serialize(value);
                firstAttempt = false;
                return _streamedChanel.TransferObject(current);
            });
        }

        protected override bool ProcessException(ExceptionDetail detail)
        {
            // This matches only this exact text carrying the current login session id; any other
            // fault message, including one naming a different session id, is left for Do to
            // rethrow.
            string msg = $"Session expired. Id = {_cashedLoginParameters.SessionId}.";
            if (detail.Message == msg)
            {
                // Relogin gives a new login session, and the cached data-load session must be
                // reopened on it before Do reruns the failed call.
                Relogin();
                if (cashedDataLoadSessionId != Guid.Empty)
                    StartDataLoadSession(cashedDataLoadSessionId, cashedDataLoadTenantId);
                return true;
            }
            return false;
        }

        public ProcessLoadResult CalculateProcess(Guid sessionId, DateTimeInterval interval, Guid processId, bool includeRightBorder)
        {
            // This call goes over the long-operation channel, as do the direct queries, event
            // inserts and merges below.
            return Do(() => _longOperationChanel.CalculateProcess(sessionId, interval, processId, includeRightBorder),
                "CalculateProcess");
        }

        public void CreateTableWithoutIndexes(Guid sessionId, Guid masterRecordId, TableDescription tableName)
        {
            Do(() => _componentDataService.CreateTableWithoutIndexes(sessionId, masterRecordId, tableName), "CreateTableWithoutIndexes");
        }

        public void CreateTableIndexes(Guid sessionId, Guid masterRecordId, TableDescription tableName)
        {
            Do(() => _componentDataService.CreateTableIndexes(sessionId, masterRecordId, tableName), "CreateTableIndexes");
        }

        public void SwitchExistIndexesByTableNames(Guid sessionId, IEnumerable<string> tableName, bool isActiveState, bool rebuild)
        {
            Do(() => _componentDataService.SwitchExistIndexesByTableNames(sessionId, tableName, isActiveState, rebuild), "SwitchExistIndexesByTableNames");
        }

        /// <summary>
        /// Pair here is the alias declared at the top of the file: a pair of column name and
        /// ETypeKind.
        /// </summary>
        public int DeleteOldItems(Guid sessionId, string tableName, List<Pair> overwriteColumns, EColumnsScheme columnsScheme, DateFilter overwriteDateFilter, bool includeEndDate, string fromColumnName, Guid batchId, bool byOverwriteDimension)
        {
            return Do(() => _componentDataService.DeleteOldItems(sessionId, tableName, overwriteColumns, columnsScheme, overwriteDateFilter, includeEndDate, fromColumnName, batchId, byOverwriteDimension), "DeleteOldItems");
        }

        public void UpdateItems(Guid sessionId, string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme)
        {
            Do(() => _componentDataService.UpdateItems(sessionId, tableName, isTempTable, bathId, columnsScheme), "UpdateItems");
        }

        public void DeleteItems(Guid sessionId, string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme)
        {
            Do(() => _componentDataService.DeleteItems(sessionId, tableName, isTempTable, bathId, columnsScheme), "DeleteItems");
        }

        public virtual void InsertRow(Guid sessionId, string tableName, List<ColumnValue> values)
        {
            Do(() => _componentDataService.InsertRow(_token, tableName, values), "InsertRow");
        }

        public void UpdateRow(ComponentToken token, string tableName, List<ColumnValue> values, ColumnValue key)
        {
            Do(() => _componentDataService.UpdateRow(token, tableName, values, key));
        }

        public DateTimeInterval GetDateRange(Guid sessionId, string tableName, Guid batchId, EColumnsScheme columnsScheme, string timeColumnName, bool isTemporary)
        {
            return Do(() => _componentDataService.GetDateRange(sessionId, tableName, batchId, columnsScheme, timeColumnName, isTemporary), "GetDateRange");
        }

        public int DirectExecuteNonQuery(Guid sessionId, string sql, List<ColumnValue> parameters, bool useOneConnection = false)
        {
            return Do(() => _longOperationChanel.DirectExecuteNonQuery(sessionId, sql, parameters, useOneConnection), "DirectExecuteNonQuery");
        }

        public bool IsQueryReturnRow(Guid sessionId, string query, List<ColumnValue> parameters)
        {
            return Do(() => _longOperationChanel.IsQueryReturnRow(sessionId,query,parameters), "IsQueryReturnRow");
        }

        /// <summary>
        /// Passes a user's changed login/password on to the file processor this service feeds.
        /// </summary>
        public void UpdateFileProcessor(ComponentToken token, string newLogin, string oldLogin, string userId, string newPassword)
        {
            Do(() => _componentDataService.UpdateFileProcessor(token, newLogin, oldLogin, userId, newPassword));
        }

        public void LogoutInternal(Guid sessionId, string tenantId)
        {
            Do(() => _componentDataService.LogoutInternal(sessionId, tenantId));
        }

        public void DropTable(Guid sessionId, string tableName)
        {
            Do(() => _componentDataService.DropTable(sessionId, tableName), "DropTable");
        }

        public void InsertEvents(Guid sessionId, Guid eventBatchId,
            List<object[]> events, string tableName, List<ColumnDescription> columns,
            bool useOneConnection = false, bool generateValueForIdColumn = false)
        {
            // Up to 10000 events go in chunks of 1000; more go in chunks of 100000. For example,
            // 2500 events make three chunks of 1000, 1000 and 500, while 25000 events fit one
            // chunk of 100000 and go as a single transfer.
            if (events.Count <= 10000)
            {
                foreach (var ev in SplitList(events, 1000))
                {
                    // Each chunk is streamed first, then inserted by its id under the same
                    // eventBatchId, so all chunks of one call share a batch.
                    Guid idEventsData = TransferObject(ev);
                    // The lambda captures this iteration's idEventsData, so the insert, and its
                    // rerun, name the chunk just transferred.
                    Do(() => _longOperationChanel.InsertTransferredEvents(sessionId, eventBatchId, idEventsData, tableName, columns, useOneConnection, generateValueForIdColumn),
                                        "InsertTransferredEvents");
                }
            }
            else
            {
                foreach (var ev in SplitList(events, 100000))
                {
                    Guid idEventsData = TransferObject(ev);
                    Do(() => _longOperationChanel.InsertTransferredEvents(sessionId, eventBatchId, idEventsData, tableName, columns, useOneConnection, generateValueForIdColumn),
                                        "InsertTransferredEvents");
                }
            }
        }

        public void MergeDimension(Guid sessionId, Guid ttDefinitionId, IEvent[] events)
        {
            // Up to 1000 events are sent inline in the call; larger arrays are streamed first and
            // merged by the returned id.
            if (events.Length <= 1000)
                Do(() => _longOperationChanel.MergeDimension(sessionId, ttDefinitionId, events), "MergeDimension");
            else
            {
                // The whole array goes as one transfer; unlike InsertEvents, it is not split into
                // chunks.
                Guid idEventsData = TransferObject(events);
                Do(() => _longOperationChanel.MergeTransferredDimension(sessionId, ttDefinitionId, idEventsData), "MergeTransferredDimension");
            }
        }

        /// <summary>
        /// Yields the list itself when it fits, and otherwise yields copies of consecutive ranges.
        /// With 2500 rows and maxRows 1000, n is 2, giving rows 0 to 999 and 1000 to 1999, and
        /// remaining is 500, giving rows 2000 to 2499. An empty list fits and is yielded once as it
        /// is.
        /// </summary>
        private IEnumerable<List<T>> SplitList<T>(List<T> list, int maxRows)
        {
            if (list.Count <= maxRows)
                yield return list;
            else
            {
                // This counts the full chunks; integer division drops the partial one, which is
                // handled after the loop.
                int n = list.Count / maxRows;
                for (int i = 0; i < n; i++)
                {
                    yield return list.GetRange(i * maxRows, maxRows);
                }

                // The partial chunk is yielded only when the rows do not divide evenly; 3000 rows
                // with maxRows 1000 give exactly three full chunks.
                int remaining = list.Count % maxRows;
                if (remaining > 0)
                    yield return list.GetRange(n * maxRows, remaining);
            }
        }

        public ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, ExecuteRequest request)
        {
            return Do(() => _longOperationChanel.LoadDataForRecord(token, sessionId, request), "LoadDataForRecord");
        }

        public IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId, TranslationTable translationTable,
            List<ParameterContainer> getParameters, Guid batchId, List<DataLoadFilter> filters, Guid rowId)
        {
            return Do(() => _longOperationChanel.DataLoadForDimension(token, sessionId, translationTable, getParameters, batchId, filters, rowId), "DataLoadForDimension");
        }

        /// <summary>
        /// These are the same batch and task calls as the data file processor client offers, but
        /// they use this client's own token.
        /// </summary>
        public IEnumerable<long> RunBatch(Guid batchId)
        {
            return Do(() => _longOperationChanel.RunBatch(_token, batchId));
        }

        public void RunTask(Guid taskId)
        {
            Do(() => _longOperationChanel.RunTask(_token, taskId));

        }

        public int RemoveInvalidRows(ComponentToken componentToken, Guid sessionId, string dbName)
        {
            return
                Do(() =>
                   _longOperationChanel.RemoveInvalidRows(_token, sessionId, dbName)
                    );
        }

        public void SetUseOneConnection(Guid sessionId, bool value)
        {
            Do(() =>
               _componentDataService.SetUseOneConnection(_token, sessionId, value));
        }

        public int DirectExecuteNonQueryWithReRunQuery(Guid sessionId, string sql, List<ColumnValue> par)
        {
            return Do(() =>
                    _longOperationChanel.DirectExecuteNonQueryWithReRunQuery(sessionId, sql, par), "DirectExecuteNonQueryWithReRunQuery");
        }

        public void StoreTimeForTask(ComponentToken componentToken, Guid sessionId, Guid guid)
        {
            Do(() =>
               _componentDataService.StoreTimeForTask(_token, sessionId, guid));
        }

        public DateTime? GetMaxDate(ComponentToken componentToken, Guid sessionId, string recordDBName, string itemDBName, Guid jobSessionId)
        {
            // This passes the caller's componentToken through, while most calls here use the
            // client's _token.
            return Do(() => _componentDataService.GetMaxDate(componentToken, sessionId, recordDBName, itemDBName, jobSessionId), "GetMaxDate");
        }

        public virtual bool IsAllowFullPath()
        {
            return Do(() => _componentDataService.IsAllowFullPath(_token), "IsAllowFullPath");
        }
    }
}
