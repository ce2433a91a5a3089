/*
 * Wraps a read-only document storage for one project and exposes a typed accessor for each stored
 * document kind, along with connection details, localization and lazily loaded configuration and
 * geo documents. The public constructor first chains to the private one, which builds the
 * accessors from the storage argument. It then validates its arguments and resolves the deploy
 * connection, either from the project definition or from the solution configuration. CreateChecked
 * wraps construction with database version checks, and GetAccessor picks an accessor by
 * ObjectType.
 */
using System;
using System.Diagnostics;
using System.IO;

using IxbeDor.Insight.DataDefs;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.CalculationParameters;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.MetricGroup;
using IxbeDor.Insight.DataDefs.Project;

using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataBaseManager;

using ProcessModel = IxbeDor.Insight.DataDefs.Process.Process;

namespace IxbeDor.Insight.DataProcessing {
    public sealed class Project {


        /// <summary>
        /// Runs before the public constructor's body through its chained call, so every accessor
        /// shares the storage instance given there.
        /// </summary>
        private Project (IReadDocumentStorage Storage) {
            Records = new DocumentAccessor<RecordDocument> (Storage);
            Metrics = new DocumentAccessor<Metric> (Storage);
            MetricPools = new DocumentAccessor<MetricPool> (Storage);
            TranslationTables = new DocumentAccessor<TranslationTable> (Storage);
            Processes = new DocumentAccessor<ProcessModel> (Storage);
            MetricGroups = new DocumentAccessor<MetricGroupDocument> (Storage);
            SwimlaneGroups = new DocumentAccessor<IxbeDor.Insight.DataDefs.Components.Process.SwimlaneGroup> (Storage);
            ProcessFilterDefinitions = new DocumentAccessor<IxbeDor.Insight.DataDefs.Components.Process.ProcessFilterDefinition> (Storage);
            RModels = new DocumentAccessor<RModel>(Storage);
            RFunctions = new DocumentAccessor<RFunction>(Storage);
            DataSourceTables = new DocumentAccessor<DataSourceTable>(Storage);

        }

        public DocumentAccessor<RecordDocument> Records { get; }
        public DocumentAccessor<Metric> Metrics { get; }
        public DocumentAccessor<MetricPool> MetricPools { get; }
        public DocumentAccessor<TranslationTable> TranslationTables { get; }
        public DocumentAccessor<ProcessModel> Processes { get; }
        public DocumentAccessor<MetricGroupDocument> MetricGroups { get; }
        public DocumentAccessor<IxbeDor.Insight.DataDefs.Components.Process.SwimlaneGroup> SwimlaneGroups { get; }
        public DocumentAccessor<IxbeDor.Insight.DataDefs.Components.Process.ProcessFilterDefinition> ProcessFilterDefinitions { get; }
        public DocumentAccessor<RModel> RModels { get; }
        public DocumentAccessor<RFunction> RFunctions { get; }
        public DocumentAccessor<DataSourceTable> DataSourceTables { get; }

        /// <summary>
        /// Returns the same accessor instances the constructor built, so repeated calls yield the
        /// same object; OlapDocuments has no case here, and any unlisted value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IDocumentAccessor<IIdentifiable> GetAccessor (ObjectType objectType) {
            switch (objectType) {
                case ObjectType.Record:
                    return Records;
                case ObjectType.Metric:
                    return Metrics;
                case ObjectType.MetricPool:
                    return MetricPools;
                case ObjectType.TranslationTable:
                    return TranslationTables;
                case ObjectType.Process:
                    return Processes;
                case ObjectType.MetricGroup:
                    return MetricGroups;
                case ObjectType.SwimlaneGroup:
                    return SwimlaneGroups;
                case ObjectType.ProcessFilterDefinition:
                    return ProcessFilterDefinitions;
                case ObjectType.RModel:
                    return RModels;
                case ObjectType.RFunction:
                    return RFunctions;
                case ObjectType.DataSourceTable:
                    return DataSourceTables;
                default:
                    throw new ArgumentOutOfRangeException (nameof (objectType), objectType, "Unsupported value.");
            }
        }

        

