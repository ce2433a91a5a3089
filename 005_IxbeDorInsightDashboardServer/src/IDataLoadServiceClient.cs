/*
 * Declares the calls a dashboard server makes to drive data loading: opening and closing load
 * sessions, merging dimension events, calculating processes, creating, indexing, renaming,
 * dropping and probing tables, deleting, updating and inserting rows, running raw SQL, and
 * launching batches, jobs and tasks. Most members take a session Guid, the same kind of key that
 * StartDataLoadSession and EndDataLoadSession receive. UpdateRow, RunBatch, RunJob, GetJobErrors
 * and RunTask take no session id.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.StateEngine.ProcessScheduler;

namespace IxbeDor.Insight.DashboardServer
{
     public interface IDataLoadServiceClient
    {
        void StartDataLoadSession(Guid sessionId);
        void EndDataLoadSession(Guid sessionId);
        void MergeDimension(Guid sessionId, Guid ttDefinitionId, IEvent[] events);
        ProcessLoadResult CalculateProcess(Guid sessionId, DateTimeInterval interval, Guid processId, bool includeRightBorder);
        void CreateTableWithoutIndexes(Guid sessionId, Guid masterRecordId, string tableName);
        void CreateTableIndexes(Guid _sessionId, Guid id, string tablename);
        /// <summary>
        /// Takes a whole sequence of table names, so one call switches index state for several
        /// tables, with isActiveState and rebuild applied to every name given.
        /// </summary>
        void SwitchExistIndexesByTableNames(Guid sessionId, IEnumerable<string> tableName, bool isActiveState, bool rebuild);
        int DeleteOldItems(Guid sessionId, string tableName, List<Pair<string, ETypeKind>> overwriteColumns, EColumnsScheme columnsScheme, DateFilter overwriteDateFilter, bool includeEndDate, string fromColumnName, Guid batchId, bool byOverwriteDimension);
        void UpdateItems(Guid sessionId, string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme);
        void DeleteItems(Guid sessionId, string tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme);
        void InsertRow(Guid sessionId, string tableName,  List<ColumnValue> values);
        void UpdateRow(ComponentToken token, string tableName, List<ColumnValue> values, ColumnValue key);
        DateTimeInterval GetDateRange(Guid sessionId, string tableName, Guid batchId, EColumnsScheme columnsScheme, string timeColumnName, bool isTemporary);
        /// <summary>
        /// useOneConnection is optional and defaults to false, so callers that omit it get false
        /// passed through.
        /// </summary>
        int DirectExecuteNonQuery(Guid sessionId, string sql, List<SQLParameter> parameters, bool useOneConnection = false);
        void DropTable(Guid sessionId, string tableName);
        void RenameTable(Guid sessionId, string tableName, string newTableName);
        bool IsTableExist(Guid sessionId, string tableName);
        int LoadDataForProcessMetric(Guid sessionId, Guid kpiSettingsId, IEnumerable<SQLParameter> parameters);
        /// <summary>
        /// Each event row is an untyped object array, with no per-value type checks in the
        /// signature; useOneConnection defaults to false and columnList to null when omitted.
        /// </summary>
        void InsertEvents(Guid sessionId, Guid masterRecordId, Guid eventBatchId, List<object[]> events, string tableName, bool useOneConnection = false, List<ColumnDescription> columnList = null);
        ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, ExecuteRequest request);
        /// <summary>
        /// Returns a sequence of long values, the same type that RunJob and GetJobErrors accept as
        /// a job id.
        /// </summary>
        IEnumerable<long> RunBatch(Guid batchId);
        void RunJob(long jobId);
        string GetJobErrors(long jobId, int count );
        void RunTask(Guid taskId);
        bool IsQueryReturnRow(Guid sessionId, string query, List<SQLParameter> parameters);
        IEvent[] DataLoadForDimension(ComponentToken componentToken, Guid sessionId, TranslationTable translationTable, List<ParameterContainer> getParameters, Guid batchId, List<DataLoadFilter> filters, Guid rowId);
        int RemoveInvalidRows(ComponentToken componentToken, Guid sessionId, string dbName);
        /// <summary>
        /// Sets the connection flag once for a whole session, whereas DirectExecuteNonQuery and
        /// InsertEvents also accept it as an argument on each call.
        /// </summary>
        void SetUseOneConnection(Guid sessionId, bool value);
        int DirectExecuteNonQueryWithReRunQuery(Guid sessionId, string sql, List<SQLParameter> par);
    }
}
