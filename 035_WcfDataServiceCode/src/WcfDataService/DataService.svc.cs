using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel.Activation;
using System.ServiceModel;
using System.Threading;
using Ixbedor.Insight.Node;
using Ixbedor.Insight.DocumentServiceClient;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.Components.Validation;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands;
using IxbeDor.Insight.DataDefs.Publish;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.Common;
using IxbeDor.Insight.DataFileProcessor.ParsingEngine;
using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.RepositoryMerge;
using WcfDataService.Code;
using WcfDataService.Code.DebugHelpers;
using DbVersionException = IxbeDor.Insight.DataBaseManager.DbVersionException;
using DbVersionExceptionFault = IxbeDor.Insight.DataBaseManager.DbVersionExceptionFault;

namespace WcfDataService
{
    public partial class DataService : IComponentDataService, IDocumentService, ILoginProvider
    {


        static DataService()
        {
            _logger = log4net.LogManager.GetLogger(typeof(DataService));
            DBManager.UseOracle10Features = DataProcessingSettings.UseOracle10Features(DataProcessingSettings.Instance);
        }


        public void CheckSession(ComponentToken token)
        {
            ServiceProvider.Instance.CheckSession(token);
        }

        [OperationLogger]
        public ViewComponent LoadView(ComponentToken token, Guid componentId, string componentName)
        {
            return ServiceProvider.Instance.LoadView(token, componentId, componentName);
        }

        public List<ComponentValidationItem> ValidateComponents(ComponentToken token)
        {
            return ServiceProvider.Instance.ValidateComponents(token);
        }

        [OperationLogger]
        public ComponentData GetData(ComponentToken token, IxbeDor.Insight.DataDefs.DataService.RequestConfigurations.DataRequestConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetComponentData(token, configuration);
        }

        public AlertMessageData GetAlertData(ComponentToken token, Guid alertId, DateTimeInterval dateTimeInterval)
        {
            return ServiceProvider.Instance.GetAlertData(token, alertId, dateTimeInterval);
        }


        public string TestConnection(ConnectionInformation connection)
        {
            return ServiceProvider.Instance.TestConnection(connection);
        }

        public MapData GetMap(ComponentToken token, MapParameter mapParameter)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetMapData(token, mapParameter);
        }

        public SwimlaneChartData GetSwimlaneData(ComponentToken token, IxbeDor.Insight.DataDefs.DataService.RequestConfigurations.ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetSwimlaneData(token, configuration);
        }

        public ProcessChartData GetProcessChartData(ComponentToken token, IxbeDor.Insight.DataDefs.DataService.RequestConfigurations.ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetProcessChartData(token, configuration);
        }

        public ComponentData GetProcessAgingChartData(ComponentToken token, IxbeDor.Insight.DataDefs.DataService.RequestConfigurations.ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetProcessAgingChartData(token, configuration);
        }

        public ComponentData GetProcessGridData(ComponentToken token, IxbeDor.Insight.DataDefs.DataService.RequestConfigurations.ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetProcessGridData(token, configuration);
        }

        public ProcessSimulationData SimulateProcess(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            return ServiceProvider.Instance.SimulateProcess(token, configuration);
        }

        public ProcessSimulationData GetSimulationData(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            return ServiceProvider.Instance.GetSimulationData(token, configuration);
        }

        #region Document Service

        // DocumentDescriptor
        public void SaveDescriptor(ComponentToken token, DocumentDescriptor document)
        {
            ServiceProvider.Instance.DocumentProvider.SaveDocument(token, document);
        }

        public void SaveContainer(ComponentToken token, DocumentContainer container)
        {
            ServiceProvider.Instance.DocumentProvider.SaveDocument(token, container);
        }

        public string GetDocumentDescription(ComponentToken token, Guid id)
        {
            return ServiceProvider.Instance.DocumentProvider.GetDocumentDescription(token, id);
        }

        public void SetDocumentDescription(ComponentToken token, Guid id, string description)
        {
            ServiceProvider.Instance.DocumentProvider.SetDocumentDescription(token, id, description);
        }


        public void SaveAttributes(ComponentToken token, DocumentDescriptor container)
        {
            ServiceProvider.Instance.DocumentProvider.SaveAttributes(token, container);
        }

        public DateTime GetLastModifiedTime(ComponentToken token, Guid guid, string category)
        {
            return ServiceProvider.Instance.DocumentProvider.GetLastModifiedTime(token, guid, category);
        }

