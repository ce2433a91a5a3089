// The HTML service contract: the operations HtmlDataService serves to the web clients (036 passes
// their requests through serviceHandler as HtmlDataService.svc/<operation>[?query], GET or POST).
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.DataService;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.Sap;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataBaseManager.Adomd;
using IxbeDor.Insight.DataBaseManager.Schemas.Mdx;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.Process;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.Document;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.HtmlDataService;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.LicenseManagement;
using IxbeDor.Insight.DataDefs.Olap;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataDefs.Tenants;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.DataAnalysis;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DataService;
using IxbeDor.Insight.DataService.Code;
using IxbeDor.Insight.DataService.Code.InsightService;
using IxbeDor.Insight.DataService.Code.Mobile;
using IxbeDor.Insight.DataService.Code.TestProject;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.Repository;
using Ixbedor.Insight.DocumentServiceClient;
using Ixbedor.Insight.Node.Analyzer;
using WcfDataService.Code;
using WcfDataService.Code.AlertsDistribution.Threads;
using WcfDataService.Code.DebugHelpers;
using WcfDataService.Code.HtmlReport;
using WcfDataService.Code.ImportExport;
using WcfDataService.Code.InsightService;
using WcfDataService.Code.Nodes;
using WcfDataService.Code.ProcessImport;
using WcfDataService.Code.Projects;
using Process = IxbeDor.Insight.DataDefs.Process.Process;
using ProfilerSession = IxbeDor.Insight.DataProcessing.ProfilerSession;

namespace WcfDataService
{
    /// <summary>
    /// Operations with only simple arguments that write to the response or are cached are GET with the
    /// arguments in the query string; the rest are POST with the arguments wrapped in a JSON body.
    /// </summary>
    [ServiceContract]
    public interface IHtmlDataService
    {
        /// <summary>
        /// POST with a wrapped JSON body: each argument is an object member named exactly as the
        /// parameter. tenantId's = null default is C# metadata for compiled callers only. The
        /// dispatcher gives a member left out of the body the type's default, which here is also
        /// null.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid ExportAdminData(Guid sessionId, List<DocumentDescriptor> documents, bool saveSelections, bool clearDataSources, string tenantId = null);

        /// <summary>
        /// The export comes as a byte[], which the WCF JSON serializer reads from an array of
        /// numbers, not from a base64 string. The AdminImportData returned is the type
        /// ImportAdminData takes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AdminImportData GetAdminImportData(Guid sessionId, byte[] data, string tenantId = null);

        /// <summary>
        /// Takes the AdminImportData type that GetAdminImportData returns, plus an overwrite flag,
        /// and answers with a plain string array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string[] ImportAdminData(Guid sessionId, AdminImportData importData, bool overwrite, string tenantId = null);

        /// <summary>
        /// Returns a KTAProcessImportConf, the type ImportProcesses takes as conf together with the
        /// same filename string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        KTAProcessImportConf GetProcessPreview(ComponentToken token, string filename);

        /// <summary>
        /// Returns a ProjectImportResult, the same result type as ImportSolution, CreateProject,
        /// ImportProjectData and GetImportResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectImportResult ImportProcesses(ComponentToken token, string filename, KTAProcessImportConf conf);

        /// <summary>
        /// Same arguments as ImportSolution but returns a Guid. It is session-based, so no
        /// ComponentToken travels, only the ProjectDefinition.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartImportSolution(Guid sessionId, ProjectDefinition project, string importSolutionZipPath, bool overrideIfExists);

        /// <summary>
        /// importSolutionZipPath is a path string, so no file content is carried in this request.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectImportResult ImportSolution(Guid sessionId, ProjectDefinition project, string importSolutionZipPath, bool overrideIfExists);

        /// <summary>
        /// Returns a Guid; GetMultiTenantImportResult takes a Guid named resultId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartMultiTenantImport(Guid sessionId, MultiTenantImportParameters parameters);

        /// <summary>
        /// Polled with a Guid resultId, of the type StartMultiTenantImport returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MultiTenantImportResult GetMultiTenantImportResult(Guid sessionId, Guid resultId);

        /// <summary>
        /// Only the session id and a file path string are sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MultiTenantImportData GetMultiTenantImportData(Guid sessionId, string filePath);

        /// <summary>
        /// onlyMerged and tenantId may be left out. A missing onlyMerged binds false, which equals
        /// its declared default.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<InsightLicense> GetLicenses(ComponentToken token, bool onlyMerged = false, string tenantId = null);

        /// <summary>
        /// The license arrives as a byte[] member named license, read from a JSON array of numbers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        InsightLicense SaveLicense(ComponentToken token, byte[] license, string tenantId = null);

        /// <summary>
        /// Here license is a string, unlike the byte[] SaveLicense takes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteLicense(ComponentToken token, string license, string tenantId = null);

        /// <summary>
        /// The DbVersionExceptionFault comes back as an ordinary JSON result, not as a thrown
        /// fault.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DbVersionExceptionFault CheckDbVersion(ComponentToken token);

        /// <summary>
        /// resultId is a Guid, the type StartUpdate returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProcessingResult GetOperationResult(ComponentToken token, Guid resultId);

        /// <summary>
        /// Returns a Guid. Update below takes the same token and returns nothing.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartUpdate(ComponentToken token);

        /// <summary>
        /// A void POST: the reply carries no value from a return.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Update(ComponentToken token);

        /// <summary>
        /// ConnectionInformation is a JSON object member of the wrapped body; the answer is a
        /// single string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string TestConnection(ComponentToken token, ConnectionInformation connection);

        /// <summary>
        /// Returns schema names as strings, the type GetTableRecords, GetTableNames and
        /// GetTablesCount take as schemas.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string[] GetSchemas(ComponentToken token, ConnectionInformation connection);

