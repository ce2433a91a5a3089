using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Threading;
using System.Xml;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AlertMessages;
using IxbeDor.Insight.DataDefs.Alerts;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Validation;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.ImportExport.Toolkit;
using IxbeDor.Insight.Storage;
using InsightDataDefs = IxbeDor.Insight.DataDefs;
using WcfDataService.Code.AlertsDistribution.Code;
using WcfDataService.Code.PdfHelpers;
using WcfDataService.Code.ReportGenerator;
using IxbeDor.Insight.DataService.Code.InsightService;
using Ixbedor.Insight.Pdf;
using System.Web;
using System.ServiceModel.Web;
using IxbeDor.Insight.DataDefs.Tenants;

#if !Profiling
using Catfood.Shapefile;
#endif

namespace WcfDataService.Code
{
    public partial class WebServiceProvider : IDisposable, IProgramType, IServiceProvider
    {
        internal string GetProjectsTreeXml(ComponentToken token, string viewerUri, bool includeCharts = false, string tenantId = null)
        {
            try
            {
                CheckStatus(token, tenantId);
                var projects = GetProjectsForUser(token);
                GetSession(token.SessionId);
                Log(string.Format("GetProjectsTreeXML... Token: {0}.", token), null, ELogMessageType.Debug);
                var resultXmlDocument = new XmlDocument();
                var rootNode = resultXmlDocument.CreateElement("xml");
                resultXmlDocument.AppendChild(rootNode);
                if (token.ProjectId != Guid.Empty)
                {
                    var project = projects.FirstOrDefault(item => item.ProjectId == token.ProjectId);
                    if (project != null)
                    {
                        try
                        {
                            GenerateComponentsXml(resultXmlDocument, rootNode, project, token, viewerUri,
                                includeCharts);
                        }
                        catch (Exception ex)
                        {
                            Log(string.Format("Could not Project: {0}.", project.ProjectId), ex, ELogMessageType.Error);
                        }
                    }
                }
                else
                {
                    foreach (var project in projects.Where((p) =>
                        string.IsNullOrEmpty(tenantId) || string.Equals(p.TenantId,tenantId,StringComparison.InvariantCultureIgnoreCase)))
                    {
                        token.ProjectId = project.ProjectId;
                        try
                        {
                            GenerateComponentsXml(resultXmlDocument, rootNode, project, token, viewerUri,
                                includeCharts);
                        }
                        catch (Exception ex)
                        {
                            Log(string.Format("Could not Project: {0}.", project.ProjectId), ex, ELogMessageType.Error);
                        }
                    }
                }
                return resultXmlDocument.OuterXml;

            }
            catch (Exception e)
            {
                Log("Could not GetProjectsTreeXML.", e, ELogMessageType.Error);
                throw;
            }
        }


        public List<ProjectDefinition> GetProjectsForUser(ComponentToken token)
        {
            return GetProjectsForUser(token.SessionId);
        }

        public List<ProjectDefinition> GetProjectsForUser(Guid sessionId)
        {
            var user = GetCurrentUser(sessionId,false);
            List<ProjectDefinition> result = new List<ProjectDefinition>();

            if (user.ID == "{0707A12A-F458-4d9a-B006-2DF90707A12A}")
            {
                foreach (var tenant in LoginService.GetAllTenants())
                {
                    var storage = LoginService.GetStorage(tenant.TenantId);
                    result.AddRange(storage.GetAllDocuments<ProjectDefinition>());
                }
                return result;
            }
            if(!LoadBalancingEnabled)
                 return user.Projects;
            var session = GetSession(sessionId);

            var projects = LoginService.GetStorage(user.TenantId).GetAllDocuments<ProjectDefinition>().ToList();
            if (session.ApplicationType == EApplicationType.APIDashboard && projects.FirstOrDefault(prj => user.GetRight(prj.ProjectId) == ERight.Layout) == null)
            {
                return result;
            }
            foreach (var project in projects)
              {
                if (project.ProjectId == Guid.Empty)
                    continue;
                if (user.GetRight(project.ProjectId) != ERight.NoAccess)
                    result.Add(project);
              }  
            return result;
        }

        public ProjectDefinition GetProjectDefinition(Guid sessionId, Guid projectId)
        {
            var result = GetCurrentUser(sessionId, false).Projects.Find(definition => definition.Id == projectId);
            if (result != null)
                  return result;
            return GetProjectsForUser(sessionId).Find(definition => definition.Id == projectId);
        }

