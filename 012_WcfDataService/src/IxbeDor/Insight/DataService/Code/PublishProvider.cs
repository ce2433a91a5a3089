/*
 * Publishes a project's documents into its data database and deletes loaded data for selected
 * documents. Publish first has CreateDatabase confirm or rebuild the database and bring its
 * version up to date. It then opens one connection on which UpdateDBTables builds and applies
 * table changes for each document, and deploys translation-table dimensions. Data deletion runs as
 * a thread-pool job keyed by a process Guid kept in a static cache shared by every instance.
 * StopDeleteDataForDocument removes that key, and the running loop checks for it before each
 * document to cancel. CheckDeleteDataForDocument reports whether the key is still present,
 * together with the scheduler's load info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Tools;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Interfaces;
using IxbeDor.Insight.DataDefs.Project;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.ExternalData;
using IxbeDor.Insight.Storage.TranslationTablesStorage;
using log4net;
using WcfDataService.Code;

namespace IxbeDor.Insight.DataService.Code
{
    public class PublishProvider
    {
        #region Private members

        private static readonly ILog _logger = LogManager.GetLogger(typeof (PublishProvider));
        /// <summary>
        /// Supplies the current user, the scheduler, the login service and test-case updates used
        /// by Publish and CreateDatabase.
        /// </summary>
        private readonly WebServiceProvider _serviceProvider;

        /// <summary>
        /// Maps each running deletion's process id to itself and is shared across all
        /// PublishProvider instances. An entry is added when a deletion starts and removed on stop
        /// or when DeleteDataForDocument finishes. Its presence is the only signal the worker loop
        /// uses to keep going. The cache is constructed with a 20-minute span.
        /// </summary>
        private static Cache<Guid> _deleteDataOperations = new Cache<Guid>(new TimeSpan(0, 20, 0));

        #endregion

        #region Constructors

        internal PublishProvider(WebServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs in a fixed order: the database must exist and match the current version before
        /// engine tables are updated, and tables must exist before dimensions are deployed. When
        /// storage is null, the project's Work storage is used. ClearVersions runs only if no
        /// earlier step threw.
        /// </summary>
        public virtual void Publish(ComponentToken token, ProjectStorageHolder project, ConnectionInformation dataConnection, bool reCreateDatabase, IDocumentStorage storage = null, DBNameGenerator generator = null)
        {
            // The repository connection serves as the meta connection when CreateDatabase decides
            // whether the data database exists.
            var repositoryConnection = project.Work.ConnectionInformation;
            var databaseConnection = dataConnection;
            var user = _serviceProvider.GetCurrentUser(token);
            if (storage == null)
            {
                storage = project.Work;
            }

            // Throws ServerException when not recreating and the database is missing or lacks its
            // DatabaseInformation table, so nothing below runs.
            CreateDatabase(databaseConnection, repositoryConnection, project, reCreateDatabase, storage, user);
                
            using (var connection = ConnectionManager.GetDBConnection(databaseConnection))
            {
                ConnectionManager.OpenConnection(connection, databaseConnection);
                // Uses the overload that loads all documents of the five engine categories from
                // storage.
                UpdateDBTables(connection, databaseConnection, reCreateDatabase, storage, user);
                DeployDimensions(project, databaseConnection, storage);
            }

            // Test project cases are refreshed only for users holding the "TestCase" right.
            if (AccessRightsHelper.CheckRight(user.GetRight("TestCase")))
            {
                _serviceProvider.UpdateTestProjectCases(token);
            }
            // Execution plans are rescheduled only after a full recreate. A scheduling failure is
            // logged as a warning and does not stop the publish.
            if (reCreateDatabase)
            {
                try
                {
                    _serviceProvider.SchedulerProvider.ScheduleExecutionPlan(token, storage.GetAllDocuments<DataDefs.Adapter.ExecutionPlan>().Cast<IIdentifiable>().ToList());
                }
                catch (Exception e)
                {
                    _logger.Warn("Can`t schedule execution plans", e);
                }
            }
            project.ClearVersions();
        }

        /// <summary>
        /// Does nothing when storage holds no translation tables. Otherwise it hands all of them to
        /// one translation-table provider bound to this connection and project.
        /// </summary>
        private static void DeployDimensions(ProjectStorageHolder project, ConnectionInformation databaseConnection, IDocumentStorage storage)
        {
            var translationTables = storage.GetAllDocuments<TranslationTable>();
            if (translationTables.Length > 0)
            {
                new BaseTranslationTablesDataProvider(storage, databaseConnection, project.Project).DeployDimensions(translationTables);
            }
        }

        /// <summary>
        /// Public entry for updating tables of specific documents on a fresh connection. It passes
        /// reCreateDatabase as false, so each update is computed against the document's current
        /// state rather than from scratch.
        /// </summary>
        public static void UpdateDBTables(ConnectionInformation data, IDocumentStorage storage, IIdentifiable[] documents, User user)
        {
            using (var connection = ConnectionManager.GetDBConnection(data))
            {
                ConnectionManager.OpenConnection(connection, data);
                UpdateDBTables(connection, data, false, storage, () => documents, user);
            }
        }

        private static void UpdateDBTables(IDbConnection connection, ConnectionInformation data, bool reCreateDatabase, IDocumentStorage storage, User user)
        {
            // Document loading is deferred into the delegate so that a failure while reading
            // storage is caught and wrapped by the worker overload.
            Func<IIdentifiable[]> getDocuments = () => storage.GetAllDocuments("Record", "MetricProcess", "MetricPool", "Process", "TranslationTable");
            UpdateDBTables(connection, data, reCreateDatabase, storage, getDocuments, user);
        }

        /// <summary>
        /// Shared worker that resolves schemas, reads the existing tables once, then builds and
        /// applies updates for each document. Any exception, including one from loading documents,
        /// is logged and rethrown as ApplicationException with the original as inner exception.
        /// </summary>
        private static void UpdateDBTables(IDbConnection connection, ConnectionInformation data, bool reCreateDatabase, IDocumentStorage storage, Func<IIdentifiable[]> getDocuments, User user)
        {


            try
            {
                var documents = getDocuments();
                var indexCollection = ConnectionManager.GetAllIndexName(data);
                var directDataAccessService = new DirectDataAccessService();
                
                string[] schemas;
                Dictionary<string, DataSourceTable> tables;

                // Schema selection: SQL Server uses the Database value from the connection string,
                // Oracle uses the User value upper-cased, and every other type asks the data
                // access service for its schemas.
                if (data.DatabaseType == EDatabaseType.MS_SQL_Server)
                {
                    schemas = new[] {ConnectionManager.ParseConnectionString(data)["Database"]};
                }
                else if (data.DatabaseType == EDatabaseType.Oracle)
                {
                    var userName = ConnectionManager.ParseConnectionString(data)["User"];
                    schemas = new[] { userName.ToUpper() };
                }
                else
                {
                    schemas = directDataAccessService.GetSchemas(data);
                }

                // On SQL Server table names are keyed lower-case, and on other types as returned.
                // ToDictionary throws on a duplicate key; for example, "Sales" and "sales" would
                // collide on SQL Server. That exception then surfaces as the wrapped
                // ApplicationException.
                if (data.DatabaseType == EDatabaseType.MS_SQL_Server)
                {
                    tables = directDataAccessService.GetTableRecords(data, schemas, string.Empty, false).ToDictionary(table => table.TableName.ToLower());
                }
                else
                {
                    tables = directDataAccessService.GetTableRecords(data, schemas, string.Empty, false).ToDictionary(table => table.TableName);
                }

                var generator = new DBNameGenerator(storage);
                // A null user is replaced by an administrator user for the table updates.
                user = user ?? new AdministratorUser();
                // Documents that hold dimension items but have StoreDataToDatabase set to false
                // are dropped by id, so no tables are built for them.
                var nonStoreToDB = documents.OfType<IDimensionItemsHolder>().Where(d => !d.StoreDataToDatabase).Select(d => d.Id).ToHashSet();
                var identifiables = documents.Where(d => !nonStoreToDB.Contains(d.Id)).ToArray();
                for (int i = 0; i < identifiables.Length; i++)
                {
                    var identifiable = identifiables[i];
                    var handler = DocumentHandler.GetDocumentBuilder(identifiable);
                    // A new context is made for each document, but all of them share the same
                    // index collection, table dictionary and name generator.
                    var storageContext = new StorageContext(storage) {IndexCollection = indexCollection, Tables = tables, NameGenerator = generator};
                    // When recreating, null is passed as the second argument instead of the
                    // document itself, so the builder computes updates without a prior state.
                    var checkResponse = handler.CreateUpdates(identifiable, reCreateDatabase ? null : identifiable, data, storage, storageContext); 
                   
                    // Each document's updates commit in their own retried transaction on the
                    // shared connection. Documents processed before a failing one stay committed.
                    SqlQueryExecutor.Retry(data, transaction =>
                    {
                        TableUpdaterUtil.UpdateTables(checkResponse.Updates, data, transaction, storage, user);
                        transaction.Commit();
                    }, connection);
                }

            }
            catch (Exception exception)
            {
                _logger.Error("Could not update Engine Tables", exception);
                throw new ApplicationException("Could not update Engine Tables: " + exception.Message, exception);
            }
        }

        /// <summary>
        /// Decides whether the data database exists, rebuilds it from script when asked, then runs
        /// the version updater if the stored version does not match.
        /// </summary>
        private void CreateDatabase(ConnectionInformation data, ConnectionInformation meta, ProjectStorageHolder project, 
            bool reCreateDatabase, IDocumentStorage storage, User user)
        {
            IProgramType programType;
            var databaseName = ConnectionManager.GetDatabaseName(data);
            // On a cloud program type the database is treated as existing. Otherwise, when data
            // and meta share a database type, existence is checked by name through the meta
            // connection; when the types differ, it is checked through the data connection itself.
            var  isDatabaseNotExist = !GlobalServiceProvider.TryGetService<IProgramType>(out programType) || !programType.IsCloud
                                      ? data.DatabaseType == meta.DatabaseType
                                          ? !ConnectionManager.IsDatabaseExists(meta, databaseName)
                                          : !ConnectionManager.IsDatabaseExists(data)
                                      : false;
            if (reCreateDatabase)
            {
                // The existence flag is passed to the creation script so it can create the
                // database first when it is absent.
                ConnectionManager.CreateDBFromScript(data, databaseName, isDatabaseNotExist, false);
            }
            else if (isDatabaseNotExist || !ConnectionManager.IsTableExist(data, "DatabaseInformation"))
            {
                // Without recreate, a missing database or a missing DatabaseInformation table
                // aborts the publish.
                throw new ServerException("Database does not exist or corrupted");
            }

            // Runs both after a recreate and on an existing database. The updater is given the
            // tenant's login storage and the publish storage.
            if (ConnectionManager.IsDatabaseExists(data, databaseName) && !DBVersion.CompareVersions(data))
            {
                DatabaseUpdater.Core.DBVersionUpdater.SimpleUpdateDeployBase(project.Project.ProjectId, data,
                    new DatabaseUpdater.Core.UpdaterContext(user, _serviceProvider.LoginService.GetStorage(user.TenantId), storage),
                    processFinish: null, callBack: null);
            }
        }

        /// <summary>
        /// Runs each validation action against the holder's Work storage and concatenates their
        /// problems. Only the DB-name check is listed, and an empty list means nothing was found.
        /// </summary>
        public List<ProblemDescription> CheckProjectBeforePublish(ComponentToken token)
        { 
            var problems = new List<ProblemDescription>();
            var content = WebServiceProvider.Instance.DocumentProvider.GetHolder(token).Work;
            IValidationAction[] checks = {
                new DBNameValidationAction(),
            };
            foreach (var check in checks)
            {
                var result = check.Validate(content);
                problems.AddRange(result);
            }
            return problems;
        }

        public DataLoadInfo StartDeleteDataForDocument(ComponentToken token, DataLoadParameter dataLoadParameter)
        {
            // The id is registered before the job is queued, so a status check made right after
            // this returns sees the operation as started.
            var dataLoadInfo = new DataLoadInfo {ProcessPid = Guid.NewGuid()};
            _deleteDataOperations.Add(dataLoadInfo.ProcessPid, dataLoadInfo.ProcessPid);
            // The caller gets the info immediately. Exceptions in the background job are only
            // logged, while DeleteDataForDocument's finally block still removes the cache entry.
            ThreadPool.QueueUserWorkItem(x =>
            {
                try
                {
                    DeleteDataForDocument(token, dataLoadParameter, dataLoadInfo.ProcessPid);
                }
                catch (Exception e)
                {
                    _logger.Error("Delete data for documents failed", e);
                }
            });
           return dataLoadInfo;
        }

        /// <summary>
        /// Only removes the key. The worker sees it before its next document, so the document
        /// currently being deleted runs to completion.
        /// </summary>
        internal void StopDeleteDataForDocument(Guid processId)
        {
            _deleteDataOperations.Remove(processId);
        }

        /// <summary>
        /// An empty id yields a container with false and null info without querying the scheduler.
        /// </summary>
        internal DataLoadInfoContainer CheckDeleteDataForDocument(ComponentToken token, SchedulerProvider provider, Guid processId)
        {
            if (processId != Guid.Empty)
            {
               var result =  provider.GetDataLoadInfo(token, new[] { processId });
                // Counts as started only if the cache still holds the id mapped to itself.
                var isExecutionstarted = _deleteDataOperations.TryGetValue(processId, out var processInfo) && processInfo == processId;
                return new DataLoadInfoContainer(isExecutionstarted, result);
            }
            return new DataLoadInfoContainer(false, null);
        }

        /// <summary>
        /// Returns the sum of OverwriteCount over the processed documents. Calls with Guid.Empty
        /// are never cancelled and leave the cache untouched.
        /// </summary>
        public int DeleteDataForDocument(ComponentToken token, DataLoadParameter dataLoadParameter, Guid processId)
        {
            try
            {
                // The interval is adjusted in sequence. BeginingOfTime and UseHistoryDate both
                // open From, and Future opens To. CurrentTime runs last, so if both Future and
                // CurrentTime are set, To ends up as local now.
                var timeInterval = new DateTimeInterval(dataLoadParameter.From, dataLoadParameter.To);
                if (dataLoadParameter.BeginingOfTime)
                {
                    timeInterval.From = DateTimeInterval.InfinityFrom;
                }

                if (dataLoadParameter.Future)
                {
                    timeInterval.To = DateTimeInterval.InfinityTo;
                }

                if (dataLoadParameter.UseHistoryDate)
                {
                    timeInterval.From = DateTimeInterval.InfinityFrom;
                }

                if (dataLoadParameter.CurrentTime)
                {
                    timeInterval.To = DateTime.Now;
                }

                var data = WebServiceProvider.Instance.DocumentProvider.GetDataConnection(token);
                var repository = WebServiceProvider.Instance.DocumentProvider.GetRepository(token);
                var dataAccessDataLoad = new DirectAccessDataLoad(data, repository.Project, WebServiceProvider.Instance.GetSession(token.SessionId).TenantId, false);
                dataAccessDataLoad.ServerLogPId = processId;
                // Same connection as data, fetched again; it backs the metadata log, raw SQL
                // deletes and history cleanup.
                var dataConnection = WebServiceProvider.Instance.DocumentProvider.GetDataConnection(token);
                var changedDocuments = new List<Guid>();
                var helper = new MetadataInfoHelper(dataConnection);
                var overwrote = 0;
                foreach (var id in dataLoadParameter.DocumentIds)
                {
                    // On cancellation one metadata record is written with a "Canceled by user"
                    // error and the loop stops. History is still cleared for documents already
                    // deleted.
                    if (processId != Guid.Empty)
                    {
                        if (!_deleteDataOperations.TryGetValue(processId, out var processInfo) || !(processInfo == processId))
                        {
                            var infoContainer = new InfoContainer(EExecuteObject.Procedure, Guid.Empty);
                            var testMetadataInfo = helper.InsertMetadataInf(processId, new TimeSpan(), infoContainer);
                            helper.UpdateMetadataInfError(testMetadataInfo, new TimeSpan(), new Exception("Canceled by user"));
                            break;
                        }
                    }
                    var descriptor = repository.GetDescriptor(id);
                    _logger.Info("Delete data for document " + descriptor.Name);
                    var infoContainerDoc = CreateInfoContainer(dataLoadParameter, descriptor.Name);
                    var stopWatch = Stopwatch.StartNew();
                    // One metadata record per document, completed as success or error below.
                    var metadataInfoID = helper.InsertMetadataInf(processId, stopWatch.Elapsed, infoContainerDoc);
                    try
                    {
                        var done = false;
                        // Ranged deletion applies only to a bounded interval. An infinite interval
                        // always goes to the full-table path.
                        if (!timeInterval.IsInfinity)
                        {
                            EColumnsScheme? columnsScheme = null;
                            // Only Record (timed dimension) and MetricPool documents use the
                            // ranged DeleteOldItems path, each with its own column scheme.
                            if (descriptor.Category == "Record")
                            {
                                columnsScheme = EColumnsScheme.TimedDimension;
                            }

                            if (descriptor.Category == "MetricPool")
                            {
                                columnsScheme = EColumnsScheme.MetricPool;
                            }

                            if (columnsScheme != null)
                            {
                                done = true;
                                var realObject = repository.LoadDocument(descriptor.Id, descriptor.Name, descriptor.Category);
                                var script = realObject as ITimedDimensionHolder;
                                infoContainerDoc.OverwriteCount = dataAccessDataLoad.DeleteOldItems(script.DBName, new List<Pair<string, ETypeKind>>(), columnsScheme.Value,
                                                                                                    new DateFilter(timeInterval.From, timeInterval.To), false,
                                                                                                    script.TimeDimensionId, Guid.Empty, false, null);

                                var metricPool = realObject as MetricPool;
                                // Each MPAT table gets bounds derived from the interval by its
                                // scale's MoveTimeInterval with step 1. It also gets its own
                                // metadata record, and a failure is logged there without failing
                                // the parent document.
                                if (metricPool != null && metricPool.Template.Mpats.Count > 0)
                                {
                                    foreach (var mpatItem in metricPool.Template.Mpats)
                                    {
                                        var mpatFrom = mpatItem.Scale.MoveTimeInterval(1, timeInterval.From, false);
                                        var mpatTo = mpatItem.Scale.MoveTimeInterval(1, timeInterval.To, true);
                                        var info = CreateInfoContainer(dataLoadParameter, mpatItem.DBName);
                                        var stopwatch = Stopwatch.StartNew();
                                        var containerID = helper.InsertMetadataInf(processId, stopwatch.Elapsed, info);
                                        try
                                        {
                                            info.OverwriteCount = dataAccessDataLoad.DeleteOldItems(mpatItem.DBName, new List<Pair<string, ETypeKind>>(), EColumnsScheme.MetricPool, new DateFilter(mpatFrom, mpatTo),
                                                                                                    false, script.TimeDimensionId, Guid.Empty, false, null);

                                            helper.UpdateMetadataInfSuccess(info, containerID, stopwatch.Elapsed);
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Error(string.Format("Delete  data for '{0}' MPAT table", mpatItem.DBName), ex);
                                            helper.UpdateMetadataInfError(containerID, stopwatch.Elapsed, ex);
                                        }
                                    }
                                }
                            }
                            // Process documents delete rows whose LastModificationTime lies within
                            // From and To inclusive. If no non-empty TableName attribute exists,
                            // done is still true and nothing is deleted.
                            if (descriptor.Category == "Process")
                            {
                                done = true;

                                var tableAttribute = descriptor.FindAttributes("TableName").FirstOrDefault();
                                if (tableAttribute != null && !string.IsNullOrEmpty(tableAttribute.Value))
                                {
                                    var deleteQuery = new SqlDelete(tableAttribute.Value);

                                    deleteQuery.Where = new SqlMathExpression(new SqlColumn(deleteQuery.From, "LastModificationTime", DbType.Object, true),
                                        SqlOperator.GreaterOrEqual, new SqlConstant(timeInterval.From),
                                        SqlOperator.And,
                                        new SqlColumn(deleteQuery.From, "LastModificationTime", DbType.Object, true), SqlOperator.LessOrEqual,
                                        new SqlConstant(timeInterval.To));

                                    infoContainerDoc.OverwriteCount = SqlQueryExecutor.ExecuteNonQuery(dataConnection, deleteQuery);
                                }
                            }
                        }
                        // Reached for an infinite interval or any other category. For a bounded
                        // interval this deletes all rows too, not just the range. Each named
                        // table's row count is read before its unconditional delete.
                        if (!done)
                        {
                            foreach (var attribute in descriptor.FindAttributes("TableName"))
                            {
                                if (!string.IsNullOrEmpty(attribute.Value))
                                {
                                    var selectQuery = new SqlSelect(attribute.Value, new SqlFunction("COUNT", SqlConstant.Star));
                                    infoContainerDoc.OverwriteCount = (int)SqlQueryExecutor.ExecuteScalar(dataConnection, selectQuery);

                                    var query = new SqlDelete(attribute.Value);
                                    SqlQueryExecutor.ExecuteNonQuery(dataConnection, query);
                                }
                            }
                        }
                        // Only documents that finished without an exception get their history
                        // cleared below.
                        changedDocuments.Add(id);

                        helper.UpdateMetadataInfSuccess(infoContainerDoc, metadataInfoID, stopWatch.Elapsed);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(string.Format("Delete data for '{0}' document", descriptor.Name), ex);
                        helper.UpdateMetadataInfError(metadataInfoID, stopWatch.Elapsed, ex);
                    }
                    // Added after both success and failure, so a failed document contributes
                    // whatever count was set before the error.
                    overwrote += infoContainerDoc.OverwriteCount;
                }

                var sendManager = new HistoryDateManager(dataConnection);
                sendManager.DeleteHistory(changedDocuments.ToList());

                return overwrote;
            }
            finally
            {
                // Removing the entry here makes CheckDeleteDataForDocument report the job as not
                // started once it ends, whether it finished, failed or was cancelled.
                if (processId != Guid.Empty)
                {
                    _deleteDataOperations.Remove(processId);
                }
            }
        }

        /// <summary>
        /// Fills the overwrite dates from the parameter's raw From and To, not from the
        /// infinity-adjusted interval.
        /// </summary>
        private static InfoContainer CreateInfoContainer(DataLoadParameter dataLoadParameter, string name)
        {
            return new InfoContainer(EExecuteObject.Procedure, Guid.Empty)
            {
                From = dataLoadParameter.From,
                To = dataLoadParameter.To,
                StartOverwriteDate = dataLoadParameter.From,
                EndOverwriteDate = dataLoadParameter.To,
                Name = name
            };
        }

        #endregion

        #region Checking methods

        /// <summary>
        /// Mirrors the existence test in CreateDatabase. On a cloud program type only the
        /// DatabaseInformation table decides the result.
        /// </summary>
        public bool CheckDatabaseExist(ComponentToken token)
        {
            IProgramType programType;
            var data = WebServiceProvider.Instance.DocumentProvider.GetDataConnection(token);
            var meta = WebServiceProvider.Instance.DocumentProvider.GetProject(token).MetaConnection;
            var databaseName = ConnectionManager.GetDatabaseName(data);
            var isDatabaseExist = GlobalServiceProvider.TryGetService<IProgramType>(out programType) && programType.IsCloud
                ? true
                : data.DatabaseType == meta.DatabaseType
                    ? ConnectionManager.IsDatabaseExists(meta, databaseName)
                    : ConnectionManager.IsDatabaseExists(data);
            if (!isDatabaseExist || !ConnectionManager.IsTableExist(data, "DatabaseInformation"))
            {
                return false;
            }

            return true;
        }

        #endregion

    }
}
