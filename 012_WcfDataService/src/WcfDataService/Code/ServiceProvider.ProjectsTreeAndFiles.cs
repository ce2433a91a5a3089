/*
 * Serves a project's navigation tree as XML, short-lived temp data, project file storage,
 * localization tables, component validation, view loading and alert data for the service. Many
 * methods first look up or check the caller's session, then get the project's storage holder from
 * the token's ProjectId and work on its documents. Failures are logged and rethrown, except in
 * GetAlertData, which returns empty data for most errors. The tree is built top-down by
 * GetProjectsTreeXml, GenerateComponentsXml and AddXmlNode, which share one XmlDocument. The file
 * methods each build a FileStorageManager over the paths from GetFilePathSettings.
 */
namespace WcfDataService.Code
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.ServiceModel.Activation;
    using System.Threading;
    using System.Timers;
    using System.Xml;
    using System.Xml.Serialization;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.Common.TypeUtils;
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
    using IxbeDor.Insight.Storage.Repository;

    using WcfDataService.Code.AlertsDistribution.Code;
    using WcfDataService.Code.ReportGenerator;


    public partial class ServiceProvider
    {
        /// <summary>
        /// Builds an XML string whose root "xml" element holds one Project element per project,
        /// each with its View elements and, when includeCharts is set, Chart elements under each
        /// view. Every element carries Name and NavigateUrl attributes built from viewerUri, so a
        /// client can render it as a navigation tree.
        /// </summary>
        internal string GetProjectsTreeXml(ComponentToken token, string viewerUri, bool includeCharts = false)
        {
            try
            {
                CheckStatus(token, new EApplicationType[0]);
                var session = GetSession(token.SessionId);
                Log(string.Format("GetProjectsTreeXML... Token: {0}.", token), null, ELogMessageType.Debug);

                var xmlDocument = new XmlDocument();

                // Pre-define a root node
                var rootElement = xmlDocument.CreateElement("xml");

                // Attach the root node to the document
                xmlDocument.AppendChild(rootElement);

                // With a project id in the token, only that project is emitted, and only if it is
                // among the user's projects; otherwise the result is just the empty root, "<xml
                // />".
                if (token.ProjectId != Guid.Empty)
                {
                    var currentProject = session.User.Projects.FirstOrDefault(item => item.ProjectId == token.ProjectId);
                    if (currentProject != null)
                    {
                        // A failing project is logged and skipped, so the rest of the tree is
                        // still returned; if the failure comes after its Project element was
                        // appended, that partial element stays in the output.
                        try
                        {
                            GenerateComponentsXml(xmlDocument, rootElement, currentProject, token, viewerUri, includeCharts);
                        }
                        catch (Exception ex)
                        {
                            Log($"Couldn't Project: {currentProject.ProjectId}.", ex, ELogMessageType.Error);
                        }
                    }
                }
                else
                {
                    foreach (var project in session.User.Projects)
                    {
                        // GenerateComponentsXml loads documents through the token, so the token is
                        // pointed at each project in turn; after the loop the caller's token keeps
                        // the last project's id.
                        token.ProjectId = project.ProjectId;
                        try
                        {
                            GenerateComponentsXml(xmlDocument, rootElement, project, token, viewerUri, includeCharts);
                        }
                        catch (Exception ex)
                        {
                            Log($"Couldn't Project: {project.ProjectId}.", ex, ELogMessageType.Error);
                        }
                    }
                }

                return xmlDocument.OuterXml;
            }
            catch (Exception ex)
            {
                Log("Couldn't GetProjectsTreeXML.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Appends one Project node under parent, then a View node per "View" document of the
        /// token's project, tagging each with its folder path, and finally, if requested, a Chart
        /// node per child component under its view. It relies on token.ProjectId already naming
        /// this project, since both document loads go through the token.
        /// </summary>
        private void GenerateComponentsXml(
            XmlDocument resultXmlDocument,
            XmlNode parent,
            ProjectDefinition project,
            ComponentToken token,
            string viewerUri,
            bool includeCharts)
        {
            var views = DocumentProvider.LoadDocumentsByCategory(token, new[] { "View" });
            var folders = DocumentProvider.LoadAllDescriptors(token, "Folder");

            var projectNode = AddXmlNode(
                resultXmlDocument,
                parent,
                "Project",
                project.Name,
                $"{viewerUri}?ProjectId={project.ProjectId}");

            var viewNodes = new Dictionary<Guid, XmlNode>();

            // This is lazy: the cast to ViewComponent and the walk over Children run only when the
            // chart loop below enumerates it, so with includeCharts off they never run.
            var componentElements = views.SelectMany(view => ((ViewComponent)view).Children);

            // create view nodes
            foreach (var viewItem in views)
            {
                var viewElement = AddXmlNode(
                    resultXmlDocument,
                    projectNode,
                    "View",
                    viewItem.Name,
                    $"{viewerUri}?ProjectId={project.ProjectId}&ViewId={viewItem.Id}");

                // Keyed by view id so charts can find their parent node; a second view with the
                // same id makes Add throw, which the caller logs as a failure of this project.
                viewNodes.Add(viewItem.Id, viewElement);

                var viewFolders = new List<string>();

                // Walks from the view's parent up through the folder descriptors until it reaches
                // the project itself, an empty id, or a parent that is not a known folder. Names
                // are collected innermost first: a view in folder B whose parent is folder A,
                // whose parent is the project, gets ["B", "A"] and so Folder="B\A".
                var currentFolder = viewItem.ParentId;
                while (currentFolder != project.ProjectId && currentFolder != Guid.Empty)
                {
                    var folder = folders.FirstOrDefault(item => item.Id == currentFolder);
                    if (folder != null)
                    {
                        currentFolder = folder.ParentId;
                        viewFolders.Add(folder.Name);
                    }
                    else
                    {
                        currentFolder = Guid.Empty;
                    }
                }

                if (viewFolders.Count > 0)
                {
                    var folderName = resultXmlDocument.CreateAttribute("Folder");
                    folderName.Value = string.Join("\\", viewFolders);
                    viewElement.Attributes.Append(folderName);
                }
            }

            // create component nodes
            if (includeCharts)
            {
                foreach (var componentElement in componentElements)
                {
                    // A component whose ParentId is not one of the loaded views gets no Chart
                    // node; its ParentId also becomes the ViewId in the chart's URL.
                    if (viewNodes.ContainsKey(componentElement.ParentId))
                    {
                        AddXmlNode(
                            resultXmlDocument,
                            viewNodes[componentElement.ParentId],
                            "Chart",
                            componentElement.Name,
                            $"{viewerUri}?ProjectId={project.ProjectId}&ViewId={componentElement.ParentId}&ComponentId={componentElement.Id}");
                    }
                }
            }
        }

        /// <summary>
        /// Creates an element named by type, appends it to parent, and sets its Name and
        /// NavigateUrl attributes. Values go through XmlAttribute.Value, so XmlDocument escapes
        /// them on output; an "&amp;" in the URL is written as "&amp;amp;".
        /// </summary>
        private static XmlElement AddXmlNode(
            XmlDocument resultXmlDocument,
            XmlNode parent,
            string type,
            string name,
            string url)
        {
            var newXmlNode = resultXmlDocument.CreateElement(type);
            parent.AppendChild(newXmlNode);
            var nameAttribute = resultXmlDocument.CreateAttribute("Name");
            nameAttribute.Value = name;
            newXmlNode.Attributes.Append(nameAttribute);
            var urlAttribute = resultXmlDocument.CreateAttribute("NavigateUrl");
            urlAttribute.Value = url;
            newXmlNode.Attributes.Append(urlAttribute);

            return newXmlNode;
        }

        /// <summary>
        /// Returns temp data for a data id after checking the session, reading it from the load
        /// balancer when load balancing is on and from the local cache otherwise. The data is not
        /// removed at once: a one-shot timer removes it from the same place it came from about ten
        /// seconds later, so repeated reads within that window still find it.
        /// </summary>
        internal object GetTempFileData(Guid sessionId, Guid dataId)
        {
            try
            {
                Log($"Getting data... SessionId: {sessionId}, data id: {dataId}.", null, ELogMessageType.Debug);
                GetSession(sessionId);

                var result = LoadBalancingEnabled ? LoadBalancerProvider.LoadTempFile(dataId) : GetCachedValue(dataId);

                // Due time 10000 ms with period Timeout.Infinite makes the callback fire once;
                // LoadBalancingEnabled is read again when it fires, not when it is scheduled.
                var timer = new System.Threading.Timer(
                    a =>
                        {
                            if (LoadBalancingEnabled)
                            {
                                LoadBalancerProvider.DeleteTempFile(dataId);
                            }
                            else
                            {
                                RemoveCachedValue(dataId);
                            }
                        },
                    null,
                    10000,
                    Timeout.Infinite);

                return result;
            }
            catch (Exception ex)
            {
                Log("Couldn't get export data.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Saves the uploaded bytes under filename in the given container, appending when
        /// appendData is set, and returns Save's string result. No session check is made here; the
        /// storage roots come from the token through GetFilePathSettings.
        /// </summary>
        internal string UploadFile(ComponentToken token, byte[] uploadData, string filename, bool appendData, EStorageContainerType container)
        {
            try
            {
                var filePathSettings = GetFilePathSettings(token);
                return new FileStorageManager(filePathSettings, container).Save(filename, uploadData, appendData: appendData);
            }
            catch (Exception ex)
            {
                Log("Couldn't complete upload file.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// With a project id, the storage roots are the project's root directory and its file
        /// parser root directory, taken from its holder; without one, the project root is null and
        /// the parser root is empty.
        /// </summary>
        public IFilePathSettings GetFilePathSettings(ComponentToken token)
        {
            if (token.ProjectId != Guid.Empty)
            {
                var defaultPath = GetProjectHolder(token);
                var projectConfiguration = defaultPath.Work.LoadOrCreateDocument<SolutionConfiguration>().Configuration;
                return new FilePathSettings(defaultPath.Project.ProjectRootDirectory, defaultPath.Project.FileParserRootDirectory);
            }
            return new FilePathSettings(null, "");
        }

        /// <summary>
        /// Answers whether filename exists in the container, resolving roots the same way as
        /// UploadFile.
        /// </summary>
        internal bool IsFileExist(ComponentToken token, string filename, EStorageContainerType container)
        {
            try
            {
                var filePathSettings = GetFilePathSettings(token);
                return new FileStorageManager(filePathSettings, container).IsFileExists(filename);
            }
            catch (Exception ex)
            {
                Log("Couldn't complete check file exists.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Deletes fileName from the container under the same roots as UploadFile.
        /// </summary>
        internal void DeleteUploadedFile(ComponentToken token, string fileName, EStorageContainerType container)
        {
            try
            {
                var filePathSettings = GetFilePathSettings(token);
                new FileStorageManager(filePathSettings, container).Delete(fileName);
            }
            catch (Exception ex)
            {
                Log("Couldn't complete check file exists.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Checks the session only through the LoginService lookup; the returned session is
        /// discarded.
        /// </summary>
        internal void CheckSession(ComponentToken token)
        {
            // ReSharper disable once UnusedVariable
            var session = LoginService.GetSession(token.SessionId, false);
        }

        internal void CheckSession(Guid sessionId)
        {
            // ReSharper disable once UnusedVariable
            var session = LoginService.GetSession(sessionId, false);
        }

        /// <summary>
        /// Collects localization keys from the project's components, adds the configured empty
        /// dimension name unless it is already there, appends the document keys, and passes the
        /// whole list to the project's localization tables. The contains check covers only the
        /// empty dimension name; the document keys are appended without removing duplicates.
        /// clearOld is passed straight to UpdateTables.
        /// </summary>
        internal void CreateLocalizationTables(ComponentToken token, bool clearOld)
        {
            try
            {
                Log($"Creating localization tables... Token: {token}.", null, ELogMessageType.Debug);
                var holder = GetProjectHolder(token);

                var allKeys = ComponentLocalizationHelper.GenerateComponentsKeys(holder);

                var emptyDimensionName = holder.Work.LoadOrCreateDocument<SolutionConfiguration>().Configuration.EmptyDimensionName;
                if (!allKeys.Contains(emptyDimensionName))
                {
                    allKeys.Add(emptyDimensionName);
                }

                allKeys.AddRange(DocumentsLocalizationHelper.GetDocumentsKeys(holder));

                holder.LocalizationTables.UpdateTables(allKeys, clearOld);

                Log("Successfull created localization tables.", null, ELogMessageType.Debug);
            }
            catch (Exception ex)
            {
                Log("Couldn't create localization tables.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Validates every component of the project's views and returns only the items that have
        /// messages. Each returned item gets a ComponentPath made by joining, with backslashes, the
        /// folders that GetDocumentFolders reports for a "View" item whose Id is the component's
        /// id; this costs one GetDocumentFolders call per returned item.
        /// </summary>
        internal List<ComponentValidationItem> ValidateComponents(ComponentToken token)
        {
            try
            {
                CheckSession(token);

                Log($"Validating components... Token: {token}.", null, ELogMessageType.Debug);

                var holder = GetProjectHolder(token);

                var validationResults = ValidateComponents(holder.Work).Where(el => el.ValidationMessages != null && el.ValidationMessages.Count > 0).ToList();

                foreach (var componentValidationItem in validationResults)
                {
                    componentValidationItem.ComponentPath = string.Join(
                        "\\",
                        Instance.GetDocumentFolders(
                                token,
                                new List<DocumentItem>
                                    {
                                        new DocumentItem
                                            {
                                                Category = "View",
                                                Id = componentValidationItem.ComponentId
                                            }
                                    })[0].Folders);
                }

                return validationResults;
            }
            catch (Exception ex)
            {
                Log("Couldn't validate components.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Produces one item per child of each view, so a project with two views of three
        /// components yields six items, with or without messages. Items are then ordered by ViewId;
        /// List.Sort is not stable, so order within one view is not fixed.
        /// </summary>
        private static List<ComponentValidationItem> ValidateComponents(IDocumentStorage storage)
        {
            var results = new List<ComponentValidationItem>();
            var views = storage.GetAllDocuments<ViewComponent>();
            foreach (var view in views)
            {
                foreach (var component in view.Children)
                {
                    var result = ValidateComponent(component, storage);
                    results.Add(result);
                }
            }

            results.Sort((a, b) => a.ViewId.CompareTo(b.ViewId));
            return results;
        }

        /// <summary>
        /// Fills an item with the component's id, its parent as ViewId, its title text, and the
        /// messages from ComponentValidator.Validate.
        /// </summary>
        private static ComponentValidationItem ValidateComponent(BaseComponent component, IDocumentStorage storage)
        {
            if (storage == null)
            {
                throw new ArgumentNullException(nameof(storage));
            }

            var result = new ComponentValidationItem
            {
                ComponentId = component.Id,
                ViewId = component.ParentId,
                ComponentTitle = PdfHelpers.TextDataProvider.GetTitleText(component.ComponentAppearance),
                ValidationMessages = ComponentValidator.Validate(component, storage, true)
            };
            return result;
        }

        /// <summary>
        /// Loads a view by id and name, returns null if it is missing or the user's right on it
        /// fails, and otherwise returns a deep copy. The copy is validated, optionally recorded as
        /// an OpenView event in the insight log, and translated for the user unless translate is
        /// false.
        /// </summary>
        internal ViewComponent LoadView(ComponentToken token, Guid componentId, string componentName, bool translate = true, bool addToLog = true)
        {
            try
            {
                var session = GetSession(token.SessionId);

                Log($"Loading components... Token: {token}, component Id = {componentId}.", null, ELogMessageType.Debug);
                var holder = GetProjectHolder(token);

                // When the holder reports it must not use the cache, a holder over a new
                // DirectDocumentStorage is built for the same project, with the global cache
                // exclusion set minus "ProcessFilterDefinition".
                if (holder.Work.GetDoNotUseCache())
                {
                    var excludeDocumentList = GlobalConstants.ExcludeFromCache.ToHashSet();
                    excludeDocumentList.Remove("ProcessFilterDefinition");

                    holder = new ProjectStorageHolder(
                        new DirectDocumentStorage(holder.Work.ConnectionInformation, holder.Project, excludeDocumentList) { DoNotUseCache = false },
                        holder.Project);
                }

                ViewComponent viewComponent;
                holder.Work.TryLoadDocument(componentId, componentName, out viewComponent);

                // A missing view and a denied view both give null, so callers cannot tell the two
                // apart.
                if (viewComponent == null || !session.User.GetRight(token.ProjectId, componentId, viewComponent.OwnerId).CheckRight(false))
                {
                    return null;
                }

                // Validation and translation below then work on the clone rather than on the
                // instance returned by storage.
                viewComponent = CloneUtils.DeepClone<ViewComponent>(viewComponent);
                if (addToLog)
                {
                    LoginService.AddInsightLog(
                        token.SessionId, session.TenantId,
                        new InsightLogRecord(
                            session.User,
                            InsightLogRecord.EventType.OpenView,
                            token.ProjectId.ToString(),
                            viewComponent.Name,
                            true,
                            new ParametersDictionary(session.ApplicationType)),
                        false);
                }

                ComponentValidator.Validate(viewComponent, holder.Work);
                return translate ? ComponentLocalizationHelper.TranslateComponent(viewComponent, holder.LocalizationTables, session.User) : viewComponent;
            }
            catch (Exception ex)
            {
                Log("Couldn't load components.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>
        /// Gets the data behind an alert for the token's project, using a separate Parser-type
        /// AutoSession for the alert descriptors; that session is logged out in finally on every
        /// path. Record alerts use only the interval's end, metric alerts the whole interval, and
        /// process alerts no interval.
        /// </summary>
        internal AlertMessageData GetAlertData(ComponentToken token, Guid alertId, DateTimeInterval dateTimeInterval)
        {
            var session = new AutoSession(this, EApplicationType.Parser, string.Empty);
            try
            {
                CheckSession(token);
                Log($"Getting alert data... Component token: {token}; alert id: {alertId}.", null, ELogMessageType.Debug);
                var alert = GetProjectHolder(token).Work.LoadDocument<BaseAlertDocument>(alertId);
                // An alert type outside the three cases throws ArgumentOutOfRangeException, which
                // the general catch below turns into empty data.
                switch (alert.AlertType)
                {
                    case EAlertType.Record:
                        var recordAlert = new RecordAlertDescriptor((RecordAlertDocument)alert, DateTime.Now, token.ProjectId, session);
                        return new AlertMessageData { Data = recordAlert.GetObjects(dateTimeInterval.To) };
                    case EAlertType.Metric:
                        var metricAlert = new MetricAlertDescriptor((MetricAlertDocument)alert, DateTime.Now, token.ProjectId, session);
                        return new AlertMessageData { Data = metricAlert.GetMetricValues(dateTimeInterval).Cast<object>().ToList() };
                    case EAlertType.Process:
                        var processAlert = new ProcessAlertDescriptor((ProcessAlertDocument)alert, DateTime.Now, token.ProjectId, session);
                        return new AlertMessageData { Data = processAlert.GetObjects() };
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (UnknownSessionException ex)
            {
                Log("Couldn't get data for component.", ex, ELogMessageType.Error);
                throw;
            }
            catch (Exception ex)
            {
                Log("Couldn't get data for component.", ex, ELogMessageType.Error);
                return new AlertMessageData { Data = new List<object>() };
            }
            finally
            {
                LoginService.Logout(null, session.SessionId, session.TenantId);
            }
        }

        /// <summary>
        /// Clears both the component time calculator cache and the readers cache for the token's
        /// project; a null token is rejected before either is touched.
        /// </summary>
        internal void ClearCache(ComponentToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            ComponentTimeCalculatorCached.Instance.ClearCache(token.ProjectId);
            ReadersCache.Clear(token.ProjectId);
        }
    }
}
