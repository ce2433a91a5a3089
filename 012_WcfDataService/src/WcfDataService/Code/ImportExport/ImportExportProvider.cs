/*
 * Exports a project's documents, localization tables, configuration and, optionally, its database
 * tables into a zip archive, and imports such archives back into a project's document storage and
 * data database. Export collects descriptors with their reference lists, serializes them into one
 * ProjectExportData XML file, writes table data into a Data subfolder, and zips the folder under
 * the import/export path. Import extracts the archive and passes the XML through
 * ProjectExportUpdater. Inside one transaction it then applies configuration and localization,
 * then documents ordered by their references, then table data; geo tables and localization
 * settings follow. Long imports run on the thread pool and report through a ProjectImportResult
 * cached under its id, which callers poll and receive as deep-cloned snapshots. Further entry
 * points handle solution bundles, geo data and multi-tenant imports that start one project import
 * per tenant.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Exceptions;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.FileStorage;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataDefs.Reports;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DatabaseUpdater.UpdateScripts;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.ImportExport.Toolkit.SerializerEngine;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.InsightDataBaseManager.Authentication;
using IxbeDor.Insight.Storage.Repository;
using log4net;
using WcfDataService.Code.Projects;

namespace WcfDataService.Code.ImportExport
{
  /// <summary>
  /// Instance state is the service provider, the in-memory import result cache, the time of the
  /// last progress write and the import source provider. Export and import folders are created
  /// fresh for each call.
  /// </summary>
  internal class ImportExportProvider
  {
    /// <summary>
    /// Every operation here goes through this for sessions, project holders, descriptors, file
    /// settings, temp-file storage and the login service.
    /// </summary>
    private WebServiceProvider ServiceProvider { get; set; }

    internal ImportExportProvider(WebServiceProvider serviceProvider)
    {
      ServiceProvider = serviceProvider;
    }

    /// <summary>
    /// Categories whose descriptors GetExportDocuments offers for export. Language entries and the
    /// configuration settings entry are added to that list separately. DataSourceTable and
    /// MetricOlap children are pulled in through their parents during export.
    /// </summary>
    static readonly string[] ExportCategories = {
      "Folder", "DataSource", "Record", "MetricPool", "MetricDerived", "MetricProcess", "MetricRegression",
      "OlapMetricDocument", "MetricGroup", "TranslationTable", "View", "Report", "ExecutionPlan", "Process",
      "Parameter", "Constant", "FileProviderTemplate", "FileProviderBatch", "FileProviderDownloaderServer",
      "FileProviderDownloaderTask", "MetricAlert", "RecordAlert", "ProcessAlert", "Regression", "FilterPeerGroup",
      "SwimlaneGroup", "ProcessFilterDefinition", "GriverGroup", "TitleColors", "GeoDatabase", "WebService",
      "DataCachingAccelerator"
    };

    private static readonly ILog Logger = LogManager.GetLogger(typeof(CommonDataProvider));

    /// <summary>
    /// Minimum gap, in seconds, between cache writes of progress that is neither completed nor
    /// failed; see the second UpdateProgress overload.
    /// </summary>
    private const int _updateProgreesMinimumIntervalSeconds = 5;
    /// <summary>
    /// Name of the subfolder that holds exported table data. Its presence in an extracted archive
    /// is what marks an import as having data.
    /// </summary>
    private const string DataFolder = "Data";
    /// <summary>
    /// Pseudo-category for locale entries in export and import lists. These entries carry a
    /// locale's English name rather than a stored document.
    /// </summary>
    private const string LanguageCategory = "Language";
    /// <summary>
    /// Import results for this process when the load balancer is off. Entries expire after one
    /// hour.
    /// </summary>
    private ICache<ProjectImportResult> _importCache1 = new Cache<ProjectImportResult>(new TimeSpan(1, 0, 0));
    /// <summary>
    /// One timestamp serves every import run through this instance, so the five-second spacing of
    /// progress writes applies to all of them together.
    /// </summary>
    private DateTime _lastUpdateProgesssTime = DateTime.MinValue;

    #region "Export"

    /// <summary>
    /// Chooses where import results live. With the load balancer off it is the in-memory cache.
    /// With it on, each call builds a new DbCache over the project's meta connection with the same
    /// one-hour lifetime.
    /// </summary>
    private ICache<ProjectImportResult> GetImportCache(Guid sessionId, Guid projectId)
    {
      if (!SessionHelper.LoadBalancerEnabled)
        return _importCache1;
      else
      {
        var holder = ServiceProvider.GetProjectDefinition(new ComponentToken(sessionId, projectId), projectId);
        return new DbCache<ProjectImportResult>(holder.MetaConnection, new TimeSpan(1, 0, 0));
      }
    }

    internal DocumentDescriptor GetSolutionConfiguration(ComponentToken token)
    {
      // Loads descriptors of SolutionConfigDocument and uses only the first; null means the
      // project has none.
      var configDescriptors = ServiceProvider.LoadAllDescriptors(token, 
        new[] { "SolutionConfigDocument" });
      return configDescriptors.FirstOrDefault();
    }

    internal List<ExportDocument> GetExportDocuments(ComponentToken token)
    {
      try
      {
        Logger.DebugFormat("Getting references... Component token: {0}", token);

        ProjectStorageHolder project = ServiceProvider.GetProjectHolder(token);
        var references = GetReferences(project);

        var datas = new List<ExportDocument>();

        // Pairs every exportable descriptor of the project with the ids it uses. GetValueOrDefault
        // yields null for documents that reference nothing.
        var descriptors = ServiceProvider.LoadAllDescriptors(token, ExportCategories);
        foreach (var descriptor in descriptors)
        {
          var value = references.GetValueOrDefault(descriptor.Id, null);
          datas.Add(new ExportDocument(descriptor, value));
        }

        // Custom locales appear as Language entries and the configuration settings as one fixed
        // entry, so a caller can select them like documents. GetExportProjectData recognises both
        // by category.
        datas.AddRange(this.GetLocales(project.LocalizationTables.LocalizationSettings.GetCustomLocales()));
        // Passing null leaves this entry without data; the real settings are read only at export
        // time.
        datas.Add(GetConfigurationSettings(null));

        return datas;
      }
      catch (Exception exc)
      {
        Logger.Error("Couldn't get references.", exc);
        throw;
      }
    }

    private ExportDocument GetConfigurationSettings(ConfigurationSettings settings)
    {
      // Builds the ConfigurationSettings pseudo-document under a fixed id and category. When
      // settings are given, their XML is written into the container; otherwise the entry carries
      // no data and an empty reference list.
      const string configCategory = "Company.ConfigurationSettings";
      var descriptor = new DocumentDescriptor(new Guid("{2A40BED5-1895-4F08-BE67-0B311ECE93F8}"), configCategory,
        "ConfigurationSettings", false);

      DocumentContainer container = new DocumentContainer(descriptor);
      if (settings != null)
      {
        DocumentHandler.CreateXmlSerializer(typeof (ConfigurationSettings)).Save(container, settings);
      }

      return new ExportDocument(descriptor, container.Data, new List<Guid>());
    }

    private IEnumerable<ExportDocument> GetLocales(IEnumerable<string> languages)
    {
      List<ExportDocument> datas = new List<ExportDocument>();

      foreach (var locale in languages)
      {
        // Each call makes a new random id, so locale entries are matched by name and never by id.
        // AddLanguageItem and ImportLocalizationTables compare the culture's English name; for
        // example, en-us gives English (United States).
        var descriptor = new DocumentDescriptor(Guid.NewGuid(), LanguageCategory,
          new CultureInfo(locale).EnglishName, false);

        datas.Add(new ExportDocument(descriptor, new List<Guid>()));
      }

      return datas;
    }

    private static Dictionary<Guid, List<Guid>> GetReferences(ProjectStorageHolder project)
    {
      // Maps child documents (MetricStandard, MetricOlap, DataSourceTable) to their parents, so
      // that a reference to a child also counts as a reference to its parent.
      var descriptorMap =
        project.Work.LoadDescriptors(new[] { "MetricStandard", "MetricOlap", "DataSourceTable" })
          .ToDictionary(descriptor => descriptor.Id, descriptor => descriptor.ParentId);

      Dictionary<Guid, List<Guid>> references = new Dictionary<Guid, List<Guid>>();

      // Each row of TBLDOCUMENTREFERENCES links a using document (column 0) to a used document
      // (column 1).
      Select selectQuery = new Select("TBLDOCUMENTREFERENCES",
        new[] { "USEDINDOCUMENTID", "DOCUMENTID" });
      using (var reader = SQLQueryExecutor.ExecuteReader(project.Work.ConnectionInformation, selectQuery))
      {
        while (reader.Read())
        {
          var from = new Guid(reader.GetValue(0).ToString());
          var to = new Guid(reader.GetValue(1).ToString());
          // Example: if report R uses table T whose parent is data source D, R's list gets T and
          // then D, which lets the import order put D before R. A pair read twice appears twice in
          // the list.
          var referencedIds = references.GetOrAdd(from, () => new List<Guid>());
          referencedIds.Add(to);
          Guid parent;
          if (descriptorMap.TryGetValue(to, out parent))
            referencedIds.Add(parent);
        }
      }

      return references;
    }

    internal string ExportProject(ComponentToken token, List<DocumentDescriptor> descriptors, bool exportData, bool clearDataSources = false)
    {
      try
      {
        Logger.DebugFormat("Exporting project data... Component token: {0}", token);

        Session session = ServiceProvider.GetSession(token.SessionId);
        ProjectStorageHolder project = ServiceProvider.GetProjectHolder(token);

        // The user's name goes into the export header; when the name is empty, the user id is used
        // instead.
        string user = string.IsNullOrEmpty(session.User.Name) ? session.User.ID : session.User.Name;

        List<string> dataTables;
        HashSet<Guid> documentIds;
        // documentIds holds every document written to the export, child tables included, and is
        // handed to the data export's converter.
        byte[] data = GetExportProjectData(out dataTables, token, descriptors, clearDataSources, user, project, out documentIds);

        // Table names repeat when several documents share a table, so they are made distinct
        // before the data export.
        return ExportData(project, exportData, data, new HashSet<string>(dataTables.Distinct()), documentIds);
      }
      catch (Exception e)
      {
        Logger.Error("Couldn't export project data.", e);
        throw;
      }
    }

    internal byte[] GetExportProjectData(out List<string> dataTables, ComponentToken token,
      List<DocumentDescriptor> descriptors, bool clearDataSources, string user, ProjectStorageHolder project,
      out HashSet<Guid> documentIds)
    {
      // The header records the time, the user and the project name along with fixed version
      // strings. The localization maps and the document list start empty and are filled below.
      var maket = new ProjectExportData
      {
        Date = DateTime.Now,
        User = user,
        Project = project.Project.Name,
        ProjectVersion = "5.5.0.1678",
        ProjectDataVersion = "5.5.0.1080",
        LocalizationTables = new Dictionary<string, Dictionary<string, string>>(),
        Documents = new List<ExportDocument>()
      };

      Dictionary<Guid, List<Guid>> references = GetReferences(project);

      dataTables = new List<string>();
      // With no selection, every exportable entry is taken, Language entries and the configuration
      // settings entry included.
      if (descriptors == null)
      {
        var documents = GetExportDocuments(token);
        descriptors = documents.Select(document => document.Descriptor).ToList();
      }

      //Adding solution config document
      var cfgDescriptor = GetSolutionConfiguration(token);
      // The caller's list is extended in place, so the solution configuration document is exported
      // even when it was not selected.
      if (cfgDescriptor != null)
      {
        descriptors.Add(cfgDescriptor);
      }

      var localizationTables = new LocalizationTables(project.Project, project.LocalizationTables.LocalizationSettings);
      // Each selected Language entry adds that locale's translation map to the header instead of a
      // document.
      descriptors.Where(descriptor => descriptor.Category == LanguageCategory)
        .ForEach(descriptor => AddLanguageItem(maket, descriptor, localizationTables));

      DocumentDescriptor configurationSettingsDescriptor = descriptors.FirstOrDefault(
        descriptor => descriptor.Category == "Company.ConfigurationSettings");

      // The selected pseudo-entry is replaced by one holding the project's current configuration
      // settings. It is then removed from the list so FillExportDocuments does not look it up as a
      // stored document.
      if (configurationSettingsDescriptor != null)
      {
        var solutionConfiguration = project.Work.LoadOrCreateDocument<SolutionConfiguration>();
        maket.Documents.Add(GetConfigurationSettings(solutionConfiguration.Configuration));

        descriptors.Remove(configurationSettingsDescriptor);
      }

      documentIds = FillExportDocuments(descriptors, project, maket, dataTables,
        references, clearDataSources);

      // The whole export, header and documents, becomes one data-contract serialized byte array,
      // which ExportData writes as the project XML file.
      return TypeConversion.SerializeDataContract(maket);
    }

    internal Guid ExportProjectData(ComponentToken token, List<DocumentDescriptor> descriptors, bool exportData, bool clearDataSources)
    {
      // The zip is read into memory and deleted from disk, then stored as a temp file of the
      // session; the returned id identifies that temp file.
      string filePath = ExportProject(token, descriptors, exportData, clearDataSources);
      var bytes = File.ReadAllBytes(filePath);
      File.Delete(filePath);

      // The stored file name is the export folder name, without the .zip extension.
      DownloadFileDescription info = new DownloadFileDescription
      {
        Data = bytes,
        ContentType = "application/zip",
        FileExt = "zip",
        FileName = Path.GetFileNameWithoutExtension(filePath)
      };

      return ServiceProvider.SaveTempFileData(token.SessionId, info);
    }

    private HashSet<Guid> FillExportDocuments(List<DocumentDescriptor> descriptors, ProjectStorageHolder project, ProjectExportData maket,
      List<string> dataTables, Dictionary<Guid, List<Guid>> references, bool clearDataSources)
    {
      HashSet<Guid> documentIds = new HashSet<Guid>();
      // Groups data source tables and OLAP metrics by parent id, so each DataSource or
      // OlapMetricDocument exported below can bring its children along.
      var allDataSourceTables =
        project.Work.GetContainers(new[] { "DataSourceTable", "MetricOlap" })
          .GroupBy(container => container.Descriptor.ParentId)
          .ToDictionary(grouping => grouping.Key, grouping => grouping);

      foreach (DocumentDescriptor descriptor in descriptors)
      {
        // Language entries were already turned into localization tables.
        if (descriptor.Category == LanguageCategory)
        {
          continue;
        }

        // A descriptor whose container cannot be found is skipped without an error.
        DocumentContainer container = project.Work.GetContainerById(descriptor.Id, descriptor.Name);
        if (container != null)
        {
          var tableNames = container.Descriptor.FindAttributes("TableName");
          // Table names are gathered even for repeated descriptors; ExportProject removes the
          // duplicates.
          dataTables.AddRange(tableNames.Select(attribute => attribute.Value));
          // The id set stops a document from being written twice, for example a table already
          // added as a child of an earlier data source.
          if (!documentIds.Contains(descriptor.Id))
          {
            documentIds.Add(descriptor.Id);
            byte[] data = container.Data;
            // The check uses the loaded descriptor's category, so only DataSource documents lose
            // their connection strings when clearDataSources is set.
            if (container.Descriptor.Category == "DataSource" && clearDataSources)
            {
              data = ClearDataSource(data);
            }
            ExportDocument containerData = new ExportDocument(container.Descriptor, data,
              references.GetValueOrDefault(descriptor.Id, null));
            maket.Documents.Add(containerData);
          }
          // Extra tables that belong to reports and to the geo database are named here, because no
          // TableName attribute lists them.
          if (container.Descriptor.Category == "Report")
          {
            dataTables.Add("ReporUserSubscriptions");
          }
          else if (container.Descriptor.Category == "GeoDatabase")
          {
            dataTables.Add("GEODATA_CITIES");
            dataTables.Add("GEODATA_COUNTIES");
            dataTables.Add("GEODATA_STATES");
            dataTables.Add("GEODATA_ZIPCODES");
            dataTables.Add("GEODATA_COUNTRIES");
          }
          else if (container.Descriptor.Category == "DataSource" ||
                   container.Descriptor.Category == "OlapMetricDocument")
          {
            // Children are written with null references. On import, GetDocumentsToSave places them
            // through their parent.
            var dataSourceTables = allDataSourceTables.GetValueOrDefault(container.Id, null);
            if (dataSourceTables != null)
            {
              foreach (var dataSourceTable in dataSourceTables)
              {
                if (!documentIds.Contains(dataSourceTable.Id))
                {
                  documentIds.Add(dataSourceTable.Id);
                  maket.Documents.Add(new ExportDocument(dataSourceTable.Descriptor, dataSourceTable.Data,
                    null));
                }
              }
            }
          }
        }
      }

      return documentIds;
    }

    private byte[] ClearDataSource(byte[] containerData)
    {
      try
      {
        // The main connection and each entry of Connections get Config.ExportConnectionString. On
        // import, MergeDataSourceConnections treats that value like an empty string and replaces
        // it with an existing document's connections.
        DataSource dataSource = TypeConversion.Deserialize<DataSource>(containerData);
        dataSource.Connection.ConnectionString = Config.ExportConnectionString;
        foreach (var connection  in dataSource.Connections)
        {
          connection.Connection.ConnectionString = Config.ExportConnectionString;
        }
        return TypeConversion.Serialize(dataSource, true);
      }
      catch (Exception e)
      {
        // Errors are logged and rethrown, which aborts the whole export.
        Logger.Error("Couldn't clear data source.", e);
        throw;
      }
    }

    private static void AddLanguageItem(ProjectExportData data, DocumentDescriptor descriptor, LocalizationTables localizationTables)
    {
      // Finds the supported locale whose English name equals the entry name. An entry for a locale
      // that is no longer supported, or one with localization turned off, adds nothing.
      string locale = localizationTables.LocalizationSettings.SupportedLocales.FirstOrDefault(
        s => new CultureInfo(s).EnglishName == descriptor.Name);
      if (!string.IsNullOrEmpty(locale) && localizationTables.LocalizationSettings.UseLocalization(locale))
      {
        // The map is copied into a new dictionary keyed by locale; a second entry with the same
        // locale replaces the first.
        data.LocalizationTables[locale] = new Dictionary<string, string>(localizationTables.GetTranslationMap(locale, null));
      }
    }

    private string ExportData(ProjectStorageHolder project, bool exportData, byte[] data,
      IEnumerable<string> dataTables, HashSet<Guid> documentIds)
    {
      // A fresh folder named from the project and the current time, so parallel exports get
      // separate folders.
      var currentExportLocation = GetImportExportDirectory(project);

      if (exportData)
      {
        // Table data is written under Data only when requested; its presence later sets
        // ProjectImportData.HasData.
        var dataDirectory = currentExportLocation.CreateSubdirectory(DataFolder);
        new ImportExportDatabaseProvider().ExportDatabase(project.Work.GetDataConnection(),
          dataDirectory.FullName, dataTables, new DataImportExportConverter(documentIds));
      }

      // Import reads the first top-level file of the extracted folder as this XML, so it is the
      // only file written at the top level and Data holds the rest.
      FileDataProvider.SaveFile(
        Path.Combine(currentExportLocation.FullName, string.Format("Project_{0}.xml",
          ReplaceIllegalCharacters(project.Project.Name))), data);

      // The folder is zipped next to itself, under the same parent, and then removed; the caller
      // gets the zip path.
      return ZipData(currentExportLocation.Parent.FullName, currentExportLocation.Name);
    }

    private static string ReplaceIllegalCharacters(string value)
    {
      // The invalid file-name and invalid path characters of the running platform are escaped
      // inside one regex character class, and each match becomes an underscore; for example, a/b
      // becomes a_b.
      string invalidPathChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
      Regex replaceEx = new Regex(string.Format("[{0}]", Regex.Escape(invalidPathChars)));
      return replaceEx.Replace(value, "_");
    }

    /// <summary>
    /// Static, so folder creation is serialized across every instance of this provider in the
    /// process.
    /// </summary>
    private static readonly object _exportDirectorySync = new object();

    private static DirectoryInfo GetImportExportDirectory(ProjectStorageHolder project)
    {
      return GetImportExportDirectory(project.Project);
    }

    internal static DirectoryInfo GetImportExportDirectory(ProjectDefinition project)
    {
      return GetImportExportDirectory(project.Name, "Project_{0}_{1}");
    }

    /// <summary>
    /// A new folder under the import/export path; format takes the name and a time stamp.
    /// </summary>
    internal static DirectoryInfo GetImportExportDirectory(string name, string format)
    {
      IImportExportStorage importExportStorage = GlobalServiceProvider.GetService<IImportExportStorage>();
      var currentTemp = importExportStorage.GetImportExportPath();
      DirectoryInfo currentExportLocation;

      // The existence check and the creation happen under one lock, so two callers in this process
      // with the same name cannot get the same folder.
      lock (_exportDirectorySync)
      {
        do
        {
          // The stamp uses dots and hyphens rather than slashes and colons, so it is valid in a
          // folder name, and it has millisecond resolution. If the folder already exists, the loop
          // builds the name again until the clock has moved on.
          var tempDirectoryName =
            string.Format(format, ReplaceIllegalCharacters(name),
              DateTime.Now.ToString("MM.dd.yyyy HH-mm-ss-fff"));
          currentExportLocation = new DirectoryInfo(Path.Combine(currentTemp, tempDirectoryName));
        } while (currentExportLocation.Exists);
        currentExportLocation.Create();
      }

      return currentExportLocation;
    }

    private string ZipData(string exportDirectoryPath, string currentExportName)
    {
      // Example: parent P and name N give the folder P/N as the source and P/N.zip as the archive.
      var zipPath = Path.Combine(exportDirectoryPath, string.Format("{0}.zip", currentExportName));

      string tempPath = Path.Combine(exportDirectoryPath, currentExportName);
      try
      {
        // CreateFromDirectory fails if the archive already exists; any failure here is only
        // logged.
        ZipFile.CreateFromDirectory(tempPath, zipPath);
      }
      catch (Exception e)
      {
        Logger.WarnFormat("Couldn't zip export. {0}", e);
      }
      try
      {
        // The folder is deleted even when zipping failed, and the zip path is returned in both
        // cases.
        Directory.Delete(tempPath, true);
      }
      catch (Exception e)
      {
        Logger.WarnFormat("Couldn't delete temp folder. {0}", e);
      }
      return zipPath;
    }

    #endregion

    #region "Import"

    public DirectoryInfo ExtractImport(ComponentToken token, string filePath, EStorageContainerType container = EStorageContainerType.Import)
    {
      ProjectStorageHolder project = ServiceProvider.GetProjectHolder(token);
      // The extraction folder is created before anything is read, using the same naming scheme as
      // exports.
      var directory = GetImportExportDirectory(project);
      try
      {
        FileStorageManager manager =
          new FileStorageManager(ServiceProvider.GetFilePathSettings(token), container);
        // The archive is read through file storage for the given container, not from a local path,
        // and is unpacked from memory.
        byte[] data = manager.Read(filePath);
        using (MemoryStream ms = new MemoryStream(data))
          using (ZipArchive archive = new ZipArchive(ms, ZipArchiveMode.Read, false))
          {
            archive.ExtractToDirectory(directory.FullName);
          }
      }
      catch (Exception e)
      {
        // Any read or unzip failure becomes an InsightException with ErrorInFileFormat; the folder
        // created above stays in place.
        Logger.Error("Couldn't unzip import file.", e);
        throw new InsightException("Import file has incorrect format.", InsightExceptionType.ErrorInFileFormat);
      }
      return directory;
    }

    public ProjectImportData GetProjectImportData(ComponentToken token, string filePath, EStorageContainerType container = EStorageContainerType.Import)
    {
      try
      {
        Logger.DebugFormat("Getting import project data... Component token: {0}", token);

        DirectoryInfo importDirectory = ExtractImport(token, filePath, container);

        // Only top-level files are looked at, and the first one is taken as the project XML
        // written by ExportData.
        var projectImportFile = importDirectory.GetFiles().FirstOrDefault();

        if (projectImportFile == null)
        {
          Logger.Warn("There is no project export.");
          throw new InsightException("Project import file is not found.", InsightExceptionType.ErrorInFileFormat);
        }

        // HasData and ImportPath come from the folder. The caller later passes ImportPath back in
        // ImportProjectOptions to run the import.
        ProjectImportData data = GetProjectImportData(importDirectory);
        ProjectExportData exportData;

        try
        {
          // Runs the export updater without a progress callback, so the file is read and brought
          // up to date but nothing is reported.
          exportData = DeserializeProjectExportData(token, File.ReadAllBytes(projectImportFile.FullName),
            ServiceProvider.GetProjectHolder(token).Work, null, false);
        }
        catch (Exception exc)
        {
          // A security exception wrapped by the updater becomes UserHasntRights with its own
          // message; any other failure is reported as a format error.
          if (exc.InnerException is IxbedorSecurityException)
          {
            Logger.Error("Security exception", exc);
            throw new InsightException(exc.InnerException.Message, InsightExceptionType.UserHasntRights);
          }

          Logger.Error("Couldn't read project import file.", exc);
          throw new InsightException("Project import file has incorrect format.", InsightExceptionType.ErrorInFileFormat);
        }
        // Child tables and OLAP metrics are hidden from the selection list, because they are
        // imported together with their parent documents.
        data.Documents =
          exportData.Documents.Where(
            document =>
              document.Descriptor.Category != "DataSourceTable" &&
              document.Descriptor.Category != "MetricOlap").ToList();

        // Locales found in the file become Language entries for selection; on import they are
        // matched by English name.
        data.Documents.AddRange(GetLocales(exportData.LocalizationTables.Keys));
        return data;
      }
      catch (InsightException ie)
      {
        // Errors come back inside the result instead of being thrown. An InsightException keeps
        // its type; any other exception gives a default result.
        Logger.Error("Couldn't get import project data.", ie);
        return new ProjectImportData(ie.ExceptionType);
      }
      catch (Exception e)
      {
        Logger.Error("Couldn't get import project data.", e);
        return new ProjectImportData();
      }
    }

    private ProjectExportData DeserializeProjectExportData(ComponentToken token, byte[] data, IDocumentStorage storage, ProjectImportResult result, bool needUpdateProgress)
    {
      // The updater receives a lookup from category to id-to-name maps, and a context built from
      // the current user, the login storage of that user's tenant and the target storage.
      ProjectExportUpdater projectExportUpdater = new ProjectExportUpdater(data, storage, GetInsightObjectNamesByCategories(token.SessionId),
          new UpdaterContext(ServiceProvider.GetCurrentUser(token), ServiceProvider.LoginService.GetStorage(ServiceProvider.GetCurrentUser(token).TenantId), storage));
      Action<string> updateProgressFunction = null;
      // Progress reporting is wired only when a result object is given. Each updater message
      // becomes the progress title with value 0.
      if (result != null)
        updateProgressFunction = s => UpdateProgress(token, result, s, 0, needUpdateProgress);
      return projectExportUpdater.UpdateExport(updateProgressFunction);
    }

    private Func<string, Dictionary<Guid, string>> GetInsightObjectNamesByCategories(Guid sessionId)
    {
      // Each call of the returned function makes a fresh query to the login service for that one
      // category, including all objects, and maps ids to names.
      return category => ServiceProvider.LoginService.GetAllObjects(sessionId, new[] { category }, null, true)
        .ToDictionary(d => d.Id, d => d.Name);
    }

    public ProjectImportData GetProjectImportData(DirectoryInfo importDirectory)
    {
      // HasData is true when a Data subfolder exists directly under the folder.
      return new ProjectImportData
      {
        HasData = importDirectory.GetDirectories(DataFolder).Length != 0,
        ImportPath = importDirectory.FullName
      };
    }

    public Guid StartImportProjectData(ComponentToken token, ImportProjectOptions importOptions, IDocumentStorage holder)
    {
      var importResult = new ProjectImportResult();
      var isd = GetImportCache(token.SessionId, token.ProjectId);
      // The result is cached before the work is queued, so a poll right after this call already
      // finds it.
      isd.Add(importResult.Id, importResult);
      // Runs on the thread pool with no data bytes, so ImportProjectData reads the project XML
      // from importOptions.ImportPath and writes progress to the cache.
      ThreadPool.QueueUserWorkItem(a => ImportProjectData(token, importOptions, holder, importResult, (byte[])null, true));
      return importResult.Id;
    }

    public ProjectImportResult GetImportResult(ComponentToken token, Guid resultId)
    {
      var isd = GetImportCache(token.SessionId, token.ProjectId);
      var source = isd.GetValue(resultId);
      // UpdateProgress changes the result while holding its lock. Cloning under the same lock
      // gives the caller a consistent copy that later updates do not touch.
      lock (source)
        return (ProjectImportResult)CloneUtils.DeepClone(source);
    }

    /// <summary>
    /// Synchronous run without progress writes: the result is filled in place and returned, and it
    /// is never put in the cache.
    /// </summary>
    public ProjectImportResult ImportProjectData(ComponentToken token, ImportProjectOptions importOptions, IDocumentStorage holder)
    {
      var importResult = new ProjectImportResult();
      ImportProjectData(token, importOptions, holder, importResult);

      return importResult;
    }

    private void UpdateProgress(ComponentToken token, ProjectImportResult importResult, string title, int value, bool needUpdateProgress, int maximum = 0, bool isCompleted = false, bool isFailed = false, params string[] messages)
    {
      if (!needUpdateProgress)
        return;

      // Fields change under the result's lock, so a poller cloning it sees either all of this
      // update or none of it.
      lock (importResult)
      {
        // Failure is sticky: once set it stays set. IsCompleted is overwritten on every call.
        importResult.IsFailed |= isFailed;
        importResult.IsCompleted = isCompleted;

        // A null or empty title, a maximum of 0 or less and a negative value keep the current
        // values. For example, the final calls pass -1, so the reached value stays while Complete
        // is set.
        if (!string.IsNullOrEmpty(title))
          importResult.ProgressTitle = title;

        if (maximum > 0)
          importResult.ProgressMaximum = maximum;

        if (value >= 0)
          importResult.ProgressValue = value;

        importResult.Messages.AddRange(messages.ToList());
      }

      // After the fields are updated, the result is written to the cache, subject to the
      // throttling below.
      UpdateProgress(token, importResult);
    }

    private void UpdateProgress(ComponentToken token, ProjectImportResult importResult)
    {
      DateTime now = DateTime.Now;
      // Completed or failed results are always written; other results only when more than five
      // seconds have passed since the last write. Example: after a write at 0 s, updates at 3 s
      // and 5 s stay in memory and one at 6 s is written.
      if (importResult.IsCompleted || importResult.IsFailed || (now - _lastUpdateProgesssTime) > new TimeSpan(0, 0, _updateProgreesMinimumIntervalSeconds))
      {
        _lastUpdateProgesssTime = DateTime.Now;
        var isd = GetImportCache(token.SessionId, token.ProjectId);
        isd.Update(importResult.Id, importResult);
      }
    }

    private bool IsExcludeFromProgress(DocumentContainer docContainer)
    {
      // Data source tables do not count toward the progress maximum and do not advance the
      // progress value.
      return docContainer.Descriptor.Category == "DataSourceTable";
    }

    public void ImportProjectData(ComponentToken token, ImportProjectOptions importOptions, IDocumentStorage holder, ProjectImportResult importResult, byte[] data = null, bool needUpdateProgress = false)
    {
      try
      {
        // The maximum starts at 1; ImportDocuments raises it to the number of documents.
        UpdateProgress(token, importResult, "Start import project", 0, needUpdateProgress, 1);

        Logger.DebugFormat("Getting import project data... Component token: {0}", token);

        Session session = ServiceProvider.GetSession(token.SessionId);
        ProjectStorageHolder project = ServiceProvider.GetProjectHolder(token);

        // With bytes given, the folder comes from ImportPath only when that path is set. Without
        // bytes, the folder is required and its first top-level file is read as the project XML.
        // The Data import and the geo tables later use this folder.
        DirectoryInfo dir = data != null && !string.IsNullOrEmpty(importOptions.ImportPath) ? new DirectoryInfo(importOptions.ImportPath) : null;
        if (data == null)
        {
          dir = new DirectoryInfo(importOptions.ImportPath);
          var projectImportFile = dir.GetFiles().FirstOrDefault();
          if (projectImportFile == null)
          {
            Logger.Warn("There is no project export.");
            // Reported as a completed failure; the method returns without touching the database.
            UpdateProgress(token, importResult, "There is no project export.", importResult.ProgressMaximum, needUpdateProgress, 0, true, true, "There is no project export.");
            return;
          }
          data = File.ReadAllBytes(projectImportFile.FullName);
        }

        ConnectionInformation holderInfo = holder.ConnectionInformation;

        ConfigurationSettings configurationSettings;

        // Everything up to Commit runs in one transaction on the storage's connection, and the
        // holder must be a DirectDocumentStorage.
        using (IDbConnection projectConnection = ConnectionManager.GetDBConnection((IConnectionProvider)holderInfo))
        {
          UpdateProgress(token, importResult, "Connected to project", 0, needUpdateProgress);
          ConnectionManager.OpenConnection(projectConnection, (IConnectionProvider)holderInfo);

          IDbTransaction trans = projectConnection.BeginTransaction();
          DirectDocumentStorage directStorage = ((DirectDocumentStorage)holder);

          try
          {
            // Audit data and the document index are kept for the life of the transaction. They are
            // cleared in finally, whether it commits or rolls back.
            directStorage.BeginTransaction(trans);
            directStorage.KeepAuditData();
            directStorage.SetDocumentIndex();

            UpdateProgress(token, importResult, "Deserialize import data", 0, needUpdateProgress);

            // Progress messages from the export updater go to this result.
            var exportData = DeserializeProjectExportData(token, data, holder, importResult, needUpdateProgress);

            // Datasource connections                  

            SelectedDatasourcesData dsData = null;
            // An optional file of user-chosen connections per data source; SaveDocuments applies
            // it to matching DataSource documents.
            if (importOptions.DatasourcesPath != null)
            {
              dsData = ImportExportCustomSerializer.DeserializeSelectedDatasourcesData(File.ReadAllBytes(importOptions.DatasourcesPath));
            }

            // Files without localization tables get an empty map, so the locale loop in
            // ImportLocalizationTables does not run.
            if (exportData.LocalizationTables == null)
            {
              exportData.LocalizationTables = new Dictionary<string, Dictionary<string, string>>();
            }

            UpdateProgress(token, importResult, "Import localization tables", 0, needUpdateProgress);
            // Localization and configuration come before documents, because
            // ImportLocalizationTables removes the ConfigurationSettings entry from
            // exportData.Documents.
            var locales = ImportLocalizationTables(project.Project, holder, session, exportData, importOptions, importResult, out configurationSettings);

            //Importing documents
            List<string> importTables = new List<string>();
            List<ExecutionPlan> plans = new List<ExecutionPlan>();
            HashSet<string> allDbNames = new HashSet<string>();

            UpdateProgress(token, importResult, "Import project documents", 0, needUpdateProgress);
            ConnectionInformation dataConnection = holder.GetDataConnection();

            // Fills importTables with the table names of saved documents, plans with imported
            // execution plans, and allDbNames with the table names of every document in the file.
            var savedDocuments = ImportDocuments(token, session, holder, exportData, importOptions, importTables, plans, importResult, dsData, allDbNames, needUpdateProgress);

            //Import data
            if (importOptions.ImportData && dir != null && dir.GetDirectories(DataFolder).Length != 0)
            {
              // A data file is imported when its table belongs to a saved document or to no
              // document in the file. Example: with T1.xml, T2.xml and X.xml in Data, T1 from a
              // saved document and T2 from an unselected one, T1 and X are imported.
              var importPath = Path.Combine(dir.FullName, DataFolder);
              var fileNames = Directory.GetFiles(importPath, "*.xml").Select(f => Path.GetFileNameWithoutExtension(f));
              importTables = importTables.Union(fileNames.Except(allDbNames)).ToList();
              // Table-level callback from the database import. It sets the title and the current
              // table on the cached result, marks the result failed if needed, then applies the
              // throttled write.
              Action<string, bool> updateProgress =
                (tableName, isFailed) =>
                {
                  if (needUpdateProgress)
                  {
                    var exportResult = GetImportCache(token.SessionId, token.ProjectId).GetValue(importResult.Id);
                    exportResult.ProgressTitle = "Import table";
                    exportResult.TableName = tableName;
                    exportResult.IsFailed |= isFailed;
                    UpdateProgress(token, exportResult);
                  }
                };

              var user = ServiceProvider.GetCurrentUser(token);
              ImportData(dataConnection, importPath, new HashSet<string>(importTables.Distinct()), savedDocuments, importResult, exportData.Documents, directStorage, updateProgress, user);
            }

            //execution plans
            if (plans.Count > 0)
            {
              // Imported execution plans are handed back on the result when there are any.
              importResult.Plans = plans;
            }

            // Audit data is saved only after a successful commit.
            directStorage.Commit();
            directStorage.SaveAuditData();
          }
          catch (Exception e)
          {
            // The rollback undoes document and data changes. The exception then goes to the outer
            // catch, which records the failure on the result.
            directStorage.RollBack();
            throw;
          }
          finally
          {
            directStorage.ClearAuditData();
            directStorage.ClearDocumentIndex();
          }

          // Cached documents are cleared after the transaction, so later loads see the imported
          // state.
          holder.ClearCache();
        }

        //Creating geo data tables
        var geoDataBase = holder.LoadOrCreateDocument<GeoDatabaseDocument>();
        // After the transaction, geo tables are created only when the geo database document is in
        // use and its cities table does not exist yet; the document is then saved again.
        if (geoDataBase.UseGeoDb)
        {
          ConnectionInformation dataConnection = holder.GetDataConnection();
          if (!dataConnection.IsTableExist("GEODATA_CITIES"))
          {
            //Create geo data base
            CreateNewGeoLocationDataTables(geoDataBase, dataConnection, dir.FullName);
            ((DirectDocumentStorage)holder).SaveDocument(geoDataBase, session.User);
          }
        }

        // Save localization settings last
        project.LocalizationTables.Update(configurationSettings.LocalizationSettings, true);

        // The final call passes -1 and the current maximum, so only the title and the completed
        // flag change.
        UpdateProgress(token, importResult, "Complete", -1, needUpdateProgress, importResult.ProgressMaximum, true);
      }
      catch (Exception exc)
      {
        Logger.Error("Couldn't get import project data.", exc);
        // Any failure ends here. It is logged and recorded as a completed, failed result with the
        // exception message, and nothing is thrown to the caller.
        UpdateProgress(token, importResult, "Couldn't get import project data.", -1, needUpdateProgress, importResult.ProgressMaximum, true, true, exc.Message);
        return;
      }
    }

    private List<string> ImportLocalizationTables(ProjectDefinition project, IDocumentStorage storage, Session session,
      ProjectExportData exportData, ImportProjectOptions importOptions, ProjectImportResult importResult, out ConfigurationSettings configurationSettings)
    {
      // Null when the caller selected nothing, which means every locale; otherwise the English
      // names of the selected Language entries.
      var documentLocales = importOptions.Documents != null
        ? importOptions.Documents.Where(descriptor => descriptor.Category == LanguageCategory).
        Select(descriptor => descriptor.Name).ToHashSet()
        : null;

      var configurationDocument = storage.LoadOrCreateDocument<SolutionConfiguration>();
      // Configuration is taken from the file when nothing is selected or when the
      // ConfigurationSettings entry is selected; otherwise the project's current configuration
      // stays.
      if (importOptions.Documents == null || importOptions.Documents.Any(d => d.Category == "Company.ConfigurationSettings"))
      {
        //Settings imported as document
        var descriptor = exportData.Documents.FirstOrDefault(d => d.Descriptor.Category == "Company.ConfigurationSettings");

        if (descriptor != null)
        {
          // Removed from the document list so that it is never saved later as an ordinary
          // document.
          exportData.Documents.Remove(descriptor);
        }

        //Config imported is solution config
        var solutionConfiguration = exportData.Documents.FirstOrDefault(d => d.Descriptor.Category == "SolutionConfigDocument");
        // When both are present, a solution configuration document in the file wins over the
        // separate settings entry.
        if (solutionConfiguration != null)
        {
          IDataSerializer dataSerializer = DocumentHandler.CreateXmlSerializer(typeof(SolutionConfiguration));
          configurationDocument.Configuration = dataSerializer.Load<SolutionConfiguration>(solutionConfiguration.GetDocumentContainer()).Configuration;
        }
        else if (descriptor != null)
        {
          //Config imported is configurationsettings
          IDataSerializer dataSerializer = DocumentHandler.CreateXmlSerializer(typeof(ConfigurationSettings));
          configurationDocument.Configuration = dataSerializer.Load<ConfigurationSettings>(descriptor.GetDocumentContainer());
        }
      }

      configurationSettings = configurationDocument.Configuration;
      // An empty locale list gets en-us, so a default project locale always exists.
      if (configurationSettings.LocalizationSettings.SupportedLocales.Count == 0)
        configurationSettings.LocalizationSettings.SupportedLocales.Add("en-us");

      string defaultLocale = configurationSettings.LocalizationSettings.GetDefaultProjectLocale();
      List<string> locales = new List<string>();

      foreach (string locale in exportData.LocalizationTables.Keys)
      {
        // The default locale is skipped; its texts are not imported as a table.
        if (defaultLocale == locale)
        {
          continue;
        }

        // Example: with en-us as default and fr-fr and de-de in the file, selecting only French
        // (France) imports fr-fr alone and adds it to the supported list.
        if (documentLocales == null || documentLocales.Contains(new CultureInfo(locale).EnglishName))
        {
          locales.Add(locale);
          if (!configurationSettings.LocalizationSettings.SupportedLocales.Contains(locale))
            configurationSettings.LocalizationSettings.SupportedLocales.Add(locale);
        }
      }

      try
      {
        // The configuration, including new supported locales, is saved before the tables. If
        // saving fails, the failure is noted and no locale tables are imported.
        storage.SaveDocument(configurationDocument, session.User);
      }
      catch (Exception e)
      {
        const string message = "Couldn't save locales.";
        Logger.InfoFormat("{0}{1}{2}", message, Environment.NewLine, e);
        importResult.Messages.Add(message);

        return new List<string>();
      }

      LocalizationTables localizationTables = new LocalizationTables(project, configurationSettings.LocalizationSettings);

      foreach (var locale in locales)
      {
        Dictionary<string, string> map;
        if (exportData.LocalizationTables.TryGetValue(locale, out map))
        {
          try
          {
            // Existing locale tables are kept unless Overwrite is set. A failure for one locale is
            // noted and the next locale is tried.
            if (importOptions.Overwrite || !localizationTables.IsLocaleTableExist(locale))
            {
              localizationTables.UpdateTables(locale, map, importOptions.Overwrite);
            }
          }
          catch (Exception e)
          {
            var message = string.Format("Couldn't import localization table for locale '{0}'.", locale);
            Logger.InfoFormat("{0}{1}{2}", message, Environment.NewLine, e);
            importResult.Messages.Add(message);
          }
        }
      }

      // The returned list names the locales that were considered, including those whose tables
      // were kept.
      return locales;
    }

    private void ImportData(ConnectionInformation connectionInfo, string dataFolderPath,
      HashSet<string> importTables, HashSet<Guid> importDocuments, ProjectImportResult importResult, List<ExportDocument> exportDocuments, IDocumentStorage storage, Action<string, bool> updateProgress, User user)
    {
      // Descriptors of every document in the file, not only of the saved ones.
      List<DocumentDescriptor> savedDocuments = exportDocuments.Select(d => d.Descriptor).ToList();
      try
      {
        // The converter receives both the table names and the saved document ids; table-level
        // progress goes through updateProgress.
        new ImportExportDatabaseProvider().ImportDatabase(connectionInfo, dataFolderPath, importTables, new DataImportExportConverter(importTables, importDocuments), true, importResult, false, updateProgress);
        UpdateImportTables(connectionInfo, null, importTables, exportDocuments);

        // Distinct categories of the file's documents. The stored documents of those categories
        // are narrowed to ids found in the file before their database tables are updated.
        string[] types = savedDocuments.GroupBy(d => d.Category).Select(g => g.Key).ToArray();
        var docIds = savedDocuments.Select(d => d.Id).ToHashSet();

        var containers = storage.GetAllDocuments(types).Where(d => docIds.Contains(d.Id)).ToArray();
        IxbeDor.Insight.DataService.Code.PublishProvider.UpdateDBTables(connectionInfo, storage, containers, user);
      }
      catch (Exception exception)
      {
        Logger.Error("Couldn't import data.", exception);
        importResult.Messages.Add("Couldn't import data.");
        // The failure is noted on the result and rethrown, so the caller's transaction rolls back.
        throw exception;
      }
    }

    //Updating tables if needed
    private void UpdateImportTables(ConnectionInformation info, IDbTransaction transaction,
      HashSet<string> importTables, List<ExportDocument> exportDocuments)
    {
      // Table names of Process documents in the file that are also being imported; only these are
      // passed to the collapsed path update.
      var nonExistingCollapsedPaths = exportDocuments.Where(d => d.Descriptor.Category == "Process")
        .Select(d => d.Descriptor).ToList().SelectMany(d => d.Attributes.Where(attribute => attribute.Name == "TableName").
          Select(attribute => attribute.Value)).Intersect(importTables);


      DeployUpdateScriptContainer.UpdateProcessInstancesTableAddCollapsedPath(info, transaction, nonExistingCollapsedPaths);

      // Every Process document in the file is passed here, imported or not, wrapped as a container
      // built from its descriptor and data.
      DeployUpdateScriptContainer.RemoveSimulationTables(info, transaction, exportDocuments.Where(d => d.Descriptor.Category == "Process").
          Select(ed => new DocumentContainer(ed.Descriptor, ed.Data)));
    }

    private HashSet<Guid> ImportDocuments(ComponentToken token, Session session, IDocumentStorage project, ProjectExportData exportData, ImportProjectOptions importOptions, List<string> importTables, List<ExecutionPlan> plans, ProjectImportResult importResult, SelectedDatasourcesData dsData, HashSet<string> allDbNames, bool needUpdateProgress)
    {
      // Null means everything in the file is imported; otherwise only the selected ids are.
      var documentIds = importOptions.Documents != null
          ? importOptions.Documents.Select(descriptor => descriptor.Id).ToHashSet()
          : null;

      // The data connection id is remapped before selection and ordering, so documents, references
      // and the selection all use the target project's data source id.
      var dataConInfo = GetDataConnectionInfo(project, exportData.Documents);
      UpdateImportedDataConnection(exportData, dataConInfo, documentIds);

      List<DocumentContainer> documentsToSave = GetDocumentsToSave(project, exportData, importOptions,
        documentIds, allDbNames);

      // The progress maximum is the number of documents to save, not counting DataSourceTable
      // containers.
      UpdateProgress(token, importResult, null, 0, needUpdateProgress, documentsToSave.Count(d => !IsExcludeFromProgress(d)));

      //remove solutionconfigdocument if exist
      var confDocument = documentsToSave.FirstOrDefault(doc => doc.Descriptor.Category == "SolutionConfigDocument");
      // ImportLocalizationTables already applied the solution configuration, so it is not saved
      // again as a document.
      if (confDocument != null)
      {
        documentsToSave.Remove(confDocument);
      }

      return SaveDocuments(token, session, project, documentsToSave, importTables, plans, importResult, dsData, dataConInfo, needUpdateProgress);
    }

    private static void UpdateImportedDataConnection(ProjectExportData exportData, KeyValuePair<Guid, DataSource> dataConInfo, HashSet<Guid> documentIds)
    {
      // Nothing happens when no remap was found (empty key) or when the two ids already match.
      if (dataConInfo.Key != Guid.Empty && dataConInfo.Key != dataConInfo.Value.Id)
      {
        // Ids are matched together with their quotes in the XML text, in the default hyphenated
        // form, so only whole quoted values are replaced.
        string oldIdText = string.Format("\"{0}\"", dataConInfo.Key);
        string newIdText = string.Format("\"{0}\"", dataConInfo.Value.Id);
        foreach (ExportDocument document in exportData.Documents)
        {
          if (document.Data != null)
          {
            string xml = XMLContainer.GetXmlDocument(document.Data);
            if (xml.Contains(oldIdText))
            {
              xml = xml.Replace(oldIdText, newIdText);
              // Rewritten documents are stored back as UTF-8 bytes.
              document.Data = Encoding.UTF8.GetBytes(xml);
            }
          }

          // References, own ids and parent ids are rewritten too, so the child tables of the
          // imported data source follow it to the new id.
          if (document.References.Contains(dataConInfo.Key))
          {
            document.References.Remove(dataConInfo.Key);
            document.References.Add(dataConInfo.Value.Id);
          }

          if (document.Descriptor.Id == dataConInfo.Key)
          {
            document.Descriptor.Id = dataConInfo.Value.Id;
          }

          if (document.Descriptor.ParentId == dataConInfo.Key)
          {
            document.Descriptor.ParentId = dataConInfo.Value.Id;
          }
        }

        if (documentIds != null && documentIds.Contains(dataConInfo.Key))
        {
          documentIds.Remove(dataConInfo.Key);
          documentIds.Add(dataConInfo.Value.Id);
        }
      }
    }

    private KeyValuePair<Guid, DataSource> GetDataConnectionInfo(IDocumentStorage project, List<ExportDocument> documents)
    {
      // A pair is returned only when the file's solution configuration names a data source that is
      // also in the file, and the target project's configuration names an existing data source.
      // Otherwise the key is Guid.Empty and the value null.
      var configDocument = documents.FirstOrDefault(doc => doc.Descriptor.Category == "SolutionConfigDocument");
      if (configDocument != null)
      {
        var importedConfiguration = (SolutionConfiguration)new DocumentHandler().DeserializeDocument(configDocument.GetDocumentContainer());
        if (importedConfiguration.DataSource != null)
        {
          Guid dataDbId = importedConfiguration.DataSource.Id;
          if (documents.Exists(doc => doc.Descriptor.Id == dataDbId))
          {
            var currentConfiguration = project.LoadOrCreateDocument<SolutionConfiguration>();
            if (currentConfiguration != null && currentConfiguration.DataSource != null)
            {
              DataSource dataSource = project.LoadDocument<DataSource>(currentConfiguration.DataSource.Id);
              if (dataSource != null)
              {
                // The key is the data source id in the file; the value is the target project's
                // current data source document.
                return new KeyValuePair<Guid, DataSource>(dataDbId, dataSource);
              }
            }
          }
        }
      }

      return new KeyValuePair<Guid, DataSource>(Guid.Empty, null);
    }

    private void MergeDataConnectionInfo(IDocumentStorage project, DataSource document, KeyValuePair<Guid, DataSource> dataConInfo)
    {
      var configuration = project.LoadOrCreateDocument<SolutionConfiguration>();
      if (configuration.DataSource != null && configuration.DataSource.Id != Guid.Empty)
      {
        // Applies when the saved data source is the project's configured one, or the file's one
        // that was remapped to it. The configured document's connections and settings are then
        // carried over.
        if (document.Id == configuration.DataSource.Id || document.Id == dataConInfo.Key)
        {
          DataSource newDatasource = document;
          DataSource oldDatasource = (DataSource)project.LoadDocument((IDocumentReference)configuration.DataSource);
          MergeDataSources(newDatasource, oldDatasource);
        }
      }
    }

    private static void MergeDataSources(DataSource newDatasource, DataSource oldDatasource)
    {
      // Connection, retry, schema and key-query settings come from the stored data source; the
      // imported one keeps everything else.
      newDatasource.Connections = oldDatasource.Connections;
      newDatasource.ConvertOnlyEventTime = oldDatasource.ConvertOnlyEventTime;
      newDatasource.TimeBetweenTries = oldDatasource.TimeBetweenTries;
      newDatasource.TimeShift = oldDatasource.TimeShift;
      newDatasource.TriesCount = oldDatasource.TriesCount;
      newDatasource.UseSchema = oldDatasource.UseSchema;
      // IsMultipleConnection follows Connections, copied above.
      newDatasource.KeyQueryReturnType = oldDatasource.KeyQueryReturnType;
      newDatasource.KeyQueryType = oldDatasource.KeyQueryType;

      // Table references are merged: all imported ones first, then stored ones whose ids the
      // import lacks. Example: imported T1, T2 and stored T2, T3 give T1, T2, T3.
      List<DocumentReference<DataSourceTable>> tables = new List<DocumentReference<DataSourceTable>>();

      Dictionary<Guid, DocumentReference<DataSourceTable>> newTables = new Dictionary<Guid, DocumentReference<DataSourceTable>>();
      if (newDatasource.Tables != null)
      {
        newTables = newDatasource.Tables.ToDictionary(reference => reference.Id);
        tables.AddRange(newDatasource.Tables);
      }

      if (oldDatasource.Tables != null)
        tables.AddRange(oldDatasource.Tables.Where(reference => !newTables.ContainsKey(reference.Id)));

      newDatasource.Tables = tables.ToArray();
    }

    private void MergeDataSourceConnections(IDocumentStorage project, DataSource newDatasource, KeyValuePair<Guid, DataSource> dataConInfo)
    {
      // Only for data sources other than the remapped one.
      if (newDatasource.Id != dataConInfo.Key)
      {
        DataSource existingDatasource;
        // If every imported connection string is empty or is the export placeholder written by
        // ClearDataSource, and a stored document is found for this id and name, that document's
        // connections are kept. A data source with no connections also satisfies All.
        if (newDatasource.Connections.All(c => string.IsNullOrEmpty(c.Connection.ConnectionString) || c.Connection.ConnectionString == Config.ExportConnectionString) &&
            project.TryLoadDocument<DataSource>(newDatasource.Id, newDatasource.Name, out existingDatasource))
        {
          newDatasource.Connections = existingDatasource.Connections;
        }
      }
    }

    private HashSet<Guid> SaveDocuments(ComponentToken token, Session session, IDocumentStorage project, List<DocumentContainer> documentsToSave, List<string> importTables, List<ExecutionPlan> plans, ProjectImportResult importResult, SelectedDatasourcesData dsData, KeyValuePair<Guid, DataSource> dataConInfo, bool needUpdateProgress)
    {
      HashSet<Guid> savedDocuments = new HashSet<Guid>();

      DocumentHandler handler = new DocumentHandler();
      // Projects visible to the session, used to clear report views that point at projects that
      // are missing here.
      var projectDefinitions = ServiceProvider.LoginService.GetAllObjects<ProjectDefinition>(token.SessionId, true);

      var DBNameGenerator = new DBNameGenerator(project);

      // Folders whose documents count as having no parent when names are compared; see
      // IsSameParent.
      var predefinedParents = GetPredefinedParents();
      ConnectionInformation ci = project.GetDataConnection();
      // Existing index names and a name generator are handed to each save check.
      IndexCollection ic = ConnectionManager.GetAllIndexName(ci);
      var di = new DBNameGenerator(project);

      foreach (DocumentContainer container in documentsToSave)
      {
        string category = container.Descriptor.Category;
        try
        {
          if (category == "Folder")
          {
            // Folders save only their descriptor, and IsNew is set from whether a descriptor with
            // that id already exists. Folders are not added to the returned id set.
            container.Descriptor.IsNew = !project.TryGetDescriptor(container.Descriptor.Id, out var _);
            project.SaveDocument(container.Descriptor, session.User);
          }
          else
          {
            // Other documents are deserialized from their container into typed objects.
            IIdentifiable savedDocument = handler.DeserializeDocument(container);

            var accessInfo = DocumentHandler.GetAccessInfo(category);

            if (category == "Report")
            {
              // Report views whose project id is not among the session's projects get Guid.Empty.
              foreach (var reportView in ((ReportSchedule)savedDocument).Report.Views)
              {
                if (projectDefinitions.Find(definition => definition.ProjectId == reportView.ProjectId) == null)
                  reportView.ProjectId = Guid.Empty;
              }
            }

            if (category == "DataSource")
            {
              // Order matters: stored settings are merged first, then blank connections are filled
              // from an existing document, and last a connection chosen in dsData replaces all
              // connections.
              MergeDataConnectionInfo(project, (DataSource)savedDocument, dataConInfo);
              MergeDataSourceConnections(project, (DataSource)savedDocument, dataConInfo);

              if (dsData != null)
              {
                // Example: if dsData lists this data source with two connection infos, the saved
                // document ends up with exactly those two connections.
                SelectedDatasource ds = dsData.SelectedDatasources.FirstOrDefault(d => d.DatasourceId == savedDocument.Id);
                if (ds != null)
                {
                  DataSource datasource = savedDocument as DataSource;
                  if (datasource != null)
                  {
                    datasource.Connections.Clear();
                    foreach (ConnectionInfo info in ds.ConnectionInfos)
                    {
                      datasource.Connections.Add(new ConnectionContainer(new ConnectionInformation(info.DatabaseTypeName, info.ProviderName, info.ConnectionString)));
                    }
                  }
                }
              }
            }

            //Rename documents that are intersected by name.
            if (category != "DataSourceTable" &&
                category != "MetricOlap")
            {
              // A stored document of the same category and name, with a different id and the same
              // parent, is renamed before saving, and a rename message is added to the result.
              // Child tables and OLAP metrics are exempt.
              foreach (var otherDocument in project.GetAllDocuments(category, savedDocument.Name))
              {
                if (otherDocument.Id != savedDocument.Id &&
                    IsSameParent(predefinedParents, otherDocument.ParentId, savedDocument.ParentId))
                {
                  //Rename other document
                  string newName = otherDocument.Name + "_old";
                  // Suffixes are tried until one is free: Report gives Report_old, then
                  // Report_old(1), Report_old(2) and so on.
                  int i = 0;
                  while (project.GetAllDocuments(category, newName).Length > 0)
                  {
                    i++;
                    newName = string.Format("{0}_old({1})", otherDocument.Name, i);
                  }
                  DocumentDescriptor descriptor = new DocumentDescriptor(otherDocument.Id, category)
                  {
                    Name = newName
                  };

                  importResult.Messages.Add(string.Format("Document \"{0}\" was renamed to \"{1}\"",
                    otherDocument.Name, newName));
                  ServiceProvider.DocumentProvider.RenameDocument(token, descriptor);
                }
              }
            }

            // Documents that own data go through the save check and the table update, so their
            // database tables are created or altered together with the document.
            if (accessInfo.CanSaveData)
            {
              IIdentifiable document;
              // Looks for a stored document with this id and name. A miss leaves document null,
              // and the DBName check below is skipped.
              project.TryLoadDocument(savedDocument.Id, savedDocument.Name, out document);

              //Trying to set right name for table if document with same guid already exists.
              IDBName docDBName = savedDocument as IDBName;
              IDBName existingDBName = document as IDBName;
              // If the imported document names a table that already exists while the stored one
              // uses a different table, the stored name is kept so that the existing table is
              // reused.
              if (docDBName != null && existingDBName != null &&
                  docDBName.DBName != existingDBName.DBName &&
                  ci.IsTableExist(docDBName.DBName))
              {
                docDBName.DBName = existingDBName.DBName;
              }

              CheckDocumentAdditionParameters checkParameters = new CheckDocumentAdditionParameters
              {
                IndexCollection = ic,
                NameGenerator = di,
              };

              var dr = project.CheckDocumentBeforeSave(savedDocument, checkParameters);
              IxbeDor.Insight.DataDefs.EngineStorageSchema.TableUpdaterUtil.UpdateTablesAndSave(project, dr.Updates, savedDocument, ci, session.User);
            }
            else
            {
              project.SaveDocument(savedDocument, session.User);
            }

            // Table names feed the data import; the report subscription table and the geo tables
            // are added alongside them.
            importTables.AddRange(container.Descriptor.FindAttributes("TableName").Select(attribute => attribute.Value));
            if (category == "Report")
              importTables.Add("ReporUserSubscriptions");
            importTables.Add("GEODATA_CITIES");
            importTables.Add("GEODATA_COUNTIES");
            importTables.Add("GEODATA_STATES");
            importTables.Add("GEODATA_ZIPCODES");
            importTables.Add("GEODATA_COUNTRIES");

            if (category == "ExecutionPlan")
            {
              plans.Add(savedDocument as ExecutionPlan);
            }

            // Only documents that reached a save are recorded; a failure above leaves the id out.
            savedDocuments.Add(savedDocument.Id);
          }

          if (!IsExcludeFromProgress(container))
            UpdateProgress(token, importResult, string.Format("Import '{0}' documents", category), importResult.ProgressValue + 1, needUpdateProgress);
        }
        catch (Exception exc)
        {
          // One failing document marks the import failed, but the loop continues with the next one
          // and progress still advances.
          var message = string.Format("Couldn't import '{0}', Reason='{1}'.", container.Name, exc.Message);
          Logger.InfoFormat("{0}{1}{2}", message, Environment.NewLine, exc);
          importResult.Messages.Add(message);
          importResult.IsFailed = true;
          if (!IsExcludeFromProgress(container))
            UpdateProgress(token, importResult, string.Format("Import '{0}' documents", category), importResult.ProgressValue + 1, needUpdateProgress);
        }
      }

      return savedDocuments;
    }

    private HashSet<Guid> GetPredefinedParents()
    {
      // Folder GUIDs predefined by the project. Type "Folder" is any
      var s = "{BC7628A4-566B-4420-9035-661A16CF5ECA}{F6178E63-CE86-4DA9-A645-84D5D6F328D7}{616FDD5B-98E9-472D-82D6-87A40E32D4CE}" +
              "{C2A45932-6FC8-49F9-81CD-BF642F52D707}{631E225D-C956-4C5E-84D5-AA33DD7CB40A}{909FC973-9F2E-4780-9A5A-D76075B9D3AD}{254770F9-34C9-46EB-A231-945326914FA6}" +
              "{B12345BE-55FD-4A7D-B2B9-7525F6438B4A}{F43B52B7-A77A-47BB-86BD-186513823926}{201A37F4-6F38-491C-987A-4BB69D2DF2CB}{21059BCF-688E-4967-8DE2-FD756BCD41D6}" +
              "{9C0177D4-E27D-4540-B1DE-23EA34EA8C37}{0657CAC7-99C6-458A-A747-86A1915AECCA}{c2296055-1ffe-4ed3-be97-af8338fc8be1}";
      // The string is split on each closing brace, empty pieces are dropped, and the brace is put
      // back so each piece parses as a braced GUID.
      return new HashSet<Guid>(s.Split('}').Where(gs => gs.Length > 0)
        .Select(gs => { return Guid.Parse(gs.Length > 0 ? gs + '}' : gs); }));
    }

    private bool IsSameParent(HashSet<Guid> predefinedParents, Guid parent1, Guid parent2)
    {
      // Example: parents A and A match; an empty parent and a predefined folder id match in either
      // order; an empty parent and an ordinary folder, or two different non-empty folders, do not
      // match.
      if (parent1 == parent2)
        return true;
      // special check for those types, which do not belong to any Folder (aka predefined ones,  CreateConnection/MetricComponent/ReportComponent)
      if (parent1 == Guid.Empty || parent2 == Guid.Empty)
        return (parent1 == Guid.Empty && predefinedParents.Contains(parent2)
          || parent2 == Guid.Empty && predefinedParents.Contains(parent1));
      return false;
    }

    private static List<ExportDocument> SortByReferences(List<ExportDocument> documents)
    {
      // References become sets, and documents are indexed by id for the walk.
      var docRefrences = documents.ToDictionary(d => d.Descriptor.Id, d => d.References.ToHashSet());
      var allDocuments = documents.ToDictionary(d => d.Descriptor.Id);
      List<ExportDocument> sortedDocuments = new List<ExportDocument>();

      HashSet<Guid> processedDocs = new HashSet<Guid>();
      HashSet<Guid> documentsChain = new HashSet<Guid>();

      // A depth-first walk that places every referenced document in the file before the document
      // that references it.
      SortDocuments(documents.Select(d => d.Descriptor.Id), docRefrences, allDocuments, sortedDocuments, processedDocs, documentsChain);

      //add broken documents
      var sortedDocumentIds = sortedDocuments.ToDictionary(document => document.Descriptor.Id);
      // Any document the walk left out, such as one with an empty id, is appended at the end in
      // file order.
      foreach (ExportDocument document in documents)
      {
        if (!sortedDocumentIds.ContainsKey(document.Descriptor.Id))
        {
          sortedDocuments.Add(document);
        }
      }

      return sortedDocuments;
    }

    private static void SortDocuments(IEnumerable<Guid> docs, Dictionary<Guid, HashSet<Guid>> docRefrences, Dictionary<Guid, ExportDocument> allDocuments, List<ExportDocument> sortedDocuments, HashSet<Guid> processedDocs, HashSet<Guid> documentsChain)
    {
      Action<Guid> addDocument = (docId) =>
      {
        ExportDocument doc;
        // Adds a document only once, and only if it is in the file; referenced ids not in the file
        // are passed over.
        if (!processedDocs.Contains(docId) && allDocuments.TryGetValue(docId, out doc))
        {
          sortedDocuments.Add(allDocuments[docId]);
          processedDocs.Add(docId);
        }
      };

      foreach (var docId in docs)
      {
        // documentsChain holds every id ever visited and is never cleared, so each id is expanded
        // once and a cycle stops there. Example: A uses B and B uses A; visiting A walks into B,
        // B's reference to A is skipped, B is added, then A.
        if (docId == Guid.Empty || documentsChain.Contains(docId))
          continue;

        documentsChain.Add(docId);

        HashSet<Guid> docReferences;
        if (!docRefrences.TryGetValue(docId, out docReferences) || docReferences.Count == 0)
        {
          addDocument(docId);
        }
        else
        {
          SortDocuments(docReferences, docRefrences, allDocuments, sortedDocuments, processedDocs, documentsChain);
          addDocument(docId);
        }
      }
    }

    private static List<DocumentContainer> GetDocumentsToSave(IDocumentStorage project, ProjectExportData exportData,
      ImportProjectOptions importOptions, HashSet<Guid> documentIds, HashSet<string> allDbNames)
    {
      List<DocumentContainer> containersToSave = new List<DocumentContainer>();
      // Documents grouped by parent id as read from the file, before any id is replaced below.
      var referenceDocuments = exportData.Documents.GroupBy(document => document.Descriptor.ParentId)
        .ToDictionary(grouping => grouping.Key, grouping => grouping);
      // The solution configuration in the file is deserialized once, so its staging connection id
      // can be rewritten.
      var documentPreferences = exportData.Documents.Find(
        d => d.Descriptor.Category == "SolutionConfigDocument");
      DocumentHandler documentHandler = new DocumentHandler();
      DocumentContainer configurationContainer = null;
      SolutionConfiguration solutionConfiguration = null;

      if (documentPreferences != null)
      {
        configurationContainer = documentPreferences.GetDocumentContainer();
        solutionConfiguration = (SolutionConfiguration)documentHandler.DeserializeDocument(configurationContainer);
      }

      foreach (var document in SortByReferences(exportData.Documents))
      {
        // Table names are collected for every document before the selection filter, which lets the
        // data import tell document tables from loose ones.
        allDbNames.AddRange(document.Descriptor.FindAttributes("TableName").Select(attribute => attribute.Value));
        // documentId keeps the id from the file even after the descriptor's id is replaced,
        // because children are grouped by the file's parent ids.
        var documentId = document.Descriptor.Id;
        if (documentIds != null && !documentIds.Contains(documentId))
          continue;

        IIdentifiable savedDocument;
        // A stored match is looked up by id, name and category. Without Overwrite the document is
        // skipped; with it, the import takes the stored document's id.
        if (project.TryLoadDocument(documentId, document.Descriptor.Name, out savedDocument, document.Descriptor.Category))
        {
          if (!importOptions.Overwrite)
          {
            continue;
          }

          if (documentPreferences != null && document.Descriptor.Category == "DataSource")
          {
            // When the overwritten data source is the staging connection, the configuration is
            // rewritten to the stored id and its bytes are replaced in the export entry.
            if (document.Descriptor.Id == solutionConfiguration.Configuration.ParsingManager.StagingConnectionGuid)
            {
              solutionConfiguration.Configuration.ParsingManager.StagingConnectionGuid = savedDocument.Id;
              var serializer = documentHandler.GetSerializer(solutionConfiguration.GetType());
              serializer.Save(configurationContainer, solutionConfiguration);
              documentPreferences.Data = configurationContainer.Data;
            }
          }

          document.Descriptor.Id = savedDocument.Id;
        }

        // Children of OLAP metric documents are queued before their parent; children of data
        // sources are queued after it.
        if (document.Descriptor.Category == "OlapMetricDocument")
        {
          AddChilds(containersToSave, referenceDocuments, document, documentId);
        }

        containersToSave.Add(document.GetDocumentContainer());

        if (document.Descriptor.Category == "DataSource")
        {
          AddChilds(containersToSave, referenceDocuments, document, documentId);
        }
      }

      return containersToSave;
    }

    private static void AddChilds(List<DocumentContainer> savedContainers,
      Dictionary<Guid, IGrouping<Guid, ExportDocument>> referenceDocuments,
      ExportDocument exportContainer, Guid documentId)
    {
      // Each child's parent id is set to the parent's current id, which may have been replaced by
      // a stored document's id. No children means nothing is added.
      var childDocuments = referenceDocuments.GetValueOrDefault(documentId, null);
      if (childDocuments != null)
      {
        savedContainers.AddRange(childDocuments.Select(childDocument =>
        {
          DocumentContainer documentContainer = childDocument.GetDocumentContainer();
          documentContainer.Descriptor.ParentId =
            exportContainer.Descriptor.Id;
          return documentContainer;
        }));
      }
    }
    #endregion

    public Guid StartImportSolution(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnection, ConnectionInformation stagingConnection, string importSolutionZipPath, bool overrideIfExists)
    {
      var importResult = new ProjectImportResult();
      var isd = GetImportCache(sessionId, project.Id);
      // The result is cached before the work is queued, so it can be polled at once; the solution
      // import runs on the thread pool with progress writes.
      isd.Add(importResult.Id, importResult);
      ThreadPool.QueueUserWorkItem(s => ImportSolution(sessionId, project, dataConnection, stagingConnection, importSolutionZipPath, overrideIfExists,  importResult, true));
      return importResult.Id;
    }

    public ProjectImportResult ImportSolution(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnection, ConnectionInformation stagingConnection, string importSolutionZipPath, bool overrideIfExists)
    {
      var importResult = new ProjectImportResult();
      var isd = GetImportCache(sessionId, project.Id);
      // The result is cached here too, but with progress writes off the cached copy is not
      // updated; the filled result is returned.
      isd.Add(importResult.Id, importResult);
      ImportSolution(sessionId, project, dataConnection, stagingConnection, importSolutionZipPath, overrideIfExists, importResult, false);
      return importResult;
    }

    public void ImportSolution(Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnection, 
      ConnectionInformation stagingConnection, string importSolutionZipPath, 
      bool overrideIfExists, ProjectImportResult importResult, bool needUpdateProgress)
    {
      var token = new ComponentToken(sessionId, project.Id);
      try
      {
        if (importSolutionZipPath == null)
        {
          throw new ArgumentNullException("importSolutionZipPath");
        }

        // When the session's user has no project with this name, the project is first created with
        // the Project import type; a failed creation ends the import as failed.
        if (ServiceProvider.GetSession(sessionId).User.Projects.Where(p => p.Name == project.Name).ToArray().Length == 0)
        {
          var result = ServiceProvider.ProjectProvider.CreateOrUpdateProject(new ImportProjectParameters(
            sessionId, ProjectProvider.ImportDataType.Project, project, dataConnection, stagingConnection, null, true, overrideIfExists),
            true, null, needUpdateProgress);

          if (result.IsFailed)
          {
            UpdateProgress(token, importResult, "Couldn't create or update project.", -1, needUpdateProgress, importResult.ProgressMaximum, true, true, string.Empty);
            return;
          }
        }

        var importToken = new ComponentToken(sessionId, project.Id);
        // The service is refreshed so that the holder of the new or existing project can be
        // loaded.
        ServiceProvider.Update(importToken);
        var holder = ServiceProvider.GetProjectHolder(importToken);

        UpdateProgress(token, importResult, "Import solution data", 0, needUpdateProgress, 1);

        // The solution archive is then applied with the Solution import type, using the project's
        // publish connection and reporting into the same result.
        ServiceProvider.ProjectProvider.CreateOrUpdateProject(new ImportProjectParameters(sessionId, ProjectProvider.ImportDataType.Solution, holder.Project, ProjectProvider.GetPublishConnectionInformation(holder.Work), 
          stagingConnection, importSolutionZipPath, true, overrideIfExists),
          true, importResult, needUpdateProgress);

        UpdateProgress(token, importResult, "Complete", -1, needUpdateProgress, importResult.ProgressMaximum, true);
      }
      catch (Exception exc)
      {
        Logger.Error("Couldn't get import project data.", exc);
        // Failures are recorded on the result and not thrown.
        UpdateProgress(token, importResult, "Couldn't get import solution data.", -1, needUpdateProgress, importResult.ProgressMaximum, true, true, exc.Message);
        return;
      }
    }

    #region import geo data

    public ProjectImportResult ImportGeoData(ComponentToken token, string importPath)
    {
      try
      {
        Logger.DebugFormat("Getting import geo data... Component token: {0}", token);

        var result = new ProjectImportResult();
        ProjectStorageHolder project = ServiceProvider.GetProjectHolder(token);
        ConnectionInformation holderInfo = project.Work.ConnectionInformation;

        using (IDbConnection projectConnection = ConnectionManager.GetDBConnection(holderInfo))
        {
          ConnectionManager.OpenConnection(projectConnection, holderInfo);
          // The geo import, the document update and the dropping of the helper tables share one
          // transaction on the project's storage connection.
          using (IDbTransaction trans = projectConnection.BeginTransaction())
          {
            ((DirectDocumentStorage)project.Work).BeginTransaction(trans);
            try
            {
              ConnectionInformation geoDataConnection = project.Work.GetDataConnection();

              // With null tables and a null converter, every table file in importPath is imported
              // into the data connection.
              new ImportExportDatabaseProvider().ImportDatabase(geoDataConnection, importPath, null, null, true, result, true, null);
              var geoDatabaseDocument = project.Work.LoadOrCreateDocument<GeoDatabaseDocument>();
              // The geo database document is filled from the GEODATA_Layers and
              // GEODATA_LayerDependency tables, which are dropped once the document is saved.
              GeoDataProvider.InitGeoDatabaseDocument(geoDatabaseDocument, geoDataConnection, "GEODATA_Layers",
                "GEODATA_LayerDependency");
              Session session = ServiceProvider.GetSession(token.SessionId);
              project.Work.SaveDocument(geoDatabaseDocument, session.User);
              DropTable dropTable = new DropTable("GEODATA_Layers");
              SQLQueryExecutor.ExecuteNonQuery(geoDataConnection, dropTable);
              dropTable = new DropTable("GEODATA_LayerDependency");
              SQLQueryExecutor.ExecuteNonQuery(geoDataConnection, dropTable);
            }
            catch (Exception exc)
            {
              Logger.Error("Couldn't import geo data.", exc);
              result.Messages.Add("Couldn't import geo data.");
              result.Messages.Add(exc.Message);
              result.IsFailed = true;
              // On failure the transaction is rolled back and the result is returned with IsFailed
              // set and two messages.
              trans.Rollback();
              return result;
            }
            // Commit runs only when the import above succeeded.
            trans.Commit();
          }
        }

        return result;
      }
      catch (Exception exc)
      {
        // Failures outside the transaction, such as opening the connection, give a failed result
        // with the exception message.
        Logger.Error("Couldn't get import geo data.", exc);
        var result = new ProjectImportResult
        {
          IsFailed = true,
          Messages = new List<string>(1) { exc.Message }
        };
        return result;
      }
    }

    private void CreateNewGeoLocationDataTables(GeoDatabaseDocument geo, ConnectionInformation dataСonnectionInfo, string importDirectory)
    {
      try
      {
        using (IDbConnection connection = ConnectionManager.GetDBConnection(dataСonnectionInfo))
        {
          ConnectionManager.OpenConnection(connection, dataСonnectionInfo);
          // The tables are created in their own transaction on the data connection. Any failure is
          // rolled back and only logged, so the calling import continues.
          using (IDbTransaction transaction = connection.BeginTransaction())
          {
            try
            {
              GeoDataProvider.CreateNewGeoDataBase(dataСonnectionInfo, transaction, geo);
              transaction.Commit();
            }
            catch
            {
              transaction.Rollback();
              throw;
            }
          }
        }
      }
      catch (Exception exc)
      {
        Logger.Error("Couldn't create geo database.", exc);
      }
    }

    #endregion import geo data

    #region Import and export as the services call them

    /// <summary>
    /// Shares this class's logger and holds cached import sources, which CancelProjectImport
    /// releases by path.
    /// </summary>
    private readonly ImportSourceProvider _importSourceProvider = new ImportSourceProvider(Logger);

    internal string ExportProject(ComponentToken token, ExportProjectOptions options)
    {
      return ExportProject(token, options.Documents, options.ExportData, options.ClearDataSource);
    }

    internal Guid ExportProjectData(ComponentToken token, ExportProjectOptions options)
    {
      return ExportProjectData(token, options.Documents, options.ExportData, options.ClearDataSource);
    }

    /// <summary>
    /// An archive inside an opened source (a solution bundle's project export).
    /// </summary>
    internal IImportSource GetImportSource(string subPath, IImportSource importSource)
    {
      return _importSourceProvider.GetImportSource(subPath, importSource);
    }

    /// <summary>
    /// A folder used in place, or an archive read from the file storage and unpacked.
    /// </summary>
    internal IImportSource GetImportSource(ProjectDefinition project, string path, FileStorageManager fileStorage)
    {
      return _importSourceProvider.GetImportSource(project, path, fileStorage);
    }

    /// <summary>
    /// Imports from an opened source: its data, and the Data folder when it has one.
    /// </summary>
    public void ImportProjectData(ComponentToken token, ImportProjectOptions importOptions, IDocumentStorage holder,
      ProjectImportResult importResult, IImportSource importSource, bool needUpdateProgress = false)
    {
      // The source's local folder becomes ImportPath, so the main import can find the Data folder;
      // with no local folder, the path the caller gave stays.
      if (!string.IsNullOrEmpty(importSource.LocalPath))
        importOptions.ImportPath = importSource.LocalPath;
      // The bytes come from the source, so the main import does not read the first file of the
      // folder itself.
      ImportProjectData(token, importOptions, holder, importResult, importSource.GetData(), needUpdateProgress);
    }

    /// <summary>
    /// Starts the import of the export at importOptions.ImportPath (an extracted folder, or an
    /// archive in the given storage container); the result is polled with GetProjectImportResult.
    /// </summary>
    public Guid StartImportProjectData(ComponentToken token, ImportProjectOptions importOptions, IDocumentStorage holder,
      EStorageContainerType container)
    {
      // The project and the file storage are resolved on the calling thread, before the work is
      // queued.
      var project = ServiceProvider.GetProjectDefinition(token, token.ProjectId);
      var fileStorage = new FileStorageManager(ServiceProvider.GetFilePathSettings(token), container);
      var importResult = new ProjectImportResult();
      GetImportCache(token.SessionId, token.ProjectId).Add(importResult.Id, importResult);
      ThreadPool.QueueUserWorkItem(a =>
      {
        try
        {
          // The source is opened inside the worker and disposed when the import ends; a failure to
          // open it is recorded as a failed result.
          using (var importSource = GetImportSource(project, importOptions.ImportPath, fileStorage))
            ImportProjectData(token, importOptions, holder, importResult, importSource, true);
        }
        catch (Exception exc)
        {
          Logger.Error("Couldn't get import project data.", exc);
          UpdateProgress(token, importResult, "Couldn't get import project data.", -1, true, importResult.ProgressMaximum, true, true, exc.Message);
        }
      });
      return importResult.Id;
    }

    /// <summary>
    /// The result of an import this provider started or, failing that, of a project creation
    /// (kept by the service; projectExists false: the project may not exist yet).
    /// </summary>
    public ProjectImportResult GetProjectImportResult(ComponentToken token, Guid resultId, bool projectExists)
    {
      ProjectImportResult source;
      // Results not found in this provider's cache are looked up in the service's own import
      // cache, which holds project creation results; projectExists is passed on to it.
      if (!GetImportCache(token.SessionId, token.ProjectId).TryGetValue(resultId, out source))
        source = ServiceProvider.GetImportCache(token, projectExists).GetValue(resultId);
      // Cloned under the result's lock, as in GetImportResult.
      lock (source)
        return (ProjectImportResult)CloneUtils.DeepClone(source);
    }

    /// <summary>
    /// Drops the folder an import file was extracted to (GetProjectImportData) when the import
    /// is not made.
    /// </summary>
    public void CancelProjectImport(ComponentToken token, string filePath)
    {
      // An empty path does nothing.
      if (string.IsNullOrEmpty(filePath))
        return;
      // The cached source for this path is released before the folder is removed.
      _importSourceProvider.ReleaseCachedImportSource(filePath);
      var importExportPath = Path.GetFullPath(GlobalServiceProvider.GetService<IImportExportStorage>().GetImportExportPath());
      var directory = new DirectoryInfo(filePath);
      // Only an existing folder whose full path starts with the import/export path, compared
      // without case, is deleted; other paths are left alone, and a failed delete is only logged.
      if (directory.Exists && directory.FullName.StartsWith(importExportPath, StringComparison.OrdinalIgnoreCase))
      {
        try
        {
          directory.Delete(true);
        }
        catch (Exception e)
        {
          Logger.WarnFormat("Couldn't delete import folder. {0}", e);
        }
      }
    }

    public Guid StartImportSolution(ImportProjectParameters parameters, bool overrideIfExists)
    {
      return StartImportSolution(parameters.SessionId, parameters.Project, parameters.DataConnection,
        parameters.StagingConnection, parameters.ImportDataPath, overrideIfExists);
    }

    /// <summary>
    /// Starts one project import per tenant project, all from the same file and options.
    /// </summary>
    public Guid StartMultiTenantProjectDataImport(Guid sessionId, MultiTenantProjectImportParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException(nameof(parameters));

      // Each tenant project gets its own import with a deep copy of the options, because an import
      // writes ImportPath into its options; the file is read from temp files.
      var states = parameters.Projects
        .Select(item => new { item, token = new ComponentToken(sessionId, item.ProjectId) })
        .Select(a => new ImportResultState(
          StartImportProjectData(a.token, CloneUtils.DeepClone(parameters.Options), ServiceProvider.GetProjectHolder(a.token).Work,
            EStorageContainerType.TempFiles),
          a.item.TenantId, a.token))
        .ToList();

      // The per-tenant result ids are stored under a new operation id, which is what the caller
      // polls.
      var operationState = new MultiTenantImportResultState(new ComponentToken(sessionId), states, MultiTenantImportStateType.Project);
      ServiceProvider.GetMultiTenantImportCache().Add(operationState.Id, operationState);
      return operationState.Id;
    }

    /// <summary>
    /// The per-tenant results of a multi-tenant import (project, solution or admin).
    /// </summary>
    public MultiTenantImportResult GetMultiTenantImportResult(ComponentToken token, Guid resultId)
    {
      var state = ServiceProvider.GetMultiTenantImportCache().GetValue(resultId);
      // Project and solution operations are answered by reading each tenant's import result with
      // projectExists false; other types go to the admin import provider.
      if (state.Type == MultiTenantImportStateType.Project || state.Type == MultiTenantImportStateType.Solution)
      {
        return new MultiTenantProjectImportResult(state.TenantStates
          .Select(tenantState => GetProjectImportResult(tenantState.Token, tenantState.ResultId, false)))
        {
          Id = state.Id
        };
      }
      return ServiceProvider.LoginService.AdminDbImportExportProvider.GetMultiTenantAdminImportResult(token.SessionId, resultId);
    }

    /// <summary>
    /// What an uploaded file holds: a solution bundle (an archive holding a project archive), a
    /// project export, or admin data; anything unreadable is a corruption.
    /// </summary>
    public MultiTenantImportData GetMultiTenantImportData(Guid sessionId, string filePath)
    {
      var token = new ComponentToken(sessionId);
      try
      {
        var fileStorage = new FileStorageManager(ServiceProvider.GetFilePathSettings(token), EStorageContainerType.TempFiles);
        var data = fileStorage.Read(filePath);
        // ZIP archives begin with the bytes P and K. Anything else, including files shorter than
        // two bytes, is read as admin data.
        bool isArchive = data.Length > 1 && data[0] == (byte)'P' && data[1] == (byte)'K';
        if (!isArchive)
          return new MultiTenantAdminImportData
          {
            AdminImportData = ServiceProvider.LoginService.AdminDbImportExportProvider.GetAdminImportData(sessionId, data)
          };

        using (var archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
        {
          // An archive that holds another .zip entry is a solution bundle; a plain archive is a
          // project export.
          if (archive.Entries.Any(entry => entry.FullName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)))
            return new MultiTenantSolutionImportData();
        }
        return new MultiTenantProjectImportData
        {
          ProjectImportData = GetProjectImportData(token, filePath, EStorageContainerType.TempFiles)
        };
      }
      catch (ExportFileVersionException)
      {
        // A version mismatch reaches the caller unchanged; any other failure is reported as a
        // corrupt file.
        throw;
      }
      catch (Exception e)
      {
        Logger.Error("Couldn't read multi-tenant import file.", e);
        return new MultiTenantImportCorruption();
      }
    }

    #endregion
  }
}