        /// <summary>
        /// Adds a table name string and a Guid id to the connection.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataSourceTable GetTableFields(ComponentToken token, ConnectionInformation connection, string table, Guid id);

        /// <summary>
        /// The SapVariable travels next to the connection; SapObjectId values come back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<SapObjectId> GetSapVariableValues(ComponentToken token, ConnectionInformation connection, SapVariable variable);

        /// <summary>
        /// useView = true holds only for compiled callers. A JSON body that leaves useView out
        /// binds false, so web clients should send it explicitly.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<DataSourceTable> GetTableRecords(ComponentToken token, ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true);

        /// <summary>
        /// Same five arguments as GetTableRecords, with the same useView binding. The result type
        /// is spelled GetTableNameResponce.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetTableNameResponce GetTableNames(ComponentToken token, ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true);

        /// <summary>
        /// document is declared as DocumentBase, so the JSON needs a __type member for the
        /// serializer to build a derived type. The Guid returned is the type of testId the test
        /// operations below take.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartTest(ComponentToken token, DocumentBase document, List<ParameterContainer> parameters, bool isAdvancedTest, long limitRecords);

        /// <summary>
        /// A bool answer for one testId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsTestFinished(ComponentToken token, Guid testId);

        /// <summary>
        /// Void; only the token and testId are sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StopTest(ComponentToken token, Guid testId);

        /// <summary>
        /// Returns the test's stages as a list of TestStage.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TestStage> GetSimpleTestResults(ComponentToken token, Guid testId);

        /// <summary>
        /// Declared as object, so the runtime result must be a type the serializer knows. Complex
        /// results are written with a __type member.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        object GetDetailedTestResults(ComponentToken token, Guid testId);

        /// <summary>
        /// WebGet with a void result: sessionId and testId come from the query string, and no JSON
        /// value is produced from a return.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void ExportTest(Guid sessionId, Guid testId);

        /// <summary>
        /// No argument but the token, and no result.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ClearCache(ComponentToken token);

        /// <summary>
        /// Returns the same ProjectModel type as LoadCachedProjectModel, but over POST with only
        /// the token.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectModel LoadProjectModel(ComponentToken token);

        /// <summary>
        /// Needs only the token; a ComponentToken carries the ProjectId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectChangeTimes LoadProjectChangeTimes(ComponentToken token);

        /// <summary>
        /// Void with only a token, so a normal empty reply is the whole answer.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void CheckSession(ComponentToken token);

        /// <summary>
        /// Asked for by session rather than by a project token; tenantId may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        AdminDashboardData GetAdminDashboardData(Guid sessionId, string tenantId = null);

        /// <summary>
        /// GET: every argument after sessionId is a string taken raw from the query string. Values
        /// such as ticks or isPrint are not converted by the binding, and a name missing from the
        /// query binds null.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ViewerModel GetCachedModel(Guid sessionId, string userId, string ticks, string locale, string version, string viewType, string isPrint, string bookmarkId, string reportId, string themeId, string tenantId);

        /// <summary>
        /// GET like GetCachedModel. projectId is a query string here, while the POST operations
        /// carry the project inside the ComponentToken.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ProjectModel LoadCachedProjectModel(Guid sessionId, string userId, string ticks, string globalModelTicks, string locale, string version, string projectId);

        /// <summary>
        /// The session id is the only argument.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        User GetUser(Guid sessionId);

        /// <summary>
        /// The change time comes back as a string; tenantId may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string LoadModelChangeTime(Guid sessionId, string tenantId = null);

        /// <summary>
        /// doc is declared as IIdentifiable, an interface. The JSON must name the concrete type in
        /// a __type member for the serializer to build it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable doc);

        /// <summary>
        /// doc is again an IIdentifiable, sent next to a list of TableUpdater objects. The result
        /// type matches SaveDocument's.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDocumentResponce UpdateTableAndSave(ComponentToken token, List<TableUpdater> updates, IIdentifiable doc);

        /// <summary>
        /// Returns a DataLoadInfo. StopDataLoad takes a single Guid; StopDataLoads and
        /// UnCancelDataLoads take DataLoadIdentifier arrays.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataLoadInfo StartDataLoad(ComponentToken token, DataLoadParameter parameter);

        /// <summary>
        /// The Guid is named parameter, so "parameter" is the JSON member name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StopDataLoad(ComponentToken token, Guid parameter);

        /// <summary>
        /// Batch form of StopDataLoad, using DataLoadIdentifier values rather than bare Guids.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StopDataLoads(ComponentToken token, DataLoadIdentifier[] parameters);

        /// <summary>
        /// Same argument shape as StopDataLoads.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UnCancelDataLoads(ComponentToken token, DataLoadIdentifier[] parameters);

        /// <summary>
        /// Returns a DataLoadInfoContainer, the type CheckDeleteDataForDocument also returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataLoadInfoContainer CheckDataLoad(ComponentToken token);

        /// <summary>
        /// isExclude may be left out; it then binds false, its declared default.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ClearDataLoadLog(ComponentToken token, Guid planId, bool isExclude = false);

        /// <summary>
        /// Several document ids share one oldId/newId pair, unlike ChangeDimensionId, which takes
        /// one document id and its name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ChangeDimensionIdResult ChangeDimensionIds(ComponentToken token, Guid[] documentIds, string oldId, string newId);

        /// <summary>
        /// Takes a list of ExecutionPlan objects; the result type is spelled SchedulePlanResponce.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SchedulePlanResponce ScheduleExecutionPlan(ComponentToken token, List<ExecutionPlan> plans);

        /// <summary>
        /// from and to are DateTime values, which the WCF JSON serializer reads in its
        /// "\/Date(milliseconds)\/" form, not as ISO text.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime from, DateTime to);

        /// <summary>
        /// Takes one TaskItem, the element type GetScheduledTasks returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<DataLoadInfo> GetDataLoadInfo(ComponentToken token, TaskItem task);

