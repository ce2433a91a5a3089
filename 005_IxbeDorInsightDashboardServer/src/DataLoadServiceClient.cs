/*
 * Client-side proxy that forwards data-load operations to remote services, routing each call
 * through the inherited Do wrapper, usually with an operation name. Schema and row operations go
 * to _componentDataService, and heavy queries and loads go to _longOperationChanel. Bulky payloads
 * are first serialized and pushed through _streamedChanel, and only the returned Guid is sent in
 * the follow-up call. The one piece of shared state is the cached data-load session id:
 * StartDataLoadSession sets it, EndDataLoadSession clears it, and ProcessException reads it to
 * reopen that session after a re-login triggered by a session-expired fault.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DBCore.SQLLayer;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.StateEngine.ProcessScheduler;

namespace IxbeDor.Insight.DashboardServer
{
    public class DataLoadServiceClient : DataServiceClient, IDataLoadServiceClient
    {
        /// <summary>
        /// Holds the id of the data-load session opened through this client, or Guid.Empty when
        /// none is open; ProcessException reads it to decide whether to restart a session after
        /// re-login.
        /// </summary>
        private Guid cashedDataLoadSessionId = Guid.Empty;

        public DataLoadServiceClient(string url)
            : base(url)
        {
        }

        public void StartDataLoadSession(Guid sessionId)
        {
            Do(() => _componentDataService.StartDataLoadSession(_token, sessionId), "StartDataLoadSession");
            // Cached only after the remote start call returns, so ProcessException can reopen this
            // same session after a re-login.
            cashedDataLoadSessionId = sessionId;
        }

        public void EndDataLoadSession(Guid sessionId)
        {
            Do(() => _componentDataService.EndDataLoadSession(sessionId), "EndDataLoadSession");
            // Cleared so that a later session-expired re-login does not reopen a session that was
            // already ended.
            cashedDataLoadSessionId = Guid.Empty;
        }

        /// <summary>
        /// Serializes value into a stream and uploads it over the streamed channel; the returned
        /// Guid is the handle that InsertEvents and MergeDimension pass to the transferred-data
        /// calls instead of the payload itself.
        /// </summary>
        protected Guid TransferObject<T>(T value)
        {
            Stream events = StreamedObjectUtils.Serialize(value);
            return Do(() => _streamedChanel.TransferObject(events));
        }


        /// <summary>
        /// Recognizes only a fault whose message exactly equals the session-expired text built from
        /// the cached login session id; any other message returns false. On a match it logs in
        /// again and, if a data-load session was open, restarts it under the same id before
        /// returning true.
        /// </summary>
        protected override bool ProcessException(ExceptionDetail detail)
        {
            // Exact string comparison: a message with different wording or a different session id
            // is not treated as expiry.
            string reloginExceptionMessage = $"Session expired. Id = {_cashedLoginParameters.SessionId}.";
            if (detail.Message == reloginExceptionMessage)
            {
                Relogin();
                if (cashedDataLoadSessionId != Guid.Empty)
                {
                    // Goes through StartDataLoadSession, so the same id is cached again after the
                    // restart.
                    StartDataLoadSession(cashedDataLoadSessionId);
                }
                return true;
            }
            return false;
        }

        public ProcessLoadResult CalculateProcess(Guid sessionId, DateTimeInterval interval, Guid processId, bool includeRightBorder)
        {
            return Do(() => _longOperationChanel.CalculateProcess(sessionId, interval, processId, includeRightBorder), "CalculateProcess");
        }

        public void CreateTableWithoutIndexes(Guid sessionId, Guid masterRecordId, string tableName)
        {
            Do(() => _componentDataService.CreateTableWithoutIndexes(sessionId, masterRecordId, tableName), "CreateTableWithoutIndexes");
        }

        public void CreateTableIndexes(Guid sessionId, Guid masterRecordId, string tableName)
        {
            Do(() => _componentDataService.CreateTableIndexes(sessionId, masterRecordId, tableName), "CreateTableIndexes");
        }

        public void SwitchExistIndexesByTableNames(Guid sessionId, IEnumerable<string> tableName, bool isActiveState, bool rebuild)
        {
            Do(() => _componentDataService.SwitchExistIndexesByTableNames(sessionId, tableName, isActiveState, rebuild), "SwitchExistIndexesByTableNames");
        }

        public int DeleteOldItems(Guid sessionId, string tableName, List<Pair<string, ETypeKind>> overwriteColumns, EColumnsScheme columnsScheme, DateFilter overwriteDateFilter, bool includeEndDate, string fromColumnName, Guid batchId, bool byOverwriteDimension)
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

        public override void InsertRow(Guid sessionId, string tableName, List<ColumnValue> values)
        {
            Do(() => _componentDataService.InsertRow(_token, tableName, values));
        }

        public void UpdateRow(ComponentToken token, string tableName, List<ColumnValue> values, ColumnValue key)
        {
            Do(() => _componentDataService.UpdateRow(token, tableName, values, key));
        }

        public DateTimeInterval GetDateRange(Guid sessionId, string tableName, Guid batchId, EColumnsScheme columnsScheme, string timeColumnName, bool isTemporary)
        {
            return Do(() => _componentDataService.GetDateRange(sessionId, tableName, batchId, columnsScheme, timeColumnName, isTemporary), "GetDateRange");
        }

        public int DirectExecuteNonQuery(Guid sessionId, string sql, List<SQLParameter> parameters, bool useOneConnection = false)
        {
            return Do(() => _longOperationChanel.DirectExecuteNonQuery(sessionId, sql, parameters, useOneConnection), "DirectExecuteNonQuery");
        }

        public bool IsQueryReturnRow(Guid sessionId, string query, List<SQLParameter> parameters)
        {
            return Do(() => _longOperationChanel.IsQueryReturnRow(sessionId, query, parameters), "IsQueryReturnRow");
        }

        public void DropTable(Guid sessionId, string tableName)
        {
            Do(() => _componentDataService.DropTable(sessionId, tableName), "DropTable");
        }

        public bool IsTableExist(Guid sessionId, string tableName)
        {
            return Do(() => _componentDataService.IsTableExist(sessionId, tableName), "IsTableExist");
        }

        public void RenameTable(Guid sessionId, string tableName, string newTableName)
        {
            Do(() => _componentDataService.RenameTable(sessionId, tableName, newTableName), "RenameTable");
        }

        public int LoadDataForProcessMetric(Guid sessionId, Guid kpiSettingsId, IEnumerable<SQLParameter> parameters)
        {
            return Do(() => _longOperationChanel.LoadDataForProcessMetric(sessionId, kpiSettingsId, parameters), "LoadDataForProcessMetric");
        }

        /// <summary>
        /// Uploads events in chunks; each chunk is serialized and transferred first, then inserted
        /// by its Guid. Lists of up to 10000 rows use chunks of 1000, and larger ones use chunks of
        /// 100000. For example, 5000 rows give 5 chunks of 1000, while 25000 rows fit one 100000
        /// chunk and go in a single transfer.
        /// </summary>
        public void InsertEvents(Guid sessionId, Guid masterRecordId, Guid eventBatchId, List<object[]> events, string tableName, bool useOneConnection = false, List<ColumnDescription> columnList = null)
        {
            int maxRows;
            if (events.Count <= 10000)
            {
                maxRows = 1000;
            }
            else
            {
                maxRows = 100000;
            }
            // Chunks are handled in order; each insert references only the id returned by the
            // transfer just before it.
            foreach (List<object[]> rows in SplitList(events, maxRows))
            {
                Guid idEventsData = TransferObject(rows);
                Do(() => _longOperationChanel.InsertTransferredEvents(sessionId, masterRecordId, eventBatchId, idEventsData, tableName, useOneConnection, null), "InsertTransferredEvents");
            }
        }

        /// <summary>
        /// Arrays of up to 1000 events are sent inline in the call; larger ones are uploaded
        /// through TransferObject and merged by their transfer id.
        /// </summary>
        public void MergeDimension(Guid sessionId, Guid ttDefinitionId, IEvent[] events)
        {
            if (events.Length <= 1000)
            {
                Do(() => _longOperationChanel.MergeDimension(sessionId, ttDefinitionId, events), "MergeDimension");
            }
            else
            {
                Guid idEventsData = TransferObject(events);
                Do(() => _longOperationChanel.MergeTransferredDimension(sessionId, ttDefinitionId, idEventsData), "MergeTransferredDimension");
            }
        }

        /// <summary>
        /// Lazily yields consecutive slices of at most maxRows items. A list that already fits is
        /// yielded as the same instance, not a copy; otherwise the full slices come from GetRange,
        /// followed by the remainder. Example: 2500 items with maxRows 1000 give packets = 2,
        /// slices [0,1000) and [1000,2000), then the remaining 500 as [2000,2500). maxRows must be
        /// positive, since a non-empty list reaches the division.
        /// </summary>
        private IEnumerable<List<T>> SplitList<T>(List<T> list, int maxRows)
        {
            if (list.Count <= maxRows)
            {
                yield return list;
            }
            else
            {
                var packets = list.Count / maxRows;
                for (int i = 0; i < packets; i++)
                {
                    yield return list.GetRange(i*maxRows, maxRows);
                }
                // Covers the tail left after the full packets; skipped when Count is an exact
                // multiple of maxRows.
                var remainingRows = list.Count % maxRows;
                if (remainingRows > 0)
                {
                    yield return list.GetRange(packets*maxRows, remainingRows);
                }
            }
        }

        public ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, ExecuteRequest request)
        {
            return Do(() => _longOperationChanel.LoadDataForRecord(token, sessionId, request), "LoadDataForRecord");
        }

        public IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId, TranslationTable translationTable, List<ParameterContainer> getParameters, Guid batchId, List<DataLoadFilter> filters, Guid rowId)
        {
            return Do(() => _longOperationChanel.DataLoadForDimension(token, sessionId, translationTable, getParameters, batchId, filters, rowId), "DataLoadForDimension");
        }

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
            return Do(()=> _longOperationChanel.RemoveInvalidRows(_token, sessionId, dbName));
        }

        public void SetUseOneConnection(Guid sessionId, bool value)
        {
            Do(() => _componentDataService.SetUseOneConnection(_token, sessionId, value));
        }

        public int DirectExecuteNonQueryWithReRunQuery(Guid sessionId, string sql, List<SQLParameter> par)
        {
            return Do(() => _longOperationChanel.DirectExecuteNonQueryWithReRunQuery(sessionId, sql, par), "DirectExecuteNonQueryWithReRunQuery");
        }
    }
}
