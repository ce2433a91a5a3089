/*
 * Exposes WCF operations for HTML5 clients. Nearly every operation passes its arguments unchanged
 * to the singleton ServiceProvider.Instance or to its CommonDataProvider, DocumentProvider or
 * LoginService; a few create a fresh DataService per call or call KTAProcessProvider. Some
 * operations add their own steps: loading one document per reference, loading a document to build
 * the reference for a dimension rename, and mapping analyzer results into transfer objects. The
 * profiler operations first resolve the session through GetServiceProvider, then act, and finally
 * return the current profiler session so the client sees the state after its request.
 */
namespace WcfDataService
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Collections.Generic;
    using System.Web;
    using System.ServiceModel.Web;
    using System.ServiceModel.Activation;
    using IxbeDor.Insight.Common.TypeUtils;
    using Code;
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
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
    using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
    using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
    using IxbeDor.Insight.DataDefs.EngineStorageSchema;
    using IxbeDor.Insight.DataDefs.ExternalTestExecution;
    using IxbeDor.Insight.DataDefs.FileProcessor;
    using IxbeDor.Insight.DataDefs.HtmlDataService;
    using IxbeDor.Insight.DataDefs.ImportExport;
    using IxbeDor.Insight.DataDefs.LicenseManagement;
    using IxbeDor.Insight.DataDefs.Olap;
    using IxbeDor.Insight.DataDefs.Olap;
    using IxbeDor.Insight.DataDefs.Project;
    using IxbeDor.Insight.DataDefs.QueryOptimizers;
    using IxbeDor.Insight.DataDefs.Reports;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DataFileProcessor;
    using IxbeDor.Insight.DataFileProcessor.Common;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
    using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
    using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.InsightDataBaseManager;
    using IxbeDor.Insight.Storage.Repository;
    using Ixbedor.Insight.DocumentServiceClient;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.Common.TypeUtils;
    using WcfDataService.Code.DebugHelpers;
    using WcfDataService.Code.HtmlReport;
    using WcfDataService.Code.Nodes;
    using WcfDataService.Code.Projects;
    using Ixbedor.Insight.Node.Analyzer;
    using log4net;
    using Process = IxbeDor.Insight.DataDefs.Process.Process;
    using ProfilerSession = IxbeDor.Insight.DataProcessing.ProfilerSession;

    /// <summary>
    /// Implements HTML5 oriented data service
    /// </summary>
    public partial class HtmlDataService : IHtmlDataService
    {


        /// <summary>
        /// Passes the token and configuration unchanged to the shared CommonDataProvider and
        /// returns its result as is; the three data operations below follow the same pattern.
        /// </summary>
        [OperationLogger]
        public ComponentData GetProcessAgingChartData(ComponentToken token, ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetProcessAgingChartData(token, configuration);
        }

        [OperationLogger]
        public DateTimeInterval GetDateTimeInterval(ComponentToken token, TimeSettings settings)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetDateTimeInterval(token, settings);
        }

        [OperationLogger]
        public ComponentData GetTimeDriverData(ComponentToken token, DataRequestConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetTimeDriverData(token, configuration);
        }

        [OperationLogger]
        public ComponentData GetPeriodDriverData(ComponentToken token, PeriodDriverRequestConfigurations configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetPeriodDriverData(token, configuration);
        }


        [OperationLogger]
        public string GetAuthenticationType()
        {
           // The html pages ask before login: the viewer's (portal's) type for the tenant of the
           // host name the request was sent to.
           var serverName = System.ServiceModel.OperationContext.Current?.IncomingMessageHeaders.To?.Host ?? string.Empty;
           // When there is no operation context or the incoming message has no To address,
           // serverName is an empty string and still reaches the login service; the third argument
           // is always null here.
           EAuthenticationType authenticationType = ServiceProvider.Instance.LoginService.GetAuthenticationType(serverName, EApplicationType.Viewer, null);
           // The enum value goes back as its member name, so HTML clients compare against the name
           // rather than a number.
           return authenticationType.ToString();
        }


        /// <summary>
        /// Touches no provider, session or database, so a true reply only shows that the endpoint
        /// answered.
        /// </summary>
        public bool TestServiceConnection()
        {
            //Funciton for test connection.
            return true;
        }


        public void ExecuteAction(ComponentToken token, MenuItem actionItem, List<GroupFilter> filters)
        {
            // Pass-through: the token, menu item and filter list reach ServiceProvider unchanged
            // and nothing is returned to the caller.
            ServiceProvider.Instance.ExecuteAction(token, actionItem, filters);
        }


        public DocumentByReference[] LoadDocumentsByReferences(ComponentToken token, DocumentReferenceBase[] references)
        {
            // A null array is rejected up front; an empty array yields an empty result without
            // touching the provider.
            if (references == null) throw new ArgumentNullException("references");
            var provider = ServiceProvider.Instance.DocumentProvider;
            // Makes one LoadDocument call per reference, in input order, with an empty string
            // array as the last argument; if any load throws, the exception propagates and no
            // partial array is returned.
            return references.Select(r => new DocumentByReference{ Document = provider.LoadDocument(token, r.Id, r.Name, new string[]{}), Reference = r}).ToArray();
        }


        public List<TranslationTableElement> LoadDimension(ComponentToken token, Identifier translationTableId)
        {
            // Only the token and table id are forwarded; the two trailing arguments are always
            // null.
            return ServiceProvider.Instance.DocumentProvider.LoadDimension(token, translationTableId,null,null);
        }

        public void UpdateDimension(ComponentToken token, Identifier translationTableId, List<DimensionItem> oldStructure, List<TranslationTableElement> elements)
        {
            ServiceProvider.Instance.DocumentProvider.UpdateDimension(token, translationTableId, oldStructure, elements);
        }


        public List<DocumentDescriptor> FindChildDocuments(ComponentToken token, Guid documentId, string documentName, string documentCategory)
        {
            return ServiceProvider.Instance.DocumentProvider.FindChildDocuments(token, documentId, documentName, documentCategory);
        }


        public Process ImportProcess(ComponentToken token, Process process, byte[] data)
        {
            return KTAProcessProvider.ImportProcess(token, process, data);
        }


        public InsightLicense DownloadTrialLicense()
        {
            return ServiceProvider.Instance.LoginService.LicenseProvider.DownloadTrialLicense();
        }


        public int GetTablesCount(ComponentToken token, ConnectionInformation connectionInfo,
            string[] schemas, string tableMask, bool useView = true)
        {
            // This mutates the caller's connectionInfo before both GetDataAccessService and the
            // count query receive that same instance, so both see the restored connection string.
            connectionInfo.RestoreConnectionString();
            var provider = GetDataAccessService(token, connectionInfo);
            // useView defaults to true when the caller omits it.
            return provider.GetTablesCount(connectionInfo, schemas, tableMask, useView);
        }


        public ChangeDimensionIdResult ChangeDimensionId(ComponentToken token, Guid documentId, string documentName, string oldId, string newId)
        {
            var provider = ServiceProvider.Instance.DocumentProvider;
            // The whole document is loaded, with an empty string array, only so that a reference
            // can be built from it; a failed load stops the rename before ChangeDimensionId runs.
            var doc = provider.LoadDocument(token, documentId, documentName, new string[0]);
            var reference = CreateDocumentReference.FromDocument(doc);
            return provider.ChangeDimensionId(token, reference, oldId, newId);
        }


        public ProcessSimulationData SimulateProcess(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            // Pass-through to ServiceProvider; GetSimulationData below takes the same
            // configuration type.
            return ServiceProvider.Instance
                .SimulateProcess(token, configuration);
        }

        public ProcessSimulationData GetSimulationData(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            return ServiceProvider.Instance.GetSimulationData(token, configuration);
        }

        public void ManageNodes1(ComponentToken token)
        {
            // Forwards the token to ServiceProvider, which does all the work.
            ServiceProvider.Instance.ManageNodes1(token);
        }

        public void ManageNodes2(ComponentToken token)
        {
        }

        
        public IDictionary<string, SuggestedOptimizationObject> AnalyzeManifest(ComponentToken token, string[] dimensions,
            DateTimeRange dateTimeRange, Guid[] filterObjects)
        {
            // Resolved before the try block, so a failure here is not logged by the catch below.
            var session = ServiceProvider.Instance.GetSession(token.SessionId);
            try
            {
                var project = ServiceProvider.Instance.GetProject(token.ProjectId, token.SessionId);
                // The log writer gets the project and session; its last two arguments are always
                // null and false.
                var logparameter = ReaderParametersBuilder.CreateLogWriter(project, session, null, false);
                var optimizations = NodeAnalyzer.SuggestDimensionOptimizations(project, dimensions, filterObjects, dateTimeRange, logparameter);
                // Each analyzer entry keeps its key and is mapped field by field:
                // DistinctValuesSize becomes DictionaryByteSize, AverageFieldLength becomes
                // AverageCharCount, and DimensionTypes is copied into an array.
                return optimizations.Select(item => new KeyValuePair<string, SuggestedOptimizationObject>(item.Key, new SuggestedOptimizationObject { DictionarySize = item.Value.DictionarySize, DimensionTypes = item.Value.DimensionTypes.ToArray(), DictionaryByteSize = item.Value.DistinctValuesSize, AverageCharCount = item.Value.AverageFieldLength })).ToDictionary();
            }
            catch (Exception ex)
            {
                // The format string has no arguments, so the message is passed through as is; the
                // bare throw then rethrows the original exception with its stack trace.
                ServiceProvider.Log(string.Format("Couldn't analyze nodes."), ex, ELogMessageType.Error);
                throw;
            }
        }


        public ParsedRecord ParseTemplateRecord(ComponentToken token, RecordDS record, string input)
        {
            // A new DataService is created for every call, so no state carries over between
            // parsing requests.
            var service = new DataService();
            return service.ParseTemplateRecord(token, record, input);
        }


        public ParsedJobFile[] GetParsedFileList(ComponentToken token, Guid batchId)
        {
            // As with ParseTemplateRecord, a fresh DataService handles just this one request.
            var service = new DataService();
            return service.GetParsedFileList(token, batchId);
        }

        #region DataCache methods
        #endregion

        #region Profiler

        /// <summary>
        /// Returns the singleton whatever sessionId is; the session that GetSession returns is
        /// discarded, so the call is kept only for the effect of GetSession itself.
        /// </summary>
        private static ServiceProvider GetServiceProvider(Guid sessionId)
        {
            var res = ServiceProvider.Instance;
            res.GetSession(sessionId);
            return res;
        }


        /// <summary>
        /// ClearProfilerSessions receives no session id; the sessionId is used only by
        /// GetServiceProvider and by the closing GetCurrentProfilerSession call.
        /// </summary>
        public ProfilerSession DeleteProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            serviceProvider.ClearProfilerSessions();
            // Reading the current session after clearing returns the state the client will see
            // from now on.
            return GetCurrentProfilerSession(sessionId);
        }

        public ProfilerSession AnalyzeProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            // The analysis must finish before the current session is read, so the returned
            // ProfilerSession reflects its results.
            serviceProvider.AnalyzeProfilerSession(sessionId);
            return GetCurrentProfilerSession(sessionId);
        }

        #endregion
    }
}