        /// <summary>
        /// Same TaskItem argument, named item here rather than task.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ExecutionInfo> GetDataLoadDetails(ComponentToken token, TaskItem item);

        /// <summary>
        /// StartService, StopService and RestartService share one shape: a token and no result.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StartService(ComponentToken token);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StopService(ComponentToken token);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RestartService(ComponentToken token);

        /// <summary>
        /// Returns LogItem entries and needs nothing besides the token.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<LogItem> GetLogFromScheduler(ComponentToken token);

        /// <summary>
        /// objectType is a string and id a Guid; tenantId may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        InsightObject GetGlobalObject(Guid sessionId, string objectType, Guid id, string tenantId = null);

        /// <summary>
        /// objectTypes is a JSON array of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<InsightObject> GetAllGlobalObjects(Guid sessionId, List<string> objectTypes, string tenantId = null);

        /// <summary>
        /// obj is read as the declared InsightObject unless the JSON names a derived type with
        /// __type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveGlobalObject(Guid sessionId, InsightObject obj, string tenantId = null);

        /// <summary>
        /// List form of SaveGlobalObject, with the same optional tenantId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveGlobalObjects(Guid sessionId, List<InsightObject> objects, string tenantId = null);

        /// <summary>
        /// Returns NamedUserInfo items; tenantId may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<NamedUserInfo> GetAllNamedUsers(Guid sessionId, string tenantId = null);

        /// <summary>
        /// ids is a list of strings. There is no tenantId here, unlike the global-object operations
        /// around it.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void AddUsersToRejected(Guid sessionId, List<string> ids);

        /// <summary>
        /// Same shape as AddUsersToRejected.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void AddUsersToAdmitted(Guid sessionId, List<string> ids);

        /// <summary>
        /// Returns a DocumentReference rather than nothing, the type TryDeleteDocument and
        /// FindDocumentUsages also return.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentReference DeleteGlobalObjectById(Guid sessionId, string objectType, Guid id, string tenantId = null);

        /// <summary>
        /// Takes whole InsightObject values, unlike DeleteGlobalObjectById, which takes a type name
        /// and an id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteGlobalObjects(Guid sessionId, List<InsightObject> objects, string tenantId = null);

        /// <summary>
        /// olderThan is a DateTime in the serializer's "\/Date()\/" form.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RemoveInsightLog(Guid sessionId, DateTime olderThan, string tenantId = null);

        /// <summary>
        /// emailSettings travels in the body next to the target address string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SendTestEMail(ComponentToken token, EMailNotificationsSettings emailSettings, string eMailAddress, string tenantId = null);

        /// <summary>
        /// Each GuideSection returned holds one category string and a list of document descriptors.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GuideSection[] GetGuideData(ComponentToken token, List<string> categories);

        /// <summary>
        /// ext is a string array. container is an EStorageContainerType, which the WCF JSON
        /// serializer reads as the enum's number, not its name.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<ItemInfo> GetDirectoryItems(ComponentToken token, string directory, bool includeFiles, string[] ext, EStorageContainerType container);

        /// <summary>
        /// uploadData is read from a JSON array of numbers. expectEncriptedConnection may be left
        /// out and then binds false.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string UploadFile(ComponentToken token, byte[] uploadData, string fileName, bool appendData, EStorageContainerType container, bool expectEncriptedConnection=false);

        /// <summary>
        /// Takes the same fileName and container pair as UploadFile and DeleteUploadedFile;
        /// container is again an enum number.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool IsFileExist(ComponentToken token, string fileName, EStorageContainerType container);

        /// <summary>
        /// Void; same fileName and container pair.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteUploadedFile(ComponentToken token, string fileName, EStorageContainerType container);

        /// <summary>
        /// The metric is named both by Guid and by name, with a DateTimeInterval and a long
        /// maxCount.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MetricData GetMetricData(ComponentToken token, Guid metricId, string metricName, DateTimeInterval interval, long maxCount);

        /// <summary>
        /// The array parameter is spelled filterdObjects, and the JSON member must use that exact
        /// spelling.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<GlobalPlanProjectDimension> GetGlobalPlanProjectDimensions(ComponentToken token, Guid manifestId, Guid[] filterdObjects);

        /// <summary>
        /// Same arguments and spelling as GetGlobalPlanProjectDimensions.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ProjectDocumentReference> GetGlobalPlanProjectDocuments(ComponentToken token, Guid manifestId, Guid[] filterdObjects);

        /// <summary>
        /// The operation name is spelled StartManifestAnalisys, and the URL segment must match. It
        /// returns OptimizationAnalysisInfo, as do the stop and status operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        OptimizationAnalysisInfo StartManifestAnalisys(ComponentToken token, string[] dimensions, DateTimeRange dateTimeRange, Guid[] filterObjects, bool ignoreAnalyzed);

        /// <summary>
        /// Token only; same result type as the start operation.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        OptimizationAnalysisInfo StopManifestAnalysis(ComponentToken token);

        /// <summary>
        /// Token only; returns the same OptimizationAnalysisInfo shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        OptimizationAnalysisInfo GetManifestAnalysisStatus(ComponentToken token);

        /// <summary>
        /// A ParsingTemplateDS goes in and a PreviewTemplateDS comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs);

        /// <summary>
        /// container is an enum number and filename a plain string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<string> GetSheetNames(ComponentToken token, EStorageContainerType container, string filename);

        /// <summary>
        /// Token only; returns a DataSource.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataSource GetStagingDataSource(ComponentToken token);

        /// <summary>
        /// Takes a ServerDS in the body and returns an FtpServerTestResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        FtpServerTestResult CheckFtpServer(ComponentToken token, ServerDS server);

        /// <summary>
        /// statuses is an array of ExecutionStatus numbers. executedFrom and executedTo are
        /// nullable DateTime, so JSON null is accepted for either.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MultiSortingList<JobDetails> GetJobList(ComponentToken token, ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo);