        private void GenerateComponentsXml(XmlDocument resultXmlDocument,
            XmlNode parent, ProjectDefinition project, ComponentToken token, string viewerUri, bool includeCharts)
        {
            var views = DocumentProvider.LoadDocumentsByCategory(token, CategoryPaths.View);

            var folders = DocumentProvider.LoadAllDescriptors(token, CategoryPaths.Folder);

            var projectXmlElement =
                AddXmlNode(resultXmlDocument, parent, "Project", project.Name,
                    $"{viewerUri}?ProjectId={project.ProjectId}");

            var viewNodes = new Dictionary<Guid, XmlNode>();
            
            var allCharts = views.SelectMany(view => ((ViewComponent) view).Children);

            foreach (var view in views)
            {
                var viewXmlElement = AddXmlNode(resultXmlDocument, projectXmlElement, "View", view.Name,
                    string.Format("{0}?ProjectId={1}&ViewId={2}", viewerUri, project.ProjectId, view.Id));
                viewNodes.Add(view.Id, viewXmlElement);

                //Looking for folder name (could be multilevel path)
                var folderNames = new List<string>();
                var parentId = view.ParentId;
                while (parentId != project.ProjectId && parentId != Guid.Empty)
                {
                    var folder = folders.FirstOrDefault(item => item.Id == parentId);
                    if (folder != null)
                    {
                        parentId = folder.ParentId;
                        folderNames.Add(folder.Name);
                    }
                    else
                    {
                        parentId = Guid.Empty;
                    }
                }
                if (folderNames.Count > 0)
                {
                    var viewFolderAttribute = resultXmlDocument.CreateAttribute("Folder");
                    viewFolderAttribute.Value = string.Join("\\", folderNames);
                    viewXmlElement.Attributes.Append(viewFolderAttribute);
                }
            }

            if (includeCharts)
            {
                // If user not only views but also Charts.
                foreach (var chart in allCharts)
                {
                    if (viewNodes.ContainsKey(chart.ParentId))
                    {
                        AddXmlNode(resultXmlDocument, viewNodes[chart.ParentId], "Chart", chart.Name,
                            string.Format("{0}?ProjectId={1}&ViewId={2}&ComponentId={3}", viewerUri, project.ProjectId,
                                chart.ParentId, chart.Id));
                    }
                }
            }
        }

        private static XmlElement AddXmlNode(XmlDocument resultXmlDocument, XmlNode parent, string type, string name,
            string url)
        {
            var result = resultXmlDocument.CreateElement(type);
            parent.AppendChild(result);
            
            var idAttribute = resultXmlDocument.CreateAttribute("Name");
            idAttribute.Value = name;
            result.Attributes.Append(idAttribute);

            var dataAttribute = resultXmlDocument.CreateAttribute("NavigateUrl");
            dataAttribute.Value = url;
            result.Attributes.Append(dataAttribute);

            return result;
        }

        internal object GetTempFileData(Guid sessionId, Guid dataId)
        {
            try
            {
                Log(string.Format("Getting data... SessionId: {0}, data id: {1}.", sessionId, dataId),
                    null, ELogMessageType.Debug);
                GetSession(sessionId);
            var result = LoadBalancerProvider.LoadTempFile(sessionId, dataId);
            new Timer(a =>
            {
                LoadBalancerProvider.DeleteTempFile(sessionId, dataId);
            }, null, 10000, -1);
                return result;
            }
            catch (Exception e)
            {
                Log(string.Format("Could not get export data."), e, ELogMessageType.Error);
                throw;
            }
        }

        internal string UploadFile(ComponentToken token, byte[] uploadData, string filename, bool appendData,
            EStorageContainerType container)
        {
            try
            {
                var fileManager = new FileStorageManager(GetFilePathSettings(token), container);
                bool allowFullPath = GetAllowFullPath(token, container);
                return fileManager.Save(filename, uploadData, appendData: appendData, allowFullPath: allowFullPath);
            }
            catch (Exception e)
            {
                Log("Could not complete upload file.", e, ELogMessageType.Error);
                throw;
            }
        }

        internal bool GetAllowFullPath(ComponentToken token, EStorageContainerType container)
        {
            return IsAllowFullPath(token);
        }

