/*
 * Migration steps that rewrite stored XML documents between product versions, each tagged with the
 * version range it covers and the document categories it reads. Each step takes the container list
 * and returns it, editing matching documents in place. Most steps pass a per-document lambda to
 * XElementWrap.Update. The path steps work differently: they first find the project whose meta
 * connection equals _work, then derive target folders from the registered file storage provider,
 * and copy files so that stored paths become relative. Some steps also read or save project
 * documents through _context.AdminStorage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.FileStorage;
using log4net;
using SolutionConfigDocument = IxbeDor.Insight.DataDefs.DocumentModels.Configuration.SolutionConfiguration;
using ExecutionPlan = IxbeDor.Insight.DataDefs.Adapter.ExecutionPlan;
using Record = IxbeDor.Insight.DataDefs.DocumentModels.RecordDocument;
using View = IxbeDor.Insight.DataDefs.Components.ViewComponent;
using FileProviderTemplate = IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor.ParsingTemplateDS;
using FileProviderDownloaderServer = IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor.ServerDS;

namespace IxbeDor.Insight.DatabaseUpdater.UpdateScripts
{
    public partial class XmlUpdateScript
    {
        /// <summary>
        /// Used only by the path-rewriting helpers, so that a failed copy or parse is logged as a
        /// warning and does not abort the migration.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(XmlUpdateScript));

        private static readonly XNamespace _xsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// The xsi:type attribute name, used to pick elements by their serialized derived type, for
        /// example an ExecutionStep with xsi:type="RemoveInvalidRowStep".
        /// </summary>
        private static readonly XName _xsiType = _xsi + "type";

        /// <summary>
        /// Copies the solution-wide QueryTimeout into the MetaConnection of the project matching
        /// _work, then strips it from every solution configuration in the list.
        /// </summary>
        [XmlUpdate(nameof(SolutionConfigDocument), nameof(DataSource))]
        [XMLUpdateScript("6.1.0.829", "6.1.0.920")]
        [SQLUpdateScript("6.1.0.829", "6.1.0.920")]
        public List<XMLContainer> MoveQueryTimoutToDataSource(List<XMLContainer> containers)
        {
            var solution = containers.FirstOrDefault(item => item.Container.Descriptor.Category == nameof(SolutionConfigDocument));
            if (solution == null)
            {
                return containers;
            }

            var xmlContainer = new XMLContainer(solution.Container);
            var solutionXml = XmlHelper.LoadXml(xmlContainer.XML);
            // A missing node becomes an empty string, which fails the parse below, so the solution
            // is returned untouched and keeps its QueryTimeout.
            var queryTimeoutStr = solutionXml.SelectSingleNode("//SolutionConfiguration/ConfigurationSettings/QueryTimeout")?.InnerText ?? string.Empty;
            if (!int.TryParse(queryTimeoutStr, out var _))
            {
                return containers;
            }

            // Each project entry pairs a container (Item1) with its parsed document (Item2). The
            // stored connection string is decrypted before comparing with _work, and the first
            // match wins.
            var neededContainer = (from item in GetProjectDocuments()
                                   let connectionNode = item.Item2.SelectSingleNode("//ProjectDefinition/MetaConnection")
                                   let database = connectionNode.Attributes["DatabaseName"].Value
                                   let provider = connectionNode.Attributes["ProviderName"].Value
                                   let conncetionstr = connectionNode.Attributes["ConnectionString"].Value
                                   where new ConnectionInformation(database, provider, CryptoManager.Decrypt(conncetionstr)).Equals(_work)
                                   select new { Document = item.Item2, Container = item.Item1, Connection = connectionNode })
                .FirstOrDefault();

            // Even when no project matches, the local function below still removes QueryTimeout
            // from the solution.
            if (neededContainer != null)
            {
                var queryTimeoutElement = neededContainer.Document.CreateElement("QueryTimeout");
                queryTimeoutElement.InnerText = queryTimeoutStr;
                // The parsed text, for example "300", is appended as the last child of
                // MetaConnection.
                neededContainer.Connection.AppendChild(queryTimeoutElement);
                neededContainer.Container.SetXML(neededContainer.Document.OuterXml);
                // The project document is written straight to admin storage because it is not part
                // of the list this step returns.
                _context.AdminStorage.SaveDocument(neededContainer.Container.Container, new AdministratorUser());
            }

            // Runs once per document inside XElementWrap.Update. Documents of other categories,
            // and solutions without ConfigurationSettings, are skipped.
            void MoveQueryTimeout(XElementWrap document)
            {
                if (document.GetContainer().Container.Descriptor.Category != nameof(SolutionConfigDocument))
                {
                    return;
                }

                var current = document.First("ConfigurationSettings");
                if (current == null)
                {
                    return;
                }

                current.First("QueryTimeout")?.Remove();
            }

            return XElementWrap.Update(containers, MoveQueryTimeout);
        }

        [XmlUpdate(nameof(ExecutionPlan))]
        [XMLUpdateScript("6.1.0.920", "6.1.0.1014")]
        [SQLUpdateScript("6.1.0.920", "6.1.0.1014")]
        public static List<XMLContainer> RemoveRemoveInvalidRowStep(List<XMLContainer> containers)
        {
            // Deletes every ExecutionStep under ExecutionSteps whose xsi:type is
            // RemoveInvalidRowStep. ToList takes a snapshot of the matches before any of them is
            // removed.
            return XElementWrap.Update(containers, document =>
            {
                if (document.GetContainer().Container.Descriptor.Category != nameof(ExecutionPlan))
                {
                    return;
                }

                document.First("ExecutionSteps")
                    .Where("ExecutionStep", _xsiType, "RemoveInvalidRowStep")
                    .ToList()
                    .ForEach(item => item.Remove());
            });
        }

        [XmlUpdate(nameof(TranslationTable))]
        [XMLUpdateScript("6.1.0.1014", "6.1.0.1025")]
        [SQLUpdateScript("6.1.0.1014", "6.1.0.1025")]
        public static List<XMLContainer> SetOverrideAttribute(List<XMLContainer> containers)
        {
            // Unlike the neighbouring steps, this one has no category check: any document whose
            // Items holds a DimensionItem with Id "Item Id" gets OverwriteField="true".
            return XElementWrap.Update(containers, document =>
            {
                document.First("Items")
                    .Where("DimensionItem", "Id", "Item Id")
                    .ToList()
                    .ForEach(item => item.UpdateAttr("OverwriteField", "true"));
            });
        }

        [XmlUpdate(nameof(DataSource), nameof(FileProviderTemplate), nameof(FileProviderDownloaderServer))]
        [XMLUpdateScript("6.1.0.1025", "6.1.0.1035")]
        [SQLUpdateScript("6.1.0.1025", "6.1.0.1035")]
        public List<XMLContainer> MakeRelativePath(List<XMLContainer> containers)
        {
            // If no project's MetaConnection equals _work, every container is returned unchanged.
            var projects = _context.AdminStorage.GetAllDocuments<ProjectDefinition>();
            var currentProject = projects.FirstOrDefault(item => item.MetaConnection.Equals(_work));

            if (currentProject == null)
            {
                return containers;
            }

            // The raw project XML is reloaded because the root directories and tenant id are read
            // from its elements. First throws if no container carries the project's Id.
            var xmlContainer = new XMLContainer(_context.AdminStorage.GetContainers(nameof(ProjectDefinition)).First(item => item.Descriptor.Id == currentProject.Id));
            var xml = XmlHelper.LoadXml(xmlContainer.XML);

            var projectRootDirectory = xml.SelectSingleNode("//ProjectDefinition/ProjectRootDirectory")?.InnerText;
            var fileParserRootDirectory = xml.SelectSingleNode("//ProjectDefinition/FileParserRootDirectory")?.InnerText;
            // The tenant id comes from storage when it implements IAdminStorage; otherwise it
            // falls back to the TenantId element, which may be null.
            var tenantId = _context.AdminStorage is IAdminStorage adminStorage ? adminStorage.TenantId : xml.SelectSingleNode("//ProjectDefinition/TenantId")?.InnerText;

            if (projectRootDirectory == null)
            {
                return containers;
            }

            // Without a registered file storage provider, no path can be rewritten, so the step
            // does nothing.
            if (!GlobalServiceProvider.TryGetService<IFileStorageProvider>(out var storageProvider))
            {
                return containers;
            }

            // The three target folders come from the same settings and differ only by container
            // type.
            var newTenantFolder = GlobalServiceProvider.GetService<ITenantFolderProvider>().GetFolderForTenant(tenantId);
            var filePathSettings = new FilePathSettings(projectRootDirectory, fileParserRootDirectory, newTenantFolder, true);
            var newDataSourceFolder = storageProvider.GetBasePath(filePathSettings, EStorageContainerType.DataSourceFile);
            var newUploadedFilesFolder = storageProvider.GetBasePath(filePathSettings, EStorageContainerType.ParserSample);
            var newSecretKeyringFolder = storageProvider.GetBasePath(filePathSettings, EStorageContainerType.FTPSecretKey);
            var dataSourceFilesFolder = string.Empty;
            if (storageProvider.CanUsePathAsConnString)
            {
                dataSourceFilesFolder = Path.Combine(
                    SettingsManager.GetFileRootDirectory(),
                    projectRootDirectory,
                    "DataSourceFiles");
            }

            // A container can match at most one category here; containers of any other category
            // pass through untouched.
            foreach (var container in containers)
            {
                if (container.Container.Descriptor.Category == nameof(DataSource))
                {
                    UpdateDataSourcePath(container, newDataSourceFolder, dataSourceFilesFolder, storageProvider, "Connections", "ConnectionContainer");
                }

                if (container.Container.Descriptor.Category == nameof(FileProviderTemplate))
                {
                    UpdateFilePath(container, newUploadedFilesFolder, nameof(FileProviderTemplate.SampleFileToParse), storageProvider);
                }

                if (container.Container.Descriptor.Category == nameof(FileProviderDownloaderServer))
                {
                    UpdateFilePath(container, newSecretKeyringFolder, nameof(FileProviderDownloaderServer.SecretKeyringPath), storageProvider);
                }
            }

            return containers;
        }

        /// <summary>
        /// Finds the element at the slash-separated path, then takes each containerName child's
        /// Connection element. The XML is written back only if at least one connection changed.
        /// </summary>
        private void UpdateDataSourcePath(XMLContainer container, string newDataSourceFolder, string dataSourceFilesFolder, IFileStorageProvider fileStorageProvider, string path, string containerName)
        {
            var document = XDocument.Parse(container.XML);
            var connectionContainers = XmlUpdateScript.FindElement(document.Root, path)?.Elements(containerName);
            if (connectionContainers == null)
            {
                return;
            }

            var update = false;
            foreach (var connectionContainer in connectionContainers)
            {
                var connection = connectionContainer.Element("Connection");
                // The non-short-circuit |= makes every connection get tried, even after an earlier
                // one has already been rewritten.
                update |= TryChangeConnection(newDataSourceFolder, dataSourceFilesFolder, fileStorageProvider, connection);
            }

            if (update)
            {
                container.SetXML(document.ToString());
            }
        }

        /// <summary>
        /// Rewrites the Host of an Excel or Access connection into a path relative to
        /// newDataSourceFolder, copying the file there when needed. Returns true only when the
        /// encrypted connection string was replaced. A null connection yields a null database name
        /// and returns false.
        /// </summary>
        private static bool TryChangeConnection(string newDataSourceFolder, string dataSourceFilesFolder, IFileStorageProvider fileStorageProvider, XElement connection)
        {
            var update = false;
            var databaseName = connection?.Attribute("DatabaseName")?.Value;
            var providerName = connection?.Attribute("ProviderName")?.Value;
            var connectionString = connection?.Attribute("ConnectionString")?.Value;
            if (databaseName == "Excel" || databaseName == "Access")
            {
                ConnectionInformation connectionInformation = new ConnectionInformation(databaseName, providerName, CryptoManager.Decrypt(connectionString));
                if (connectionInformation.ConnectionParameters.TryGetValue("Host", out var host))
                {
                    try
                    {
                        string newSource;
                        if (fileStorageProvider.CanUsePathAsConnString)
                        {
                            // Relative hosts are taken as already migrated and left alone.
                            if (!Path.IsPathRooted(host))
                            {
                                return update;
                            }

                            var needCopy = true;
                            var uri = new Uri(host);
                            // The trailing backslash makes Uri treat the folder as a directory.
                            // Without it, a base of C:\T\DS would also match C:\T\DSX\a.xls.
                            var dataSourceUri = new Uri(newDataSourceFolder + "\\");
                            if (dataSourceUri.IsBaseOf(uri))
                            {
                                needCopy = false;
                                // For example, base C:\T\DS\ and host C:\T\DS\sub\a b.xlsx give
                                // "sub/a%20b.xlsx". Unescaping and replacing slashes turns this
                                // into "sub\a b.xlsx", and no copy is made since the file is
                                // already in place.
                                newSource = Uri.UnescapeDataString(dataSourceUri.MakeRelativeUri(uri).ToString()).Replace('/', '\\');
                            }
                            else
                            {
                                var uploadedFilesUri = new Uri(dataSourceFilesFolder + "\\");

                                if (uploadedFilesUri.IsBaseOf(uri))
                                {
                                    // A file under DataSourceFiles keeps its sub-path:
                                    // ...\DataSourceFiles\x\b.xls becomes "x\b.xls" and is copied
                                    // below.
                                    newSource = Uri.UnescapeDataString(uploadedFilesUri.MakeRelativeUri(uri).ToString()).Replace('/', '\\');
                                }
                                else
                                {
                                    // A file anywhere else is flattened to its name, so
                                    // E:\other\c.xls becomes "c.xls".
                                    newSource = Path.GetFileName(host);
                                }
                            }

                            if (needCopy)
                            {
                                var relativePath = Path.Combine(newDataSourceFolder, newSource);
                                // The parent is created because a kept sub-path like "x\b.xls" may
                                // need folders that do not yet exist.
                                var parentFolder = Path.GetDirectoryName(relativePath);
                                if (!Directory.Exists(parentFolder))
                                {
                                    Directory.CreateDirectory(parentFolder);
                                }

                                // File.Copy does not overwrite. If the target exists it throws,
                                // the catch logs it, and the connection string stays as it was.
                                File.Copy(host, relativePath);
                            }
                        }
                        else
                        {
                            return update;
                        }

                        connectionInformation.ConnectionParameters["Host"] = newSource;
                        // The connection string is rebuilt from the edited parameters, and the new
                        // ConnectionInformation re-encrypts it for storage.
                        var newConnectionString = DBManager.ConstructConnectionString(connectionInformation, connectionInformation.ConnectionParameters);
                        connectionInformation = new ConnectionInformation(databaseName, providerName, newConnectionString);
                        connection.Attribute("ConnectionString").Value = connectionInformation.CryptedConnectionString;
                        update = true;
                    }
                    catch (Exception e)
                    {
                        _logger.Warn("Can't update path", e);
                    }
                }
            }

            return update;
        }

        /// <summary>
        /// Same relocation as TryChangeConnection, but for one root attribute of the document and
        /// with no second source folder. A missing attribute or root leaves the container
        /// unchanged.
        /// </summary>
        private static void UpdateFilePath(XMLContainer container, string newFolder, string attrName, IFileStorageProvider fileStorageProvider)
        {
            var document = XDocument.Parse(container.XML);
            var file = document.Root?.Attribute(attrName)?.Value;
            if (file == null)
            {
                return;
            }

            try
            {
                string newFile;
                if (fileStorageProvider.CanUsePathAsConnString)
                {
                    if (!Path.IsPathRooted(file))
                    {
                        return;
                    }

                    var needCopy = true;
                    var uri = new Uri(file);
                    var dataSourceUri = new Uri(newFolder + "\\");
                    if (dataSourceUri.IsBaseOf(uri))
                    {
                        needCopy = false;
                        newFile = Uri.UnescapeDataString(dataSourceUri.MakeRelativeUri(uri).ToString()).Replace('/', '\\');
                    }
                    else
                    {
                        // A file outside newFolder becomes its bare name, so newFolder itself is
                        // the only directory the copy needs.
                        newFile = Path.GetFileName(file);
                    }

                    if (needCopy)
                    {
                        var relativePath = Path.Combine(newFolder, newFile);
                        if (!Directory.Exists(newFolder))
                        {
                            Directory.CreateDirectory(newFolder);
                        }

                        // An existing target file makes the copy throw. The catch then logs it and
                        // the attribute keeps its old absolute path.
                        File.Copy(file, relativePath);
                    }
                }
                else
                {
                    return;
                }

                // The attribute is set to the relative name, for example "key.asc", and the XML is
                // written back.
                document.Root.Attribute(attrName).Value = newFile;
                container.SetXML(document.ToString());
            }
            catch (Exception e)
            {
                _logger.Warn("Can't update path", e);
            }
        }

        [XmlUpdate(nameof(Record))]
        [XMLUpdateScript("6.1.0.1035", "6.1.0.1352")]
        [SQLUpdateScript("6.1.0.1035", "6.1.0.1352")]
        public List<XMLContainer> MakeRelativePathRecordSource(List<XMLContainer> containers)
        {
            // Same project lookup and folder derivation as MakeRelativePath, but only the
            // data-source folder is needed. Every container's DBMapping/RootSources connections
            // are rewritten without a category check.
            var projects = _context.AdminStorage.GetAllDocuments<ProjectDefinition>();
            var currentProject = projects.FirstOrDefault(item => item.MetaConnection.Equals(_work));

            if (currentProject == null)
            {
                return containers;
            }

            var container = new XMLContainer(_context.AdminStorage.GetContainers(nameof(ProjectDefinition)).First(item => item.Descriptor.Id == currentProject.Id));
            var xml = XmlHelper.LoadXml(container.XML);

            var projectRootDirectory = xml.SelectSingleNode("//ProjectDefinition/ProjectRootDirectory")?.InnerText;
            var fileParserRootDirectory = xml.SelectSingleNode("//ProjectDefinition/FileParserRootDirectory")?.InnerText;
            var tenantId = _context.AdminStorage is IAdminStorage adminStorage ? adminStorage.TenantId : xml.SelectSingleNode("//ProjectDefinition/TenantId")?.InnerText;

            if (projectRootDirectory == null)
            {
                return containers;
            }

            if (!GlobalServiceProvider.TryGetService<IFileStorageProvider>(out var storageProvider))
            {
                return containers;
            }

            var newTenantFolder = GlobalServiceProvider.GetService<ITenantFolderProvider>().GetFolderForTenant(tenantId);
            var filePathSettings = new FilePathSettings(projectRootDirectory, fileParserRootDirectory, newTenantFolder, true);
            var newDataSourceFolder = storageProvider.GetBasePath(filePathSettings, EStorageContainerType.DataSourceFile);
            var dataSourceFilesFolder = string.Empty;
            if (storageProvider.CanUsePathAsConnString)
            {
                dataSourceFilesFolder = Path.Combine(
                    SettingsManager.GetFileRootDirectory(),
                    projectRootDirectory,
                    "DataSourceFiles");
            }

            foreach (var item in containers)
            {
                UpdateDataSourcePath(item, newDataSourceFolder, dataSourceFilesFolder, storageProvider, "DBMapping/RootSources", "DBMappingSourceBase");
            }

            return containers;
        }

        [XmlUpdate(nameof(View))]
        [XMLUpdateScript("6.1.0.1352", "6.2.0.414")]
        [SQLUpdateScript("6.1.0.1352", "6.2.0.414")]
        public List<XMLContainer> RenameAnalyticsTemplates(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // Only LabelComponent children of Children are touched. In each one, the two old
                // placeholders in the Html text are swapped for the new ones, while the rest of
                // the text is kept.
                var analyticsLabels = document.First("Children").Where("BaseComponent", _xsiType, "LabelComponent");

                foreach (var label in analyticsLabels)
                {
                    // GetValue("") supplies an empty string when Html has no value, so Replace
                    // never runs on null.
                    var newLabel = label.First("Html").GetValue("").Replace("[Analytic project version]", "[Insight project version]")
                        .Replace("[Analytic project name]", "[Insight project display name]");
                    label.First("Html").Update(newLabel);
                }
            });
        }

        [XmlUpdate(nameof(DataSource))]
        [XMLUpdateScript("6.2.0.414", "6.2.0.515")]
        [SQLUpdateScript("6.2.0.414", "6.2.0.515")]
        public List<XMLContainer> ChangeTimeBetweenTiresToSeconds(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // A missing attribute defaults to "0" and is not written. A non-numeric value
                // makes int.Parse throw.
                var timeBetweenTries = document.GetAttrValue("TimeBetweenTries", "0");
                if (timeBetweenTries != "0")
                {
                    var intTimeBetweenTries = int.Parse(timeBetweenTries);
                    // Values of 1000 or more are taken as milliseconds and cut to whole seconds by
                    // integer division: 2500 becomes 2, while 999 stays 999.
                    if (intTimeBetweenTries >= 1000)
                    {
                        intTimeBetweenTries /= 1000;
                    }

                    document.UpdateAttr("TimeBetweenTries", intTimeBetweenTries.ToString());
                }

                // Each Connection's TimeBetweenTries element gets the same conversion, with a
                // missing or unparsable value read as 0 and skipped.
                foreach (var connection in document.All("Connection"))
                {
                    var connectionTimeBetweenTries = connection.First("TimeBetweenTries").GetInt(0);
                    if (connectionTimeBetweenTries != 0)
                    {
                        if (connectionTimeBetweenTries >= 1000)
                        {
                            connectionTimeBetweenTries /= 1000;
                        }

                        connection.First("TimeBetweenTries").Update(connectionTimeBetweenTries.ToString());
                    }
                }
            });
        }

        [XmlUpdate(nameof(TranslationTable))]
        [XMLUpdateScript("6.2.0.515", "6.2.0.972")]
        [SQLUpdateScript("6.2.0.515", "6.2.0.972")]
        public List<XMLContainer> AddUseClusterIndexToTranslationTable(List<XMLContainer> containers)
        {
            return XElementWrap.Update(containers, document =>
            {
                // Only documents without StorageSettings are changed, so running this step again
                // adds nothing.
                if (!document.Where("StorageSettings").Any())
                {
                    // AddAfterSelf returns the new StorageSettings, and each AddChild returns the
                    // child. The two GetParent calls climb from InitialInterval back to
                    // StorageSettings, so the result is
                    // StorageSettings(SaveToMetricsMart="Overwrite") holding
                    // Granulation/InitialInterval="Day1" and a sibling UseClusteredIndex="false".
                    document.First("DBMapping")
                        .AddAfterSelf("StorageSettings")
                        .UpdateAttr("SaveToMetricsMart", "Overwrite")
                        .AddChild("Granulation")
                        .AddChild("InitialInterval")
                        .Update("Day1")
                        .GetParent()
                        .GetParent()
                        .AddChild("UseClusteredIndex")
                        .Update("false");
                }
            });
        }

        /// <summary>
        /// Moves the mode one step per call: Simple becomes Single, and Single becomes MultiLevel,
        /// so calling it twice on Simple ends at MultiLevel. Other values and a null element are
        /// left alone. MakeChanged marks the owner as changed only when a value was replaced, and a
        /// null owner is allowed.
        /// </summary>
        internal static void ChangeTransparencyMode(XElement element, XElementWrap owner)
        {
            switch (element?.Value)
            {
                case "Simple":
                    element.Value = "Single";
                    owner?.MakeChanged();
                    break;
                case "Single":
                    element.Value = "MultiLevel";
                    owner?.MakeChanged();
                    break;
            }
        }
    }
}