        /// <summary>
        /// A BatchFileDS goes in and file name strings come back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<string> GetBatchFiles(ComponentToken token, BatchFileDS batchFile);

        /// <summary>
        /// Same nullable date pair as GetJobList, here named createdFrom and createdTo.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TaskLog> GetTaskLogs(ComponentToken token, TaskLogEventType[] events, DateTime? createdFrom, DateTime? createdTo);

        /// <summary>
        /// taskLogId is one long id, though the operation name is plural.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteTaskLogs(ComponentToken token, long taskLogId);

        /// <summary>
        /// Takes the JobDS with a long jobId and returns a long.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        long SaveJob(ComponentToken token, JobDS job, long jobId);

        /// <summary>
        /// A bool isDeleteLoadedData travels with the long jobId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteJob(ComponentToken token, long jobId, bool isDeleteLoadedData);

        /// <summary>
        /// Void; only the token and jobId are sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RunJob(ComponentToken token, long jobId);

        /// <summary>
        /// fromId and fromErrorId are long values sent with the jobId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        JobLogDS GetJobLog(ComponentToken token, long jobId, long fromId, long fromErrorId);

        /// <summary>
        /// count is an int; the errors come back as one string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetJobErrors(ComponentToken token, long jobId, int count);

        /// <summary>
        /// Returns HistoryItem entries, the element type SaveHistory takes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<HistoryItem> GetDataLoadHistory(ComponentToken token);

        /// <summary>
        /// Void; takes a list of HistoryItem.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveHistory(ComponentToken token, List<HistoryItem> historyItems);

        /// <summary>
        /// Takes Guids in itemGuids, not HistoryItem objects.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteHistory(ComponentToken token, List<Guid> itemGuids);

        /// <summary>
        /// Takes one TableGroupKey, the element type GetCachableTables returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UsedInEventInfo[] GetEventsInfoUsedTableGroup(ComponentToken token, TableGroupKey tableGroupKey);

        /// <summary>
        /// A RegressionMetric goes in and RegressionParameters come out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RegressionParameters CalculateRegressionMetric(ComponentToken token, RegressionMetric regressionMetric);

        /// <summary>
        /// tableIds is a list of Guids, which travel as strings in JSON.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataCacheAccelerator CreateDataCacheAccelerator(ComponentToken token, List<Guid> tableIds);

        /// <summary>
        /// Takes a DataCacheAccelerator and returns one of the same type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataCacheAccelerator RegenerateAllQueries(ComponentToken token, DataCacheAccelerator document);

        /// <summary>
        /// Same DataCacheAccelerator argument, with a string result.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string InitTableName(ComponentToken token, DataCacheAccelerator document);

        /// <summary>
        /// Token only; returns a list of TableGroupKey.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TableGroupKey> GetCachableTables(ComponentToken token);

        /// <summary>
        /// Two settings objects share one body: StudioSettings, and DashboardSettings under the
        /// name globalSettings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveStudioSettings(ComponentToken token, StudioSettings settings, DashboardSettings globalSettings);

        /// <summary>
        /// Returns only StudioSettings, not the DashboardSettings that SaveStudioSettings also
        /// takes.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        StudioSettings LoadStudioSettings(ComponentToken token);

        /// <summary>
        /// Session-based; value is the search string and the hits are IndexObject items.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<IndexObject> Search(Guid sessionId, string value);

        /// <summary>
        /// An AuditItemsFilter goes in and a list of AuditEntry comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<AuditEntry> GetAuditItems(ComponentToken token, AuditItemsFilter filter);

        /// <summary>
        /// Takes a MetricPool, a standard metric Guid and a QueryDefinition, and returns the query
        /// as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GenerateStandardMetricQuery(ComponentToken token, MetricPool metricPool, Guid standardMetricId, QueryDefinition queryDefinition);

        /// <summary>
        /// query is a string sent with the same MetricPool and standardMetricId as
        /// GenerateStandardMetricQuery, whose string result has this type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        QueryExecutionResult ExecuteQuery(ComponentToken token, string query, MetricPool metricPool, Guid standardMetricId, DateTimeInterval dateTimeInterval, List<QueryParameterValue> filters);

        /// <summary>
        /// Returns ProblemDescription items. Publish is the separate operation that takes
        /// reCreateDatabase.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ProblemDescription> CheckProjectBeforePublish(ComponentToken token);

        /// <summary>
        /// reCreateDatabase has no default; a missing member still binds false.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void Publish(ComponentToken token,bool reCreateDatabase);

        /// <summary>
        /// documents is a list of Guids, sent next to a DataLoadParameter; the result is an int.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        int DeleteDataForDocument(ComponentToken token, List<Guid> documents, DataLoadParameter dataLoadParameter);

        /// <summary>
        /// Takes only the DataLoadParameter and returns a DataLoadInfo, the same type as
        /// StartDataLoad.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataLoadInfo StartDeleteDataForDocument(ComponentToken token, DataLoadParameter dataLoadParameter);

        /// <summary>
        /// Takes a processId Guid; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StopDeleteDataForDocument(ComponentToken token, Guid processId);

        /// <summary>
        /// Same processId; returns a DataLoadInfoContainer.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataLoadInfoContainer CheckDeleteDataForDocument(ComponentToken token, Guid processId);

        /// <summary>
        /// Token only; returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool CheckDatabaseExist(ComponentToken token);

        /// <summary>
        /// Takes two ConnectionInformation objects (data and staging) and a zip path string, and
        /// returns a Guid rather than CreateProject's ProjectImportResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartCreateProject(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, string importProjectZipPath, bool overrideIfExists, string tenantId = null);

        /// <summary>
        /// Same arguments as StartCreateProject; tenantId may be left out in both.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectImportResult CreateProject(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, string importProjectZipPath, bool overrideIfExists, string tenantId = null);

