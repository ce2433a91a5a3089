/*
 * Sets up projects that use a meta database, a data database and an optional staging database,
 * then registers them with the current session. The two public entry points, CreateProject and
 * CreateProjectWithExistingMetaDb, check connection passwords, create or validate the databases,
 * add the project to the session user and update the meta schema. Then, inside one
 * DirectDocumentStorage opened on the meta connection, they write the publish and staging
 * settings, register scheduler tasks, optionally import a zipped package, schedule any imported
 * plans, rebuild the search index and publish. The existing-meta path may first run an upgrade
 * through UpdateToLast431 and Converter, with RichTextHelper turning rich text into HTML on an STA
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Media.Effects;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.Storage.Repository;
using WcfDataService.Code.InsightService;
using log4net;
using System.Threading;
using Telerik.Windows.Documents.FormatProviders.Html;
using Telerik.Windows.Documents.FormatProviders.Xaml;
using Telerik.Windows.Documents.Model;
using ConverterTo50;

namespace WcfDataService.Code.Projects
{
    /// <summary>
    /// Holds only static members, so it keeps no per-call state; shared state lives in the service
    /// provider, the session and the databases.
    /// </summary>
    public class ProjectProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger( typeof( ProjectProvider ) );

        /// <summary>
        /// Creates each of meta and data unless it already opens and reports the matching type
        /// (MetaData for meta, Data for data). Staging is created empty only when it is non-null
        /// and of the Oracle or MS Analysis Services type; it is never type-checked.
        /// </summary>
        private static void CreateNewDb( ConnectionInformation metaConnectionInfo, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo )
        {
            bool shouldCreateMeta = true;
            bool shouldCreateData = true;
            // A database that cannot be opened counts as missing, so an unreachable server or bad
            // credentials also lead to creation.
            if( IsDataBaseExist( metaConnectionInfo ) )
            {
                var dbType = DBVersion.GetCurrentDBType( metaConnectionInfo );

                if( dbType == EDBType.MetaData )
                    shouldCreateMeta = false;
            }
            if( IsDataBaseExist( dataConnectionInfo ) )
            {
                var dbType = DBVersion.GetCurrentDBType( dataConnectionInfo );
                if( dbType == EDBType.Data )
                    shouldCreateData = false;
            }

            if( shouldCreateMeta )
            {
                string metaName = metaConnectionInfo.DatabaseName;
                _logger.Info( string.Format( "Create Meta database: {0}", metaName ) );
                // Existence is checked again because shouldCreateMeta is also true for a reachable
                // database with another type; in that case the third argument is false.
                ConnectionManager.CreateDBFromScript( metaConnectionInfo, metaName, !IsDataBaseExist( metaConnectionInfo ), true );
            }

            if( shouldCreateData )
            {
                string dataName = dataConnectionInfo.DatabaseName;
                _logger.Info( string.Format( "Create Data database: {0}", dataName ) );
                // Same call as for meta, except that the last argument is false for the data
                // database.
                ConnectionManager.CreateDBFromScript( dataConnectionInfo, dataName, !IsDataBaseExist( dataConnectionInfo ), false );
            }
            if( stagingConnectionInfo != null
                && ( stagingConnectionInfo.DatabaseType == EDatabaseType.Oracle || stagingConnectionInfo.DatabaseType == EDatabaseType.MSAnalysisServices )
            )
            {
                string stagingName = stagingConnectionInfo.DatabaseName;
                _logger.Info( string.Format( "Create Staging database: {0}", stagingName ) );
                ConnectionManager.CreateEmptyDatabase( stagingConnectionInfo, stagingName );
            }
        }

        /// <summary>
        /// Any exception from Open counts as "does not exist"; the connection is closed again right
        /// away, so this only probes reachability.
        /// </summary>
        private static bool IsDataBaseExist( ConnectionInformation connectionInfo )
        {
            IDbConnection connection = ConnectionManager.GetDBConnection( connectionInfo );
            try
            {
                connection.Open();
                connection.Close();
                return true;
            }
            catch
            {                
            }

            return false;
        }

        /// <summary>
        /// Returns the updater's bool. CreateProjectWithExistingMetaDb ORs it into its
        /// cache-clearing flag, and CreateProject ignores it.
        /// </summary>
        private static bool UpdateMetaDb( ConnectionInformation metaConnectionInfo, Guid projectId )
        {
            _logger.Info( string.Format( "Update Meta database: {0}", metaConnectionInfo.DatabaseName ) );
            return DBVersionUpdater.SimpleUpdateRepositoryBase(
                projectId
                , metaConnectionInfo
            );
        }

        /// <summary>
        /// The deploy update gets the storage opened on the meta connection together with the data
        /// connection, so the meta side must already be current.
        /// </summary>
        private static void UpdateDataDb( IDocumentStorage storage, ConnectionInformation dataConnectionInfo, Guid projectId )
        {
            _logger.Info( string.Format( "Update Data database: {0}", dataConnectionInfo.DatabaseName ) );
            DBVersionUpdater.SimpleUpdateDeployBase( projectId, storage, dataConnectionInfo );
        }

        /// <summary>
        /// Clears the publish engine's executed path, can point the solution configuration at a
        /// chosen data source, and then rewrites that data source's connection to dataInfo. Both
        /// callers pass Guid.Empty, which keeps whatever data source the configuration already
        /// references.
        /// </summary>
        private static void SetPublishConfiguration( IDocumentStorage storage, ConnectionInformation dataInfo, Guid publishDataSourceId )
        {
            _logger.Debug("Set Publish Configuration");
            // The cache is cleared first so the configuration is read from the database, not from
            // an earlier cached copy.
            storage.ClearCache();
            // Registers a name generator bound to this storage on the shared service provider
            // before any document here is created or saved.
            IxbeDor.Insight.Common.ServiceProvider.RegisterService( new DBNameGenerator( storage ) );
            var solutionConfiguration = storage.LoadOrCreateDocument<SolutionConfiguration>();
            solutionConfiguration.Engine.ExecutedPath = string.Empty;

            if( publishDataSourceId != Guid.Empty )
            {
                var dataSource = storage.LoadDocument<DataSource>(publishDataSourceId);
                solutionConfiguration.DataSource = new DocumentReference<DataSource>(dataSource);
            }
            // The configuration is saved even when it references no data source, so the cleared
            // executed path is always persisted.
            storage.SaveDocument( solutionConfiguration, new AdministratorUser() );

            // Example: a configuration that references data source X gets X's connection replaced
            // by dataInfo; a configuration with no reference or an empty id skips this block.
            if( solutionConfiguration.DataSource != null && solutionConfiguration.DataSource.Id != Guid.Empty )
            {
                var dataSource = (DataSource) solutionConfiguration.DataSource.Document;
                if( dataSource != null )
                {
                    dataSource.Connection = dataInfo;
                    storage.SaveDocument( dataSource, new AdministratorUser() );
                }
            }
        }

        /// <summary>
        /// First brings both databases up to the level of the older updater through
        /// UpdateToLast431, then runs Converter on the same connections. Only the type name,
        /// provider and connection string are passed, because both steps build their own connection
        /// objects from them.
        /// </summary>
        public static void ConvertTo50(ConnectionInformation metaConnectionInfo, ConnectionInformation dataConnectionInfo)
        {
            UpdateToLast431.Update(
                metaConnectionInfo.DatabaseTypeName,
                metaConnectionInfo.ProviderName,
                metaConnectionInfo.ConnectionString,
                dataConnectionInfo.DatabaseTypeName,
                dataConnectionInfo.ProviderName,
                dataConnectionInfo.ConnectionString);
            // Converter gets a RichTextHelper so it can turn rich text into HTML during
            // conversion.
            Converter.Convert(
                metaConnectionInfo.DatabaseTypeName,
                metaConnectionInfo.ProviderName,
                metaConnectionInfo.ConnectionString, 
                dataConnectionInfo.DatabaseTypeName,
                dataConnectionInfo.ProviderName,
                dataConnectionInfo.ConnectionString,
                new RichTextHelper());
        }

        /// <summary>
        /// Only the meta connection decides whether conversion applies; the data connection is not
        /// consulted.
        /// </summary>
        public static bool CanConvertTo50(ConnectionInformation metaConnectionInfo)
        {
            return Converter.CanConvert(
                metaConnectionInfo.DatabaseTypeName,
                metaConnectionInfo.ProviderName,
                metaConnectionInfo.ConnectionString);
        }

        /// <summary>
        /// Creates a "Staging DB" data source on first use and records its id. Later calls only
        /// overwrite the connection of the recorded source. If that id no longer matches any data
        /// source, a new one is created under that id.
        /// </summary>
        private static void SetStagingConnectionString( IDocumentStorage storage, ConnectionInformation stagingСonnection )
        {
            // Every step below uses this alias.
            var baseStorage = storage;
            IxbeDor.Insight.Common.ServiceProvider.RegisterService(new DBNameGenerator(baseStorage));
            // The staging id is kept in ConfigurationSettings, not in the SolutionConfiguration
            // used by SetPublishConfiguration.
            var solutionConfiguration = baseStorage.LoadOrCreateDocument<IxbeDor.Insight.DataDefs.DocumentModels.ConfigurationSettings>();
            if (solutionConfiguration.ParsingManager.StagingConnectionGuid == Guid.Empty)
            {
                var dataSource = new DataSource("Staging DB", stagingСonnection)
                {
                    Id = Guid.NewGuid()
                };
                // The data source is saved before its id is recorded, so the stored id always
                // refers to a document that was written first.
                baseStorage.SaveDocument(dataSource, new AdministratorUser());
                solutionConfiguration.ParsingManager.StagingConnectionGuid = dataSource.Id;
                baseStorage.SaveDocument(solutionConfiguration, new AdministratorUser());
            }
            else
            {
                // Scans every data source for the recorded id; FirstOrDefault yields null when
                // none matches.
                var existingStaging = baseStorage.GetAllDocuments<DataSource>().Where(c => c.Id == solutionConfiguration.ParsingManager.StagingConnectionGuid).FirstOrDefault();
                if (existingStaging == null)
                {
                    existingStaging = new DataSource("Staging DB", stagingСonnection)
                    {
                        Id = solutionConfiguration.ParsingManager.StagingConnectionGuid
                    };
                }
                existingStaging.Connection = stagingСonnection;
                baseStorage.SaveDocument(existingStaging, new AdministratorUser());
            }
        }

        /// <summary>
        /// Persists the project through the login service under the caller's session.
        /// </summary>
        private static void SaveProject( Guid sessionId, ProjectDefinition project )
        {
            _logger.Debug( "Save project" );
            var loginService = ServiceProvider.Instance.LoginService;
            loginService.SaveObject( sessionId, project );
        }

        /// <summary>
        /// Reads the DeployDatabaseID property from the data database and registers scheduler tasks
        /// for it. Any exception is logged and swallowed, so a scheduler failure never stops
        /// project creation.
        /// </summary>
        private static void RegisterShedulerTasksForProject( ConnectionInformation dataConnectionInfo, IDocumentStorage storage, string dataBaseName )
        {
            try
            {
                string deployDatabaseId = PropertyManager.GetProperty( "DeployDatabaseID", dataConnectionInfo );
                SchedulerUtils.RegisterTask( new EmptyProcessingCallBack(), dataConnectionInfo, storage, deployDatabaseId );
            }
            catch( Exception e )
            {
                _logger.Error( "Cannot UnRegister scheduler tasks for project", e );
            }
        }

        /// <summary>
        /// Expects a zip package that holds an inner project-data zip and/or an XML file of admin
        /// data. Neither is required: with no inner zip the result stays a fresh
        /// ProjectImportResult, and with no XML the admin import is skipped.
        /// </summary>
        private static ProjectImportResult ImportFromFile( Guid sessionId, ProjectDefinition project, byte[] importData )
        {
            var importDir = GetImportExportDirectory( project.Name );
            string pacZipFileName = "__ImportPackZip";
            // The package is written under a fixed file name in a new per-project, per-second
            // directory.
            string pacZipFile = Path.Combine( importDir.FullName, pacZipFileName );

            using( var fs = new FileStream( pacZipFile, FileMode.Create ) )
                fs.Write( importData, 0, importData.Length );

            ZipFile.ExtractToDirectory( pacZipFile, importDir.FullName );
            ProjectImportResult result = new ProjectImportResult();
            // Takes the first extracted .zip whose name differs from the package file's own name.
            FileInfo projectZipFile = importDir.GetFiles( "*.zip" ).FirstOrDefault( f => f.Name != pacZipFileName );
            if( projectZipFile != null )
            {
                string projectDataPath = Path.Combine( importDir.FullName, "ProjectData" );
                ZipFile.ExtractToDirectory( projectZipFile.FullName, projectDataPath );
                // The project data is imported with its data and overwrites existing content.
                var options = new ImportProjectOptions() { ImportData = true, ImportPath = projectDataPath, Overwrite = true };
                result = ServiceProvider.Instance.ImportExportProvider.ImportProjectData( new ComponentToken( sessionId, project.ProjectId ), options );
            }

            // Only the first .xml file found is imported as admin data.
            FileInfo loginDataFile = importDir.GetFiles( "*.xml" ).FirstOrDefault();
            if( loginDataFile != null )
            {
                result.HasImportToAdmin = true;
                using( var fs = new FileStream( loginDataFile.FullName, FileMode.Open ) )
                {
                    var bytes = new byte[fs.Length];
                    fs.Read( bytes, 0, bytes.Length );
                    ServiceProvider.Instance.LoginService.AdminDbImportExportProvider.ImportAdminData( sessionId, bytes, true, project );
                }
            }

            try
            {
                // Cleanup runs only if nothing above threw, and a failure here is only logged, so
                // the import result is still returned.
                Directory.Delete( importDir.FullName, true );
            }
            catch( Exception e )
            {
                _logger.Warn( e );
            }
            return result;
        }

        /// <summary>
        /// Example on Windows: project "A/B:C" gives folder "A_B_C", so the path is TempDirectory
        /// (or c:\temp when the setting is missing)\ImportExports\Project_A_B_C_ followed by the
        /// local time in MM.dd.yyyy HH-mm-ss form. A null name gives "Project__" plus the time.
        /// </summary>
        private static DirectoryInfo GetImportExportDirectory( string projectName )
        {
            var invalidChars = Path.GetInvalidFileNameChars();
            string folderName = new string( ( projectName ?? string.Empty ).Select( c => invalidChars.Contains( c ) ? '_' : c ).ToArray() );
            string subPathName = string.Format( "Project_{0}_{1}", folderName, DateTime.Now.ToString( "MM.dd.yyyy HH-mm-ss" ) );
            string tempDirectory = ConfigurationManager.AppSettings["TempDirectory"] ?? @"c:\temp";
            string path = Path.Combine( tempDirectory, "ImportExports", subPathName );
            var dirInfo = new DirectoryInfo( path );
            // An existing directory is reused rather than replaced, so two calls for the same name
            // within one second share it.
            if( !dirInfo.Exists )
                dirInfo.Create();
            return dirInfo;
        }

        /// <summary>
        /// Deletes a directory tree while tolerating failures: each file is deleted on its own, the
        /// tree is then removed recursively, and every error is logged at Info level instead of
        /// thrown. A missing path does nothing.
        /// </summary>
        private static void DeleteProjectDataFolder( string path )
        {
            _logger.Debug( "DeleteProjectDataFolder" );
            if( Directory.Exists( path ) )
            {
                _logger.Debug( "The directory is exist. Delete project data directory." );
                var files = Directory.GetFiles( path, "*", SearchOption.AllDirectories );
                foreach( string file in files )
                {
                    // Setting the attributes to Normal clears read-only flags before deleting.
                    // This call is outside the try, so an error here is thrown.
                    File.SetAttributes( file, FileAttributes.Normal );
                    try
                    {
                        File.Delete( file );
                    }
                    catch( Exception e )
                    {
                        _logger.Info( string.Format( "Error deleting file {0}", file ), e );
                    }
                }
                try
                {
                    Directory.Delete( path, true );
                }
                catch( Exception e )
                {
                    _logger.Info( "Deleting project folder error:", e );
                }
            }
        }

        /// <summary>
        /// Returns the first stored SolutionConfiguration, or null when there is none.
        /// </summary>
        private static SolutionConfiguration LoadSolutionConfiguration( IDocumentStorage storage )
        {
            return storage.GetAllDocuments<SolutionConfiguration>().FirstOrDefault();
        }

        /// <summary>
        /// Creates a project whose databases may not exist yet. The order matters: passwords,
        /// database creation, project registration and the meta schema update all happen before the
        /// storage over the meta database is opened.
        /// </summary>
        public static ProjectImportResult CreateProject( Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, byte[] importData )
        {
            // All three passwords are checked before any database is touched; a null staging
            // connection passes.
            CheckConnectionPassword( project.MetaConnection, "Meta" );
            CheckConnectionPassword( dataConnectionInfo, "Data" );
            CheckConnectionPassword( stagingConnectionInfo, "Staging" );

            if( stagingConnectionInfo != null )
                stagingConnectionInfo.RestoreConnectionString();

            // Databases are created before the project is saved and before any schema update runs
            // against them.
            CreateNewDb( project.MetaConnection, dataConnectionInfo, stagingConnectionInfo );
            AddProjectIfNeed( sessionId, project );

            // The meta schema is updated before DirectDocumentStorage opens it.
            UpdateMetaDb( project.MetaConnection, project.ProjectId );
            ProjectImportResult result = new ProjectImportResult();
            using( var project_storage = new DirectDocumentStorage( project.MetaConnection ) )
            {
                // Guid.Empty keeps the configuration's current data source and only refreshes its
                // connection to the data database.
                SetPublishConfiguration( project_storage, dataConnectionInfo, Guid.Empty );
                UpdateDataDb( project_storage, dataConnectionInfo, project.ProjectId );
                if( stagingConnectionInfo != null )
                {
                    SetStagingConnectionString( project_storage, stagingConnectionInfo );
                }

                RegisterShedulerTasksForProject( dataConnectionInfo, project_storage, project.Name );

                // After an import both schemas are updated again, and the cache is cleared so the
                // index and publish steps below read the imported documents, not cached ones.
                if( importData != null )
                {
                    result = ImportFromFile( sessionId, project, importData );
                    UpdateMetaDb( project.MetaConnection, project.ProjectId );
                    UpdateDataDb( project_storage, dataConnectionInfo, project.ProjectId );
                    project_storage.ClearCache();
                }

                // Plans come only from an import, so without importData nothing is scheduled here.
                if( result.Plans != null )
                {
                    SchedulerProvider.Instance.ScheduleExecutionPlan(
                        new ComponentToken( sessionId, project.ProjectId ),
                        result.Plans,
                        true );
                }

                // The index is rebuilt from storage before publishing, while the storage is still
                // open.
                FillIndex( sessionId, project, project_storage );
                PublishProvider.GetInstance().Publish(
                    new ProjectStorageHolder( project_storage, project ),
                    dataConnectionInfo, false );
            }
            return result;
        }

        /// <summary>
        /// A null connection passes. Otherwise it throws unless Password is present and non-empty,
        /// or UseWindowsAuthentification parses as true. Example:
        /// "Password=;UseWindowsAuthentification=True" passes, while
        /// "UseWindowsAuthentification=yes" fails because bool.TryParse accepts only true or false,
        /// in any case.
        /// </summary>
        private static void CheckConnectionPassword( ConnectionInformation connectionInfo, string dataBaseName )
        {
            if( connectionInfo != null )
            {
                // The stored connection string is restored before it is parsed, so the check sees
                // the full string.
                connectionInfo.RestoreConnectionString();
                var connectionParams = DBManager.ParseConnectionString( connectionInfo );
                const string passwordKey = "Password";
                const string useWindowsAuthentification = "UseWindowsAuthentification";
                if( ( !connectionParams.ContainsKey( passwordKey ) || string.IsNullOrEmpty( connectionParams[passwordKey] ) )
                    && ( !( connectionParams.ContainsKey( useWindowsAuthentification ) && bool.TryParse( connectionParams[useWindowsAuthentification], out var result ) && result ) )
                )
                {
                    throw new InvalidOperationException( string.Format( "Password is not specified for {0} connection", dataBaseName ) );
                }
            }
        }

        /// <summary>
        /// Builds a ProjectDefinition with a fresh random id, DateTime.MinValue as its date, and
        /// the given meta and data connections.
        /// </summary>
        private static ProjectDefinition CreateNewProject( string projectName, ConnectionInformation metaConnectionInfo, ConnectionInformation dataConnectionInfo )
        {
            var id = Guid.NewGuid();

            var project = new ProjectDefinition( id, projectName, DateTime.MinValue )
            {
                MetaConnection = metaConnectionInfo,
                DataConnection = dataConnectionInfo
            };

            return project;
        }

        /// <summary>
        /// Attaches databases that already exist. Both database types are checked first and any
        /// mismatch throws before anything changes. Unlike CreateProject it creates no database, so
        /// the staging database must already exist. After the storage is disposed it resets the
        /// session's project holder.
        /// </summary>
        public static ProjectImportResult CreateProjectWithExistingMetaDb( Guid sessionId, ProjectDefinition project, ConnectionInformation dataConnectionInfo, ConnectionInformation stagingConnectionInfo, byte[] importData )
        {
            CheckConnectionPassword( project.MetaConnection, "Meta" );
            CheckConnectionPassword( dataConnectionInfo, "Data" );
            CheckConnectionPassword( stagingConnectionInfo, "Staging" );

            var currentDBType = DBVersion.GetCurrentDBType( project.MetaConnection );
            if( currentDBType != EDBType.MetaData )
            {
                throw new InvalidOperationException( "Meta database is wrong" );
            }

            var currentDBType2 = DBVersion.GetCurrentDBType(dataConnectionInfo);
            if (EDBType.Data != currentDBType2)
            {
                throw new InvalidOperationException("Data database is wrong");
            }

            bool needToClearCache = false;
            // Conversion runs before the project is registered and before the regular meta update.
            if (CanConvertTo50(project.MetaConnection))
            {
                ConvertTo50(project.MetaConnection, dataConnectionInfo);
                needToClearCache = true;
            }

            if( stagingConnectionInfo != null )
                stagingConnectionInfo.RestoreConnectionString();


            AddProjectIfNeed( sessionId, project );

            // The OR keeps the flag true when conversion already ran, even if the update reports
            // nothing.
            needToClearCache |= UpdateMetaDb( project.MetaConnection, project.ProjectId );
            ProjectImportResult result = new ProjectImportResult();
            using( var projectStorage = new DirectDocumentStorage( project.MetaConnection ) )
            {
                SetPublishConfiguration( projectStorage, dataConnectionInfo, Guid.Empty );
                UpdateDataDb( projectStorage, dataConnectionInfo, project.ProjectId );
                if( stagingConnectionInfo != null )
                {
                    SetStagingConnectionString( projectStorage, stagingConnectionInfo );
                }

                RegisterShedulerTasksForProject( dataConnectionInfo, projectStorage, project.Name );

                if( importData != null )
                {
                    result = ImportFromFile( sessionId, project, importData );
                    UpdateMetaDb( project.MetaConnection, project.ProjectId );
                    UpdateDataDb( projectStorage, dataConnectionInfo, project.ProjectId );
                    projectStorage.ClearCache();
                }

                if( result.Plans != null )
                {
                    SchedulerProvider.Instance.ScheduleExecutionPlan(
                        new ComponentToken( sessionId, project.ProjectId ),
                        result.Plans,
                        true );
                }

                FillIndex( sessionId, project, projectStorage );
                PublishProvider.GetInstance().Publish(
                    new ProjectStorageHolder( projectStorage, project ),
                    dataConnectionInfo, false );
            }

            // The holder is looked up after the storage is disposed; it can be null, and then no
            // reset is done.
            ProjectStorageHolder projectHolder = ServiceProvider.Instance.GetProjectHolder( new ComponentToken( sessionId, project.Id ) );
            
            if (projectHolder != null)
            {
                // Versions are cleared on every existing holder, while the work cache is cleared
                // only after a conversion or a meta update that reported true.
                projectHolder.ClearVersions();
            }
            
            if (needToClearCache && projectHolder != null && projectHolder.Work != null)
            {
                projectHolder.Work.ClearCache();
            }
            return result;
        }

        /// <summary>
        /// Always saves the project, then makes the session user's list hold exactly one entry with
        /// this id. Example: [P1 old, P2] plus P1 new becomes [P2, P1 new], so a replaced entry
        /// moves to the end.
        /// </summary>
        private static void AddProjectIfNeed( Guid sessionId, ProjectDefinition project )
        {
            SaveProject( sessionId, project );
            var projects = ServiceProvider.Instance.GetSession( sessionId ).User.Projects;
            var projectToRemove = projects.FirstOrDefault( p => p.Id == project.Id );
            if( projectToRemove != null )
                projects.Remove( projectToRemove );
            projects.Add( project );
        }

        /// <summary>
        /// Rebuilds the search index entry of every document the storage lists. A document that
        /// fails to load is logged and skipped, so one bad document does not stop the others.
        /// </summary>
        public static void FillIndex( Guid sessionId, ProjectDefinition project, IDocumentStorage storage )
        {
            var documents = storage.GetDocuments();
            var loginService = ServiceProvider.Instance.LoginService;
            foreach( var document in documents )
            {
                IIdentifiable documentObject = null;

                try
                {
                    documentObject = storage.LoadDocument( document.Id, document.Name );
                }
                catch( Exception e )
                {
                    _logger.Warn( string.Format( "Load '{0}'({1}) document failed", document.Name, document.Id ), e );
                }
                if( documentObject != null )
                {
                    // The old entry is deleted before the new one is saved, so running this again
                    // replaces entries instead of adding duplicates.
                    loginService.DeleteFromIndex( sessionId, project.ProjectId, documentObject.Id );
                    // The index is built by the handler's builder for that document, which also
                    // gets the project's id and name.
                    var indexObject = DocumentHandler.GetDocumentBuilder( documentObject ).GetIndex( (DocumentBase) documentObject, project.ProjectId, project.Name );
                    loginService.SaveIndexForDocument( sessionId, indexObject );
                }
            }
        }
    }

    /// <summary>
    /// Implements the rich-text converter that ConvertTo50 hands to Converter, turning XAML rich
    /// text into an HTML fragment.
    /// </summary>
    internal class RichTextHelper : IRichTextConverter
    {
		private static ILog _logger = LogManager.GetLogger(typeof(RichTextHelper));
        /// <summary>
        /// FontFamilyPaths maps a key to a path value, and GetHtml replaces each value with its
        /// key. The inverted map is built once from FontFamilyPaths when the class initializes, so
        /// entries added later are missing from it, and two equal values would make ToDictionary
        /// throw.
        /// </summary>
        private static class FontFamilyHelper
        {
            /// <summary>
            /// Falls back to the key itself. Example: with no entry for "Arial", GetValue returns
            /// "Arial".
            /// </summary>
            private static string GetValue(string key, Dictionary<string, string> dict)
            {
                string result;
                if (dict.TryGetValue(key, out result) == true)
                {
                    return result;
                }
                return key;
            }

            public static readonly Dictionary<string, string> FontFamilyPaths = new Dictionary<string, string>();

            private static readonly Dictionary<string, string> InvertedFontFamilyPaths = FontFamilyPaths.ToDictionary(el => el.Value, el => el.Key);
        }
        /// <summary>
        /// Null or empty input returns an empty string without starting a thread. Otherwise the
        /// conversion runs on a new STA thread and the caller blocks until it ends, so the result
        /// is synchronous whatever the caller's own apartment state.
        /// </summary>
        public string GetHtml(string richText)
        {
            string resultHtml = string.Empty;
            if (string.IsNullOrEmpty(richText))
            {
                return resultHtml;
            }
            var thread = new Thread(() => 
            {
		        try
		        {
                    // Each value found in the text is replaced by its key, in dictionary
                    // enumeration order, before the XAML is parsed.
                    richText = FontFamilyHelper.FontFamilyPaths.Aggregate(richText, (current, pair) => current.Replace(pair.Value, pair.Key));
                    var provider = new XamlFormatProvider();
                    RadDocument document = provider.Import(richText);
                    HtmlFormatProvider htmlFormatProvider = new HtmlFormatProvider();
                    htmlFormatProvider.ExportSettings = new HtmlExportSettings();
                    // The export settings produce an HTML fragment with inline styles and no style
                    // repository, so the result can be embedded without a page wrapper or a style
                    // sheet.
                    htmlFormatProvider.ExportSettings.DocumentExportLevel = DocumentExportLevel.Fragment;
                    htmlFormatProvider.ExportSettings.StylesExportMode = StylesExportMode.Inline;
                    htmlFormatProvider.ExportSettings.StyleRepositoryExportMode = StyleRepositoryExportMode.DontExportStyles;
                    resultHtml = htmlFormatProvider.Export(document);
		        }
                catch (Exception e)
		        {
                    // On failure the error is logged and resultHtml stays empty, so the caller
                    // gets an empty string instead of an exception.
                    _logger.Error("Couldn't get html from rich text", e);
		        }
            });
            // As a background thread it cannot keep the process alive, and Join makes this call
            // wait for the result.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return resultHtml;
        }
    }
    

    /// <summary>
    /// Runs the older updater library's meta and data steps, using that library's own connection
    /// and storage types, which are built from plain strings.
    /// </summary>
    internal static class UpdateToLast431
    {
        public static void Update(string metaDatabase, string metaProvider, string metaConnectionString,
            string dataDatabase, string dataProvider, string dataConnectionString)
        {
            var metaConnection = new DBUpdaterTo431.Insight.DBCore.ConnectionInformation(metaDatabase, metaProvider, metaConnectionString);
            var dataConnection = new DBUpdaterTo431.Insight.DBCore.ConnectionInformation(dataDatabase, dataProvider, dataConnectionString);

            // The storage is opened on the meta connection as Solution storage and is used only by
            // the data deploy update.
            var storage = new DBUpdaterTo431.Insight.Storage.Repository.DirectDocumentStorage(metaConnection, DBUpdaterTo431.Insight.DataDefs.EStorageType.Solution);
            // Meta is updated before the data deploy update, with Guid.Empty as the project id,
            // the same meta-then-data order the project paths use.
            DBUpdaterTo431.Insight.DatabaseUpdater.Core.DBVersionUpdater.SimpleUpdateRepositoryBase(Guid.Empty, metaConnection);

            DBUpdaterTo431.Insight.DatabaseUpdater.Core.DBVersionUpdater.SimpleUpdateDeployBase(Guid.Empty, storage, dataConnection);
        }
    }

}