        public Project (
            ProjectDefinition project,
            IReadDocumentStorage storage,
            LocalizationTables localization = null,
            IFilePathSettings filePathSettings = null
        ) :
            this (storage) {
            if (project == null) {
                throw new ArgumentNullException (nameof (project));
            }
            if (storage == null) {
                throw new ArgumentNullException (nameof (storage));
            }

            Storage = storage;
            OlapDocuments = new DocumentAccessor<OlapDocument> (Storage);

            // Must be assigned before the deploy connection is resolved below, because that step
            // may read SolutionConfiguration and so force this lazy load during construction.
            LazySolutionConfiguration = CreateLazy<SolutionConfiguration> (storage);

            // Load the geo database only if project uses it.
            LazyGeo = Lazy.Create (() => {
                var geoDoc = storage.LoadOrCreateDocument<GeoDatabaseDocument> ();
                // A null result means the project does not use the geo database, so callers of Geo
                // must handle null.
                return geoDoc.UseGeoDb ? geoDoc : null;
            });

            // A caller-supplied table set takes precedence; otherwise tables are built from the
            // project and storage.
            LocalizationTables = localization ?? LocalizationTables.Create (project, storage);

            MetadataConnection = project.MetaConnection;
            // The comparison with false is true only when DataConnection is non-null and not
            // undefined; a null connection makes the left side null, so the configuration's data
            // source is used instead.
            DeployConnection = project.DataConnection?.IsUndefined == false
                ? project.DataConnection
                : GetDeployConnection (SolutionConfiguration);

            // Both connections are serialized to XML into SourceId, which then also serves as the
            // source of Id and Name.
            SourceId = new SourceId (project.Id, project.Name,
                metadata: MetadataConnection.ToXml (),
                deploy: DeployConnection.ToXml (), DeployConnection.DatabaseType);
           
            // May stay null when no settings are passed.
            FilePathSettings = filePathSettings;

        }
        /// <summary>
        /// Builds the project once its metadata and deploy databases are found to have the versions
        /// this build expects; a mismatch throws DbVersionException.
        /// </summary>
        public static Project CreateChecked (ProjectDefinition project, IReadDocumentStorage storage) {
            // Checked here because DBVersion.Check reads project.MetaConnection before any
            // constructor runs.
            if (project == null) {
                throw new ArgumentNullException (nameof (project));
            }
            DBVersion.Check (project.MetaConnection, EDBType.RepositoryDb);
            var result = new Project (project, storage);
            // The deploy connection can only be checked after construction, since the constructor
            // may take it from the solution configuration rather than the project definition.
            DBVersion.Check (result.DeployConnection, EDBType.DeployDb);
            return result;
        }
        /// <summary>
        /// Both values come from SourceId, which was built from the project definition in the
        /// constructor.
        /// </summary>
        public Guid Id => SourceId.ProjectId;
        public string Name => SourceId.ProjectName;
        public SourceId SourceId { get; }
        public IReadDocumentStorage Storage { get; }
        public LocalizationTables LocalizationTables { get; }
        ConnectionInformation MetadataConnection { get; }
        public ConnectionInformation DeployConnection { get; }
        public IFilePathSettings FilePathSettings { get; }
        Lazy<SolutionConfiguration> LazySolutionConfiguration { get; }
        /// <summary>
        /// Hiding these members from debugger windows means that inspecting a Project does not
        /// evaluate them and trigger the lazy document loads.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        public SolutionConfiguration SolutionConfiguration => LazySolutionConfiguration.Value;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        public ConfigurationSettings ConfigurationSettings => SolutionConfiguration.Configuration;
        Lazy<GeoDatabaseDocument> LazyGeo { get; }
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        public GeoDatabaseDocument Geo => LazyGeo.Value;
        public DocumentAccessor<OlapDocument> OlapDocuments { get; }
        /// <summary>
        /// Each missing link in the chain from configuration to data source to connection throws
        /// InvalidOperationException, so construction fails when neither the project nor the
        /// configuration supplies a deploy connection.
        /// </summary>
        static ConnectionInformation GetDeployConnection (SolutionConfiguration configuration) {
            if (configuration == null) {
                throw new InvalidOperationException ("SolutionConfiguration does not specified.");
            }
            if (configuration.DataSource == null) {
                throw new InvalidOperationException ("DataSource in SolutionConfiguration does not specified.");
            }
            var dataSource = (DataSource)configuration.DataSource.Document;
            if (dataSource == null || dataSource.Connection == null) {
                throw new InvalidOperationException ("dataSource == null || dataSource.Connection == null");
            }
            return dataSource.Connection;
        }

        /// <summary>
        /// The storage null check runs when the Lazy is created, not when Value is first read; the
        /// document of type T is loaded, or created, only on first access.
        /// </summary>
        static Lazy<T> CreateLazy<T> (IReadDocumentStorage storage) where T : IIdentifiable {
            if (storage == null) {
                throw new ArgumentNullException (nameof (storage));
            }
            return Lazy.Create (() => storage.LoadOrCreateDocument<T> ());
        }

        public string GetLocale (User user) => LocalizationTables.GetLocale (user);

        /// <summary>
        /// Builds a fresh accessor on every call over the same Storage, unlike the fixed accessor
        /// properties, which are created once.
        /// </summary>
        public DocumentAccessor<T> CreateAccessor<T> ()
        where T : class, IDocumentMarker, IIdentifiable {
            return new DocumentAccessor<T> (Storage);
        }

        /// <summary>
        /// Passes the id and optional name straight to Storage.LoadDocument; GetConstant below
        /// works the same way for constant documents.
        /// </summary>
        public Parameter GetParameter (Guid id, string name = null) {
            return Storage.LoadDocument<Parameter> (id, name);
        }
        public ConstantDocument GetConstant (Guid id, string name = null) {
            return Storage.LoadDocument<ConstantDocument> (id, name);
        }

    }
}
