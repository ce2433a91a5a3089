/*
 * Declares a WCF service contract: one interface whose operations a server implements and clients
 * call over the wire, with no behavior of its own. Most operations take a ComponentToken as their
 * first argument. A large group of table, event, import and admin operations take only a Guid
 * sessionId, and some, such as LoadDataForRecord, DataLoadForDimension and RemoveInvalidRows, take
 * both. Several long-running operations come as a start call returning a Guid or state object,
 * paired with separate result or stop calls, such as StartExecuteTest with GetResult and
 * CancelTest. The attributes on the interface and on three operations control which concrete types
 * and typed errors can cross the boundary.
 */
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.StateEngine.ProcessScheduler;
using IxbeDor.Insight.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace Ixbedor.Insight.DocumentServiceClient
{
    
    /// <summary>
    /// Namespace sets the XML namespace of every message in this contract, so client and server
    /// must use the same string, and changing it breaks existing clients. Each ServiceKnownType
    /// lets the data contract serializer accept that concrete type where a signature declares only
    /// a base type, interface or object, such as DocumentBase in SaveDocumentNew or IIdentifiable
    /// in SaveDocuments. A subtype not known to the serializer through these or other known-type
    /// declarations makes the call fail during serialization. DBNull is listed so that object-typed
    /// values, such as the cells of InsertEvents rows, can carry DBNull.Value.
    /// </summary>
    [ServiceContract(Namespace = "DataServiceNamespace")]
    [ServiceKnownType(typeof(DBNull))]
    [ServiceKnownType(typeof(IxbeDor.Insight.DataDefs.EngineStorageSchema.ScopeSettingsColumn))]
    [ServiceKnownType(typeof(DocumentReference<IxbeDor.Insight.DataDefs.DocumentModels.RecordDocument>))]
    [ServiceKnownType(typeof(IxbeDor.Insight.DataDefs.DocumentModels.RecordDocument))]
    [ServiceKnownType(typeof(DocumentReference<DerivedMetric>))]
    [ServiceKnownType(typeof(DerivedMetric))]
    [ServiceKnownType(typeof(DocumentReference<TranslationTable>))]
    [ServiceKnownType(typeof(TranslationTable))]
    [ServiceKnownType(typeof(RemoteRecordSaver))]
    public interface IComponentDataService:IDocumentService,ILoginProvider
    {

        /// <summary>
        /// No OperationContract here sets a Name, so each action on the wire is derived from the
        /// method name. Renaming a method therefore breaks existing clients, and adding an overload
        /// would need an explicit Name. The params array travels as an ordinary array; params only
        /// lets C# callers list categories inline.
        /// </summary>
        [OperationContract]
		DocumentBase LoadDocumentNew(ComponentToken token, Guid documentId, string documentName, params string[] categories);
		

		
		/// <summary>
		/// The document is declared as DocumentBase, so the runtime type sent must be a known type,
		/// or the call fails before reaching the server.
		/// </summary>
		[OperationContract]
		void SaveDocumentNew(ComponentToken token, DocumentBase document);
		
		
		/// <summary>
		/// Because DocumentDeletingFault is declared, the client can catch
		/// FaultException&lt;DocumentDeletingFault&gt; and read its detail, while undeclared server
		/// exceptions arrive without typed detail. The IEnumerable result is fully enumerated by
		/// the serializer when the reply is built, so the client gets a complete collection, not a
		/// lazy sequence.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(DocumentDeletingFault))]
		IEnumerable<DocumentDescriptor> DeleteDocumentNew(ComponentToken token, Guid documentId);

		
		/// <summary>
		/// GetProcessGridData returns the same ComponentData type, so client code that renders grid
		/// results can handle both replies.
		/// </summary>
		[OperationContract]
		ComponentData GetData(ComponentToken token, DataRequestConfiguration configuration);

		
		[OperationContract]
		AlertMessageData GetAlertData(ComponentToken token, Guid alertId, DateTimeInterval dateTimeInterval);

		
		[OperationContract]

		ViewComponent LoadView(ComponentToken token, Guid componentId, string componentName);


		
		[OperationContract]

		User GetCurrentUser(ComponentToken token);


		
		[OperationContract]

		MapData GetMap(ComponentToken token, MapParameter mapParameter);


		
		[OperationContract]

		SwimlaneChartData GetSwimlaneData(ComponentToken token, ProcessConfiguration configuration);

		
		[OperationContract]

		ProcessChartData GetProcessChartData(ComponentToken token, ProcessConfiguration configuration);

		
		[OperationContract]

		ComponentData GetProcessGridData(ComponentToken token, ProcessConfiguration configuration);

		
		[OperationContract]

		List<HistoryItem> LoadHistory(ComponentToken token, HistoryItemsFilter filter);

		
		[OperationContract]

		void SaveHistory(ComponentToken token, List<HistoryItem> historyItems);

		
		[OperationContract]

		void SetProperty(ComponentToken token, string propertyName, string value, ConnectionInformation connectionInfo);

		
		/// <summary>
		/// CheckDbVersion returns nothing, so apart from plain success the only outcome a client
		/// can inspect with typed detail is the declared DbVersionExceptionFault, received as
		/// FaultException&lt;DbVersionExceptionFault&gt;.
		/// </summary>
		[OperationContract]

		[FaultContract(typeof(DbVersionExceptionFault))]

		void CheckDbVersion(ComponentToken token);



		[OperationContract]

		void Update(ComponentToken token);

		
		[OperationContract]

        bool IsDatabaseExistsOld(ComponentToken token, ConnectionInformation connectionInformation);

		
		[OperationContract]

		ConnectionInformation GetPublishDbConnection(ComponentToken token);

		
		[OperationContract]

		void SaveDescriptor(ComponentToken token, DocumentDescriptor document);

		
		[OperationContract]

		void SaveContainer(ComponentToken token, DocumentContainer container);

		
		[OperationContract]

		DocumentDescriptor GetDescriptorById(ComponentToken token, Guid id);

		
		/// <summary>
		/// The out parameter is returned as an extra element of the reply message, beside the bool
		/// result. A client gets both values from the single call.
		/// </summary>
		[OperationContract]

		bool TryGetDescriptor(ComponentToken token, Guid id, out DocumentDescriptor descriptor);

		
		[OperationContract]

		List<DocumentAttribute> GetDocumentAttributes(ComponentToken token, string attributeName, string category);

		
		[OperationContract]

		DateTime GetLastModifiedTime(ComponentToken token, Guid guid, string category);


		
		[OperationContract]

		DocumentReference FindUsages(ComponentToken token, Guid id, string category);

		
		[OperationContract]

		bool IsDocumentExists(ComponentToken token, Guid id, string name, params string[] category);

		
		[OperationContract]
		
		DocumentDescriptor[] GetDocumentsReferencedTo(ComponentToken token, Guid guid);

		
		[OperationContract]

		IEnumerable<DocumentReference> GetDocumentReferences(ComponentToken token, DocumentDescriptor container, ELoadReferenceOptions dead);

		
		[OperationContract]

		Guid CheckCyclicRelations(ComponentToken token, Guid usedInDocumentId, Guid[] documentIds);

		
		[OperationContract]

		List<DocumentContainer> GetContainers(ComponentToken token, params string[] category);

		
		[OperationContract]

		IEnumerable<DocumentDescriptor> GetDocumentsByString(ComponentToken token, string name);


		
		/// <summary>
		/// The declared element type is the interface IIdentifiable, so every element's runtime
		/// type must be a known type, or serializing the request fails.
		/// </summary>
		[OperationContract]

		void SaveDocuments(ComponentToken token, IEnumerable<IIdentifiable> documents);


		
		[OperationContract]

		void SaveAttributes(ComponentToken token, DocumentDescriptor container);

		
		/// <summary>
		/// Stream is the only parameter, as WCF requires for a streamed body, so a token or any
		/// other argument could only be added by wrapping the call in a message contract. The Guid
		/// result has the type that InsertTransferredEvents and MergeTransferredDimension take as
		/// idTransferredEvents. Those two are the only event operations that refer to events by id
		/// instead of carrying them inline.
		/// </summary>
		[OperationContract]

		Guid TransferObject(Stream stream);

		
		[OperationContract]

		ChangeDimensionIdResult ChangeDimensionId(ComponentToken token, DocumentReferenceBase document, String currentId,
			String newId);

		
		/// <summary>
		/// The sessionId is an ordinary argument chosen by the caller, not a WCF session.
		/// EndDataLoadSession receives only that Guid, with no token or tenant.
		/// </summary>
		[OperationContract]

		void StartDataLoadSession(ComponentToken token, Guid sessionId, string tenantId);

		
		[OperationContract]

		void EndDataLoadSession(Guid sessionId);

		
		[OperationContract]
		ProcessLoadResult CalculateProcess(Guid sessionId, DateTimeInterval interval, Guid processId, bool includeRightBorder);

		
		/// <summary>
		/// Only three operations here declare a FaultContract: DeleteDocumentNew, CheckDbVersion
		/// and this one. The closed generic ExceptionWrapFault&lt;IxbeDorDBException&gt; is
		/// serialized as a data contract of its own, and clients catch it as
		/// FaultException&lt;ExceptionWrapFault&lt;IxbeDorDBException&gt;&gt;.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(ExceptionWrapFault<IxbeDorDBException>))]
		void CreateTableWithoutIndexes(Guid sessionId, Guid masterRecordId, TableDescription tableName);

		
		
		[OperationContract]
		void AddServerLog(ComponentToken token, Guid id, LogItem item, Guid sessionId);

		
		[OperationContract]

		void ClearServerLog(ComponentToken token, int indays, Guid sessionId);


		
		[OperationContract]

		void SwitchExistIndexesByTableNames(Guid sessionId, IEnumerable<string> tableName, Boolean isActiveState, Boolean rebuild);

		
		[OperationContract]

		int DeleteOldItems(Guid sessionId, String tableName, List<IxbeDor.Insight.Common.Pair<String, ETypeKind>> overwriteColumns,EColumnsScheme columnsScheme,
			DateFilter overwriteDateFilter, bool includeEndDate, String fromColumnName, Guid batchId, Boolean byOverwriteDimension);

		
		[OperationContract]

		int ClearAllItems(Guid sessionId, String tableName);

		
		[OperationContract]

		void UpdateItems(Guid sessionId, String tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme);

		
		[OperationContract]

		void InsertRow(ComponentToken token, string tableName, List<ColumnValue> values);

		
		[OperationContract]

		void UpdateRow(ComponentToken token, string tableName, List<ColumnValue> values, ColumnValue key);

		
		[OperationContract]

		void DeleteItems(Guid sessionId, String tableName, bool isTempTable, Guid bathId, EColumnsScheme columnsScheme);

		
		[OperationContract]

		DateTimeInterval GetDateRange(Guid sessionId, String tableName, Guid batchId, EColumnsScheme columnsScheme1, String timeColumnName, Boolean isTemporary);

		
		[OperationContract]

		int DirectExecuteNonQuery(Guid sessionId, String sql, List<ColumnValue> parameters, Boolean useOneConnection);

		
		[OperationContract]

		void DropTable(Guid sessionId, String tableName);

		
		/// <summary>
		/// Rows are sent as List&lt;Object[]&gt;, so every cell is object-typed. Each cell's
		/// runtime type must be a primitive the serializer knows or a registered known type such as
		/// DBNull.
		/// </summary>
		[OperationContract]

		void InsertEvents(Guid sessionId, Guid eventBatchId, List<Object[]> events, String tableName, List<ColumnDescription> columns, bool useOneConnection, Boolean generateValueForIdColumn);


		
		/// <summary>
		/// The default values of useOneConnection and generateValueForIdColumn are a C#
		/// compile-time feature and are not part of the service metadata. Callers using a proxy
		/// generated from metadata must pass both explicitly.
		/// </summary>
		[OperationContract]

		void InsertTransferredEvents(Guid sessionId, Guid eventBatchId,Guid idTransferredEvents, String tableName, List<ColumnDescription> columns, bool useOneConnection = false, Boolean generateValueForIdColumn = false);

		
		[OperationContract]

		void MergeDimension(Guid sessionId, Guid ttDefinitionId, IEvent[] events);

		
		[OperationContract]

		void MergeTransferredDimension(Guid sessionId, Guid ttDefinitionId, Guid idTransferredEvents);

		
		[OperationContract]

		ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, ExecuteRequest request);


		
		/// <summary>
		/// StartExecuteTest is the only one of these three test calls that takes a ComponentToken.
		/// GetResult takes and returns a GetTestResult, and CancelTest takes a
		/// StopExecuteTestCommand.
		/// </summary>
		[OperationContract]
		Guid StartExecuteTest(ComponentToken token, ExecuteTestCommand testCommand);

		
		[OperationContract]
		GetTestResult GetResult(GetTestResult result);

		
		[OperationContract]
		void CancelTest(StopExecuteTestCommand command);


		
		/// <summary>
		/// The long values returned have the same type as the jobId that RunJob and GetJobErrors
		/// accept.
		/// </summary>
		[OperationContract]

		IEnumerable<long> RunBatch(ComponentToken token, Guid batchId);


		
		[OperationContract]

		void RunJob(ComponentToken token, long jobId);


		
		[OperationContract]

		MultiSortingList<JobDetails> GetJobList(ComponentToken token, ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo);

		
		[OperationContract]

		string GetJobErrors(ComponentToken token, long jobId, int count);

		
		[OperationContract]

		void RunTask(ComponentToken token, Guid taskId);

		
		[OperationContract]

		FtpServerTestResult CheckFtpServer(ServerDS server);


		
		[OperationContract]

		PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs);


		
		[OperationContract]

		ParsedRecord ParseTemplateRecord(ComponentToken token, RecordDS record, string input);

		
		[OperationContract]

		IEnumerable<string> GetSheetNames(ComponentToken token, EStorageContainerType container, string fileName);

		
		[OperationContract]

		EMailNotificationsSettings GetMailNotificationsSettings(ComponentToken token);

		
		[OperationContract]

		List<InsightObject> GetAllObjects(Guid sessionId, String[] objectTypes, string tenantId);

		
		[OperationContract]
		void SaveGlobalDocument(Guid sessionId,InsightObject obj);

		
		[OperationContract]

		void DataLoadComplete(ComponentToken token, InfoContainer[] infos);

		
		[OperationContract]

		void ClearDocumentCache(ComponentToken token);

		
		/// <summary>
		/// IsCloud takes no arguments at all. With TransferObject, GetResult, CancelTest and
		/// CheckFtpServer, it is one of five operations here that take neither a ComponentToken nor
		/// a sessionId.
		/// </summary>
		[OperationContract]

		bool IsCloud();

		
		[OperationContract]
		bool IsQueryReturnRow(Guid sessionId, string query, List<ColumnValue> parameters);

		
		[OperationContract]
		IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId, TranslationTable translationTable, List<IxbeDor.Insight.DataDefs.EngineStorageSchema.ParameterContainer> getParameters, Guid batchId, List<DataLoadFilter> filters, Guid rowId);

		
		[OperationContract]
		ProjectDefinition[] GetAllProjectForScheduler(ComponentToken token);


		
		[OperationContract]
        DistributionOptions GetDistributionOptions(ComponentToken token);


		
		[OperationContract]
		List<DocumentDescriptor> FindChildDocuments(ComponentToken token, Guid id, string name, string category);

		
		
		[OperationContract]
		CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable newDocument,
			CheckDocumentAdditionParameters cdap);


		
		[OperationContract]
		List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime now, string tenantId);

		
		[OperationContract]
		SerializableDictionary<string, DateTime> GetLastModificationTimeForDocuments(ComponentToken token);


		
		[OperationContract]
		DocumentContainer GetContainerById(ComponentToken token, Guid id, string name);


		
		[OperationContract]
		string ExportProject(ComponentToken token, Boolean exportData);

		
		/// <summary>
		/// The Guid returned has the type that GetImportResult takes as operationId.
		/// StartImportSolution, below, also returns a Guid but takes a sessionId instead of a
		/// token.
		/// </summary>
		[OperationContract]
        Guid StartImportProject(ComponentToken token, ImportProjectOptions importOptions);


		
		[OperationContract]
        Guid StartImportSolution(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnection, 
            ConnectionInformation stagingConnection, string importProjectZipPath, bool overrideIfExists);


		
		[OperationContract]
		ProjectImportResult GetImportResult(ComponentToken token, Guid operationId, bool projectExists);


		
		/// <summary>
		/// The admin data is carried inline as a byte array in a buffered message, unlike the
		/// Stream of TransferObject. Its size is therefore bounded by the binding's maximum message
		/// size, and the same limit applies to ImportAdminData and ImportSelectedAdminData.
		/// </summary>
		[OperationContract]
		byte[] ExportAdminData(Guid sessionId);

		
		[OperationContract]
		void ImportAdminData(Guid sessionId,byte[] data, Boolean overwrite);

		
		[OperationContract]
		void ImportSelectedAdminData(Guid sessionId, byte[] data, byte[] selectedData);
		
		
		[OperationContract]
		List<IIdentifiable> GetDependedDocument(ComponentToken token,IIdentifiable identifiable);

		
		[OperationContract]
		void LoadAllDocumentIntoCache(ComponentToken token);

		[OperationContract]
		string GetVersion(ComponentToken token, EDBType type);

		[OperationContract]
		void ClearVersion(ComponentToken token);

		[OperationContract]
		Int32 RemoveInvalidRows(ComponentToken token,Guid sessionId, string dbName);

		
		[OperationContract]
		int GetMaxDbNameLength(ComponentToken token);


		[OperationContract]
		void SetUseOneConnection(ComponentToken token, Guid sessionId,bool value);

		[OperationContract]
		string GetDocumentPath(ComponentToken token, Guid id);

		[OperationContract]
		List<DataLoadInfo> GetDataLoadInfo(ComponentToken token, DataLoadInfoFilter filter);

		[OperationContract]
		List<TaskItem> ReadScheduledTasks(ComponentToken token, DataLoadInfoFilter filter, string tenantId);

		[OperationContract]
		void GenerateAndDistributeReport(ComponentToken token, Guid reportId, Guid projectId, string instanceId, DimensionFilterValue dimensionFilterValue, string tenantId);

		[OperationContract]
		EProjectStatus GetStatus(Guid sessionId, string tenantId);

		[OperationContract]
		List<DimensionFilterValue> GetReportDimensionValues(ComponentToken token, Guid reportId, Guid projectId, string tenantId);

		[OperationContract]
		void ProcessAlerts(ComponentToken token, Guid projectId);

		[OperationContract]
		void ProcessAlert(ComponentToken token, Guid alertId, Guid projectId, string tenantId);

		[OperationContract]
		void ImportGeoData(ComponentToken token, ImportProjectOptions importOptions);

		[OperationContract]
		int DirectExecuteNonQueryWithReRunQuery(Guid sessionId, string sql, List<ColumnValue> par);

		[OperationContract]
		void UpdateLicense(ComponentToken token, string tenantId);

		[OperationContract]
		List<string> GetSchedulerSettings(ComponentToken token, string name);

		[OperationContract]
		void StoreSchedulerHost(ComponentToken token, string hostName, Int32 schedulerPort);

		[OperationContract]
		bool IsHighAvailabilityEnabled(ComponentToken token);

		[OperationContract]
		Tuple<Boolean, string> IsTenantActive(ComponentToken token, string host);

		[OperationContract]
		List<IIdentifiable> GetRelatedDocuments(ComponentToken token, Guid baseDocumentId, string category);

		[OperationContract]
		List<BrokenLink> GetBrokenReferences(ComponentToken token);

		[OperationContract]
		void CreateTableIndexes(Guid sessionId, Guid recordId, TableDescription tableName);

		/// <summary>
		/// File contents travel inline as a byte array, so one call can carry no more than the
		/// binding's maximum message size allows.
		/// </summary>
		[OperationContract]
		string UploadFile(ComponentToken token, byte[] uploadData, string filename, bool appendData, EStorageContainerType container);

		[OperationContract]
		DownloadFileDescription ExportToExcel(ComponentToken token, BaseComponent component, List<GroupFilter> globalFilters, Guid[] parentIds);
		
		/// <summary>
		/// The null default for parameters, and for testRunsStartIndex in
		/// GetProjectTestRunSessionState, exists only for C# callers compiled against this
		/// interface. It is not part of the contract metadata. All three test-run operations return
		/// a TestRunSessionState.
		/// </summary>
		[OperationContract]
		TestRunSessionState StartProjectTestRunSession(ComponentToken token, TestRunParameters parameters = null);
		
		[OperationContract]
		TestRunSessionState GetProjectTestRunSessionState(ComponentToken token, int? testRunsStartIndex = null);
		
		[OperationContract]
		TestRunSessionState StopProjectTestRunSession(ComponentToken token);

		[OperationContract]
		void StoreTimeForTask(ComponentToken token, Guid sessionId, Guid guid);

		[OperationContract]
		List<TaskItem> FindFailedDataloadForHAMode(ComponentToken token, string tenantId);

		[OperationContract]
		string GetTenantFolder(ComponentToken token, string tenantId);

		[OperationContract]
		void UnsafeDelete(ComponentToken token, string documentCategory, Guid[] documentIds);

		/// <summary>
		/// The token parameter is named componentToken here, unlike the other operations. Parameter
		/// names become element names in the request message, so renaming any parameter changes the
		/// wire format.
		/// </summary>
		[OperationContract]
		DateTime? GetMaxDate(ComponentToken componentToken, Guid sessionId, string recordDBName, string itemDBName,
			Guid jobSessionId);

		[OperationContract]
		bool IsAllowFullPath(ComponentToken token);

		/// <summary>
		/// LogoutInternal identifies the caller only by sessionId and tenantId, with no
		/// ComponentToken.
		/// </summary>
		[OperationContract]
		void LogoutInternal(Guid sessionId, string tenantId);

		[OperationContract]
		void UpdateFileProcessor(ComponentToken token, string newLogin, string oldLogin, string userId, string newPassword);
	}
}