        public IFilePathSettings GetFilePathSettings(ComponentToken token)
        {
            var paths = GlobalServiceProvider.GetService<ITenantFolderProvider>();
            var isAllowFullPath = IsAllowFullPath(token);
            if (token.ProjectId != Guid.Empty)
            {
                var holder = GetProjectHolder(token);
                return FilePathSettings.Create(holder.Project,
                    paths.GetFolderForTenant(holder.Project.TenantId), true, isAllowFullPath);
            }
            var sessionInfo = GetSession(token.SessionId);
            return new FilePathSettings(string.Empty, string.Empty, paths.GetFolderForTenant(sessionInfo.TenantId), isAllowFullPath);
        }

        internal bool IsFileExist(ComponentToken token, string filename, EStorageContainerType container)
        {
            try
            {
                var fileManager = new FileStorageManager(GetFilePathSettings(token), container);
                return fileManager.IsFileExists(filename);
            }
            catch (Exception e)
            {
                Log("Could not complete check file exists.", e, ELogMessageType.Error);
                throw;
            }
        }

        internal void DeleteUploadedFile(ComponentToken token, string fileName, EStorageContainerType container)
        {
            try
            {
                var fileManager = new FileStorageManager(GetFilePathSettings(token), container);
                fileManager.Delete(fileName);
            }
            catch (Exception e)
            {
                Log("Could not complete check file exists.", e, ELogMessageType.Error);
                throw;
            }
        }

        internal void CheckSession(ComponentToken token)
        {
            LoginService.CheckSession(token.SessionId, false);
        }
        internal void CheckSession(Guid sessionId)
        {
            LoginService.CheckSession(sessionId, false);
        }

        internal void CreateLocalizationTables(ComponentToken token, bool clearOld)
        {
            try
            {
                Log(string.Format("Creating localization tables... Token: {0}.", token), null, ELogMessageType.Debug);

                var holder = GetProjectHolder(token);
                
                var keys = ComponentLocalizationHelper.GenerateComponentsKeys(holder);
                var defaultTranslationForEmptyDimensionName =
                    holder.Work.LoadOrCreateDocument<SolutionConfiguration>().Configuration.EmptyDimensionName;
                if (!keys.Contains(defaultTranslationForEmptyDimensionName))
                {
                    keys.Add(defaultTranslationForEmptyDimensionName);
                }
                keys.AddRange(DocumentsLocalizationHelper.GetDocumentsKeys(holder));
                holder.LocalizationTables.UpdateTables(keys, clearOld);

                Log("Successfull created localization tables.", null, ELogMessageType.Debug);
            }
            catch (Exception e)
            {
                Log("Could not create localization tables.", e, ELogMessageType.Error);
                throw;
            }
        }

        internal List<ComponentValidationItem> ValidateComponents(ComponentToken token)
        {
            try
            {
                CheckSession(token);
                Log(string.Format("Validating components... Token: {0}.", token), null, ELogMessageType.Debug);
                var holder = GetProjectHolder(token);

                var errors = ValidateComponents(holder.Work)
                    .Where(el => el.ValidationMessages != null && el.ValidationMessages.Count > 0).ToList();
                foreach (var error in errors)
                {
                    error.ComponentPath = string.Join("\\",
                        Instance.GetDocumentFolders(token, new List<DocumentItem>(new[]
                        {
                            new DocumentItem {Category = CategoryPaths.View, Id = error.ComponentId}
                        }))[0].Folders);
                }

                return errors;
            }
            catch (Exception e)
            {
                Log("Could not validate components.", e, ELogMessageType.Error);
                throw;
            }
        }
        # region Validator

        private static List<ComponentValidationItem> ValidateComponents(IDocumentStorage storage)
        {
            var componentValidationItems = new List<ComponentValidationItem>();
            var views = storage.GetAllDocuments<ViewComponent>();
            foreach (var viewComponent in views)
            {
                foreach (var component in viewComponent.Children)
                {
                    var item = ValidateComponent(component, storage);
                    componentValidationItems.Add(item);
                }
            }

            componentValidationItems.Sort((a, b) => a.ViewId.CompareTo(b.ViewId));

            return componentValidationItems;
        }

        private static ComponentValidationItem ValidateComponent(BaseComponent component, IDocumentStorage storage)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            var result = new ComponentValidationItem
            {
                ComponentId = component.Id,
                ViewId = component.ParentId,
                ComponentTitle = TextDataProvider.GetTitleText(component.ComponentAppearance),
                ValidationMessages = ComponentValidator.Validate(component, storage, true)
            };

            return result;
        }

        #endregion

