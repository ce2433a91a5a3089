/*
 * Exports chosen project documents, the references between them, locale translations and, on
 * request, database tables into a timestamped folder that is then zipped, and reads such archives
 * back into a project. Export runs from GetExportDocuments (the selectable list) through
 * ExportProject, which gathers documents with FillExportDocuments, serializes one
 * ProjectExportData, writes it next to an optional Data folder, then zips and deletes the folder.
 * Import first unzips with ExtractImport and previews with GetProjectImportData. ImportProjectData
 * then adds locales, then saves version-updated documents, then loads table data limited to the
 * saved documents. Failures on single documents, locales or data are collected as messages in
 * ProjectImportResult instead of stopping the import.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Config;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.TranslationTables;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataDefs.Adapter;
using log4net;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataDefs.PerformanceTest;
using IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine;
using IxbeDor.Insight.InsightDataBaseManager;
using System.Web;

namespace WcfDataService.Code.ImportExport
{
    /// <summary>
    /// Stateless apart from the injected ServiceProvider, which supplies sessions, project holders,
    /// descriptor loading, the document provider and the value cache.
    /// </summary>
    internal class ImportExportProvider
    {
        /// <summary>
        /// Subfolder that holds table data; its presence in an extracted import is what sets
        /// HasData and allows ImportData to run.
        /// </summary>
        private const string DataFolder = "Data";

        /// <summary>
        /// Only descriptors of these categories are offered for export. SolutionConfigDocument is
        /// not listed; ExportProject appends it separately whenever the project has one.
        /// </summary>
        private static readonly string[] ExportCategories = new[] {"Folder", "DataSource", "Record", "MetricPool", "MetricDerived", "MetricProcess", "MetricForecast", "OlapMetricDocument", "MetricGroup", "TranslationTable", "View", "Report", "ExecutionPlan", "Process", "Parameter", "Constant", "FileProviderTemplate", "FileProviderBatch", "FileProviderDownloaderServer", "FileProviderDownloaderTask", "MetricAlert", "RecordAlert", "ProcessAlert", "Regression", "FilterPeerGroup", "GriverGroup", "TitleColors", "Company.ConfigurationSettings" };
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CommonDataProvider));
        private ServiceProvider ServiceProvider { get; set; }
        /// <summary>
        /// Pseudo-category for synthetic descriptors that stand for one locale each; no stored
        /// document exists for them, and they are matched by their CultureInfo English name rather
        /// than by id.
        /// </summary>
        private const string LanguageCategory = "Language";

        internal ImportExportProvider(ServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns the first solution configuration descriptor, or null when the project has none.
        /// </summary>
        internal DocumentDescriptor GetSolutionConfiguration(ComponentToken token)
        {
            return ServiceProvider.LoadAllDescriptors(token, new[] {"SolutionConfigDocument"}).FirstOrDefault();
        }

        /// <summary>
        /// Builds the selectable export list: stored documents of the export categories, each with
        /// the ids it depends on, followed by one Language entry per non-default locale.
        /// </summary>
        internal List<ExportDocument> GetExportDocuments(ComponentToken token)
        {
            try
            {
                Logger.DebugFormat("Getting references... Component token: {0}", token);
                ServiceProvider.GetSession(token.SessionId);
                var project = ServiceProvider.GetProjectHolder(token);
                // Maps a document id to the ids of the documents it uses; the lists travel with
                // each ExportDocument.
                var references = GetReferences(project);
                var documents = new List<ExportDocument>();
                foreach (var descriptor in ServiceProvider.LoadAllDescriptors(token, ExportCategories))
                {
                    documents.Add(new ExportDocument(descriptor, references.GetValueOrDefault(descriptor.Id)));
                }
                // Skip(1) drops the first supported language, which this code treats as the
                // project default. For supported languages "en-us", "de-de" and "fr-fr" the result
                // gains two entries, named "German (Germany)" and "French (France)".
                documents.AddRange(GetLocales(project.LocalizationTables.SupportedLanguages.Skip(1)));
                return documents;
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't get references.", ex);
                throw;
            }
        }

        private IEnumerable<ExportDocument> GetLocales(IEnumerable<string> languages)
        {
            var documents = new List<ExportDocument>();
            foreach (var language in languages)
            {
                // A fresh Guid is generated on every call, so these ids differ between calls;
                // AddLanguageItem and ImportLocalizationTables therefore identify languages by the
                // descriptor Name.
                var descriptor = new DocumentDescriptor(Guid.NewGuid(), LanguageCategory, new CultureInfo(language).EnglishName, false);
                documents.Add(new ExportDocument(descriptor, new List<Guid>()));
            }
            return documents;
        }

        /// <summary>
        /// Reads every row of TBLDOCUMENTREFERENCES and groups the used document ids under the
        /// document that uses them.
        /// </summary>
        private static Dictionary<Guid, List<Guid>> GetReferences(ProjectStorageHolder project)
        {
            // Metric and data source table descriptors are child documents; usages maps each child
            // id to its owning ParentId. ToDictionary throws if two descriptors share an id.
            var descriptors = project.Work.LoadDescriptors("MetricStandard", "MetricOlap", "DataSourceTable");
            var usages = descriptors.ToDictionary(descriptor => descriptor.Id, descriptor => descriptor.ParentId);
            Dictionary<Guid, List<Guid>> dependents = new Dictionary<Guid, List<Guid>>();
            // Column 0 is USEDINDOCUMENTID (the dependent document) and column 1 is DOCUMENTID
            // (the used one), in the order given to the Select.
            using (var reader = DatabaseManager.SQLQueryExecutor.ExecuteReader(project.Work.ConnectionInformation, new Select("TBLDOCUMENTREFERENCES", "USEDINDOCUMENTID", "DOCUMENTID")))
            {
                while (reader.Read())
                {
                    var dependentId = new Guid(reader.GetValue(0).ToString());
                    var usedId = new Guid(reader.GetValue(1).ToString());
                    var values = dependents.GetOrAdd(dependentId, () => new List<Guid>());
                    values.Add(usedId);
                    Guid parent;
                    // When the used document is a child, its parent is added too, so the
                    // dependency on the owning document shows up. Example: report R uses metric M
                    // whose ParentId is pool P, so R maps to [M, P]; two metrics of the same pool
                    // add P twice.
                    if (usages.TryGetValue(usedId, out parent))
                    {
                        values.Add(parent);
                    }
                }
            }
            return dependents;
        }

        /// <summary>
        /// Returns the path of the written zip archive. A null descriptor list means the whole
        /// exportable set; a non-null list is modified, because the solution configuration is
        /// appended to it.
        /// </summary>
        internal string ExportProject(ComponentToken token, List<DocumentDescriptor> descriptors, bool exportData)
        {
            try
            {
                Logger.DebugFormat("Exporting project data... Component token: {0}", token);
                var session = ServiceProvider.GetSession(token.SessionId);
                var project = ServiceProvider.GetProjectHolder(token);
                var data = new ProjectExportData
                {
                    Date = DateTime.Now,
                    User = string.IsNullOrEmpty(session.User.Name) ? session.User.ID : session.User.Name,
                    Project = project.Project.Name,
                    ProjectVersion = "5.1.110666",
                    ProjectDataVersion = "5.1.110575",
                    LocalizationTables = new Dictionary<string, Dictionary<string, string>>(),
                    Documents = new List<ExportDocument>()
                };
                var references = GetReferences(project);
                var dataTables = new List<string>();

                if (descriptors == null)
                {
                    // This default list includes the synthetic Language entries, so every
                    // non-default locale is exported as well.
                    descriptors = GetExportDocuments(token).Select(document => document.Descriptor).ToList();
                }
                var configurationDescriptor = GetSolutionConfiguration(token);
                if (configurationDescriptor != null)
                {
                    // Whenever the project has a solution configuration it is exported, whatever
                    // the caller selected.
                    descriptors.Add(configurationDescriptor);
                }

                var localizationTables = new LocalizationTables(project.Project, project.LocalizationTables.SupportedLanguages);
                // Language items have to be added before FillExportDocuments runs, because the
                // static translation table export reads data.LocalizationTables.Keys to decide
                // which locales to load.
                descriptors.Where(descriptor => descriptor.Category == LanguageCategory).ForEach(descriptor => AddLanguageItem(data, descriptor, localizationTables));

                // Besides filling data.Documents, this collects the backing table names into
                // dataTables and returns the ids of every exported container, which the data
                // export uses.
                var documentIds = FillExportDocuments(token, descriptors, project, data, dataTables, references);

                // The data-contract serialized bytes become the Project_*.xml file inside the
                // export folder.
                var zippedBytes = TypeConversion.SerializeDataContract(data);
                // Several documents can name the same table, so the names are deduplicated before
                // the database export.
                return ExportData(project, exportData, zippedBytes, new HashSet<string>(dataTables.Distinct()), documentIds);
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't export project data.", ex);
                throw;
            }
        }

        internal Guid ExportProjectData(ComponentToken token, List<DocumentDescriptor> descriptors, bool exportData)
        {
            // Runs the export, caches the archive path and returns the cache key, so a caller can
            // fetch the path later by that key.
            return ServiceProvider.SetCachedValue(ExportProject(token, descriptors, exportData));
        }

        /// <summary>
        /// Walks the descriptors in order and adds each found container to data.Documents only
        /// once. DataSource and OlapMetricDocument containers also pull in their child containers,
        /// which are not part of ExportCategories.
        /// </summary>
        private HashSet<Guid> FillExportDocuments(ComponentToken token, List<DocumentDescriptor> descriptors, ProjectStorageHolder project, ProjectExportData data, List<string> dataTables, Dictionary<Guid, List<Guid>> references)
        {
            var documentIds = new HashSet<Guid>();
            var containers = project.Work.GetContainers("DataSourceTable", "MetricOlap");
            // Child containers are grouped by ParentId; each dictionary value is the grouping of
            // one parent's children.
            var sourceData = containers.GroupBy(container => container.Descriptor.ParentId).ToDictionary(grouping => grouping.Key);
            foreach (var descriptor in descriptors)
            {
                if (descriptor.Category == LanguageCategory)
                {
                    // Language entries have no stored container; AddLanguageItem has already
                    // handled them.
                    continue;
                }

                var document = project.Work.GetContainerById(descriptor.Id, descriptor.Name);
                if (document == null)
                {
                    // Descriptors whose container cannot be found are skipped without any message.
                    continue;
                }
                var attributes = document.Descriptor.FindAttributes("TableName");
                // TableName attributes name the database tables behind the document. They are
                // collected even when the document was already added, so duplicates are possible
                // and are removed later.
                dataTables.AddRange(attributes.Select(attribute => attribute.Value));
                // A descriptor can occur twice, for example a selected solution configuration that
                // ExportProject also appended, so ids already exported are skipped.
                if (!documentIds.Contains(descriptor.Id))
                {
                    documentIds.Add(descriptor.Id);
                    var export = new ExportDocument(document.Descriptor, document.Data,
                        references.GetValueOrDefault(descriptor.Id))
                    {
                        TranslationTableElements = GetTranslationTableElements(token, document, data.LocalizationTables.Keys)
                    };
                    data.Documents.Add(export);
                }
                if (document.Descriptor.Category == "Report")
                {
                    // Reports also need the rows of this table in the data export.
                    dataTables.Add("ReporUserSubscriptions");
                }
                else if (document.Descriptor.Category == "DataSource" ||
                         document.Descriptor.Category == "OlapMetricDocument")
                {
                    // Looks up the children grouped by this document's id. They are exported with
                    // null references and only once, even when two parents list the same child id.
                    var documentsToSave = sourceData.GetValueOrDefault(document.Id);
                    if (documentsToSave != null)
                    {
                        foreach (var container in documentsToSave)
                        {
                            if (!documentIds.Contains(container.Id))
                            {
                                documentIds.Add(container.Id);
                                data.Documents.Add(new ExportDocument(container.Descriptor,
                                    container.Data, null));
                            }
                        }
                    }
                }
            }
            return documentIds;
        }

        /// <summary>
        /// Adds the translation map of one selected language, found by matching the descriptor Name
        /// against each supported culture's English name.
        /// </summary>
        private static void AddLanguageItem(ProjectExportData data, DocumentDescriptor descriptor, LocalizationTables localizationTables)
        {
            var language = localizationTables.SupportedLanguages.FirstOrDefault(s => new CultureInfo(s).EnglishName == descriptor.Name);
            // Nothing is added when no supported culture matches the name or when UseLocale
            // returns false for it.
            if (!string.IsNullOrEmpty(language) && localizationTables.SupportedLanguages.UseLocale(language))
            {
                // Copies the map, keyed by culture name such as "de-de", so the export does not
                // share the live translation table.
                data.LocalizationTables[language] = new Dictionary<string, string>(localizationTables.GetTranslationMap(language));
            }
        }

        /// <summary>
        /// For a static translation table, the key string.Empty holds the default-culture elements
        /// and each locale key holds that locale's elements. Example: locales {"de-de"} gives the
        /// keys "" and "de-de". Any other document gives an empty dictionary.
        /// </summary>
        private Dictionary<string, List<TranslationTableElement>> GetTranslationTableElements(ComponentToken token, DocumentContainer container, IEnumerable<string> locales)
        {
            var localizationTablesElements = new Dictionary<string, List<TranslationTableElement>>();

            if (container.Descriptor.Category == "TranslationTable" 
                && TranslationTable.GetTableKind(container.Descriptor) == ETranslationTableKind.Static)
            {
                var document = new Identifier(container.Descriptor.Id, container.Descriptor.Name);
                localizationTablesElements[string.Empty] = ServiceProvider.DocumentProvider.LoadDimension(token, document);
                foreach (var locale in locales)
                {
                    localizationTablesElements[locale] = ServiceProvider.DocumentProvider.LoadDimension(token, document, locale);
                }
            }
            
            return localizationTablesElements;
        }

        /// <summary>
        /// Writes the export folder and zips it. Table data is written under Data only when
        /// exportData is true, using a converter built from the exported document ids.
        /// </summary>
        private string ExportData(ProjectStorageHolder project, bool exportData, byte[] data, IEnumerable<string> dataTables, HashSet<Guid> documentIds)
        {
            DirectoryInfo currentExportDirectory = GetImportExportDirectory(project);
            string currentExportName = currentExportDirectory.Name;

            if (exportData)
            {
                DirectoryInfo currentExportDataDirectory = currentExportDirectory.CreateSubdirectory(DataFolder);
                var provider = new ImportExportDatabaseProvider();
                provider.ExportDatabase(project.Work.GetDataConnection(), currentExportDataDirectory.FullName, dataTables, new DataImportExportConverter(documentIds));
            }

            // The project file is the only file at the folder root. Import takes the first file it
            // finds in the extracted root, so adding another top-level file here would make that
            // choice unreliable.
            FileDataProvider.SaveFile(Path.Combine(currentExportDirectory.FullName, "Project_{0}.xml".FormatWith(ReplaceIllegalCharacters(project.Project.Name))), data);
            // The archive is written beside the folder, in the ImportExports directory, and the
            // folder is then deleted.
            return ZipData(currentExportDirectory.Parent.FullName, currentExportName);
        }
        
        private static string ReplaceIllegalCharacters(string value)
        {
            // Collects every character that is invalid in file names or paths; each match is
            // replaced by an underscore. For example, "Sales/Q1:Plan" becomes "Sales_Q1_Plan"
            // where '/' and ':' are invalid.
            string invalid = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            // Regex.Escape keeps characters such as the backslash from being read as regex syntax
            // inside the character class.
            var regex = new Regex("[{0}]".FormatWith(Regex.Escape(invalid)));
            return regex.Replace(value, "_");
        }

        /// <summary>
        /// Export and import both use this to get a folder named after the project and the current
        /// time to the second, under FileParserSampleDirectory/ImportExports; the folder is created
        /// if it does not exist.
        /// </summary>
        private static DirectoryInfo GetImportExportDirectory(ProjectStorageHolder project)
        {
            string currentExportName = string.Format("Project_{0}_{1}", ReplaceIllegalCharacters(project.Project.Name), DateTime.Now.ToString("MM.dd.yyyy HH-mm-ss"));
            string currentExportDirectoryPath = Path.Combine(project.Project.FileParserSampleDirectory, "ImportExports", currentExportName);
            var currentExportDirectory = new DirectoryInfo(currentExportDirectoryPath);
            if (!currentExportDirectory.Exists)
            {
                currentExportDirectory.Create();
            }
            return currentExportDirectory;
        }

        private string ZipData(string exportDirectoryPath, string currentExportName)
        {
            string archivePath = Path.Combine(exportDirectoryPath, String.Format("{0}.zip", currentExportName));
            string currentExportDataDirectoryPath = Path.Combine(exportDirectoryPath, currentExportName);
            try
            {
                // A failed zip is only logged. The folder is still deleted and the archive path is
                // still returned, even though no archive may exist at that path.
                ZipFile.CreateFromDirectory(currentExportDataDirectoryPath, archivePath);
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Couldn't zip export. {0}", ex);
            }
            try
            {
                // Deletes the whole export folder, including the Data subfolder; a failure here is
                // also only logged.
                Directory.Delete(currentExportDataDirectoryPath, true);
            }
            catch (Exception ex)
            {
                Logger.WarnFormat("Couldn't delete temp folder. {0}", ex);
            }

            return archivePath;
        }

        /// <summary>
        /// Unzips the uploaded archive into a new timestamped folder and returns that folder. Any
        /// extraction failure is turned into a user-type InsightException about the file format.
        /// </summary>
        public DirectoryInfo ExtractImport(ComponentToken token, string filePath)
        {
            ProjectStorageHolder project = ServiceProvider.GetProjectHolder(token);
            DirectoryInfo importDirectory = GetImportExportDirectory(project);
            try
            {
                ZipFile.ExtractToDirectory(filePath, importDirectory.FullName);
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't unzip import file.", ex);
                throw new InsightException("Import file has incorrect format.", InsightExceptionType.User);
            }
            return importDirectory;
        }

        /// <summary>
        /// Builds the import preview. The outer catch also catches its own InsightExceptions, so
        /// any failure is logged and returns an empty ProjectImportData instead of throwing.
        /// </summary>
        public ProjectImportData GetProjectImportData(ComponentToken token, string filePath)
        {
            try
            {
                Logger.DebugFormat("Getting import project data... Component token: {0}", token);
                var importDirectory = ExtractImport(token, filePath);
                // The first file in the extracted root is taken to be the project file, matching
                // how ExportData lays out the folder.
                var exportFile = importDirectory.GetFiles().FirstOrDefault();
                if (exportFile == null)
                {
                    Logger.Warn("There is no project export.");
                    throw new InsightException("Project import file is not found.", InsightExceptionType.User);
                }
                // Supplies HasData and ImportPath; the caller sends ImportPath back in
                // ImportProjectOptions to run the import.
                var projectImportData = GetProjectImportData(importDirectory);
                ProjectExportData exportData;
                try
                {
                    exportData = TypeConversion.DeserializeDataContract<ProjectExportData>(File.ReadAllBytes(exportFile.FullName));
                }
                catch (Exception ex)
                {
                    Logger.Error("Couldn't read project import file.", ex);
                    throw new InsightException("Project import file has incorrect format.", InsightExceptionType.User);
                }
                // Data source tables and OLAP metrics are left out of the choices because
                // GetDocumentsToSave imports them together with their parent.
                projectImportData.Documents = exportData.Documents.Where(document => (document.Descriptor.Category != "DataSourceTable") && (document.Descriptor.Category != "MetricOlap")).ToList();
                // Language entries are rebuilt with new ids from the exported locale keys, and at
                // import time they are matched by English name.
                projectImportData.Documents.AddRange(GetLocales(exportData.LocalizationTables.Keys));
                return projectImportData;
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't get import project data.", ex);
                return new ProjectImportData();
            }
        }

        /// <summary>
        /// HasData is true when the extracted folder contains a Data subfolder.
        /// </summary>
        public ProjectImportData GetProjectImportData(DirectoryInfo importDirectory)
        {
            return new ProjectImportData
            {
                HasData = importDirectory.GetDirectories(DataFolder).Length > 0,
                ImportPath = importDirectory.FullName,
            };
        }

        /// <summary>
        /// Runs in this order: locales, then documents, then table data. Locales must come first
        /// because the locales they return decide which translation-table locales are saved. Only
        /// an exception reaching the outer catch, or a missing project file, sets IsFailed.
        /// </summary>
        public ProjectImportResult ImportProjectData(ComponentToken token, ImportProjectOptions importOptions)
        {
            try
            {
                Logger.DebugFormat("Getting import project data... Component token: {0}", token);
                var session = ServiceProvider.GetSession(token.SessionId);
                var project = ServiceProvider.GetProjectHolder(token);
                // The folder comes from a previous GetProjectImportData call through ImportPath.
                var importDirectory = new DirectoryInfo(importOptions.ImportPath);
                var exportFile = importDirectory.GetFiles().FirstOrDefault();
                if (exportFile == null)
                {
                    Logger.Warn("There is no project export.");
                    return new ProjectImportResult
                    {
                        IsFailed = true,
                        Messages = new List<string> {"There is no project export."}
                    };
                }

                var exportData = TypeConversion.DeserializeDataContract<ProjectExportData>(File.ReadAllBytes(exportFile.FullName));
                // An export without a translation map gets an empty one, so the loops over its
                // keys do not fail on null.
                if (exportData.LocalizationTables == null)
                {
                    exportData.LocalizationTables = new Dictionary<string, Dictionary<string, string>>();
                }

                var result = new ProjectImportResult();
                var importedLocales = ImportLocalizationTables(project, session, exportData, importOptions, result);
                var importTables = new List<string>();
                var plans = new List<ExecutionPlan>();
                var documentIds = ImportDocuments(token, session, project, exportData, importOptions, importTables, importedLocales, plans, result);
                // Data is imported only when requested and a Data folder exists. importTables was
                // filled while documents were saved.
                if (importOptions.ImportData && importDirectory.GetDirectories(DataFolder).Length > 0)
                {
                    ImportData(project, importDirectory, new HashSet<string>(importTables.Distinct()), documentIds, result);
                }
                if (plans.Count > 0)
                {
                    // Plans is set only when execution plans were imported.
                    result.Plans = plans;
                }
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error("Couldn't get import project data.", ex);
                return new ProjectImportResult
                {
                    IsFailed = true,
                    Messages = new List<string> { ex.Message }
                };
            }
        }

        /// <summary>
        /// Adds the exported locales that were selected to the project settings and imports their
        /// translations; returns the locales it handled, or an empty list if saving the settings
        /// fails.
        /// </summary>
        private List<string> ImportLocalizationTables(ProjectStorageHolder project, Session session, ProjectExportData exportData, ImportProjectOptions importOptions, ProjectImportResult importResult)
        {
            // A null Documents list means every exported locale is imported; otherwise only
            // languages whose English names were selected are imported.
            var importLanguages = importOptions.Documents != null ? importOptions.Documents.Where(descriptor => descriptor.Category == LanguageCategory).Select(descriptor => descriptor.Name).ToHashSet() : null;
            var settings = project.Work.LoadOrCreateDocument<ConfigurationSettings>();
            if (settings.SupportedLanguages.Count == 0)
            {
                // Guarantees a first entry, because the first supported language is treated as the
                // default and is never imported over.
                settings.SupportedLanguages.Add("en-us");
            }
            string defaultLanguage = settings.SupportedLanguages.FirstOrDefault();
            var languagesToAdd = new List<string>();
            foreach (string language in exportData.LocalizationTables.Keys)
            {
                // Example: settings ["en-us"], exported keys ["en-us", "de-de"], selection
                // {"German (Germany)"} gives languagesToAdd ["de-de"]. A language already in the
                // settings is still returned, and its translations are updated.
                if (defaultLanguage != language && (importLanguages == null || importLanguages.Contains(new CultureInfo(language).EnglishName)))
                {
                    languagesToAdd.Add(language);
                    if (!settings.SupportedLanguages.Contains(language))
                    {
                        settings.SupportedLanguages.Add(language);
                    }
                }
            }
            try
            {
                // The settings are saved before any table is touched. If saving fails, no
                // translations are imported and the empty return also stops static
                // translation-table locales from being saved.
                project.Work.SaveDocument(settings, session.User);
            }
            catch (Exception ex)
            {
                string error = string.Format("Couldn't save locales.");
                Logger.InfoFormat("{0}{1}{2}", error, Environment.NewLine, ex);
                importResult.Messages.Add(error);
                return new List<string>();
            }
            var localizationTables = new LocalizationTables(project.Project, settings.SupportedLanguages);
            foreach (string language in languagesToAdd)
            {
                Dictionary<string, string> translations;
                if (exportData.LocalizationTables.TryGetValue(language, out translations))
                {
                    try
                    {
                        // A failure for one locale is logged and reported as a message, and the
                        // other locales still run.
                        localizationTables.UpdateTables(language, translations);
                    }
                    catch (Exception ex)
                    {
                        string error = string.Format("Couldn't import localization table for locale '{0}'.", language);
                        Logger.InfoFormat("{0}{1}{2}", error, Environment.NewLine, ex);
                        importResult.Messages.Add(error);
                    }
                }
            }
            // Refreshes the project holder's localization tables with the new language list so
            // later steps see the added locales.
            project.LocalizationTables.Update(settings.SupportedLanguages, true);
            return languagesToAdd;
        }

        /// <summary>
        /// Loads the exported table data, limited by the converter to the tables and documents
        /// saved in this import.
        /// </summary>
        private void ImportData(ProjectStorageHolder project, DirectoryInfo importDirectory, HashSet<string> importTables, HashSet<Guid> importDocuments, ProjectImportResult importResult)
        {
            try
            {
                var dataImportExportConverter = new DataImportExportConverter(importTables, importDocuments);
                new ImportExportDatabaseProvider().ImportDatabase(project.Work.GetDataConnection(), Path.Combine(importDirectory.FullName, DataFolder), dataImportExportConverter, true, importResult);
            }
            catch
            {
                importResult.Messages.Add("Couldn't import data.");
            }
        }

        /// <summary>
        /// Chooses, version-updates and saves the documents, then returns the ids that were saved.
        /// When the imported solution configuration points to a different data source than the
        /// project's current one, and that imported source was saved, the current data source is
        /// deleted.
        /// </summary>
        private HashSet<Guid> ImportDocuments(ComponentToken token, Session session, ProjectStorageHolder project, ProjectExportData exportData, ImportProjectOptions importOptions, List<string> importTables, List<string> locales, List<ExecutionPlan> plans, ProjectImportResult importResult)
        {
            // Null means every exported document is imported.
            var importDocuments = importOptions.Documents != null ? importOptions.Documents.Select(descriptor => descriptor.Id).ToHashSet() : null;
            var documentsToSave = GetDocumentsToSave(project, exportData, importOptions, importDocuments);
            // Every document goes through XMLVersionUpdater with the version recorded in the
            // export before any of them is deserialized.
            var documents = UpdateDocuments(documentsToSave, exportData.ProjectVersion, project.Work);
            // Must run before GetDataConnectionInfo, so that a solution configuration without its
            // data source cannot trigger the connection takeover or the deletion below.
            RemoveSolutionConfigIfNeeded(documents);
            var dataConInfo = GetDataConnectionInfo(token, documents);
            var savedDocumentIds = SaveDocuments(token, session, project, documents, importTables, locales, plans, importResult, dataConInfo);
            // Key is the data source id of the imported configuration and Value is the project's
            // current data source. Example: imported source A, current source B with A saved, so B
            // is deleted after A has taken over B's connection.
            if (dataConInfo.Key != Guid.Empty && dataConInfo.Key != dataConInfo.Value.Id && savedDocumentIds.Contains(dataConInfo.Key))
            {
                ServiceProvider.DocumentProvider.DeleteDocument(token, dataConInfo.Value.Id, false);
            }
            return savedDocumentIds;
        }

        /// <summary>
        /// Drops the imported solution configuration when the data source it points to is not among
        /// the documents being saved.
        /// </summary>
        private void RemoveSolutionConfigIfNeeded(List<KeyValuePair<DocumentContainer, ExportDocument>> documents)
        {
            var builder = new DocumentHandler();
            // FirstOrDefault on a list of KeyValuePair structs returns a default pair whose Key is
            // null when nothing matches, which is why Key is tested rather than the pair.
            var containerPair = documents.FirstOrDefault(doc => doc.Value.Descriptor.Category == "SolutionConfigDocument");
            var solutionConfigDocContainer = containerPair.Key;
            if (solutionConfigDocContainer != null)
            {
                var solutionConfigDoc = (SolutionConfiguration)builder.DeserializeDocument(solutionConfigDocContainer);
                var dataSourcePair = documents.FirstOrDefault(doc => doc.Value.Descriptor.Id == solutionConfigDoc.DataSource.Id);
                if (dataSourcePair.Key == null)
                {
                    // Remove finds the pair by value equality of its Key and Value, the same
                    // references that FirstOrDefault returned.
                    documents.Remove(containerPair);
                }
            }
        }

        /// <summary>
        /// Returns the data source id of the imported configuration paired with the data source the
        /// current project configuration uses, or (Guid.Empty, null) when either one is missing.
        /// </summary>
        private KeyValuePair<Guid, DataSource> GetDataConnectionInfo(ComponentToken token, List<KeyValuePair<DocumentContainer, ExportDocument>> documents)
        {
            var builder = new DocumentHandler();
            var containerPair = documents.FirstOrDefault(doc => doc.Value.Descriptor.Category == "SolutionConfigDocument");
            var solutionConfigDocContainer = containerPair.Key;
            if (solutionConfigDocContainer != null)
            {
                var solutionConfigDoc = (SolutionConfiguration) builder.DeserializeDocument(solutionConfigDocContainer);
                var oldDataSourceId = solutionConfigDoc.DataSource.Id;
                // Loads the project's existing solution configuration, before any imported one is
                // saved, so its data source still names the current connection.
                var solutionConfigDocument = ServiceProvider.DocumentProvider.LoadDocumentsByCategory(token, "SolutionConfigDocument").FirstOrDefault();
                if (solutionConfigDocument != null && solutionConfigDocument is SolutionConfiguration)
                {
                    var ds = ServiceProvider.DocumentProvider.LoadDocumentsByCategory(token, "DataSource")
                        .FirstOrDefault(ds1 => ds1.Id == ((SolutionConfiguration) solutionConfigDocument).DataSource.Id);
                    if (ds != null)
                    {
                        return new KeyValuePair<Guid, DataSource>(oldDataSourceId, (DataSource) ds);
                    }
                }
            }
            return new KeyValuePair<Guid, DataSource>(Guid.Empty, null);
        }

        /// <summary>
        /// Wraps each export document in a DocumentContainer while keeping the original alongside
        /// it, so the translation-table elements stay reachable after the update.
        /// </summary>
        private List<KeyValuePair<DocumentContainer, ExportDocument>> UpdateDocuments(List<ExportDocument> documentsToSave, string version, IDocumentStorage work)
        {
            var documents = documentsToSave.Select(document => new KeyValuePair<DocumentContainer, ExportDocument>(new DocumentContainer(document.Descriptor, document.Data), document)).ToList();
            var updater = new XMLVersionUpdater(version, work);
            // Only the containers are passed to the updater; the same container objects stay in
            // the returned pairs, which later deserialization reads.
            updater.UpdateDocuments(documents.Select(document => document.Key).ToList());
            return documents;
        }
        
        /// <summary>
        /// Saves the pairs in order. A failure on one document is logged and reported, and the rest
        /// continue. Folders are saved as plain descriptors and are not added to the returned ids,
        /// so they never limit the data import.
        /// </summary>
        private HashSet<Guid> SaveDocuments(ComponentToken token, Session session, ProjectStorageHolder project, List<KeyValuePair<DocumentContainer, ExportDocument>> documentsToSave, List<string> importTables, List<string> locales, List<ExecutionPlan> plans, ProjectImportResult importResult, KeyValuePair<Guid, DataSource> dataConInfo)
        {
            var documentManipulator = ServiceProvider.DocumentProvider;
            var savedDocumentsId = new HashSet<Guid>();
            var builder = new DocumentHandler();
            foreach (var pair in documentsToSave)
            {
                DocumentContainer container = pair.Key;
                try
                {
                    if (container.Descriptor.Category == "Folder")
                    {
                        DocumentDescriptor temp;
                        // IsNew depends on whether a descriptor with this id already exists, so
                        // the save either creates the folder or updates it.
                        container.Descriptor.IsNew = !project.Work.TryGetDescriptor(container.Descriptor.Id, out temp);
                        project.Work.SaveDocument(container.Descriptor, session.User);
                    }
                    else
                    {
                        var savedDocument = builder.DeserializeDocument(container);
                        var accessInfo = DocumentHandler.GetAccessInfo(container.Descriptor.Category);
                        // The imported data source named by the incoming configuration takes the
                        // connection of the project's current data source, so the target keeps its
                        // own database connection.
                        if (savedDocument.Id == dataConInfo.Key)
                        {
                            ((DataSource) savedDocument).Connection = dataConInfo.Value.Connection;
                        }
                        // Categories that can hold data are checked first, and the table updates
                        // from that check are applied together with the save; other categories are
                        // stored directly.
                        if (accessInfo.CanSaveData)
                        {
                            var checkResponse = documentManipulator.CheckDocumentBeforeSave(token, savedDocument, new CheckDocumentAdditionParameters(), false);
                            documentManipulator.UpdateTablesAndSave(token, checkResponse.Updates, savedDocument);
                        }
                        else
                        {
                            project.Work.SaveDocument(savedDocument, session.User);
                        }
                        // Collects table names the same way as the export, so ImportData loads
                        // only the tables of saved documents.
                        importTables.AddRange(container.Descriptor.FindAttributes("TableName").Select(attribute => attribute.Value));
                        if (container.Descriptor.Category == "Report")
                        {
                            importTables.Add("ReporUserSubscriptions");
                        }
                        if (container.Descriptor.Category == "ExecutionPlan")
                        {
                            plans.Add(savedDocument as ExecutionPlan);
                        }
                        savedDocumentsId.Add(savedDocument.Id);
                        // Runs after the document exists, so the static table elements can be
                        // written against its id.
                        SaveTranslationTableElements(token, importResult, savedDocument, pair.Value.TranslationTableElements, locales, container, importResult);
                    }
                }
                catch (Exception ex)
                {
                    string error = string.Format("Couldn't import object '{0}' (Id='{1}'), Category='{2}'.", container.Name, container.Id, container.Descriptor.Category);
                    Logger.InfoFormat("{0}{1}{2}", error, Environment.NewLine, ex);
                    importResult.Messages.Add(error);
                }
            }
            return savedDocumentsId;
        }

        /// <summary>
        /// Writes the exported elements of a static translation table: first each imported locale
        /// that has elements, then the default culture stored under string.Empty. Locales that
        /// ImportLocalizationTables did not return are skipped, even when the export contains
        /// elements for them.
        /// </summary>
        private void SaveTranslationTableElements(ComponentToken token, ProjectImportResult importResult, IIdentifiable savedDocument, Dictionary<string, List<TranslationTableElement>> translationTableElements, IEnumerable<string> locales, DocumentContainer documentContainer, ProjectImportResult projectImportResult)
        {
            var document = savedDocument as TranslationTable;
            if (document != null &&
                document.TableKind == ETranslationTableKind.Static &&
                translationTableElements != null &&
                translationTableElements.Count > 0)
            {
                foreach (var locale in locales)
                {
                    List<TranslationTableElement> elements;
                    if (translationTableElements.TryGetValue(locale, out elements))
                    {
                        try
                        {
                            // The document's current items are passed with the exported elements
                            // for that locale.
                            ServiceProvider.DocumentProvider.UpdateDimensionForLocale(token, new Identifier(savedDocument.Id, savedDocument.Name), document.Items.ToList(), elements, locale);
                        }
                        catch (Exception ex)
                        {
                            var error = string.Format("Couldn't save static localization translation table elements for '{0}' (Id='{1}'), locale = {2}.", documentContainer.Name, documentContainer.Id, locale);
                            Logger.InfoFormat("{0}{1}{2}", error, Environment.NewLine, ex);
                            importResult.Messages.Add(error);
                        }
                    }
                }

                List<TranslationTableElement> translationTableElementsDefultCulture;
                if (translationTableElements.TryGetValue(string.Empty, out translationTableElementsDefultCulture))
                {
                    try
                    {
                        ServiceProvider.DocumentProvider.UpdateDimension(token, new Identifier(savedDocument.Id, savedDocument.Name), document.Items.ToList(), translationTableElementsDefultCulture);
                    }
                    catch (Exception ex)
                    {
                        var error = string.Format("Couldn't save static translation table elements for '{0}' (Id='{1}').", documentContainer.Name, documentContainer.Id);
                        Logger.InfoFormat("{0}{1}{2}", error, Environment.NewLine, ex);
                        importResult.Messages.Add(error);
                    }
                }
            }

        }

        /// <summary>
        /// Chooses which export documents to save. Unless Overwrite is set, a document that already
        /// exists with the same id, name and category is skipped. Each chosen DataSource or
        /// OlapMetricDocument brings its child documents, and the solution configuration is always
        /// appended when the export contains one.
        /// </summary>
        private static List<ExportDocument> GetDocumentsToSave(ProjectStorageHolder project, ProjectExportData exportData, ImportProjectOptions importOptions, HashSet<Guid> documentIds)
        {
            var documentsToSave = new List<ExportDocument>();
            // Groups every exported document by ParentId. Example: data source D with tables T1
            // and T2 gives sourceData[D.Id] = {T1, T2}.
            var sourceData = exportData.Documents.GroupBy(document => document.Descriptor.ParentId).ToDictionary(grouping => grouping.Key);
            foreach (var document in exportData.Documents)
            {
                if (documentIds == null || documentIds.Contains(document.Descriptor.Id))
                {
                    if (!importOptions.Overwrite)
                    {
                        IIdentifiable savedDocument;
                        if (project.Work.TryLoadDocument(document.Descriptor.Id, document.Descriptor.Name, out savedDocument, document.Descriptor.Category))
                        {
                            continue;
                        }
                    }
                    documentsToSave.Add(document);
                    if (document.Descriptor.Category == "DataSource" ||
                         document.Descriptor.Category == "OlapMetricDocument")
                    {
                        var documentsToAdd = sourceData.GetValueOrDefault(document.Descriptor.Id);
                        if (documentsToAdd != null)
                        {
                            // Children are added without the existence check, so with Overwrite
                            // off, existing child documents are saved again under their parent.
                            documentsToSave.AddRange(documentsToAdd);
                        }
                    }
                }
            }
            var configurationDoc = exportData.Documents.FirstOrDefault(doc => doc.Descriptor.Category == "SolutionConfigDocument");
            if (configurationDoc != null)
            {
                // Added regardless of selection and Overwrite; RemoveSolutionConfigIfNeeded later
                // drops it if its data source is not among the documents.
                documentsToSave.Add(configurationDoc);
            }
            return documentsToSave;
        }
    }
}
