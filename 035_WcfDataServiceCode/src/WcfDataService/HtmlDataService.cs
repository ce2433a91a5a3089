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
    using IxbeDor.Insight.DataDefs.OLAP;
    using IxbeDor.Insight.DataDefs.Olap;
    using IxbeDor.Insight.DataDefs.Project;
    using IxbeDor.Insight.DataDefs.QueryOptimizers;
    using IxbeDor.Insight.DataDefs.Reports;
    using IxbeDor.Insight.DataDefs.TranslationTables;
    using IxbeDor.Insight.DataFileProcessor;
    using IxbeDor.Insight.DataFileProcessor.Common;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DataProcessing.Editing;
    using IxbeDor.Insight.DataProcessing.Queries;
    using IxbeDor.Insight.DBCore;
    using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
    using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
    using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
    using IxbeDor.Insight.DatabaseManager;
    using IxbeDor.Insight.InsightDataBaseManager;
    using IxbeDor.Insight.StateEngine.Data;
    using IxbeDor.Insight.Storage.Repository;
    using Ixbedor.Insight.DocumentServiceClient;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.Common.TypeUtils;
    using Code;
    using WcfDataService.Code.DebugHelpers;
    using WcfDataService.Code.HtmlReport;
    using WcfDataService.Code.Nodes;
    using WcfDataService.Code.Projects;
    using Ixbedor.Insight.Node.Analyzer;
    using log4net;
    using Process = IxbeDor.Insight.DataDefs.Process.Process;
    using ProfilerSession = IxbeDor.Insight.DataDefs.AuthenticationCore.ProfilerSession;

    /// <summary>
    /// Implements HTML5 oriented data service
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class HtmlDataService : IHtmlDataService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof (HtmlDataService));

        [OperationLogger]
        public ComponentData GetData(ComponentToken token, DataRequestConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetComponentData(token, configuration);
        }

        [OperationLogger]
        public MapData GetMapData(ComponentToken token, MapParameter parameter)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetMapData(token, parameter);
        }

        [OperationLogger]
        public SwimlaneChartData GetSwimlaneData(ComponentToken token, ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetSwimlaneData(token, configuration);
        }

        [OperationLogger]
        public ProcessChartData GetProcessChartData(ComponentToken token, ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetProcessChartData(token, configuration);
        }

        [OperationLogger]
        public ComponentData GetProcessGridData(ComponentToken token, ProcessConfiguration configuration)
        {
            return ServiceProvider.Instance.CommonDataProvider.GetProcessGridData(token, configuration);
        }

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
        public ViewerModel GetViewerModel(Guid sessionId, HtmlParameter parameter)
        {
            return ServiceProvider.Instance.GetViewerModel(sessionId, parameter);
        }

        [OperationLogger]
        public void LoadDerivedFieldExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId, string sourceAlias, string fieldId)
        {
            HttpResponceHelprer.WriteImage(ServiceProvider.Instance.SnapshotClient.LoadDerivedFieldExpressionSnapshot(sessionId, projectId, documentCategory, documentId, sourceAlias, fieldId));
        }

        [OperationLogger]
        public void LoadMetricExpressionSnapshot(Guid sessionId, Guid projectId, string documentCategory, Guid documentId)
        {
            HttpResponceHelprer.WriteImage(ServiceProvider.Instance.SnapshotClient.LoadMetricExpressionSnapshot(sessionId, projectId, documentCategory, documentId));
        }

        [OperationLogger]
        public void LoadProcessSchemeSnapshot(Guid sessionId, Guid projectId, Guid documentId)
        {
            HttpResponceHelprer.WriteImage(ServiceProvider.Instance.SnapshotClient.LoadProcessSchemeSnapshot(sessionId, projectId, documentId));
        }

        [OperationLogger]
        public void LoadDocumentationViewSnapshot(Guid sessionId, Guid viewId, Guid projectId, int width, int height)
        {
            HttpResponceHelprer.WriteImage(ServiceProvider.Instance.SnapshotClient.LoadDocumentationViewSnapshot(sessionId, viewId, projectId, width, height));
        }

        [OperationLogger]
        public string GetAuthenticationType()
        {
           AuthenticationType authenticationType = ServiceProvider.Instance.LoginService.GetAuthenticationType();
           return authenticationType.Type.ToString();
        }

        [OperationLogger]
        public string Login(LoginParameter loginParameter)
        {
            ParametersDictionary parameters = new ParametersDictionary(EApplicationType.Mobile);
            foreach (MobilePair pair in loginParameter.Parameters)
            {
                parameters.Dictionary.Add(pair.Key, new List<string>() {pair.Value});
            }
            User user;
            return ServiceProvider.Instance.Login(parameters, out user).ToString();
        }

        public bool TestServiceConnection()
        {
            //Funciton for test connection.
            return true;
        }

        public List<ReportSubscription> GetUserReportSubscriptions(ComponentToken token)
        {
            return ServiceProvider.Instance.GetUserReportSubscriptions(token);
        }

        public void SaveUserReportSubscription(ComponentToken token, Guid reportId, List<string> emails)
        {
            ServiceProvider.Instance.SaveUserReportSubscription(token, reportId, emails);
        }

        public string SaveBookmark(ComponentToken token, BookmarkDocument document, DashboardSnapshot snapshot, bool temporary)
        {
            return ServiceProvider.Instance.SaveBookmark(token, document, snapshot, temporary);
        }

        public Guid PrintReport(ComponentToken token, Guid reportId, Report report, ViewComponent viewComponent, Guid bookmarkId, List<string> urlParameters)
        {
            if (report == null)
            {
                report = ServiceProvider.Instance.GetProjectHolder(token).Work.LoadDocument<ReportSchedule>(reportId).Report.DeepClone<Report>();
                if (report != null &&
                    report.ReportFilter.DataFiltering == DataFiltering.OnAfterFiltering &&
                    report.ReportFilter.FilterValueSource == FilterValueSource.Specific_Filter_Values &&
                    report.ReportFilter.FilterSpecificValues.Count > 0)
                {
                    report.Filters = new List<GroupFilter>
                                         {
                                             report.ReportFilter.GetFilter(report.ReportFilter.FilterSpecificValues)
                                         };
                }
            }
            return ServiceProvider.Instance.PrintReport(token, report, null, viewComponent, bookmarkId, urlParameters);
        }
        
        public Guid ExportToExcel(ComponentToken token, BaseComponent component, List<GroupFilter> globalFilters, Guid[] parentIds)
        {
            return ServiceProvider.Instance.ExportToExcel(token, component, globalFilters, parentIds);
        }

        public Guid ExtractToFormattedExcel(ComponentToken token, Guid reportId, Report report, ViewComponent viewComponent, GridPrintSettings gridPrintSettings)
        {
            if (report == null)
            {
                var rs = ServiceProvider.Instance.GetProjectHolder(token).Work.LoadDocument<ReportSchedule>(reportId);
                report = rs.Report;
                gridPrintSettings = rs.GridPrintSettings;
                if (report != null &&
                    report.ReportFilter.DataFiltering == DataFiltering.OnAfterFiltering &&
                    report.ReportFilter.FilterValueSource == FilterValueSource.Specific_Filter_Values &&
                    report.ReportFilter.FilterSpecificValues.Count > 0)
                {
                    report.Filters = new List<GroupFilter>
                                         {
                                             report.ReportFilter.GetFilter(report.ReportFilter.FilterSpecificValues)
                                         };
                }
            }
            return ServiceProvider.Instance.ExtractToFormattedExcel(token, viewComponent, gridPrintSettings, report);
        }

        public void DownloadFile(Guid sessionId, Guid fileId)
        {
            HttpResponceHelprer.WriteData(ServiceProvider.Instance.GetTempFileData(sessionId, fileId));
        }

        public void GetDocumentation(Guid sessionId, Guid projectId, bool html)
        {
            HttpResponceHelprer.WriteText(DocumentsReportGenerator.GetDocumentation(ServiceProvider.Instance, new ComponentToken(sessionId, projectId), html), html);
        }

        public ViewData LoadCachedView(string userId, string ticks, string globalModelTicks, string locale, string version, string projectId, string componentId, string componentName, bool loadView)
        {
            var session = ServiceProvider.Instance.GetSession(userId, locale);
            var viewData = LoadView(session, new Guid(projectId), componentId, componentName);
            AddCacheHeaders();
            return viewData;
        }

        private ViewData LoadView(Session session, Guid projectId, string componentId, string componentName)
        {
            var token = new ComponentToken(session.Id, projectId);
            ViewComponent view;
            try
            {
                view = ServiceProvider.Instance.LoadView(token, new Guid(componentId), componentName, false);
            }
            catch (Exception ex)
            {
                throw new ViewNotFoundException(ex.Message, ex);
            }
            
            var fullComponentName = string.Empty;
            if (view != null)
            {
                var folders = ServiceProvider.Instance.GetDocumentFolders(token, new List<DocumentItem> { new DocumentItem { Category = "View", Id = view.Id } });
                fullComponentName = string.Join(@"\", folders[0].Folders);
            }
            var project = ServiceProvider.Instance.GetProjectHolder(token);
            return new ViewData { Component = ComponentLocalizationHelper.Translate(view, project.LocalizationTables, session.User, true), FullComponentName = fullComponentName };
        }

        [OperationLogger]
        public ViewData LoadView(ComponentToken token, string componentId, string componentName, bool loadView)
        {
            var session = ServiceProvider.Instance.GetSession(token.SessionId);
            return LoadView(session, token.ProjectId, componentId, componentName);
        }

        public List<DynamicMenuResult> GetDynamicItems(Guid sessionId, Guid[] projectIds)
        {
            var result = new List<DynamicMenuResult>();
            foreach (var projectId in projectIds)
            {
                var token = new ComponentToken(sessionId, projectId);
                var session = ServiceProvider.Instance.GetSession(token.SessionId);
                var holder = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(sessionId, projectId));

                Dictionary<Guid, IGrouping<Guid, ViewComponent>> views = null;
                var folders = DocumentsHelper.Folders(holder.Work)
                                            .GroupBy(descriptor => descriptor.ParentId)
                                            .ToDictionary(grouping => grouping.Key);
                try
                {
                    views = holder.Work.GetAllDocuments<ViewComponent>()
                        .GroupBy(component => component.ParentId)
                        .ToDictionary(grouping => grouping.Key);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }

                if (views != null)
                    result.Add(new DynamicMenuResult
                    {
                        ProjectId = projectId.ToString(),
                        Items = ConvertMenuItems(views, folders, session, holder, Guid.Empty).ToArray()
                    });
            }
            return result;
        }

        static IEnumerable<DynamicMenuItem> ConvertMenuItems(Dictionary<Guid, IGrouping<Guid, ViewComponent>> views, Dictionary<Guid, IGrouping<Guid, DocumentDescriptor>> folders, Session session, ProjectStorageHolder project, Guid folderId)
        {
            var menuItems = new List<DynamicMenuItem>();
            IGrouping<Guid, DocumentDescriptor> folderGroup;
            if (folders.TryGetValue(folderId == Guid.Empty ? new Guid("{C2A45932-6FC8-49F9-81CD-BF642F52D707}") : folderId, out folderGroup))
            {
                menuItems.AddRange(folderGroup.Select(folder =>
                {
                    var menuItem = ConvertDynamicMenuItem(session, project, folder);
                    menuItem.Childrens = ConvertMenuItems(views, folders, session, project, folder.Id).ToArray();
                    return menuItem;
                }));
            }
            IGrouping<Guid, ViewComponent> viewsGrouping;
            if (views.TryGetValue(folderId, out viewsGrouping))
            {
                menuItems.AddRange(viewsGrouping.Select(component => ConvertDynamicMenuItem(session, project, component)));
            }
            return menuItems;
        }

        static DynamicMenuItem ConvertDynamicMenuItem(Session session, ProjectStorageHolder project, IIdentifiable item)
        {
            var res = new DynamicMenuItem
            {
                Id = item.Id,
                IsFolder = !(item is ViewComponent),
                Name = item.Name,
                DisplayName = project.LocalizationTables.GetValue(item.Name, session.User),
                ParentId = item.ParentId,
                OwnerId = item.OwnerId,
                Childrens = new DynamicMenuItem[0]
            };
            return res;
        }

        public void ExecuteAction(ComponentToken token, MenuItem actionItem, List<GroupFilter> filters)
        {
            ServiceProvider.Instance.ExecuteAction(token, actionItem, filters);
        }

        [OperationLogger]
        public BaseModel GetModel(Guid sessionId, EApplicationType applicationType)
        {
            return ServiceProvider.Instance.GetModel(sessionId, applicationType);
        }

        public DocumentBase[] LoadDocumentsByCategory(ComponentToken token, string[] documentCategories)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadDocumentsByCategory(token, documentCategories);
        }

        public DocumentDescriptor[] GetDescriptorsByCategoryies(ComponentToken token, string[] documentCategories)
        {
            return ServiceProvider.Instance.LoadAllDescriptors(token, documentCategories);
        }

        public DocumentBase LoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadDocument(token, documentId, documentName, new string[]{});
        }

        public DocumentByReference[] LoadDocumentsByReferences(ComponentToken token, DocumentReferenceBase[] references)
        {
            if (references == null) throw new ArgumentNullException("references");
            var provider = ServiceProvider.Instance.DocumentProvider;
            return references.Select(r => new DocumentByReference{ Document = provider.LoadDocument(token, r.Id, r.Name, new string[]{}), Reference = r}).ToArray();
        }

        public List<FullPathItem> GetDocumentFolders(ComponentToken token, List<DocumentItem> documentItems)
        {
            return ServiceProvider.Instance.GetDocumentFolders(token, documentItems);
        }

        public List<TranslationTableElement> LoadDimension(ComponentToken token, Identifier translationTableId)
        {
            return ServiceProvider.Instance.DocumentProvider.LoadDimension(token, translationTableId,null,null);
        }

        public void UpdateDimension(ComponentToken token, Identifier translationTableId, List<DimensionItem> oldStructure, List<TranslationTableElement> elements)
        {
            ServiceProvider.Instance.DocumentProvider.UpdateDimension(token, translationTableId, oldStructure, elements);
        }

        public DocumentBase TryLoadDocument(ComponentToken token, Guid documentId, string documentName, string[] documentCategory)
        {
            DocumentBase doc;
            if (ServiceProvider.Instance.DocumentProvider.TryLoadDocument(token, documentId, documentName, documentCategory, out doc))
                return doc;
            return null;
        }
        
        public SaveDocumentResponce SaveDocument(ComponentToken token, DocumentBase document)
        {
            return ServiceProvider.Instance.DocumentProvider.SaveDocument(token, document);
        }

        public void SaveDocumentDescriptor(ComponentToken token, DocumentDescriptor document)
        {
            ServiceProvider.Instance.DocumentProvider.SaveDocument(token, document);
        }

        public void RenameDocument(ComponentToken token, DocumentDescriptor document)
        {
            ServiceProvider.Instance.DocumentProvider.RenameDocument(token, document);
        }

        public void DeleteDocument(ComponentToken token, Guid documentId)
        {
            ServiceProvider.Instance.DocumentProvider.DeleteDocument(token, documentId, true);
        }

        public DocumentReference TryDeleteDocument(ComponentToken token, Guid documentId, string documentCategory)
        {
            var provider = ServiceProvider.Instance.DocumentProvider;
            try
            {
                provider.DeleteDocument(token, documentId, true);
                return null;
            }
            catch (FaultException<Ixbedor.Insight.DocumentServiceClient.DocumentDeletingFault> ex)
            {
                var references = ex.Detail.References;
                return new DocumentReference { CurrentDocumentId = documentId, Documentcategory = documentCategory, References = references.ToList()};
            }
        }

        public DocumentReference FindDocumentUsages(ComponentToken token, Guid documentId, string documentCategory)
        {
            return ServiceProvider.Instance.DocumentProvider.FindUsages(token, documentId, documentCategory);
        }

        public List<DocumentDescriptor> FindChildDocuments(ComponentToken token, Guid documentId, string documentName, string documentCategory)
        {
            return ServiceProvider.Instance.DocumentProvider.FindChildDocuments(token, documentId, documentName, documentCategory);
        }

        public DataSourceTable GetDataSourceTable(ComponentToken token, Guid dataSourceId, string tableName)
        {
            var document = TryLoadDocument(token, dataSourceId, string.Empty, new[] { "DataSource" });
            if (document is DataSource)
            {
                var dataSource = document as DataSource;
                var table = dataSource.Tables.FirstOrDefault(t => t.Name == tableName);
                if (table != null)
                {
                    return (DataSourceTable) LoadDocument(token, table.Id, table.Name, new[] {"DataSourceTable"});
                }
                var provider = GetDataAccessService(token, dataSource.Connection);
                var newtable = new DataSourceTable
                {
                    Id = Guid.NewGuid(),
                    Name = tableName
                };
                newtable.Fields.Add(provider.GetTableFields(dataSource.Connection, tableName, newtable.Id));
                SaveDocument(token, newtable);
                return newtable;
            }
            return null;
        }

        public QueryDescription GenerateQueryForDocument(ComponentToken token, DocumentBase document)
        {
            return ServiceProvider.Instance.DocumentProvider.GenerateQueryForDocument(token, document);
        }

        public DocumentWithChilds CopyDocument(ComponentToken token, Guid documentId, string documentName, string newName, Guid newParentId)
        {
            return ServiceProvider.Instance.DocumentProvider.CopyDocument(token, documentId, documentName, newName, newParentId);
        }

        public void EditRecord(ComponentToken token, EditRecordData data)
        {
            ServiceProvider.Instance.EditRecord(token, data);
        }

        public List<ParameterContainer> GetCustomQueryParameters(ComponentToken token, DocumentBase document)
        {
            return ServiceProvider.Instance.DocumentProvider.GetCustomQueryParameters(token, document);
        }

        public List<ExportDocument> GetExportDocuments(ComponentToken token)
        {
            return ServiceProvider.Instance.ImportExportProvider.GetExportDocuments(token);
        }

        public Guid ExportProjectData(ComponentToken token, List<DocumentDescriptor> documents, bool exportData)
        {
            return ServiceProvider.Instance.ImportExportProvider.ExportProjectData(token, documents, exportData);
        }

        public ProjectImportData GetProjectImportData(ComponentToken token, string filePath)
        {
            return ServiceProvider.Instance.ImportExportProvider.GetProjectImportData(token, filePath);
        }

        public ProjectImportResult ImportProjectData(ComponentToken token, ImportProjectOptions importOptions)
        {
            return ServiceProvider.Instance.ImportExportProvider.ImportProjectData(token, importOptions);
        }

        public Guid ExportAdminData(Guid sessionId, List<DocumentDescriptor> documents)
        {
            var exportData = ServiceProvider.Instance.LoginService.AdminDbImportExportProvider.ExportAdminData(sessionId, documents);
            var bytes = TypeConversion.SerializeDataContract(exportData);
            return ServiceProvider.Instance.CacheTempFileData(bytes, "application/xml", "ExportAdminDatabase", "xml", "ExportAdminDatabase");
        }

        public AdminImportData GetAdminImportData(Guid sessionId, byte[] data)
        {
            return ServiceProvider.Instance.LoginService.AdminDbImportExportProvider.GetAdminImportData(sessionId, data);
        }

        public void ImportAdminData(Guid sessionId, AdminImportData importData, bool overwrite)
        {
            ServiceProvider.Instance.LoginService.AdminDbImportExportProvider.ImportData(sessionId, importData, overwrite);
        }

        public Process ImportProcess(ComponentToken token, Process process, byte[] data)
        {
            return KTAProcessProvider.ImportProcess(token, process, data);
        }

        public List<InsightLicense> GetLicenses()
        {
            return ServiceProvider.Instance.LoginService.LicenseProvider.GetLicenses();
        }

        public InsightLicense SaveLicense(byte[] license)
        {
            return ServiceProvider.Instance.LoginService.LicenseProvider.SaveLicense(license);
        }

        public void DeleteLicense(string license)
        {
            ServiceProvider.Instance.LoginService.LicenseProvider.DeleteLicense(license);
        }

        public InsightLicense DownloadTrialLicense()
        {
            return ServiceProvider.Instance.LoginService.LicenseProvider.DownloadTrialLicense();
        }

        public DbVersionExceptionFault CheckDbVersion(ComponentToken token)
        {
            return ServiceProvider.Instance.CheckDbVersion(token);
        }

        public void Update(ComponentToken token)
        {
            ServiceProvider.Instance.Update(token);
        }

        public IDataAccessService GetDataAccessService(ComponentToken token, ConnectionInformation connection)
        {
            connection.RestoreConnectionString();
            return ServiceProvider.Instance.GetDataAccessService(token, connection);
        }

        public string TestConnection(ComponentToken token, ConnectionInformation connection)
        {
            connection.RestoreConnectionString();
            var provider = GetDataAccessService(token, connection);
            var result = provider.TestConnection(connection);
            return result;
        }

        public string[] GetSchemas(ComponentToken token, ConnectionInformation connection)
        {
            connection.RestoreConnectionString();
            var provider = GetDataAccessService(token, connection);
            return provider.GetSchemas(connection);
        }

        public DataSourceTable GetTableFields(ComponentToken token, ConnectionInformation connection, string table, Guid id)
        {
            connection.RestoreConnectionString();
            var provider = GetDataAccessService(token, connection);
            return provider.GetTable(connection, table, id, null);
        }

        public int GetTablesCount(ComponentToken token, ConnectionInformation connectionInfo,
            string[] schemas, string tableMask, bool useView = true)
        {
            connectionInfo.RestoreConnectionString();
            var provider = GetDataAccessService(token, connectionInfo);
            return provider.GetTablesCount(connectionInfo, schemas, tableMask, useView);
        }

        public List<DataSourceTable> GetTableRecords(ComponentToken token, ConnectionInformation connectionInfo, 
            string[] schemas, string tableMask, bool useView = true)
        {
            connectionInfo.RestoreConnectionString();
            var provider = GetDataAccessService(token, connectionInfo);
            return provider.GetTableRecords(connectionInfo, schemas, tableMask, useView);
        }

        public GetTableNameResponce GetTableNames(ComponentToken token, ConnectionInformation connectionInfo, 
            string[] schemas, string tableMask, bool useView = true)
        {
            connectionInfo.RestoreConnectionString();
            var provider = GetDataAccessService(token, connectionInfo);
            return provider.GetTableNames(connectionInfo, schemas, tableMask, useView);
        }

        public Guid StartTest(ComponentToken token, DocumentBase document, List<ParameterContainer> parameters, bool isAdvancedTest, long limitRecords)
        {
            var provider = ServiceProvider.Instance.DocumentProvider;
            var repository = provider.GetRepository(token);
            var user = provider.GetCurrentUser(token);
            
            var accessInfo = DocumentHandler.GetAccessInfo(document.GetType());
            var docBuilder = DirectDocumentStorage.GetDocumentBuilder(accessInfo);
            ((DirectDocumentStorage)repository).ApplyBuilderForDocument(document, accessInfo);
            docBuilder.ProcessBeforeSave(document, repository, user);

            return TestProvider.Instance.StartTest(token, document, parameters, repository, isAdvancedTest, (int)limitRecords);
        }

        public bool IsTestFinished(ComponentToken token, Guid testId)
        {
            return TestProvider.Instance.IsTestFinished(testId);
        }

        public void StopTest(ComponentToken token, Guid testId)
        {
            TestProvider.Instance.StopTest(testId);
        }

        public List<TestStage> GetSimpleTestResults(ComponentToken token, Guid testId)
        {
            return TestProvider.Instance.GetSimpleTestResults(testId);
        }

        public object GetDetailedTestResults(ComponentToken token, Guid testId)
        {
            return TestProvider.Instance.GetDetailedTestResults(testId);
        }

        public void ExportTest(Guid testId)
        {
            HttpResponceHelprer.WriteText(TestProvider.Instance.ExportTestResults(testId), true);
        }

        public void ClearCache(ComponentToken token)
        {
            ServiceProvider.Instance.ClearCache(token);
        }

        public ProjectModel LoadProjectModel(ComponentToken token)
        {
            var session = ServiceProvider.Instance.GetSession(token.SessionId);
            var holder = ServiceProvider.Instance.GetProjectHolder(token);
            return Code.Mobile.ModelGenerator.GetMobileProject(session, holder);
        }

        public ProjectChangeTimes LoadProjectChangeTimes(ComponentToken token)
        {
            ServiceProvider.Instance.CheckSession(token);

            var holder = ServiceProvider.Instance.GetProjectHolder(token);
            var changeTimes = holder.Work.GetLastModificationTimeForDocuments();
            var result = new ProjectChangeTimes();
            var projectTime = changeTimes.Count > 0 ? changeTimes.Where(pair => pair.Key != "View").Max(pair => pair.Value.Ticks) : DateTime.Now.Ticks;
            var componentTime = changeTimes.Count > 0 ? changeTimes.Max(pair => pair.Value.Ticks) : DateTime.Now.Ticks;
            result.LastProjectChangeTime = projectTime.ToString();
            result.LastComponentChangeTime = componentTime.ToString();
            return result;
        }

        public IEnumerable<ItemInfo> GetDirectoryItems(ComponentToken token, string directory, bool includeFiles, string[] ext, bool useRoot)
        {
            return ServiceProvider.Instance.DocumentProvider.GetDirectoryItems(token, directory, includeFiles, ext, useRoot);
        }

        public void CheckSession(ComponentToken token)
        {
            ServiceProvider.Instance.CheckSession(token);
        }

        private static void AddCacheHeaders()
        {
            if (WebOperationContext.Current != null)
            {
                //Cache resource for 4 months
                WebOperationContext.Current.OutgoingResponse.Headers.Add(
                    "Cache-Control", "public, max-age=9999793");
            }
        }

        public ViewerModel GetCachedModel(string userId, string ticks, string locale, string version, string viewType, string isPrint, string bookmarkId)
        {
            var session = ServiceProvider.Instance.GetSession(userId, locale);
            var result = ServiceProvider.Instance.GetViewerModel(session.Id, new HtmlParameter{ BookmarkId = bookmarkId, IsPrint = isPrint == "true", ViewType = viewType});
            AddCacheHeaders();
            return result;
        }

        public ProjectModel LoadCachedProjectModel(string userId, string ticks, string globalModelTicks, string locale, string version, string projectId)
        {
            var session = ServiceProvider.Instance.GetSession(userId, locale);
            var holder = ServiceProvider.Instance.GetProjectHolder(new ComponentToken(session.Id, new Guid(projectId)));
            var result = Code.Mobile.ModelGenerator.GetMobileProject(session, holder);
            AddCacheHeaders();
            return result;
        }

        public string LoadModelChangeTime(Guid sessionId)
        {
            var session = ServiceProvider.Instance.GetSession(sessionId);
            var cache = ServiceProvider.Instance.LoginService.GetServiceCache(session);
            AddCacheHeaders();
            return cache.LastChangeTime.Ticks.ToString();
        }

        public CheckResponse CheckDocumentBeforeSave(ComponentToken token, IIdentifiable doc)
        {
            return ServiceProvider.Instance.DocumentProvider.CheckDocumentBeforeSave(token, doc, new CheckDocumentAdditionParameters(), true);
        }

        public SaveDocumentResponce UpdateTableAndSave(ComponentToken token, List<TableUpdater> updates, IIdentifiable doc)
        {
            return ServiceProvider.Instance.DocumentProvider.UpdateTablesAndSave(token, updates, doc);
        }

        public DataLoadInfo StartDataLoad(ComponentToken token, DataLoadParameter parameter)
        {
            return SchedulerProvider.Instance.StartDataLoad(token, parameter);
        }

        public void StopDataLoad(ComponentToken token, Guid parameter)
        {
            SchedulerProvider.Instance.StopDataLoad(token, new []{parameter});
        }

        public void StopDataLoads(ComponentToken token, DataLoadIdentifier[] parameters)
        {
            var dict = new Dictionary<Guid, List<Guid>>();
            parameters.ForEach(parameter =>
                                   {
                                       if (!dict.ContainsKey(parameter.ProjectId))
                                           dict.Add(parameter.ProjectId, new List<Guid>());
                                       dict[parameter.ProjectId].Add(parameter.DataLoadId);
                                   });
            dict.ForEach(
                pair =>
                SchedulerProvider.Instance.StopDataLoad(new ComponentToken(token.SessionId, pair.Key),
                                                        pair.Value.ToArray()));
        }

        public void UnCancelDataLoads(ComponentToken token, DataLoadIdentifier[] parameters)
        {
            var dict = new Dictionary<Guid, List<Guid>>();
            parameters.ForEach(parameter =>
            {
                if (!dict.ContainsKey(parameter.ProjectId))
                    dict.Add(parameter.ProjectId, new List<Guid>());
                dict[parameter.ProjectId].Add(parameter.DataLoadId);
            });
            dict.ForEach(
                pair =>
                SchedulerProvider.Instance.UnCancelDataLoad(new ComponentToken(token.SessionId, pair.Key),
                                                        pair.Value.ToArray()));
        }

        public DataLoadInfoContainer CheckDataLoad(ComponentToken token)
        {
            return SchedulerProvider.Instance.CheckDataLoad(token);
        }

        public void ClearDataLoadLog(ComponentToken token)
        {
            ServiceProvider.Instance.ClearDataLoadLog(token);
        }

        public ChangeDimensionIdResult ChangeDimensionId(ComponentToken token, Guid documentId, string documentName, string oldId, string newId)
        {
            var provider = ServiceProvider.Instance.DocumentProvider;
            var doc = provider.LoadDocument(token, documentId, documentName, new string[0]);
            var reference = CreateDocumentReference.FromDocument(doc);
            return provider.ChangeDimensionId(token, reference, oldId, newId);
        }

        public SchedulePlanResponce ScheduleExecutionPlan(ComponentToken token, List<ExecutionPlan> plans)
        {
            return SchedulerProvider.Instance.ScheduleExecutionPlan(token, plans);
        }

        public List<TaskItem> GetScheduledTasks(ComponentToken token, DateTime from, DateTime to)
        {
            var tasks = SchedulerProvider.Instance.ReadScheduledTasks(token, from, to);
            var manualTasks = SchedulerProvider.Instance.ReadManualTasks(token, from, to);
            tasks.AddRange(manualTasks);
            return tasks.OrderBy(t => t.ExecutedTime).ToList();
        }

        public List<DataLoadInfo> GetDataLoadInfo(ComponentToken token, TaskItem task)
        {
            return SchedulerProvider.Instance.GetDataLoadInfo(token, new[] { task.SessionId }, task);
        }

        public List<ExecutionInfo> GetDataLoadDetails(ComponentToken token, TaskItem item)
        {
            return SchedulerProvider.Instance.GetDataLoadDetails(token, item);
        }

        public void StartService(ComponentToken token)
        {
            SchedulerProvider.Instance.Restart(token, SchedulerServiceAction.Start);
        }

        public void StopService(ComponentToken token)
        {
            SchedulerProvider.Instance.Restart(token, SchedulerServiceAction.Stop);
        }

        public void RestartService(ComponentToken token)
        {
            SchedulerProvider.Instance.Restart(token, SchedulerServiceAction.Restart);
        }

        public List<LogItem> GetLogFromScheduler(ComponentToken token)
        {
            return SchedulerProvider.Instance.GetSchedulerLog(token);
        }

        public InsightObject GetGlobalObject(Guid sessionId, string objectType, Guid id)
        {
            return ServiceProvider.Instance.LoginService.GetObject(sessionId, objectType, id);
        }

        public List<InsightObject> GetAllGlobalObjects(Guid sessionId, List<string> objectTypes)
        {
            return ServiceProvider.Instance.LoginService.GetAllObjects(sessionId, objectTypes);
        }

        public void SaveGlobalObject(Guid sessionId, InsightObject obj)
        {
            SaveGlobalObjects(sessionId, new List<InsightObject>{obj});
        }

        public void SaveGlobalObjects(Guid sessionId, List<InsightObject> objects)
        {
            var users = new List<KeyValuePair<InsightUser, string>>();
            foreach (var user in objects.OfType<InsightUser>())
            {
                if (!string.IsNullOrEmpty(user.Password))
                {
                    user.Password = CryptoManager.GetHash(user.Password);
                    var oldObj = ServiceProvider.Instance.LoginService.GetObject(sessionId, typeof(InsightUser).Name, user.Id) as InsightUser;
                    if (oldObj != null)
                    {
                        users.Add(new KeyValuePair<InsightUser, string>(user, oldObj.Password));
                    }
                }
            }
            foreach (var connection in objects.OfType<Connection>())
            {
                if (connection.ConnectionInformation != null)
                {
                    connection.ConnectionInformation.RestoreConnectionString();
                }
            }
            ServiceProvider.Instance.LoginService.SaveObjects(sessionId, objects);
            ServiceProvider.Instance.CheckGlobalObjectChanges(sessionId, objects.ToArray());
            SchedulerProvider.Instance.ChangePassword(sessionId, users);
        }

        public void DeleteGlobalObjectById(Guid sessionId, string objectType, Guid id)
        {
            var obj = NodeObject.NodeObjectTypes.Contains(objectType) ? ServiceProvider.Instance.LoginService.GetObject(sessionId, objectType, id) : null;
            ServiceProvider.Instance.LoginService.DeleteObjectById(sessionId, objectType, id);
            var enumerable = obj == null ? Enumerable.Empty<InsightObject>() : Enumerable.Repeat(obj, 1);
            ServiceProvider.Instance.CheckForGlobalPlan(sessionId, enumerable, true);
        }

        public void DeleteGlobalObjects(Guid sessionId, List<InsightObject> objects)
        {
            foreach (var obj in objects)
            {
                ServiceProvider.Instance.LoginService.DeleteObject(sessionId, obj);
            }
            ServiceProvider.Instance.CheckForGlobalPlan(sessionId, objects, true);
        }

        public void RemoveInsightLog(Guid sessionId, DateTime olderThan)
        {
            ServiceProvider.Instance.LoginService.RemoveInsightLog(sessionId, olderThan);
        }

        public void SendTestEMail(EMailNotificationsSettings emailSettings, string eMailAddress)
        {
            ServiceProvider.Instance.SendTestEMail(emailSettings, eMailAddress);
        }

        public ProcessSimulationData SimulateProcess(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            return ServiceProvider.Instance
                .SimulateProcess(token, configuration);
        }

        public ProcessSimulationData GetSimulationData(ComponentToken token, ProcessSimulationConfiguration configuration)
        {
            return ServiceProvider.Instance.GetSimulationData(token, configuration);
        }

        public void ManageNodes1(ComponentToken token)
        {
            ServiceProvider.Instance.ManageNodes1(token);
        }

        public void ManageNodes2(ComponentToken token)
        {
        }

        public GuideSection[] GetGuideData(ComponentToken token, List<string> categories)
        {
            return ServiceProvider.Instance.DocumentProvider.GetGuideData(token, categories);
        }

        public string UploadFile(ComponentToken token, byte[] uploadData, string fileName)
        {
            return ServiceProvider.Instance.UploadFile(token, uploadData, fileName);
        }

        public bool IsFileExist(ComponentToken token, string fileName)
        {
            return ServiceProvider.Instance.IsFileExist(token, fileName);
        }

        public MetricData GetMetricData(ComponentToken token, Guid metricId, string metricName, DateTimeInterval interval, long maxCount)
        {
            var doc = new Identifier(metricId, metricName);
            var filter = new DateFilter(interval);
            var provider = ServiceProvider.Instance.DocumentProvider;
            return new MetricData { Columns = provider.LoadKpiColumns(token, doc), Values = provider.LoadKpiValues(token, doc, filter, (int)maxCount) };
        }

        public List<GlobalPlanProjectDimension> GetGlobalPlanProjectDimensions(ComponentToken token,
            ManifestAnalizingType analizingType, Guid[] filterdObjects)
        {
            ServiceProvider.Instance.GetSession(token.SessionId);
            try
            {
                return GlobalPlanServiceHelper.GlobalPlanProjectDimensions(ServiceProvider.Instance, token, analizingType, filterdObjects);
            }
            catch (Exception ex)
            {
                ServiceProvider.Log(string.Format("Couldn't get global plan project dimensions."), ex);
                throw;
            }
        }
        
        public IDictionary<string, SuggestedOptimizationObject> AnalyzeManifest(ComponentToken token, string[] dimensions,
            DateTimeRange dateTimeRange, Guid[] filterObjects)
        {
            var session = ServiceProvider.Instance.GetSession(token.SessionId);
            try
            {
                var project = ServiceProvider.Instance.GetProject(token.ProjectId, token.SessionId);
                var logparameter = ReaderParametersBuilder.CreateLogParameter(project, session, null, false);
                var optimizations = NodeAnalyzer.SuggestDimensionOptimizations(project, dimensions, filterObjects, dateTimeRange, logparameter);
                return optimizations.Select(item => new KeyValuePair<string, SuggestedOptimizationObject>(item.Key, new SuggestedOptimizationObject { DictionarySize = item.Value.DictionarySize, DimensionTypes = item.Value.DimensionTypes.ToArray(), DictionaryByteSize = item.Value.DictionaryByteSize, AverageCharCount = item.Value.AverageCharCount })).ToDictionary();
            }
            catch (Exception ex)
            {
                ServiceProvider.Log(string.Format("Couldn't analyze nodes."), ex);
                throw;
            }
        }

        public PreviewTemplateDS PreviewTemplateFile(ComponentToken token, ParsingTemplateDS templateDs)
        {
            var service = new DataService();
            return service.PreviewTemplateFile(token, templateDs);
        }

        public ParsedRecord ParseTemplateRecord(ComponentToken token, RecordDS record, string input)
        {
            var service = new DataService();
            return service.ParseTemplateRecord(token, record, input);
        }

        public List<string> GetSheetNames(ComponentToken token, string filename)
        {
            var service = new DataService();
            return service.GetSheetNames(filename).ToList();
        }

        public DataSource GetStagingDataSource(ComponentToken token)
        {
            var service = new DataService();
            return service.GetStagingDataSource(token);
        }

        public FtpServerTestResult CheckFtpServer(ComponentToken token, ServerDS server)
        {
            var service = new DataService();
            return service.CheckFtpServer(server);
        }

        public MultiSortingList<JobDetails> GetJobList(ComponentToken token, ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo)
        {
            var service = new DataService();
            return service.GetJobList(token, statuses, executedFrom, executedTo);
        }

        public List<string> GetBatchFiles(ComponentToken token, BatchFileDS batchFile)
        {
            var service = new DataService();
            return service.GetBatchFiles(token, batchFile);
        }

        public List<TaskLog> GetTaskLogs(ComponentToken token, TaskLogEventType[] events, DateTime? createdFrom, DateTime? createdTo)
        {
            var service = new DataService();
            return service.GetTaskLogs(token, events, createdFrom, createdTo);
        }

        public void DeleteTaskLogs(ComponentToken token, long taskLogId)
        {
            var service = new DataService();
            service.DeleteTaskLogs(token, taskLogId);
        }

        public long SaveJob(ComponentToken token, JobDS job, long jobId)
        {
            var service = new DataService();
            return service.SaveJob(token, job, jobId);
        }

        public void DeleteJob(ComponentToken token, long jobId, bool isDeleteLoadedData)
        {
            var service = new DataService();
            service.DeleteJob(token, jobId, isDeleteLoadedData);
        }

        public void RunJob(ComponentToken token, long jobId)
        {
            var service = new DataService();
            service.RunJob(token, jobId);
        }

        public JobLogDS GetJobLog(ComponentToken token, long jobId, long fromId, long fromErrorId)
        {
            var service = new DataService();
            return service.GetJobLog(token, jobId, fromId, fromErrorId);
        }

        public string GetJobErrors(ComponentToken token, long jobId, int count)
        {
            var service = new DataService();
            return service.GetJobErrors(token, jobId, count);
        }

        public ParsedJobFile[] GetParsedFileList(ComponentToken token, Guid batchId)
        {
            var service = new DataService();
            return service.GetParsedFileList(token, batchId);
        }

        /// <summary>
        /// Gets the history items for datasources.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public List<HistoryItem> GetDataLoadHistory(ComponentToken token)
        {
            ServiceProvider.Instance.GetSession(token.SessionId);
            return ServiceProvider.Instance.DocumentProvider.LoadHistory(token, null);
        }

        /// <summary>
        /// Saves the history items for datasources.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="historyItems"></param>
        public void SaveHistory(ComponentToken token, List<HistoryItem> historyItems)
        {
            ServiceProvider.Instance.GetSession(token.SessionId);
            ServiceProvider.Instance.DocumentProvider.SaveHistory(token, historyItems);
        }

        /// <summary>
        /// Deletes selected history items for datasources.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="itemGuids"></param>
        public void DeleteHistory(ComponentToken token, List<Guid> itemGuids)
        {
            ServiceProvider.Instance.GetSession(token.SessionId);
            ServiceProvider.Instance.DocumentProvider.DeleteHistory(token, itemGuids);
        }

        /// <summary>
        /// Gets the used in events info.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="tableGroupKey"></param>
        /// <returns></returns>
        public UsedInEventInfo[] GetEventsInfoUsedTableGroup(ComponentToken token, TableGroupKey tableGroupKey)
        {
            return ServiceProvider.Instance.DocumentProvider.GetEventsInfoUsedTableGroup(token, tableGroupKey);
        }

        #region DataCache methods

        public DataCacheAccelerator CreateDataCacheAccelerator(ComponentToken token, List<Guid> tableIds)
        {
            var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            return DataCacheProvider.Instance.CreateDataCacheAccelerator(tableIds, repository);
        }

        public DataCacheAccelerator RegenerateAllQueries(ComponentToken token, DataCacheAccelerator document)
        {
            var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            document.SetUsedInEvents(repository);
            DataCacheProvider.Instance.RegenerateAllQueries(document, repository);
            return document;
        }

        public string InitTableName(ComponentToken token, DataCacheAccelerator document)
        {
            var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            return DataCacheProvider.Instance.InitTableName(document, repository);
        }

        public List<TableGroupKey> GetCachableTables(ComponentToken token)
        {
            var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            return DataCacheProvider.Instance.GetCachableTables(repository);
        }
        #endregion

        /// <summary>
        /// Saves the studio settings.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="globalSettings">The global settings.</param>
        public void SaveStudioSettings(ComponentToken token, StudioSettings settings, DashboardSettings globalSettings)
        {
            ServiceProvider.Instance.SaveStudioSettings(token, settings, globalSettings);
        }

        /// <summary>
        /// Loads the studio settings.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        public StudioSettings LoadStudioSettings(ComponentToken token)
        {
            return ServiceProvider.Instance.LoadStudioSettings(token);
        }

        /// <summary>
        /// Searches the specified Global objects by specified values.
        /// </summary>
        /// <param name="sessionId">
        /// The session id.
        /// </param>
        /// <param name="value">
        /// The search value.
        /// </param>
        /// <returns>
        /// List of objects which contains search value
        /// </returns>
        public List<IndexObject> Search(Guid sessionId, string value)
        {
            return ServiceProvider.Instance.LoginService.Search(sessionId, value);
        }

        /// <summary>
        /// Gets the audit items for document.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="filter"></param>
        /// <returns>
        /// List of audit entries for document.
        /// </returns>
        public List<AuditEntry> GetAuditItems(ComponentToken token, AuditItemsFilter filter)
        {
            return ServiceProvider.Instance.DocumentProvider.GetAuditItems(token, filter);
        }

        /// <summary>
        /// Generates the standard metric query.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="metricPool">The metric pool.</param>
        /// <param name="standardMetricId">The standard metric id.</param>
        /// <param name="queryDefinition">The query definition.</param>
        /// <returns>
        /// generated standard query.
        /// </returns>
        public string GenerateStandardMetricQuery(ComponentToken token, MetricPool metricPool, Guid standardMetricId, QueryDefinition queryDefinition)
        {
            try
            {
                ServiceProvider.Instance.GetSession(token.SessionId);
                var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
                var queryBuilder = new StandardOnDemandMetricQueryBuilder(repository);
                return queryBuilder.GetParamQuery(repository.LoadDocument(standardMetricId) as StandardMetric, queryDefinition);
            }
            catch (Exception ex)
            {
                ServiceProvider.Log("Couldn't generate query.", ex);
                throw;
            }
        }

        /// <summary>
        /// Executes the specified metric pool query.
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="query">The query.</param>
        /// <param name="metricPool">The metric pool.</param>
        /// <param name="standardMetricId">The standard metric id.</param>
        /// <param name="dateTimeInterval">The date time interval.</param>
        /// <param name="filters">The filters.</param>
        /// <returns>
        /// query exucution result.
        /// </returns>
        public QueryExecutionResult ExecuteQuery(ComponentToken token, string query, MetricPool metricPool, Guid standardMetricId, DateTimeInterval dateTimeInterval, List<QueryParameterValue> filters)
        {
            try
            {
                ServiceProvider.Instance.GetSession(token.SessionId);
                var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
                var queryBuilder = new StandardOnDemandMetricQueryBuilder(repository);
                query=  queryBuilder.ReplaceQueryParameters(query, repository.LoadDocument(standardMetricId) as StandardMetric, dateTimeInterval, filters.ToDictionary(filter => filter.Name, filter => (IList<object>)new List<object>{filter.Value})); 

                if (metricPool.Template.DBMapping.RootSources.Count == 0)
                {
                    throw new ApplicationException("Metric pool must contain at least one data source");
                }
                
                var docHandler = DocumentHandler.GetAccessInfo(metricPool.GetType());
                ((DirectDocumentStorage)repository).ApplyBuilderForDocument(metricPool, docHandler);

                var dataSource = metricPool.Template.DBMapping.RootSources[0].GetDataSource();
                if (dataSource == null)
                {
                    throw new ApplicationException("Data source not found");
                }
                return new QueryExecutionResult { Results = (List<object[]>)SQLQueryExecutor.ExecuteQuery(dataSource.Connection, query) };
            }
            catch (Exception ex)
            {
                ServiceProvider.Log("Couldn't execute query.", ex);
                return new QueryExecutionResult { ExceptionMessage = ex.Message };
            }
        }

        /// <summary>
        /// Checks the project before publish.
        /// </summary>
        /// <param name="token"></param>
        /// <returns>
        /// list of problems
        /// </returns>
        public List<ProblemDescription> CheckProjectBeforePublish(ComponentToken token)
        {
            return PublishProvider.GetInstance().CheckProjectBeforePublish(token);
        }

        /// <summary>
        /// Publishes current project.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="reCreateDatabase"></param>
        public void Publish(ComponentToken token, bool reCreateDatabase)
        {
            PublishProvider.GetInstance().Publish(ServiceProvider.Instance.GetProjectHolder(token), ServiceProvider.Instance.DocumentProvider.GetDataConnection(token), reCreateDatabase);
        }

        /// <summary>
        /// Deletes the data for document.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="documents"></param>
        public void DeleteDataForDocument(ComponentToken token, List<Guid> documents)
        {
            PublishProvider.GetInstance().DeleteDataForDocument(token, documents);
        }

        /// <summary>
        /// Checks the database exist related to current project.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool CheckDatabaseExist(ComponentToken token)
        {
            return PublishProvider.GetInstance().CheckDatabaseExist(token);
        }

        /// <summary>
        /// Creates the project according to specified project definition and connection informations.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="project">The project.</param>
        /// <param name="dataConnectionInfo">The data connection info.</param>
        /// <param name="stagingConnectionInfo">The staging connection info.</param>
        /// <param name="importData">The import data.</param>
        /// <param name="overrideIfExists">if set to <c>true</c> [override if exists].</param>
        /// <returns></returns>
        public ProjectImportResult CreateProject(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, byte[] importData, bool overrideIfExists)
        {
            if (project.MetaConnection == null)
            {
                throw new ArgumentException(@"Metadata connection is not defined", "project.MetaConnection");
            }
            if (dataConnectionInfo == null)
            {
                throw new ArgumentNullException("dataConnectionInfo");
            }
            project.MetaConnection.RestoreConnectionString();
            dataConnectionInfo.RestoreConnectionString();
            if(!overrideIfExists)
                return ProjectProvider.CreateProjectWithExistingMetaDb(sessionId, project, dataConnectionInfo, stagingConnectionInfo, importData);
            return ProjectProvider.CreateProject(sessionId, project, dataConnectionInfo, stagingConnectionInfo, importData);
        }

        /// <summary>
        /// Finds the best appropriate group for specified datatime field and time level
        /// </summary>
        /// <param name="token"></param>
        /// <param name="olapCubeId"></param>
        /// <param name="dateTimeField"></param>
        /// <param name="timeLevel"></param>
        /// <returns></returns>
        public FindBestGroupResult FindBestAppropriateGroup(ComponentToken token, Guid olapCubeId, string dateTimeField, string timeLevel)
        {
            ServiceProvider.Instance.GetSession(token.SessionId);
            var repository = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            var cube = repository.LoadDocument<OlapDataSourceTable>(olapCubeId);
            var levels = cube.GetTimeFields(dateTimeField, timeLevel);
            List<ETimeInterval> chosenGroupLevel;
            var formats = new OlapTimeFormatReader().Read();
            var dateValues = cube.DateValues.ToDictionary(p => p.First, p => p.Second);
            var format = formats.FindBestAppropriateGroup(levels, dateValues, out chosenGroupLevel);
            return new FindBestGroupResult {BestFormat = format};
        }

        /// <summary>
        /// Generates the localization tables for updated tables in current project.
        /// </summary>
        /// <param name="token">Token for transmitting between the client and server</param>
        public void GenerateLocalizationTables(ComponentToken token)
        {
            ServiceProvider.Instance.CreateLocalizationTables(token, false);
        }

        #region Profiler

        private static ServiceProvider GetServiceProvider(Guid sessionId)
        {
            var res = ServiceProvider.Instance;
            res.GetSession(sessionId);
            return res;
        }

        private static ProfilerSession GetCurrentProfilerSession(ServiceProvider serviceProvider)
        {
            var serviceSession = serviceProvider.GetCurrentProfilerSession();
            if (serviceSession != null)
            {
                var requests = serviceProvider.GetCurrentProfilerSessionQueriesCount();
                return new ProfilerSession
                {
                    IsStarted = serviceSession.Ended == null,
                    StartDate = serviceSession.Started,
                    RequestNumbers = requests,
                };
            }
            return null;
        }

        public ProfilerSession GetCurrentProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            return GetCurrentProfilerSession(serviceProvider);
        }

        public ProfilerSession StartCurrentProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            serviceProvider.StartProfilerSession(sessionId);
            return GetCurrentProfilerSession(serviceProvider);
        }

        public ProfilerSession StopCurrentProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            serviceProvider.EndProfilerSession();
            return GetCurrentProfilerSession(serviceProvider);
        }

        public ProfilerSession DeleteProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            serviceProvider.ClearProfilerSessions();
            return GetCurrentProfilerSession(serviceProvider);
        }

        public ProfilerSession AnalyzeProfilerSession(Guid sessionId)
        {
            var serviceProvider = GetServiceProvider(sessionId);
            serviceProvider.AnalyzeProfilerSession(sessionId);
            return GetCurrentProfilerSession(serviceProvider);
        }

        #endregion
    }
}