        /// <summary>
        /// A Guid olapCubeId travels with the dateTimeField and timeLevel strings. The reply is a
        /// FindBestGroupResult with one BestFormat string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        FindBestGroupResult FindBestAppropriateGroup(ComponentToken token, Guid olapCubeId, string dateTimeField, string timeLevel);

        /// <summary>
        /// Token only; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void GenerateLocalizationTables(ComponentToken token);

        /// <summary>
        /// The profiler operations take only a session id, and most return one ProfilerSession, the
        /// alias for IxbeDor.Insight.DataProcessing.ProfilerSession in the using list.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession GetCurrentProfilerSession(Guid sessionId);

        /// <summary>
        /// The element type is written out in full, but it is the same ProfilerSession as the
        /// alias.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IEnumerable<IxbeDor.Insight.DataProcessing.ProfilerSession> GetAllProfilerSessions(Guid sessionId);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession StartCurrentProfilerSession(Guid sessionId);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession StopCurrentProfilerSession(Guid sessionId);

        /// <summary>
        /// The ids are sent in profilerSessionsIds, spelled so, yet a single ProfilerSession comes
        /// back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession DeleteEndedProfilerSessions(Guid sessionId, IReadOnlyList<Guid> profilerSessionsIds);

        /// <summary>
        /// Session id only.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession DeleteAllEndedProfilerSessions(Guid sessionId);

        /// <summary>
        /// Sends name and description strings for one profilerSessionId.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession UpdateProfilerSession(Guid sessionId, Guid profilerSessionId, string name, string description);

        /// <summary>
        /// Takes a fileName string and returns a list of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<string> GetShapefileMetaFields(ComponentToken token, string fileName);

        /// <summary>
        /// filters is a Dictionary&lt;Guid, string&gt;. The WCF JSON serializer reads it as an
        /// array of objects with Key and Value members, not as a JSON object map.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<GeoShapeDefinition> GetGeoLayerDataDef(ComponentToken token, Guid layer, Dictionary<Guid, string> filters);

        /// <summary>
        /// status is an EProjectStatus, read as the enum's number; tenantId may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void WriteStatus(Guid sessionId, EProjectStatus status, string tenantId = null);

        /// <summary>
        /// The EProjectStatus result is written as a number.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        EProjectStatus ReadStatus(Guid sessionId, string tenantId = null);

        /// <summary>
        /// logfiles is a list of ELogFilesType numbers and interval a DateTimeInterval; a
        /// FileDownloadResult comes back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        FileDownloadResult ExportLogArchive(Guid sessionId, List<ELogFilesType> logfiles, DateTimeInterval interval);

        /// <summary>
        /// Same logfiles and interval pair as ExportLogArchive; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RemoveLogs(Guid sessionId, List<ELogFilesType> logfiles, DateTimeInterval interval);

        /// <summary>
        /// Token only; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ReSaveAll(ComponentToken token);

        /// <summary>
        /// Both the names sent and the result are lists of strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<string> GetSettings(Guid sessionId, List<string> names, string tenantId = null);

        /// <summary>
        /// namesValues is a Dictionary&lt;string, string&gt;, sent as an array of Key/Value objects
        /// like the other dictionaries under this serializer.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveSettings(Guid sessionId, Dictionary<string, string> namesValues, string tenantId = null);

        /// <summary>
        /// Takes a list of DimensionFilterValues; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveParameters(ComponentToken token, List<DimensionFilterValues> parameterFilters);

        /// <summary>
        /// WSCallHelper takes the same two argument types. There a null field list counts as empty,
        /// a null call configuration throws ArgumentNullException, and a non-2xx reply is reported
        /// in WSCallResponse.ErrorText.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        WSCallResponse ExecuteWSCall(ComponentToken token, WSCallConfiguration wsCall, List<WSCallFieldParam> fieldValues);

        /// <summary>
        /// DataService.LoadDocumentsByName takes the same arguments but returns DocumentBase[].
        /// Here the items are declared IIdentifiable, so each is written with a __type member.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IIdentifiable[] LoadDocumentsByName(ComponentToken token, string category, string documentName);

        /// <summary>
        /// Same signature as DataService.GetBrokenReferences, which checks the token status before
        /// reading the list from the document repository.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<BrokenLink> GetBrokenReferences(ComponentToken token);

        /// <summary>
        /// Takes a BrokenLink array and returns a list of BrokenLink.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<BrokenLink> FixBrokenReferences(ComponentToken token, BrokenLink[] brokenLinks);

        /// <summary>
        /// parameters may be left out and then binds null, as declared.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void StartTestProjectCaseSession(ComponentToken token, TestCaseSessionParameters parameters = null);

        /// <summary>
        /// Token only; returns an array of TestCaseSessionResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestCaseSessionResult[] StopTestProjectCaseSession(ComponentToken token);

        /// <summary>
        /// Token only; returns a DocumentDescriptor array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentDescriptor[] GetTestCasesTreeView(ComponentToken token);

        /// <summary>
        /// parameters may be left out and then binds null.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestRunSessionState StartProjectTestRunSession(ComponentToken token, TestRunParameters parameters = null);

        /// <summary>
        /// testRunsStartIndex is a nullable long; leaving it out binds null.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestRunSessionState GetProjectTestRunSessionState(ComponentToken token, long? testRunsStartIndex = null);

        /// <summary>
        /// Token only; returns TestRunSessionState like the start and state operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestRunSessionState StopProjectTestRunSession(ComponentToken token);

        /// <summary>
        /// Sends the testRunSessionId with a name string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestRunSessionState SaveProjectTestRunSession(ComponentToken token, Guid testRunSessionId, string name);