        /// <summary>
        /// Loads view by its id/name.
        /// </summary>
        /// <param name="token">The info about project and user.</param>
        /// <param name="componentId">Id of the view. It is checked first.</param>
        /// <param name="componentName">Name of the view. Will be used if id is not found.</param>
        /// <param name="translate">Translate the view to user's language.</param>
        /// <param name="addToLog">Add record about document opening to log.</param>
        /// <returns>View if it exists or null otherwise.</returns>
        internal ViewComponent LoadView(ComponentToken token, Guid componentId, string componentName,
            bool translate = true, bool addToLog = true)
        {
            try
            {
                var session = GetSession(token.SessionId);
                Log(string.Format("Loading components... Token: {0}, component Id = {1}.", token, componentId),
                    null, ELogMessageType.Debug);
                var holder = GetProjectHolder(token);
                ViewComponent component;
                holder.Work.TryLoadDocument(componentId, componentName, out component);
                if (component == null||!AccessRightsHelper.CheckRight(session.User.GetRight(token.ProjectId, componentId, component.OwnerId), false))
                {
                    if (addToLog)
                    {
                        LoginService.AddInsightLog(
                            token.SessionId, session.TenantId,
                            new InsightLogRecord(session.User, InsightLogRecord.EventType.OpenView,
                                token.ProjectId.ToString(),
                                component?.Name ?? componentName,
                                new ParametersDictionary(session.ApplicationType), false), false);
                    }
                    return null;
                }
                component = component.DeepClone();
                if (addToLog)
                {
                    LoginService.AddInsightLog(
                    token.SessionId, session.TenantId,
                    new InsightLogRecord(session.User, InsightLogRecord.EventType.OpenView,
                        token.ProjectId.ToString(),
                        component.Name,
                        new ParametersDictionary(session.ApplicationType), true), false);
                }
                ComponentValidator.Validate(component, holder.Work);
                var collectAllViews = LoginService.GetAllObjects<ViewLayout>(token.SessionId)
                    .Where(vl => vl != null)
                    .Select(vl => vl.Id)
                    .Append(Guid.Empty);
                ViewLayoutsValidator.Validate(component, collectAllViews.ToList());
                
                return translate ? ComponentLocalizationHelper.TranslateComponent(component, holder.LocalizationTables, session.User) : component;
            }
            catch (Exception e)
            {
                Log("Could not load components.", e, ELogMessageType.Error);
                throw;
            }
        }

        internal AlertMessageData GetAlertData(ComponentToken token, Guid alertId, DateTimeInterval dateTimeInterval)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            var sessionInfo = GetSession(token.SessionId);
            var descriptorsUser = new AutoSession(this, EApplicationType.Dashboard, string.Empty, null, sessionInfo.User);
            try
            {
                CheckSession(token);
                Log(string.Format("Getting alert data... Component token: {0}; alert id: {1}.", token, alertId),
                    null, ELogMessageType.Debug);
                var holder = GetProjectHolder(token);
                var alert = holder.Work.LoadDocument<BaseAlertDocument>(alertId);
                switch (alert.AlertType)
                {
                    case EAlertType.RecordCount:
                        var firstDescriptor = new RecordAlertDescriptor((RecordAlertDocument) alert, DateTime.Now,
                            token.ProjectId, descriptorsUser);
                        return new AlertMessageData
                        {
                            Data = firstDescriptor.GetObjects(dateTimeInterval.To)
                        };
                    case EAlertType.Metric:
                        var secondDescriptor = new MetricAlertDescriptor((MetricAlertDocument)alert, DateTime.Now, token.ProjectId, descriptorsUser);
                        return new AlertMessageData { Data = secondDescriptor.GetMetricValues(dateTimeInterval).Cast<object>().ToList() };
                    case EAlertType.ProcessMiningAlert:
                        var thirdDescriptor = new ProcessAlertDescriptor((ProcessAlertDocument)alert, DateTime.Now, token.ProjectId, descriptorsUser);
                        return new AlertMessageData { Data = thirdDescriptor.GetObjects() };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (UnknownSessionException ex)
            {
                Log("Could not get data for component.", ex, ELogMessageType.Error);
                throw;
            }
            catch (Exception e)
            {
                Log("Could not get data for component.", e, ELogMessageType.Error);
                return new AlertMessageData { Data = new List<object>() };
            }
            finally
            {
                LoginService.Logout(null, descriptorsUser.SessionId, descriptorsUser.TenantId);
            }
        }

        internal void ClearCache(ComponentToken token)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId);
            ReadersCache.Clear(token.ProjectId);
        }
    }
}
