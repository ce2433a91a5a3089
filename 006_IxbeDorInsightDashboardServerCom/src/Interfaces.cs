using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Process.Interfaces;

namespace IxbeDor.Insight.DashboardServer.Common
{
    /// <summary>
    /// The storage contract for loading data: sessions, tables, indexes, writes, server log,
    /// history, batches and tasks.
    /// </summary>
    public interface IDataLoad : IUpdateRow
    {
        ConnectionInformation DataConnectionInformation { get; }

        ConnectionInformation MetaConnectionInformation { get; set; }

        bool IsDeployConnection(DataSource connectionInformation);

        Guid ServerLogPId { get; set; }

        ComponentToken ComponentToken { get; set; }

        /// <summary>
        /// Opens the session that the other members work within; pair it with EndSession.
        /// </summary>
        void StartSession(Guid sessionId, ConnectionInformation connectionInformation, IDocumentLoader documentLoader, IDocumentStorage repository, Guid dataConnectionId, String tenantId);

        void EndSession();

        void MergeDimension(Guid ttDefinitionId, IEvent[] events);

        ProcessLoadResult CalculateProcess(DateTimeInterval interval, Process process,  bool includeRightBorder, IOnDemandTables onDemandTables);

        TableDescription CreateDataLoadTable(IDimensionItemsHolder masterRecord, bool createIdColumn = false);


        /// <summary>
        /// Creates only the table. It has no indexes until CreateTableIndexes is called with the
        /// same holder and description.
        /// </summary>
        void CreateTableWithoutIndexes(IDimensionItemsHolder masterRecord, TableDescription tablename, bool createIdColumn = false);
        /// <summary>
        /// A null isClustered sets no clustering, leaving the choice to the implementation.
        /// </summary>
        void CreateTableIndexes(IDimensionItemsHolder masterRecord, TableDescription tablename, bool? isClustered = null);

        void AddServerLog(LogItem item);

        void ClearServerLog(int indays);

        List<HistoryItem> LoadHistoryData();

        void SaveHistoryDate(HistoryItem item);
    
        /// <summary>
        /// Applies one state to every named table; rebuild is passed along with the switch.
        /// </summary>
        void SwitchExistIndexesByTableNames(IEnumerable<string> tableName, bool isActiveState, bool rebuild);

        DateTimeInterval GetDateRange(string tableName, Guid batchId, EColumnsScheme columnsScheme, string timeColumnName);

        /// <summary>
        /// tableWithBatch defaults to null, so a call that omits it names no separate batch table.
        /// </summary>
        int DeleteOldItems(string tableName, List<Pair<string, ETypeKind>> overwriteColumns,
            EColumnsScheme columnsScheme, DateFilter overwriteDateFilter, bool includeEndDate, string fromColumnName,
            Guid batchId, bool byOverwriteDimension, string tableWithBatch = null);

        int ClearAllItems(string tableName);

        void InsertRow(string tableName, List<ColumnValue> values);

        void SetProperty(string name, string value);

        /// <summary>
        /// useOneConnection defaults to false, so callers that need a shared connection must pass
        /// true.
        /// </summary>
        int DirectExecuteNonQuery(string sql, List<ColumnValue> parameters, bool useOneConnection = false);

        void DropTable(string tableName);


        /// <summary>
        /// Each object array is one row whose values follow the order of columns.
        /// generateValueForIdColumn asks for the id column to be filled rather than taken from the
        /// rows.
        /// </summary>
        void Insert(Guid eventBatchId, List<object[]> events, string tableName, List<ColumnDescription> columns,
            bool generateValueForIdColumn);

        ExecuteResult LoadDataForRecord(RecordExecutor executor, ExecuteRequest request);

        IEnumerable<long> RunBatch(Guid batchId, ProjectDefinition project);

        string GetJobErrors(long jobId, int count);

        void RunTask(Guid taskId);

        bool IsQueryReturnRow(string query, List<ColumnValue> parameters);

        IEvent[] DataLoadForDimension(IDocumentStorage storage, TranslationTable translationTable,
            List<ParameterContainer> getParameters, ExecutionContainer executionContainer, List<DataLoadFilter> filters, Guid rowId);

        int RemoveInvalidRows(string dbName);

        void SetUseOneConnection(bool value);

        int DirectExecuteNonQueryWithReRunQuery(string sql, List<ColumnValue> par);

        void StoreTimeForTask(Guid sessionId);

        DateTime? GetMaxDate(string recordDBName, string itemDBName, Guid jobSessionId);

        /// <summary>
        /// replaceTable defaults to true.
        /// </summary>
        void MoveData(TableDescription sourceTable, IDimensionItemsHolder holder, bool replaceTable = true);

        bool HasCustomIndexes(IDimensionItemsHolder holder);
    }

    public interface IDocumentLoader
    {
        /// <summary>
        /// T must be a reference type implementing IIdentifiable, so documents are looked up by
        /// their Guid id.
        /// </summary>
        T LoadDocument<T>(Guid id) where T : class, IIdentifiable;
        SolutionConfiguration GetConfiguration();
    }
}