        /// <summary>
        /// configuration may be left out. ReaderParametersBuilder.GetTestProjectQueryParameters,
        /// which reads this configuration type, throws ArgumentNullException for null.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestProjectViewResult<TestRunSession> GetTestRunSessions(ComponentToken token, TestProjectViewConfiguration configuration = null);

        /// <summary>
        /// The ids travel as a JSON array of Guid strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteTestRunSession(ComponentToken token, IEnumerable<Guid> testRunSessionIds);

        /// <summary>
        /// includeTestCases and configuration may be left out and then bind false and null. In
        /// ReaderParametersBuilder, sort entries with empty keys are dropped and the first entry
        /// per field wins.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestProjectViewResult<TestRunView> GetTestRuns(ComponentToken token, Guid testRunSessionId, bool includeTestCases = false, TestProjectViewConfiguration configuration = null);

        /// <summary>
        /// Sends a testCaseId and a comment string; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ChangeTestCaseComment(ComponentToken token, Guid testCaseId, string comment);

        /// <summary>
        /// Returns one TestRunView, the element type of GetTestRuns' result.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestRunView GetTestCaseDetails(ComponentToken token, Guid testCaseId);

        /// <summary>
        /// isCurrentTestRunSession may be left out and then binds false.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TestRunsCompareView GetTestRunsCompare(ComponentToken token, Guid testRunId, bool isCurrentTestRunSession = false);

        /// <summary>
        /// Takes a testRunIds array with the same optional flag.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void CopyTestRunToExpected(ComponentToken token, Guid[] testRunIds, bool isCurrentTestRunSession = false);

        /// <summary>
        /// Sends a TestSessionEMailParameters body with the session id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void EMailTestRunSession(ComponentToken token, Guid testRunSessionId, TestSessionEMailParameters parameters);

        /// <summary>
        /// Takes a tenantIds array and returns a Guid.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartUpdateTenantsAdmin(Guid sessionId, Guid[] tenantIds);

        /// <summary>
        /// Session id only; returns an UpdateResult array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateResult[] GetTenantsNeedToUpdate(Guid sessionId);

        /// <summary>
        /// tenantId is a Guid here, unlike the optional string tenantId elsewhere.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartUpdateTenantsProjects(Guid sessionId, Guid tenantId, Guid[] projectIds);

        /// <summary>
        /// Again a Guid tenantId; returns an UpdateResult array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        UpdateResult[] GetProjectsNeedToUpdate(Guid sessionId, Guid tenantId);

        /// <summary>
        /// Returns a Guid; the string tenantId may be left out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid ExportLogs(Guid sessionId, string tenantId = null);

        /// <summary>
        /// Token only; returns a list of DimensionDocument.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<DimensionDocument> GetDocumentsForDimensionManager(ComponentToken token);

        /// <summary>
        /// Takes an array of DimensionDocumentChanges.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveDocumentsForDimensionManager(ComponentToken token, DimensionDocumentChanges[] changes);

        /// <summary>
        /// Token only; returns a list of MaskedDimension.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<MaskedDimension> GetAllMaskedDimensions(ComponentToken token);

        /// <summary>
        /// states is declared ICollection&lt;MaskedDimension&gt; and sent as a JSON array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateMaskedDimensionStates(ComponentToken token, ICollection<MaskedDimension> states);

        /// <summary>
        /// Same signature as DataService.UnsafeDelete, which checks the token status before
        /// deleting by category and ids.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UnsafeDelete(ComponentToken token, string documentCategory, Guid[] documentIds);

        /// <summary>
        /// applicationType is an EApplicationType number. tenantId has no C# default here, but a
        /// missing member still binds null.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        BaseModel GetModel(Guid sessionId, EApplicationType applicationType, string tenantId);

        /// <summary>
        /// Takes a documentCategories string array. Derived DocumentBase items are written with
        /// __type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentBase[] LoadDocumentsByCategory(ComponentToken token, string[] documentCategories);

        /// <summary>
        /// The operation name is spelled GetDescriptorsByCategoryies, and the URL segment must
        /// match.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentDescriptor[] GetDescriptorsByCategoryies(ComponentToken token, string[] documentCategories);

        /// <summary>
        /// The document is named by id and by name, with the categories as a string array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory);

        /// <summary>
        /// Token only; returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetDataDatabaseType(ComponentToken token);

        /// <summary>
        /// references is declared as a DocumentReferenceBase array, so derived reference types need
        /// __type. It returns DocumentByReference items, as LoadDocumentsByReferences does.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentByReference[] TryLoadDocumentsByReferences(ComponentToken token, DocumentReferenceBase[] references);

        /// <summary>
        /// A DocumentItem list goes in and a FullPathItem list comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<FullPathItem> GetDocumentFolders(ComponentToken token, List<DocumentItem> documentItems);

        /// <summary>
        /// Same arguments as LoadDocument.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentBase TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory);

        /// <summary>
        /// document is a DocumentBase and tenantId may be left out. The SaveDocumentResponce
        /// returned is the type UpdateTableAndSave also returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDocumentResponce SaveDocument(ComponentToken token, DocumentBase document, string tenantId = null);

        /// <summary>
        /// Takes a DocumentDescriptor, not a full document.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveDocumentDescriptor(ComponentToken token, DocumentDescriptor document);

        /// <summary>
        /// Same DocumentDescriptor argument as SaveDocumentDescriptor.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void RenameDocument(ComponentToken token, DocumentDescriptor document);

        /// <summary>
        /// Void and id only, unlike TryDeleteDocument, which also takes a category and returns a
        /// DocumentReference.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void DeleteDocument(ComponentToken token, Guid documentId);

        /// <summary>
        /// Same arguments and result type as FindDocumentUsages.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentReference TryDeleteDocument(ComponentToken token, Guid documentId, string documentCategory);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentReference FindDocumentUsages(ComponentToken token, Guid documentId, string documentCategory);