        public DocumentReference FindUsages(ComponentToken token, Guid id, string category)
        {
            return ServiceProvider.Instance.DocumentProvider.FindUsages(token, id, category);
        }


        public DocumentDescriptor[] GetDocumentsReferencedTo(ComponentToken token, Guid guid)
        {
            return ServiceProvider.Instance.DocumentProvider.GetDocumentsReferencedTo(token, guid);
        }

        public IEnumerable<DocumentReference> GetDocumentReferences(ComponentToken token, DocumentDescriptor container, ELoadReferenceOptions dead)
        {
            return ServiceProvider.Instance.DocumentProvider.GetDocumentReferences(token, container, dead);
        }

        public Guid CheckCyclicRelations(ComponentToken token, Guid usedInDocumentId, Guid[] documentIds)
        {
            return ServiceProvider.Instance.DocumentProvider.CheckCyclicRelations(token, usedInDocumentId, documentIds);
        }

        public void ClearDocumentCache(ComponentToken token)
        {
            ServiceProvider.Instance.DocumentProvider.ClearCache(token);
        }

        public List<DocumentContainer> GetContainers(ComponentToken token, params string[] category)
        {
            return ServiceProvider.Instance.DocumentProvider.GetContainers(token, category);
        }

        public IEnumerable<DocumentDescriptor> GetDocumentsByString(ComponentToken token, string name)
        {
            return ServiceProvider.Instance.DocumentProvider.GetDocumentsByString(token, name);
        }

        public void SaveDocuments(ComponentToken token, IEnumerable<IIdentifiable> documents)
        {
            ServiceProvider.Instance.DocumentProvider.SaveDocuments(token, documents);
        }

        public IEnumerable<DocumentDescriptor> DeleteDocumentNew(ComponentToken token, Guid documentId)
        {
            return ServiceProvider.Instance.DocumentProvider.DeleteDocument(token, documentId);
        }

