/*
 * Wraps a WCF client channel for the component data service and forwards each call to it, so
 * callers work against one object instead of the raw channel. The public constructors differ only
 * in how the channel is built: from a named binding configuration and a Uri, from a URL and a send
 * timeout in seconds, or from the DataServiceUrl setting with a 300 second timeout. Most methods
 * pass their arguments straight through. The data-fetching ones first prepare the request
 * configuration from the component. The session-only calls that need a token wrap the session id
 * in one whose second id is empty. The login methods record the returned session id.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using log4net;

namespace Ixbedor.Insight.DocumentServiceClient
{
    public class DataServiceProxy
    {
        /// <summary>
        /// Accepts an already built service instance, so derived classes can supply their own
        /// implementation of the service interface instead of a channel created here.
        /// </summary>
        protected DataServiceProxy(IComponentDataService componentDataService)
        {
            ComponentDataService = componentDataService;
        }

        public DataServiceProxy(string configurationName, Uri uri)
        {
            // The binding is loaded by configuration name, and an https Uri gets transport
            // security, both handled in ProxyFactory.
            ComponentDataService = ProxyFactory.CreateClientChannel<IComponentDataService>(configurationName, uri);
        }

        public DataServiceProxy(string bindingName, string url, int timeout = 300)
        {
            // timeout is the send timeout in seconds, so the default of 300 allows five minutes
            // per call.
            ComponentDataService = ProxyFactory.CreateClientChannel<IComponentDataService>(url, timeout);
        }

        /// <summary>
        /// The service address is read from the DataServiceUrl setting on each construction, so an
        /// ISettingsManager has to be obtainable from GlobalServiceProvider before this constructor
        /// runs.
        /// </summary>
        public DataServiceProxy() 
            : this("MyBinding", GlobalServiceProvider.GetService<ISettingsManager>().GetSetting("DataServiceUrl"), 300)
        {
        }

        /// <summary>
        /// Set once by a constructor and shared by every forwarding method below, so all calls from
        /// one proxy go through the same channel.
        /// </summary>
        protected readonly IComponentDataService ComponentDataService;

        /// <summary>
        /// Overwritten by each completed Login or ChangePassword call; a call that throws does so
        /// before the assignment and leaves the previous value in place.
        /// </summary>
        private Guid _sessionId;

        public Guid Login(ParametersDictionary parametersDictionary, out User insightUser)
        {
            _sessionId = ComponentDataService.Login(parametersDictionary, out insightUser);
            return _sessionId;
        }

        public void Logout(ParametersDictionary parameters, ComponentToken token)
        {
            ComponentDataService.Logout(parameters, token);
        }

        public Guid Login(EApplicationType type, string login, string password)
        {
            User user;
            // Builds the login parameters from the application type, login and password, and
            // discards the returned user so only the session id reaches the caller.
            return Login(ParametersDictionary.CreateLoginParameters(type, login, password), out user);
        }

        public Guid ChangePassword(ParametersDictionary parametersDictionary, string password, out User insightUser)
        {
            // The Guid the service returns replaces the stored session id, the same way Login
            // does.
            _sessionId = ComponentDataService.ChangePassword(parametersDictionary, password, out insightUser);
            return _sessionId;
        }

        public EAuthenticationType GetAuthenticationType(EApplicationType applicationType, string serverName, string applicationName = null)
        {
            return ComponentDataService.GetAuthenticationType(applicationType, applicationName, serverName);
        }
        
        public ComponentData GetData(ComponentToken token, Component component, DataRequestConfiguration dataRequestConfiguration)
        {
            // The caller's configuration object is prepared from the component before it is sent,
            // so the caller sees that change on the object after the call returns.
            dataRequestConfiguration.FillPropertiesFromComponent(component);
            return ComponentDataService.GetData(token, dataRequestConfiguration);
        }

        public MapData GetMap(ComponentToken token, MapParameter mapParameter)
        {
            return ComponentDataService.GetMap(token, mapParameter);
        }

        public AlertMessageData GetAlertData(ComponentToken token, Guid alertId, DateTimeInterval dateTimeInterval)
        {
            return ComponentDataService.GetAlertData(token, alertId, dateTimeInterval);
        }

        public SwimlaneChartData GetSwimlaneData(ComponentToken token, ProcessComponent component, ProcessConfiguration configuration)
        {
            // Same preparation step as GetData, applied to the process configuration; the chart
            // and grid calls below follow the same order.
            configuration.FillPropertiesFromComponent(component);
            return ComponentDataService.GetSwimlaneData(token, configuration);
        }

        public ProcessChartData GetProcessChartData(ComponentToken token, ProcessComponent component, ProcessConfiguration configuration)
        {
            configuration.FillPropertiesFromComponent(component);
            return ComponentDataService.GetProcessChartData(token, configuration);
        }

        public ComponentData GetProcessGridData(ComponentToken token, ProcessComponent component, ProcessConfiguration configuration)
        {
            configuration.FillPropertiesFromComponent(component);
            return ComponentDataService.GetProcessGridData(token, configuration);
        }

        public DocumentDescriptor[] GetDescriptorsByCategoryies(ComponentToken token, string[] categories)
        {
            return ComponentDataService.GetDescriptorsByCategoryies(token, categories);
        }

        public ViewComponent LoadView(ComponentToken token, Guid componentId, string componentName)
        {
            return ComponentDataService.LoadView(token, componentId, componentName);
        }

        public User GetCurrentUser(ComponentToken token)
        {
            return ComponentDataService.GetCurrentUser(token);
        }

        public List<DocumentContainer> GetContainers(ComponentToken token, string[] category)
        {
            return ComponentDataService.GetContainers(token, category);
        }

        public DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentCategory)
        {
            return ComponentDataService.LoadDocumentNew(token, documentId, null);
        }

        public bool TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory, out DocumentBase document)
        {
            // Both the success flag and the out document come straight from the service; no
            // exception handling happens here, so service faults reach the caller.
            return ComponentDataService.TryLoadDocument(token, documentId, documentName, documentCategory, out document);
        }

        public void SaveDocument(ComponentToken token, DocumentBase document)
        {
            ComponentDataService.SaveDocumentNew(token, document);
        }

        public string ExportProject(ComponentToken token, bool exportData)
        {
            return ComponentDataService.ExportProject(token, exportData);
        }

        public Guid StartImportProject(ComponentToken token, ImportProjectOptions importOptions)
        {
            return ComponentDataService.StartImportProject(token, importOptions);
        }

        public void Update(ComponentToken token)
        {
            ComponentDataService.Update(token);
        }

        public byte[] ExportAdminData(Guid sessionId)
        {
            return ComponentDataService.ExportAdminData(sessionId);
        }

        public void ImportAdminData(Guid sessionId, byte[] data, bool overwrite)
        {
            ComponentDataService.ImportAdminData(sessionId, data, overwrite);
        }

        public void ImportSelectedAdminData(Guid sessionId, byte[] data, byte[] selectedData)
        {
            ComponentDataService.ImportSelectedAdminData(sessionId, data, selectedData);
        }

        public IEnumerable<InsightObject> GetObjects(Guid sessionId, string type, string tenantId)
        {
            // Wraps the single type name in a one-element array, for example "Project" becomes
            // ["Project"], because the service call takes a list of type names.
            return ComponentDataService.GetAllObjects(sessionId, new[] { type }, tenantId);
        }

        public IEnumerable<InsightObject> GetObjects(Guid sessionId, Type type, string tenantId)
        {
            // Sends Type.Name, the short name without namespace, so typeof(System.String) reaches
            // the service as "String".
            return ComponentDataService.GetAllObjects(sessionId, new[] { type.Name }, tenantId);
        }

        public void SaveGlobalObject(Guid sessionId, InsightObject obj)
        {
            ComponentDataService.SaveGlobalDocument(sessionId, obj);
        }

        public Guid StartImportSolution(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnection, ConnectionInformation stagingConnection, string importProjectZipPath, bool overrideIfExists)
        {
            return ComponentDataService.StartImportSolution(sessionId, project, dataConnection, stagingConnection, importProjectZipPath, overrideIfExists);
        }

        public ProjectImportResult GetImportResult(ComponentToken token, Guid operationId, bool projectExists)
        {
            return ComponentDataService.GetImportResult(token, operationId, projectExists);
        }

        public bool IsHighAvailabilityEnabled(Guid sessionId)
        {
            // This service call takes a token while callers hold only a session id, so the id is
            // wrapped in a ComponentToken whose second id is Guid.Empty.
            return ComponentDataService.IsHighAvailabilityEnabled(new ComponentToken(sessionId, Guid.Empty));
        }

        public EProjectStatus GetStatus(Guid sessionId, string tenantId)
        {
            return ComponentDataService.GetStatus(sessionId, tenantId);
        }

        public Tuple<bool, string> IsTenantActive(Guid sessionId, string host)
        {
            // Same token wrapping as IsHighAvailabilityEnabled; the returned pair of flag and
            // string is passed back unchanged.
            return ComponentDataService.IsTenantActive(new ComponentToken(sessionId, Guid.Empty), host);
        }

        public void ImportGeoData(ComponentToken token, ImportProjectOptions importOptions)
        {
            ComponentDataService.ImportGeoData(token, importOptions);
        }

        public void Publish(ComponentToken token, bool reCreateDatabase)
        {
        }

        public string UploadFile(ComponentToken token, byte[] uploadData, string filename, bool appendData, EStorageContainerType container)
        {
            return ComponentDataService.UploadFile(token, uploadData, filename, appendData, container);
        }

        public long LoadModelChangeTime(Guid sessionId)
        {
            return ComponentDataService.LoadModelChangeTime(sessionId);
        }

        public DownloadFileDescription ExportToExcel(ComponentToken token, BaseComponent component, List<GroupFilter> globalFilters, Guid[] parentIds)
        {
            return ComponentDataService.ExportToExcel(token, component, globalFilters, parentIds);
        }

        /// <summary>
        /// parameters may be left null, and it is forwarded as is.
        /// </summary>
        public TestRunSessionState StartProjectTestRunSession(ComponentToken token, TestRunParameters parameters = null)
        {
            return ComponentDataService.StartProjectTestRunSession(token, parameters);
        }

        /// <summary>
        /// testRunsStartIndex is optional and forwarded unchanged; null leaves the starting point
        /// to the service.
        /// </summary>
        public TestRunSessionState GetProjectTestRunSessionState(ComponentToken token, int? testRunsStartIndex = null)
        {
            return ComponentDataService.GetProjectTestRunSessionState(token, testRunsStartIndex);
        }
        
        public TestRunSessionState StopProjectTestRunSession(ComponentToken token)
        {
            return ComponentDataService.StopProjectTestRunSession(token);
        }

        public void UnsafeDelete(ComponentToken token, string documentCategory, Guid[] documentIds)
        {
            ComponentDataService.UnsafeDelete(token, documentCategory, documentIds);
        }
    }
}
