/*
 * Publishes a project's documents into a data database by preparing the database, applying table
 * updates for each document, deploying translation-table dimensions, then regenerating queries and
 * clearing the project's versions. Callers share one instance, which keeps no per-call state.
 * Publish runs its steps in a fixed order: CreateDatabase runs before the connection is opened, so
 * the database exists and is at the current version before UpdateDBTables and DeployDimensions use
 * it. Other entry points validate a project before publishing, delete table data for chosen
 * documents, and report whether the data database is usable.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using Ixbedor.Insight.Node;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DatabaseManager;
using IxbeDor.Insight.DatabaseUpdater.Core;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SQLLayer;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Storage.Repository;
using IxbeDor.Insight.Storage.TranslationTablesStorage;
using log4net;

#endregion

namespace WcfDataService.Code
{
    public class PublishProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(PublishProvider));

        /// <summary>
        /// Created eagerly when the type initializes. The constructor is protected, so outside code
        /// reaches the instance through GetInstance or through a subclass.
        /// </summary>
        private static readonly PublishProvider _instance = new PublishProvider();

        protected PublishProvider()
        { }

        public static PublishProvider GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// When storage is null, project.Work supplies the documents and is also used for query
        /// generation. The meta connection always comes from project.Work, even when a different
        /// storage is passed.
        /// </summary>
        public void Publish(ProjectStorageHolder project, ConnectionInformation dataConnection, bool reCreateDatabase, IDocumentStorage storage = null,
                            DBNameGenerator generator = null)
        {
            ConnectionInformation meta = project.Work.ConnectionInformation;
            ConnectionInformation data = dataConnection;

            if (storage == null)
                storage = project.Work;
           
            CreateDatabase(data, meta, project, reCreateDatabase, storage);

            // The connection is disposed when both the table updates and the dimension deployment
            // finish, so query generation below runs after it is closed.
            using (IDbConnection connection = ConnectionManager.GetDBConnection(data))
            {
                ConnectionManager.OpenConnection(connection, data);

                UpdateDBTables(connection, data, project, reCreateDatabase, storage);
                DeployDimensions(project, data, storage);
            }

            // A default CancellationToken can never be cancelled, so generation runs to
            // completion.
            QueryGenerator.Instance.GenerateSync(null, storage, new CancellationToken());
            project.ClearVersions();
        }

        private static void DeployDimensions(ProjectStorageHolder project, ConnectionInformation data, IDocumentStorage storage)
        {
            TranslationTable[] tableTranslations = storage.GetAllDocuments<TranslationTable>();
            // If there are no translation tables, no provider is created and nothing is deployed.
            if (tableTranslations.Length > 0)
            {
                BaseTranslationTablesDataProvider provider = new BaseTranslationTablesDataProvider(storage, data, project.Project);
                provider.DeployDimensions(tableTranslations);
            }
        }

        private void UpdateDBTables(IDbConnection connection, ConnectionInformation data,
                                    ProjectStorageHolder project, bool reCreateDatabase,
                                    IDocumentStorage storage)
        {
            try
            {
                // Tables are updated only for documents of these five type names.
                IIdentifiable[] documents = storage.GetAllDocuments(new string[] { "Record", "MetricProcess", "MetricPool", "Process", "TranslationTable" });
                // Indexes and existing tables are read once, before the loop, and every document's
                // builder gets them through the shared parameters. They therefore describe the
                // database as it was before this call changed anything.
                var indexes = ConnectionManager.GetAllIndexName(data);

                var service = new DirectDataAccessService();
                string[] schemas = service.GetSchemas(data);
                // On Oracle, only the schema that matches the connection string's user is kept,
                // compared case-insensitively. For example, user "app" keeps schema "APP".
                if (data.DatabaseType == EDatabaseType.Oracle)
                {
                    var user = ConnectionManager.ParseConnectionString(data)["User"];
                    schemas = schemas.Where(s => string.Equals(s, user, StringComparison.CurrentCultureIgnoreCase)).ToArray();
                }
                // Tables are keyed by TableName. ToDictionary throws if two schemas return the
                // same name, and the catch below wraps that exception.
                var tables = service.GetTableRecords(data, schemas, string.Empty).ToDictionary(table => table.TableName);
                DBNameGenerator generator = new DBNameGenerator(storage);

                foreach (IIdentifiable document in documents)
                {
                    IDocumentBuilder docBuilder = DocumentHandler.GetDocumentBuilder(document);

                    var parameters = new CheckDocumentAdditionParameters
                    {
                        IndexCollection = indexes,
                        Tables = tables,
                        NameGenerator = generator
                    };
                    // When recreating, the old state is passed as null, so the builder treats each
                    // document as new. Otherwise the document itself is passed as the old state as
                    // well.
                    CheckResponse checkResponse = docBuilder.CreateUpdates(document, reCreateDatabase ? null : document, data, storage, parameters);
                    // Each document gets its own transaction. A failure rolls back only that
                    // document's updates, while documents committed earlier stay applied. The
                    // rethrow stops the loop.
                    IDbTransaction transaction = connection.BeginTransaction();
                    try
                    {
                        TableUpdaterUtil.UpdateTables(checkResponse.Updates, data, transaction, storage, new AdministratorUser());
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from reading schemas or indexes, is logged and
                // rethrown as an ApplicationException that keeps the original as its inner
                // exception.
                _logger.Error("Couldn't update Engine Tables", ex);
                throw new ApplicationException("Couldn't update Engine Tables: " + ex.Message, ex);
            }
        }

        private void CreateDatabase(ConnectionInformation data, ConnectionInformation meta, ProjectStorageHolder project,
                                    bool reCreateDatabase, IDocumentStorage storage)
        {
            IProgramType serverType;
            var dataDatabaseName = ConnectionManager.GetDatabaseName(data); 

            bool isSchemasExists;
            // On a cloud server type, the schema is assumed to exist and no query is made.
            if (GlobalServiceProvider.TryGetService(out serverType) && serverType.IsCloud)
            {
                isSchemasExists = true;
            }
            else
            {
                // When the data and meta databases are of the same type, existence is checked by
                // name through the meta connection. Otherwise the data connection is checked
                // directly.
                isSchemasExists = data.DatabaseType == meta.DatabaseType
                                       ? ConnectionManager.IsDatabaseExists(meta, dataDatabaseName)
                                       : ConnectionManager.IsDatabaseExists(data);
            }

            if (reCreateDatabase)
            {
                // The third argument is true only when the schema was not found, which lets the
                // script handle creating it.
                ConnectionManager.CreateDBFromScript(data, dataDatabaseName, !isSchemasExists, false);
              
            }
            else if (!isSchemasExists || !ConnectionManager.IsTableExist(data, "DatabaseInformation"))
            {
                // Without recreation, a missing schema or a missing DatabaseInformation table
                // stops publishing before any tables are touched.
                throw new ServerException("Database does not exist or corrupted");
            }
            // This runs after creation or the existence check. If the stored version differs from
            // the expected one, the database is upgraded as an administrator.
            if (ConnectionManager.IsDatabaseExists(data, dataDatabaseName) && !DBVersion.CompareVersions(data))
            {
                DBVersionUpdater.SimpleUpdateDeployBase(project.Project.ProjectId, data, new UpdaterContext(new AdministratorUser(), null, storage), null, null);
            }
        }

        public List<ProblemDescription> CheckProjectBeforePublish(ComponentToken token)
        {
            var result = new List<ProblemDescription>();
            var holder = ServiceProvider.Instance.DocumentProvider.GetHolder(token);
            var storage = holder.Work;
            // When caching is disabled, a new direct storage is built and fully loaded, so the
            // validators see every document.
            if (storage.GetDoNotUseCache())
            {
                storage = new DirectDocumentStorage(storage.ConnectionInformation, holder.Project);
                storage.LoadAllDocumentIntoCache();
            }
            // Each action's problems are appended in order, and an empty list means no problems
            // were found.
            var validationActions = new IValidationAction[] {new DBNameValidationAction()};
            foreach (var validationAction in validationActions)
            {
                var problems = validationAction.Validate(storage);
                result.AddRange(problems);
            }
            return result;
        }

        public void DeleteDataForDocument(ComponentToken token, List<Guid> documents)
        {
            var workStorage = ServiceProvider.Instance.DocumentProvider.GetRepository(token);
            var dataConnection = ServiceProvider.Instance.DocumentProvider.GetDataConnection(token);
            foreach (var doc in documents)
            {
                DocumentDescriptor descriptor = workStorage.GetDescriptor(doc);
                _logger.Info("Delete data for document " + descriptor.Name);
                // Each TableName attribute with a non-empty value gets its own Delete query on the
                // data connection. These deletes run outside any transaction, so a failure leaves
                // earlier deletes applied.
                var attributes = descriptor.FindAttributes("TableName");
                foreach (var attribute in attributes)
                {
                    if(!string.IsNullOrEmpty(attribute.Value))
                    {
                        var deletingHistoricalDataQuery = new Delete(attribute.Value);
                        SQLQueryExecutor.ExecuteNonQuery(dataConnection, deletingHistoricalDataQuery);
                    }
                }
            }

            // History is removed for all listed documents only after every table delete has
            // succeeded.
            var manager = new HistoryDateManager(dataConnection);
            manager.DeleteHistory(documents);
        }

        public bool CheckDatabaseExist(ComponentToken token)
        {
            IProgramType serverType;
            var data = ServiceProvider.Instance.DocumentProvider.GetDataConnection(token);
            var meta = ServiceProvider.Instance.DocumentProvider.GetProject(token).MetaConnection;
            var dataDatabaseName = ConnectionManager.GetDatabaseName(data);

            // On a cloud server type, the method returns true even though both connections have
            // already been fetched.
            if (GlobalServiceProvider.TryGetService(out serverType) && serverType.IsCloud)
            {
                return true;
            }
            // Applies the same rule as CreateDatabase, but reports a missing schema or
            // DatabaseInformation table by returning false instead of throwing.
            bool isSchemasExists = data.DatabaseType == meta.DatabaseType
                                       ? ConnectionManager.IsDatabaseExists(meta, dataDatabaseName)
                                       : ConnectionManager.IsDatabaseExists(data);

            if (!isSchemasExists || !ConnectionManager.IsTableExist(data, "DatabaseInformation"))
            {
                return false;
            }
            return true;
        }
    }
}