        /// <summary>
        /// A dataSourceId Guid and a tableName string yield a DataSourceTable, as GetTableFields
        /// does.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DataSourceTable GetDataSourceTable(ComponentToken token, Guid dataSourceId, string tableName);

        /// <summary>
        /// A DocumentBase goes in and a QueryDescription comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        QueryDescription GenerateQueryForDocument(ComponentToken token, DocumentBase document);

        /// <summary>
        /// Takes newName and newParentId along with the source id and name; returns a
        /// DocumentWithChilds.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentWithChilds CopyDocument(ComponentToken token, Guid documentId, string documentName, string newName, Guid newParentId);

        /// <summary>
        /// Takes an EditRecordData body; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void EditRecord(ComponentToken token, EditRecordData data);

        /// <summary>
        /// Same DocumentBase argument as GenerateQueryForDocument; returns ParameterContainer
        /// items.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ParameterContainer> GetCustomQueryParameters(ComponentToken token, DocumentBase document);

        /// <summary>
        /// Token only; returns a list of ExportDocument.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ExportDocument> GetExportDocuments(ComponentToken token);

        /// <summary>
        /// ExportProjectOptions go in and a Guid comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid ExportProjectData(ComponentToken token, ExportProjectOptions exportProjectOptions);

        /// <summary>
        /// Takes a filePath string and returns ProjectImportData.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectImportData GetProjectImportData(ComponentToken token, string filePath);

        /// <summary>
        /// Same filePath string; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void CancelProjectImport(ComponentToken token, string filePath);

        /// <summary>
        /// ImportProjectOptions go in and a ProjectImportResult comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectImportResult ImportProjectData(ComponentToken token, ImportProjectOptions importOptions);

        /// <summary>
        /// Same ImportProjectOptions with a Guid result. GetImportResult takes a Guid operationId
        /// and returns a ProjectImportResult.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid StartImportProjectData(ComponentToken token, ImportProjectOptions importOptions);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProjectImportResult GetImportResult(ComponentToken token, Guid operationId);

        /// <summary>
        /// A DataRequestConfiguration goes in. ComponentData is also the result of the grid, record
        /// dimension, aging and driver operations.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ComponentData GetData(ComponentToken token, DataRequestConfiguration configuration);

        /// <summary>
        /// A MapParameter goes in and MapData comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        MapData GetMapData(ComponentToken token, MapParameter parameter);

        /// <summary>
        /// The swimlane and process chart operations share ProcessConfiguration as their argument
        /// and differ only in result type.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SwimlaneChartData GetSwimlaneData(ComponentToken token, ProcessConfiguration configuration);

        /// <summary>
        /// Trellis form of the swimlane data, returning TrellisSwimlaneChartData.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TrellisSwimlaneChartData GetTrellisSwimlaneData(ComponentToken token, ProcessConfiguration configuration);

        /// <summary>
        /// Returns ProcessChartData for the same ProcessConfiguration.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProcessChartData GetProcessChartData(ComponentToken token, ProcessConfiguration configuration);

        /// <summary>
        /// Trellis form of the process chart, returning TrellisProcessChartData.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        TrellisProcessChartData GetTrellisProcessChartData(ComponentToken token, ProcessConfiguration configuration);

        /// <summary>
        /// Same ProcessConfiguration, but a ComponentData result.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ComponentData GetProcessGridData(ComponentToken token, ProcessConfiguration configuration);

        /// <summary>
        /// Takes a RecordDimensionConfiguration body and returns ComponentData.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ComponentData GetRecordDimensionData(ComponentToken token, RecordDimensionConfiguration configuration);

        /// <summary>
        /// Takes a modelId and a DateTimeRange; the script comes back as a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetRModelScript(ComponentToken token, Guid modelId, DateTimeRange dateTimeRange);

        /// <summary>
        /// Same arguments as GetRModelScript; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void GenerateRModel(ComponentToken token, Guid modelId, DateTimeRange dateTimeRange);

        /// <summary>
        /// POST form that returns the same ViewerModel type as the GET GetCachedModel, built from
        /// an HtmlParameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ViewerModel GetViewerModel(Guid sessionId, HtmlParameter parameter);

        /// <summary>
        /// GET with a void result: all arguments come from the query string, and no JSON value is
        /// produced from a return.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void LoadDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId);

        /// <summary>
        /// Same GET shape with no sourceAlias or fieldId.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void LoadMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId);

        /// <summary>
        /// Same GET shape with only the project and document ids.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void LoadProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId);

        /// <summary>
        /// width and height are ints parsed from the query string; text that is not an int fails
        /// the request.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void LoadDocumentationViewSnapshot(Guid sessionId, Guid viewId, Guid projectId, int width, int height);

        /// <summary>
        /// No session or token: LoginParameter is the only argument, and a string comes back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string Login(LoginParameter loginParameter);

        /// <summary>
        /// Sends oldPassword and newPassword strings with the session id.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ChangePassword(Guid sessionId, string oldPassword, string newPassword);

        /// <summary>
        /// Token only; returns ReportSubscription items.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<ReportSubscription> GetUserReportSubscriptions(ComponentToken token);

        /// <summary>
        /// Sends a reportId and a list of email strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void SaveUserReportSubscription(ComponentToken token, Guid reportId, List<string> emails);

        /// <summary>
        /// A temporary bool travels with a BookmarkDocument and a DashboardSnapshot; a string comes
        /// back.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string SaveBookmark(ComponentToken token, BookmarkDocument document, DashboardSnapshot snapshot, bool temporary);

        /// <summary>
        /// Returns a Guid, the type DownloadFile takes as fileId; urlParameters is a list of
        /// strings.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid PrintReport(ComponentToken token, Guid reportId, Report report, ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters);

        /// <summary>
        /// DataService.ExportToExcel takes the same arguments but returns the
        /// DownloadFileDescription stored for the session instead of a Guid.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid ExportToExcel(ComponentToken token, BaseComponent component, List<GroupFilter> globalFilters, Guid[] parentIds);

