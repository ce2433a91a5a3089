/*
 * Two calling patterns meet here. Data-load operations run their work inside Do together with the
 * session id and the operation's name, and look up the session's DirectAccessDataLoad again on
 * every call rather than holding it. Document, export and alert operations first pass the token to
 * _provider.CheckStatus and only then reach a provider, so nothing is read or changed for a token
 * that fails that check. Results are returned as the delegated calls give them, apart from the
 * casts noted below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using WcfDataService.Code;

namespace WcfDataService
{
    /// <summary>
    /// The operations of IComponentDataService / IDocumentService that neither the 012 nor the 035
    /// piece of DataService carries: data-load session calls hand on to the session's
    /// DirectAccessDataLoad, the others to the service's providers.
    /// </summary>
    public partial class DataService
    {
        #region Data load session

        /// <summary>
        /// Do's result is returned directly, so the caller gets ClearAllItems' own count.
        /// </summary>
        public int ClearAllItems(Guid sessionId, string tableName)
        {
            return Do(() => DataLoadProvider.GetDirectAccessDataLoad(sessionId).ClearAllItems(tableName), sessionId, "ClearAllItems");
        }

        /// <summary>
        /// The master record is loaded from the data load's own Storage and cast to
        /// IDimensionItemsHolder. A document of any other type fails that cast inside Do.
        /// </summary>
        public void CreateTableWithoutIndexes(Guid sessionId, Guid masterRecordId, TableDescription tableName)
        {
            Do(() =>
            {
                var dataLoad = DataLoadProvider.GetDirectAccessDataLoad(sessionId);
                dataLoad.CreateTableWithoutIndexes((IDimensionItemsHolder)dataLoad.Storage.LoadDocument(masterRecordId, null), tableName);
            }, sessionId, "CreateTableWithoutIndexes");
        }

        /// <summary>
        /// Pairs by name with CreateTableWithoutIndexes and resolves its record the same way, with
        /// the same cast.
        /// </summary>
        public void CreateTableIndexes(Guid sessionId, Guid recordId, TableDescription tableName)
        {
            Do(() =>
            {
                var dataLoad = DataLoadProvider.GetDirectAccessDataLoad(sessionId);
                dataLoad.CreateTableIndexes((IDimensionItemsHolder)dataLoad.Storage.LoadDocument(recordId, null), tableName);
            }, sessionId, "CreateTableIndexes");
        }

        /// <summary>
        /// The SQL text and its ColumnValue parameters are passed on unchanged.
        /// </summary>
        public int DirectExecuteNonQueryWithReRunQuery(Guid sessionId, string sql, List<ColumnValue> par)
        {
            return Do(() => DataLoadProvider.GetDirectAccessDataLoad(sessionId).DirectExecuteNonQueryWithReRunQuery(sql, par), sessionId, "DirectExecuteNonQueryWithReRunQuery");
        }

        /// <summary>
        /// Goes through DataLoadProvider itself, with the token, instead of through the session's
        /// DirectAccessDataLoad.
        /// </summary>
        public ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, ExecuteRequest request)
        {
            return Do(() => DataLoadProvider.LoadDataForRecord(token, sessionId, request), sessionId, "LoadDataForRecord");
        }

        /// <summary>
        /// Like LoadDataForRecord, this calls DataLoadProvider directly and passes every argument
        /// on unchanged.
        /// </summary>
        public IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId, TranslationTable translationTable,
            List<ParameterContainer> getParameters, Guid batchId, List<DataLoadFilter> filters, Guid rowId)
        {
            return Do(() => DataLoadProvider.DataLoadForDimension(token, sessionId, translationTable, getParameters, batchId, filters, rowId),
                sessionId, "DataLoadForDimension");
        }

        public int RemoveInvalidRows(ComponentToken token, Guid sessionId, string dbName)
        {
            return Do(() => DataLoadProvider.GetDirectAccessDataLoad(sessionId).RemoveInvalidRows(dbName), sessionId, "RemoveInvalidRows");
        }

        public void SetUseOneConnection(ComponentToken token, Guid sessionId, bool value)
        {
            Do(() => DataLoadProvider.GetDirectAccessDataLoad(sessionId).SetUseOneConnection(value), sessionId, "SetUseOneConnection");
        }

        /// <summary>
        /// Stamps the scheduler's task row of the load (BatchId = guid) with the data database's time.
        /// </summary>
        public void StoreTimeForTask(ComponentToken token, Guid sessionId, Guid guid)
        {
            Do(() => DataLoadProvider.GetDirectAccessDataLoad(sessionId).StoreTimeForTask(guid), sessionId, "StoreTimeForTask");
        }

        /// <summary>
        /// Latest value of the item's column among the rows the job (jobSessionId) loaded into the table.
        /// </summary>
        public DateTime? GetMaxDate(ComponentToken componentToken, Guid sessionId, string recordDBName, string itemDBName, Guid jobSessionId)
        {
            return Do(() => DataLoadProvider.GetDirectAccessDataLoad(sessionId).GetMaxDate(recordDBName, itemDBName, jobSessionId), sessionId, "GetMaxDate");
        }

        #endregion

        #region Documents

        /// <summary>
        /// Every loaded item is cast to DocumentBase. An item of another type throws
        /// InvalidCastException, and ToArray runs the whole sequence before returning.
        /// </summary>
        public DocumentBase[] LoadDocumentsByName(ComponentToken token, string category, string documentName)
        {
            _provider.CheckStatus(token);
            return _provider.DocumentProvider.LoadDocumentsByName(token, category, documentName).Cast<DocumentBase>().ToArray();
        }

        /// <summary>
        /// Deletes by category and ids through DocumentProvider once the status check passes.
        /// </summary>
        public void UnsafeDelete(ComponentToken token, string documentCategory, Guid[] documentIds)
        {
            _provider.CheckStatus(token);
            _provider.DocumentProvider.UnsafeDelete(token, documentCategory, documentIds);
        }

        public List<BrokenLink> GetBrokenReferences(ComponentToken token)
        {
            _provider.CheckStatus(token);
            // The repository is cast to DirectDocumentStorage, so a repository of another type
            // throws InvalidCastException before any link is read.
            return ((DirectDocumentStorage)_provider.DocumentProvider.GetRepository(token)).GetBrokenReferences();
        }

        /// <summary>
        /// Version written in the project's database of the given type: the data (publish) database
        /// for DeployDb, the project's meta database otherwise.
        /// </summary>
        public string GetVersion(ComponentToken token, EDBType type)
        {
            _provider.CheckStatus(token);
            // For any type other than DeployDb, the meta connection comes from the project
            // definition of token.ProjectId.
            var connection = type == EDBType.DeployDb
                ? _provider.DocumentProvider.GetDataConnection(token)
                : _provider.GetProjectDefinition(token, token.ProjectId).MetaConnection;
            return DBVersion.GetCurrentVersion(connection);
        }

        #endregion

        /// <summary>
        /// The component's grid as an Excel file (the file the service keeps for the session).
        /// </summary>
        public DownloadFileDescription ExportToExcel(ComponentToken token, BaseComponent component, List<GroupFilter> globalFilters, Guid[] parentIds)
        {
            _provider.CheckStatus(token);
            // Two steps: the export returns an id, and the file data stored under the token's
            // session id is fetched with it. That data is cast to DownloadFileDescription.
            var dataId = _provider.ExportToExcel(token, component, globalFilters, parentIds);
            return (DownloadFileDescription)_provider.GetTempFileData(token.SessionId, dataId);
        }

        /// <summary>
        /// Sends the notifications of the project's alerts scheduled for now.
        /// </summary>
        public void ProcessAlerts(ComponentToken token, Guid projectId)
        {
            _provider.CheckStatus(token);
            _provider.ProcessAlerts(token, projectId);
        }
    }
}