        public DocumentDescriptor[] GetDescriptorsByCategory(ComponentToken token, string documentCategory)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadAllDescriptors(token, documentCategory);
        }


        public List<DocumentDescriptor> FindChildDocuments(ComponentToken token, Guid id, string name, string category)
        {
            return ServiceProvider.Instance.DocumentProvider.FindChildDocuments(token, id, name, category);
        }


        public CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable newDocument, CheckDocumentAdditionParameters cdap)
        {
            return ServiceProvider.Instance.DocumentProvider.CheckDocumentBeforeSave(token, newDocument, cdap);
        }

        public void UpdateTablesAndSave(ComponentToken token, List<TableUpdater> updates, IIdentifiable document)
        {
            ServiceProvider.Instance.DocumentProvider.UpdateTablesAndSave(token, updates,document);
        }

        #endregion Document Service

        #region File Processor
        public void SaveHierarchicalElement(ComponentToken token, HierarchicalElementDS hierarchicalElement)
        {
            ServiceProvider.Instance.DocumentProvider.SaveHierarchicalElement(token, hierarchicalElement);
        }

        public Int64 SaveJob(ComponentToken token, JobDS job, Int64 jobId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            return ServiceProvider.Instance.DocumentProvider.SaveJob(dataConnection, job, jobId);
        }


        public void DeleteJob(ComponentToken token, Int64 jobId, bool isDeleteLoadedData)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            ServiceProvider.Instance.DocumentProvider.DeleteJob(dataConnection, jobId, isDeleteLoadedData);
        }

        public JobDS SelectJob(ComponentToken token, Int64 jobId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            return ServiceProvider.Instance.DocumentProvider.SelectJob(dataConnection, jobId);
        }

        public JobDS GetJobForBatch(ComponentToken token, BatchDS batch)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.GetJobForBatch(batch);
        }

        public IEnumerable<Int64> RunBatch(ComponentToken token, Guid batchId)
        {
            var client = DataFileProcessorClient.Create();
            if (client != null)
            {
                return client.RunBatch(token, batchId);
            }
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.RunBatch(batchId);
        }


        public MultiSortingList<JobDetails> GetJobList(ComponentToken token, ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.GetJobList(statuses, executedFrom, executedTo);
        }


        public JobLogDS GetJobLog(ComponentToken token, Int64 jobId, Int64 fromId)
        {
            return GetJobLog(token, jobId, fromId, 0);
        }

        public JobLogDS GetJobLog(ComponentToken token, Int64 jobId, Int64 fromId, Int64 fromErrorId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.GetJobLog(jobId, fromId, fromErrorId);
        }

        public String GetJobErrors(ComponentToken token, Int64 jobId, int count)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.GetJobErrors(jobId, count);
        }

        public ParsedJobFile[] GetParsedFileList(ComponentToken token, Guid batchId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.GetParsedFileList(batchId);
        }

        public void RunTask(ComponentToken token, Guid taskId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            ServiceProvider.Instance.DocumentProvider.RunTask(taskId);
        }

        public List<TaskLog> GetTaskLogs(ComponentToken token, TaskLogEventType[] events, DateTime? createdFrom, DateTime? createdTo)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return FileProcessorManager.DataAccessManager.GetTaskLog(null, events, createdFrom, createdTo);
        }

        public void DeleteTaskLogs(ComponentToken token, Int64 taskLogId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            FileProcessorManager.DataAccessManager.DeleteTaskLog((int)taskLogId);
        }
        #region Template

        public RemoteFileInfo UploadTemplateFile(RemoteFileInfo fileInfo)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(fileInfo.Token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(fileInfo.Token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, fileInfo.Token.ProjectId,
                GetCurrentUser(fileInfo.Token));
            return ServiceProvider.Instance.DocumentProvider.UploadTemplateFile(fileInfo);
        }

        public void RemoveTemplateFile(ComponentToken token, Guid templateId)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            ServiceProvider.Instance.DocumentProvider.RemoveTemplateFile(templateId);
        }

        #endregion Template

        public FtpServerTestResult CheckFtpServer(ServerDS server)
        {
            return FtpServerTest.CheckServer(server);
        }

        public IEnumerable<ItemInfo> GetDirectoryItems(ComponentToken token, string directory, bool includeFiles)
        {
            return ServiceProvider.Instance.DocumentProvider.GetDirectoryItems(token, directory, includeFiles);
        }


        public string LoadTextFromPosition(ComponentToken token, int currentLine, ParsingTemplateDS templateDs)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.LoadTextFromPosition(currentLine, templateDs);
        }

        public ParsedRecord ParseTemplateRecord(ComponentToken token, RecordDS record, String input)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return ServiceProvider.Instance.DocumentProvider.ParseTemplateRecord(record, input);
        }

        public ConnectionInformation GetStagingConnection(ComponentToken token)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return FileProcessorManager.DataAccessManager.GetStagingConnection();
        }

        public DataSource GetStagingDataSource(ComponentToken token)
        {
            ConnectionInformation dataConnection = GetPublishDbConnection(token);
            IDocumentStorage storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            FileProcessorManager.InitDataFileProcessor(storage, dataConnection, token.ProjectId, GetCurrentUser(token));
            return FileProcessorManager.DataAccessManager.GetStagingDataSource();
        }

        #endregion File Processor

        public List<LogItem> GetLogs(ComponentToken token, LogItemsFilter filter)
        {
            return ServiceProvider.Instance.DocumentProvider.GetLogs(token, filter);
        }

        public void AddServerLog(ComponentToken token, Guid id, LogItem item, Guid sessionId)
        {
            Do(() => ServiceProvider.Instance.DocumentProvider.AddServerLog(token, id, item), sessionId,
                "AddServerLog");
        }

        public void ClearServerLog(ComponentToken token, int indays, Guid sessionId)
        {
            Do(() => ServiceProvider.Instance.DocumentProvider.ClearServerLog(token, indays), sessionId,
                "ClearServerLog");
        }

        public List<HistoryItem> LoadHistory(ComponentToken token, HistoryItemsFilter filter)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadHistory(token, filter);
        }

        public void SaveHistory(ComponentToken token, List<HistoryItem> historyItems)
        {
            ServiceProvider.Instance.DocumentProvider.SaveHistory(token, historyItems);
        }

        public void DeleteHistory(ComponentToken token, List<Guid> itemGuids)
        {
            ServiceProvider.Instance.DocumentProvider.DeleteHistory(token, itemGuids);
        }

        public List<IxbeDor.Insight.Common.RepositoryInterfaces.AuditEntry> GetAuditItems(ComponentToken token, AuditItemsFilter filter)
        {
            return ServiceProvider.Instance.DocumentProvider.GetAuditItems(token, filter);
        }

        public Dictionary<Guid, string> GetAuditUsers(ComponentToken token)
        {
            return ServiceProvider.Instance.DocumentProvider.GetAuditUsers(token);
        }

        // Dimension methods
        public List<IxbeDor.Insight.DataDefs.TranslationTables.TranslationTableElement> LoadDimension(ComponentToken token,
            Identifier translationTableId)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadDimension(token, translationTableId, null, null);
        }

        public void UpdateDimension(ComponentToken token, Identifier translationTableId, List<DimensionItem> oldStructure,
            List<IxbeDor.Insight.DataDefs.TranslationTables.TranslationTableElement> elements, IxbeDor.Insight.DataDefs.TranslationTables.ETranslationTableKind tableKind)
        {
            ServiceProvider.Instance.DocumentProvider.UpdateDimension(token, translationTableId, oldStructure, elements);
        }

        public IxbeDor.Insight.DataDefs.TranslationTables.ETranslationTableKind TransformDimension(ComponentToken token, Identifier translationTableId)
        {
            return ServiceProvider.Instance.DocumentProvider.TransformDimension(token, translationTableId);
        }

        public string GetProperty(ComponentToken token, string propertyName, bool metaDb)
        {
            return ServiceProvider.Instance.DocumentProvider.GetProperty(token, propertyName, metaDb);
        }

        public string GetPropertyFromConnection(ComponentToken token, string propertyName,ConnectionInformation connectionInfo)
        {
            return ServiceProvider.Instance.DocumentProvider.GetProperty(token, propertyName, connectionInfo);
        }

        public void SetProperty(ComponentToken token, string propertyName, string value, ConnectionInformation connectionInfo)
        {
            ServiceProvider.Instance.DocumentProvider.SetProperty(token, propertyName, value, connectionInfo);
        }

        public ChangeDimensionIdResult ChangeDimensionId(ComponentToken token, DocumentReferenceBase document, string currentId, string newId)
        {
            return ServiceProvider.Instance.DocumentProvider.ChangeDimensionId(token, document, currentId, newId);
        }

        public DocumentReference FindDocumentPartUsage(ComponentToken token, Guid documentId, string category, string documentPart)
        {
            return ServiceProvider.Instance.DocumentProvider.FindDocumentPartUsage(token, documentId, category, documentPart);
        }

        // Load metric methods
        public List<DimensionItem> LoadKpiColumns(ComponentToken token, Identifier kpiSettingsId)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadKpiColumns(token, kpiSettingsId);
        }

        public List<object[]> LoadKpiValues(ComponentToken token, Identifier kpiSettingsId, DateFilter dateFilter, int maxRecord)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadKpiValues(token, kpiSettingsId, dateFilter, maxRecord);
        }

        public void UpdateKpiValuesRow(ComponentToken token, Identifier kpiSettingsId, Dictionary<string, object> valuesByColumns, string changedColumnName, object newValue)
        {
            ServiceProvider.Instance.DocumentProvider.UpdateKpiValuesRow(token, kpiSettingsId, valuesByColumns, changedColumnName, newValue);
        }

        public void DeleteKpiValuesRow(ComponentToken token, Identifier kpiSettingsId, Dictionary<string, object> valuesByColumns)
        {
            ServiceProvider.Instance.DocumentProvider.DeleteKpiValuesRow(token, kpiSettingsId, valuesByColumns);
        }

        public void InsertKpiValuesRow(ComponentToken token, Identifier kpiSettingsId, Dictionary<string, object> valuesByColumns)
        {
            ServiceProvider.Instance.DocumentProvider.InsertKpiValuesRow(token, kpiSettingsId, valuesByColumns);
        }

        public DateFilter GetKpiValuesDateInterval(ComponentToken token, Identifier kpiSettingsId)
        {
            return ServiceProvider.Instance.DocumentProvider.GetKpiValuesDateInterval(token, kpiSettingsId);
        }

        public List<StoredConstant> GetStoredConstants(ComponentToken token)
        {
            return ServiceProvider.Instance.DocumentProvider.GetStoredConstants(token);
        }

        public TaskProgress GetTaskProgress(TaskProgressDescriptor taskDescriptor)
        {
            return Do(() => TaskProgressProvider.Instance.GetTaskProgress(taskDescriptor));
        }


        public IxbeDor.Insight.DBCore.EDBType GetDbType(ConnectionInformation connection)
        {
            return DBVersion.GetCurrentDBType(connection);
        }


        public TaskProgress StartUpdateDB(ComponentToken token, IxbeDor.Insight.DBCore.EDBType dbType)
        {
            var result = new TaskProgress("Updating database...");
            switch (dbType)
            {
                case IxbeDor.Insight.DBCore.EDBType.Oracle:
                    {
                        var storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
                        var holder = ServiceProvider.Instance.GetProjectHolder(token);
                        var data = ServiceProvider.Instance.DocumentProvider.GetDataConnection(token);
                        TaskProgressProvider.Instance.StartWork(result, (TaskProgress tp) =>
                        {
                            DBVersionUpdater.SimpleUpdateDeployBase(token.ProjectId, data, new UpdaterContext(GetCurrentUser(token), null, storage), holder.ClearVersions,
                                    tp);
                        }
                        );
                        break;
                    }
                case IxbeDor.Insight.DBCore.EDBType.SQLServer:
                    {
                        var storage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
                        TaskProgressProvider.Instance.StartWork(result, (TaskProgress tp) =>
                        {
                            DBVersionUpdater.SimpleUpdateRepositoryBase(token.ProjectId, storage.ConnectionInformation, new UpdaterContext(GetCurrentUser(token)), () => ServiceProvider.Instance.DocumentProvider.ClearCache(token), tp);
                        }
                        );
                        break;
                    }
            }
            return result;
        }

        public bool CompareVersions(ComponentToken token, ConnectionInformation connectionInformation)
        {
            return DBVersion.CompareVersions(connectionInformation);
        }

        public TaskProgress StartCreateDB(ComponentToken token, IxbeDor.Insight.DBCore.EDBType dbType, ConnectionInformation connectionInformation)
        {
            if (dbType != IxbeDor.Insight.DBCore.EDBType.Oracle && dbType != IxbeDor.Insight.DBCore.EDBType.SQLServer)
            {
                throw new NotSupportedException(dbType.ToString());
            }
            string name = ConnectionManager.GetDatabaseName(connectionInformation);
            bool createRepository = !ConnectionManager.IsDatabaseExists(connectionInformation);
            var result = new TaskProgress(String.Format("Creating {0} DB", name), "Database creating...");
            TaskProgressProvider.Instance.StartWork(result, delegate(TaskProgress tp)
                {
                    ConnectionManager.CreateDBFromScript(connectionInformation, name, createRepository,
                        dbType == IxbeDor.Insight.DBCore.EDBType.SQLServer);
                }
            );
            return result;
        }

        #region Database manager

        public bool IsDatabaseExists(ComponentToken token, ConnectionInformation connectionInformation, String databaseName)
        {
            return ConnectionManager.IsDatabaseExists(connectionInformation, databaseName);
        }


        #endregion Database manager

        public ConnectionInformation GetPublishDbConnection(ComponentToken token)
        {
            return ServiceProvider.Instance.DocumentProvider.GetPublishDbConnection(token);
        }

        public List<PublishDocumentReference> GetPublishDocumentReferences(ComponentToken token, ConnectionInformation connectionInformation, Guid documentId, String category)
        {
            return ServiceProvider.Instance.DocumentProvider.GetPublishDocumentReferences(token, documentId, category);
        }

        public Guid TransferObject(System.IO.Stream stream)
        {
            TransferredObjectsProvider provider = TransferredObjectsProvider.GetInstance();
            return provider.SaveDataStream(stream);
        }

        #region Test Executer

        public void TerminateSession(Guid sessionId)
        {
            SessionProvider.GetInstance().TerminateSession(sessionId);
        }


        #endregion Test Executer

        public EMailNotificationsSettings GetMailNotificationsSettings(ComponentToken token)
        {
            List<EMailNotificationsSettings> emailSettings = ServiceProvider.Instance.LoginService.GetAllObjects<EMailNotificationsSettings>(token.SessionId);
            return emailSettings.FirstOrDefault();
        }


        #region Data load module

        public void StartDataLoadSession(ComponentToken token, Guid sessionId, string tenantId)
        {
            Do(() =>
            {
                var provider = ServiceProvider.Instance.DocumentProvider;
                DataLoadProvider.StartDataLoadSession(sessionId, provider.GetRepository(token), provider.GetDataConnection(token));
            }, sessionId, "StartDataLoadSession");
        }


        public void EndDataLoadSession(Guid sessionId)
        {
            Do(
                () =>
            {
                DataLoadProvider.EndDataLoadSession(sessionId);
            }, sessionId, "EndDataLoadSession");
        }

        public IxbeDor.Insight.StateEngine.ProcessScheduler.ProcessLoadResult CalculateProcess(Guid sessionId, DateTimeInterval interval,
            Guid processId, bool includeRightBorder)
        {
            return Do(() =>
            {
                return DataLoadProvider.CalculateProcess(sessionId, interval, processId, includeRightBorder);
            }, sessionId, "CalculateProcess");
        }

        public void CreateRecordTable(Guid sessionId, Guid recordId)
        {
            Do(() =>
            {
                DataLoadProvider.CreateRecordTables(sessionId, recordId);
            }, sessionId, "CreateRecordTable");
        }

        public void SwitchExistIndexesByTableNames(Guid sessionId, IEnumerable<string> tableName, bool isActiveState, bool rebuild)
        {
            Do(() =>
            {
                var dataLoad = DataLoadProvider.GetDirectAccessDataLoad(sessionId);
                dataLoad.SwitchExistIndexesByTableNames(tableName, isActiveState, rebuild);
            }, sessionId, "SwitchExistIndexesByTableNames");
        }

        public void RebuildIndexes(Guid sessionId, string tableName, List<string> indexNames)
        {
            Do(() =>
            {
                var dataLoad = DataLoadProvider.GetDirectAccessDataLoad(sessionId);
                dataLoad.RebuildIndexes(tableName, indexNames);
            }, sessionId, "RebuildIndexes");
        }

        public int DeleteOldItems(Guid sessionId, string tableName,
            List<IxbeDor.Insight.Common.Pair<string, ETypeKind>> overwriteColumns,
            IxbeDor.Insight.DataDefs.DataLoad.EColumnsScheme columnsScheme,
            DateFilter overwriteDateFilter,
            bool includeEndDate, string fromColumnName,
            Guid batchId, bool byOverwriteDimension)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).DeleteOldItems(tableName, overwriteColumns,
                    columnsScheme, overwriteDateFilter, includeEndDate, fromColumnName, batchId, byOverwriteDimension);
            }, sessionId, "DeleteOldItems");
        }

        public void UpdateItems(Guid sessionId, string tableName, bool isTempTable, Guid bathId,
            IxbeDor.Insight.DataDefs.DataLoad.EColumnsScheme columnsScheme)
        {
            Do(() =>
            {
                DataLoadProvider.GetDirectAccessDataLoad(sessionId).UpdateItems(tableName, isTempTable, bathId, columnsScheme);
            }, sessionId, "UpdateItems");
        }

        public void DeleteItems(Guid sessionId, string tableName, bool isTempTable, Guid bathId, IxbeDor.Insight.DataDefs.DataLoad.EColumnsScheme columnsScheme)
        {
            Do(() =>
            {
                DataLoadProvider.GetDirectAccessDataLoad(sessionId).DeleteItems(tableName, isTempTable, bathId, columnsScheme);
            }, sessionId, "DeleteItems");
        }


        public IxbeDor.Insight.Common.TypeUtils.DateTimeInterval GetDateRange(Guid sessionId, string tableName, Guid batchId,
            IxbeDor.Insight.DataDefs.DataLoad.EColumnsScheme columnsScheme,
            string timeColumnName, bool isTemporary)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).GetDateRange(tableName, batchId, columnsScheme, timeColumnName, isTemporary);
            }, sessionId, "GetDateRange");
        }

        public int DirectExecuteNonQuery(Guid sessionId, string sql, List<ColumnValue> parameters, bool useOneConnection)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).DirectExecuteNonQuery(sql, parameters, useOneConnection);
            }, sessionId, "DirectExecuteNonQuery");
        }

        public bool IsQueryReturnRow(Guid sessionId, string query, List<ColumnValue> parameters)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).IsQueryReturnRow(query, parameters);
            }, sessionId, "IsQueryReturnRow");
        }

        public void DropTable(Guid sessionId, string tableName)
        {
            Do(() =>
            {
                DataLoadProvider.GetDirectAccessDataLoad(sessionId).DropTable(tableName);
            }, sessionId,
                "DropTable");
        }

        public bool IsTableExist(Guid sessionId, string tableName)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).IsTableExist(tableName);
            }, sessionId,
                "IsTableExist");
        }

        public void RenameTable(Guid sessionId, string tableName, string newTableName)
        {
            Do(() =>
                {
                    DataLoadProvider.GetDirectAccessDataLoad(sessionId).RenameTable(tableName, newTableName);
                }, sessionId, "RenameTable");
        }

        public IxbeDor.Insight.DataDefs.DataLoad.ForecastResult LoadDataForForecastMetric(Guid sessionId, IxbeDor.Insight.DataDefs.DataLoad.DataLoadParameters parameters, Guid forecastKpiSettingsId, bool isSeparateDimension)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).LoadDataForForecastMetric(parameters, forecastKpiSettingsId, isSeparateDimension);
            }, sessionId, "LoadDataForForecastMetric");
        }

        public int LoadDataForProcessMetric(Guid sessionId, Guid kpiSettings, IEnumerable<IxbeDor.Insight.DBCore.SQLLayer.SQLParameter> parameters)
        {
            return Do(() =>
            {
                return DataLoadProvider.GetDirectAccessDataLoad(sessionId).LoadDataForProcessMetric(kpiSettings, parameters);
            }, sessionId, "LoadDataForProcessMetric");
        }

        public void InsertEvents(Guid sessionId, Guid eventBatchId, List<object[]> events, string tableName, List<ColumnDescription> columns, bool useOneConnection, bool generateValueForIdColumn)
        {
            Do(() =>
            {
                DataLoadProvider.GetDirectAccessDataLoad(sessionId).Insert(eventBatchId, events, tableName, columns, generateValueForIdColumn);
            }, sessionId, "InsertEvents");
        }

        public void InsertTransferredEvents(Guid sessionId, Guid eventBatchId, Guid idTransferredEvents, string tableName, List<ColumnDescription> columns, bool useOneConnection = false, bool generateValueForIdColumn = false)
        {
            Do(() =>
            {
                InsertEvents(sessionId, eventBatchId,
                    TransferredObjectsProvider.GetInstance().GetStoredObject<List<object[]>>(idTransferredEvents), tableName, columns, useOneConnection, generateValueForIdColumn);
            }, sessionId, "InsertTransferredEvents");
        }

        public void MergeDimension(Guid sessionId, Guid ttDefinitionId, IxbeDor.Insight.DataDefs.Process.Interfaces.IEvent[] events)
        {
            Do(() =>
            {
                DataLoadProvider.GetDirectAccessDataLoad(sessionId).MergeDimension(ttDefinitionId, events);
            }, sessionId, "MergeDimension");
        }

        public void MergeTransferredDimension(Guid sessionId, Guid ttDefinitionId, Guid idTransferredEvents)
        {
            Do(() =>
            {
                MergeDimension(sessionId, ttDefinitionId,
                    TransferredObjectsProvider.GetInstance().GetStoredObject<IxbeDor.Insight.DataDefs.Process.Interfaces.IEvent[]>(idTransferredEvents));
            }, sessionId, "MergeTransferredDimension");
        }

        public IxbeDor.Insight.DataDefs.DataLoad.ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, Guid recordId, Guid batchId,
            DateTimeInterval interval, List<IxbeDor.Insight.Common.Pair<string, string>> filters,
             int timeShift, Guid rowId, bool testingEnabled)
        {
            return Do(() =>
            {
                return DataLoadProvider.LoadDataForRecord(token, sessionId, recordId, batchId, interval, filters, timeShift, rowId, testingEnabled);
            }, sessionId, "LoadDataForRecord");
        }

        public IxbeDor.Insight.DataDefs.Process.Interfaces.IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId,
            TranslationTable translationTable, List<IxbeDor.Insight.DataDefs.EngineStorageSchema.ParameterContainer> getParameters,
            Guid batchId, List<IxbeDor.Insight.Common.Pair<string, string>> filters, Guid rowId)
        {
            return Do(() =>
            {
                return DataLoadProvider.DataLoadForDimension(token, sessionId, translationTable, getParameters, batchId, filters, rowId);
            }, sessionId, "DataLoadForDimension");
        }

        #endregion
        #region Scheduler
        #endregion
        #region Editing
        public void EditRecord(ComponentToken token, IxbeDor.Insight.DataProcessing.EditRecordData data)
        {
            ServiceProvider.Instance.EditRecord(token, data);
        }
        #endregion

        public string[] CheckDocumentDimension(ComponentToken token, IxbeDor.Insight.Common.RepositoryInterfaces.DocumentReferenceBase documentReference, string[] usedDiemnsionItems)
        {
            return ServiceProvider.Instance.DocumentProvider.CheckDocumentDimension(token, documentReference, usedDiemnsionItems);
        }

        #region Repository merge
        public void MergeRepository(ComponentToken token, Guid sourceProjectId, IEnumerable<Guid> sourceDocuments, IEnumerable<Guid> notOverwriteDocuments)
        {
            var documentProvider = ServiceProvider.Instance.DocumentProvider;

            var destinationProject = documentProvider.GetProject(token);
            var sourceProject = documentProvider.GetProject(token, sourceProjectId);
            var mergeProvider = new MergeProvider(destinationProject.MetaConnection, sourceProject.MetaConnection, sourceDocuments, notOverwriteDocuments);
            mergeProvider.Execute();
            documentProvider.ClearCache(token);
        }

        public Dictionary<DocumentDescriptor, Guid[]> GetProjectDocumentsWithReference(ComponentToken token, Guid sourceProjectId)
        {
            var documentProvider = ServiceProvider.Instance.DocumentProvider;

            var sourceProject = documentProvider.GetProject(token, sourceProjectId);
            return MergeProvider.GetProjectDocumentsWithReference(sourceProject.MetaConnection);
        }
        #endregion

        #region Scheduler
        public DataLoadInfo StartDataLoad(ComponentToken token, DataLoadParameter parameter)
        {
            return SchedulerProvider.Instance.StartDataLoad(token, parameter);
        }

        public void StopDataLoad(ComponentToken token, Guid dataLoadInfo)
        {
            SchedulerProvider.Instance.StopDataLoad(token, new []{dataLoadInfo});
        }

        public DataLoadInfoContainer CheckDataLoad(ComponentToken token)
        {
            return SchedulerProvider.Instance.CheckDataLoad(token);
        }

        #endregion

        public SerializableDictionary<string, DateTime> GetLastModificationTimeForDocuments(ComponentToken token)
        {
            return ServiceProvider.Instance.DocumentProvider.GetRepository(token).GetLastModificationTimeForDocuments();
        }

        public DocumentContainer GetContainerById(ComponentToken token, Guid id, string name)
        {
            return ServiceProvider.Instance.DocumentProvider.GetRepository(token).GetContainerById(id, name);
        }

        #region Import/Export

        public List<ExportDocument> GetExportDocuments(ComponentToken token)
        {
            return ServiceProvider.Instance.ImportExportProvider.GetExportDocuments(token);
        }

        public String ExportProjectData(ComponentToken token, List<DocumentDescriptor> documents, bool exportData)
        {
            return ServiceProvider.Instance.ImportExportProvider.ExportProject(token, documents, exportData);
        }

        public void ImportProject(ComponentToken token,  ImportProjectOptions importOptions)
        {
            importOptions.ImportPath =
                ServiceProvider.Instance.ImportExportProvider.ExtractImport(token, importOptions.ImportPath).FullName;
            ServiceProvider.Instance.ImportExportProvider.ImportProjectData(token, importOptions, ServiceProvider.Instance.GetProjectHolder(token).Work);
        }


        #endregion

        public List<IIdentifiable> GetDependedDocument(ComponentToken token, IIdentifiable identifiable)
        {
            return ServiceProvider.Instance.DocumentProvider.GetRepository(token).GetDependedDocument(identifiable);
        }

        public void LoadAllDocumentIntoCache(ComponentToken token)
        {
            ServiceProvider.Instance.DocumentProvider.GetRepository(token).LoadAllDocumentIntoCache();
        }

        public void Publish(ComponentToken token, bool reCreateDatabase)
        {
            PublishProvider provider = PublishProvider.GetInstance();
            provider.Publish(ServiceProvider.Instance.GetProjectHolder(token),
                ServiceProvider.Instance.DocumentProvider.GetDataConnection(token), reCreateDatabase);
        }

        public String GetVersion(ComponentToken token)
        {
            return ServiceProvider.Instance.DocumentProvider.GetRepository(token).GetVersion();
        }

        public void ClearVersion(ComponentToken token)
        {
            var projectHolder = ServiceProvider.Instance.GetProjectHolder(token);
            projectHolder.ClearVersions();
        }
    }
}