        /// <summary>
        /// A sendByEmail bool travels with an emails list; a Guid is returned.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Guid ExtractToFormattedExcel(ComponentToken token, Guid reportId, Report report, ViewComponent viewComponent, GridPrintSettings gridPrintSettings, bool sendByEmail, List<string> emails);

        /// <summary>
        /// GET with a void result: sessionId and fileId are read from the query string.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void DownloadFile(Guid sessionId, Guid fileId);

        /// <summary>
        /// html is a bool read from the query string as true or false.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        void GetDocumentation(Guid sessionId, Guid projectId, bool html);

        /// <summary>
        /// GET: loadView is parsed as a bool from the query string, while the other arguments stay
        /// raw strings.
        /// </summary>
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        ViewData LoadCachedView(Guid sessionId, string userId, string ticks, string globalModelTicks, string locale, string version, string projectId, string componentId, string componentName, bool loadView);

        /// <summary>
        /// Sends an isSuccess bool; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void LogLoadedView(ComponentToken token, string componentId, string componentName, bool isSuccess);

        /// <summary>
        /// POST form of LoadCachedView, with the same componentId, componentName and loadView.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ViewData LoadView(ComponentToken token, string componentId, string componentName, bool loadView);

        /// <summary>
        /// Each DynamicMenuResult returned holds a ProjectId string and a tree of DynamicMenuItem
        /// nodes linked through Children.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<DynamicMenuResult> GetDynamicItems(Guid sessionId, Guid[] projectIds);

        /// <summary>
        /// ProcessConfiguration goes in and ComponentData comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ComponentData GetProcessAgingChartData(ComponentToken token, ProcessConfiguration configuration);

        /// <summary>
        /// TimeSettings go in and a DateTimeInterval comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DateTimeInterval GetDateTimeInterval(ComponentToken token, TimeSettings settings);

        /// <summary>
        /// Same DataRequestConfiguration argument as GetData.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ComponentData GetTimeDriverData(ComponentToken token, DataRequestConfiguration configuration);

        /// <summary>
        /// Takes a PeriodDriverRequestConfigurations body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ComponentData GetPeriodDriverData(ComponentToken token, PeriodDriverRequestConfigurations configuration);

        /// <summary>
        /// No arguments at all, neither session nor token; returns a string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetAuthenticationType();

        /// <summary>
        /// No arguments; returns a bool.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        bool TestServiceConnection();

        /// <summary>
        /// A MenuItem travels with a GroupFilter list; void.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ExecuteAction(ComponentToken token, MenuItem actionItem, List<GroupFilter> filters);

        /// <summary>
        /// Same signature as TryLoadDocumentsByReferences.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        DocumentByReference[] LoadDocumentsByReferences(ComponentToken token, DocumentReferenceBase[] references);

        /// <summary>
        /// Takes an Identifier translationTableId and returns TranslationTableElement items.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<TranslationTableElement> LoadDimension(ComponentToken token, Identifier translationTableId);

        /// <summary>
        /// Sends the old DimensionItem structure together with the new elements, whose type
        /// LoadDimension returns.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void UpdateDimension(ComponentToken token, Identifier translationTableId, List<DimensionItem> oldStructure, List<TranslationTableElement> elements);

        /// <summary>
        /// The document is named by id and name, with a single category string.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<DocumentDescriptor> FindChildDocuments(ComponentToken token, Guid documentId, string documentName, string documentCategory);

        /// <summary>
        /// Process is the alias for IxbeDor.Insight.DataDefs.Process.Process. data is a byte[] read
        /// from a JSON array of numbers.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Process ImportProcess(ComponentToken token, Process process, byte[] data);

        /// <summary>
        /// No arguments; returns an InsightLicense.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        InsightLicense DownloadTrialLicense();

        /// <summary>
        /// Same five arguments as GetTableRecords, with an int result and the same useView binding.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        int GetTablesCount(ComponentToken token, ConnectionInformation connectionInfo, string[] schemas, string tableMask, bool useView = true);

        /// <summary>
        /// Single-document form of ChangeDimensionIds, with the document's name as well.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ChangeDimensionIdResult ChangeDimensionId(ComponentToken token, Guid documentId, string documentName, string oldId, string newId);

        /// <summary>
        /// A ProcessSimulationConfiguration goes in and ProcessSimulationData comes out.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProcessSimulationData SimulateProcess(ComponentToken token, ProcessSimulationConfiguration configuration);

        /// <summary>
        /// Same argument and result types as SimulateProcess.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProcessSimulationData GetSimulationData(ComponentToken token, ProcessSimulationConfiguration configuration);

        /// <summary>
        /// ManageNodes1 and ManageNodes2 share the token-only void shape.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ManageNodes1(ComponentToken token);

        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        void ManageNodes2(ComponentToken token);

        /// <summary>
        /// Same arguments as StartManifestAnalisys minus ignoreAnalyzed. The string-keyed
        /// IDictionary result is written as Key/Value objects.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        IDictionary<string, SuggestedOptimizationObject> AnalyzeManifest(ComponentToken token, string[] dimensions, DateTimeRange dateTimeRange, Guid[] filterObjects);

        /// <summary>
        /// A RecordDS and an input string yield a ParsedRecord.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ParsedRecord ParseTemplateRecord(ComponentToken token, RecordDS record, string input);

        /// <summary>
        /// Takes a batchId Guid and returns a ParsedJobFile array.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ParsedJobFile[] GetParsedFileList(ComponentToken token, Guid batchId);

        /// <summary>
        /// Session id only, with no profiler session id, unlike DeleteEndedProfilerSessions.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession DeleteProfilerSession(Guid sessionId);

        /// <summary>
        /// Session id only; returns a ProfilerSession.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ProfilerSession AnalyzeProfilerSession(Guid sessionId);
    }
}
