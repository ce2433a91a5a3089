/*
 * Binds a DirectAccessDataLoad to a caller-supplied session id and runs data-load work against it.
 * StartDataLoadSession registers the load with the SessionProvider singleton and starts it on the
 * publish data source. Later calls with the same id look it up through GetSession and use its
 * storage and connection to calculate processes, create record tables, load record data or read
 * dimension events. EndDataLoadSession removes the session. In cloud mode, a record or translation
 * table has its non-data-source mapping sources repointed to the project's data connection before
 * it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataLoad;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.Process;
using IxbeDor.Insight.DataDefs.Process.Interfaces;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using log4net;
using IxbeDor.Insight.Common.DataService;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.InsightDataBaseManager;
using Ixbedor.Insight.Node;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.RecordsStorage;
using IxbeDor.Insight.Storage.TranslationTablesStorage;
using Newtonsoft.Json;

namespace WcfDataService.Code
{
    public partial class DataLoadProvider
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(DataLoadProvider));
        
        /// <summary>
        /// Child selector for TreeAsEnumerable, so ChangeConnectionToDeployBase walks each root
        /// source and every source joined beneath it.
        /// </summary>
        private static Func<DBMappingSourceBase, IEnumerable<DBMappingSourceBase>> getSources = s => s.JoinedSources;
        /// <summary>
        /// Keeps every mapping source that is not a DBMappingDataSource; only these have their
        /// connection replaced.
        /// </summary>
        private static Predicate<DBMappingSourceBase> notDataSourceCondition = s => !(s is DBMappingDataSource);

        #region DataLoadEntryPoints

        public static void StartDataLoadSession(Guid sessionId, IDocumentStorage repository, ConnectionInformation dataConnection)
        {
            try
            {
                // The load is registered under sessionId before the solution is checked, and
                // dataLoad.StartSession runs only after the check passes.
                var dataLoad = new DirectAccessDataLoad(dataConnection, repository.Project, repository.Project?.TenantId, false);
                SessionProvider.GetInstance().StartSession(sessionId, dataLoad);

                var solution = repository.LoadOrCreateDocument<SolutionConfiguration>();
                // The solution's data source document id is the source passed to
                // dataLoad.StartSession; without one the session cannot start.
                if (solution == null || solution.DataSource == null || solution.DataSource.Document == null)
                {
                    throw new InvalidOperationException("You need to configure Publish");
                }
                var source = solution.DataSource.Document.Id;
                dataLoad.StartSession(sessionId, dataConnection, new RepositoryDocumentLoader(repository), repository, source, repository.Project?.TenantId);
                _logger.Debug("Open dataload session: "+sessionId);
            }
            catch (Exception ex)
            {
                _logger.Error("Open data load session failed", ex);
                // Start failures are logged and then rethrown to the caller.
                throw;
            }
        }

        public static void EndDataLoadSession(Guid sessionId)
        {
            try
            {
                SessionProvider.GetInstance().EndSession(sessionId);
                _logger.Debug("Close dataload session: " + sessionId);
            }
            catch (Exception ex)
            {
                // Close failures are only logged, so EndDataLoadSession never throws to its
                // caller.
                _logger.Error("Close data load session failed", ex);
            }
        }

        /// <summary>
        /// The process document is loaded from the session's storage by id, and null is passed as
        /// the final argument.
        /// </summary>
        public static IxbeDor.Insight.StateEngine.ProcessScheduler.ProcessLoadResult CalculateProcess(Guid sessionId, DateTimeInterval interval, Guid processId, bool includeRightBorder)
        {
            var dataLoad = GetSession(sessionId);
            var process = dataLoad.Storage.LoadDocument<Process>(processId);
            return dataLoad.CalculateProcess(interval, process, includeRightBorder, null);
        }
        
        public static void CreateRecordTables(Guid sessionId, Guid recordId)
        {
            var dataLoad = GetSession(sessionId);
            var record = dataLoad.Storage.LoadDocument<RecordDocument>(recordId);
            dataLoad.CreateDataLoadTable(record);
        }

      
        /// <summary>
        /// The request is filled in place: Saver and Record are set on it before it goes to
        /// dataLoad.LoadDataForRecord. The executor and the FastEventRecordsSaver both use the
        /// session's connection information and connection.
        /// </summary>
        public static ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, ExecuteRequest request)
        {
            var dataLoad = GetSession(sessionId);
            var record = dataLoad.Storage.LoadDocument<RecordDocument>(request.RecordId);
            // In cloud mode the loaded record's mapping sources are repointed to the project's
            // data connection before the executor is built from it.
            if (ServiceProvider.Instance.IsCloud)
            {
                ChangeConnectionToDeployBase(record,
                    ServiceProvider.Instance.DocumentProvider.GetProject(token));
            }

            var executor = RecordExecutor.CreateExecutor(dataLoad.Storage, dataLoad, dataLoad.DataConnectionInformation, dataLoad.GetDataConnection(), record, request.BatchId, dataLoad.DataConnectionId, null);
            var itemsSaver = Utils.CreateDBItemsSaver(dataLoad.DocumentLoader.GetConfiguration());

            var recordSaver = new FastEventRecordsSaver(dataLoad.DataConnectionInformation, itemsSaver, record, dataLoad.GetDataConnection(), record.SaveEventToRepository);

            request.Saver = recordSaver;
            request.Record = record;
            return dataLoad.LoadDataForRecord(executor, request);
        }

        /// <summary>
        /// Converts each (First, Second) pair into a DataLoadFilter and delegates to the
        /// ExecuteRequest overload. A null filters list throws in Select.
        /// </summary>
        public static ExecuteResult LoadDataForRecord(ComponentToken token, Guid sessionId, Guid recordId, Guid batchId, DateTimeInterval interval, List<Pair<string, string>> filters, int timeShift, Guid rowId, bool testingEnabled)
        {
            return LoadDataForRecord(token, sessionId, new ExecuteRequest
            {
                RecordId = recordId,
                BatchId = batchId,
                Interval = interval,
                Filters = filters.Select(filter => new DataLoadFilter(filter.First, filter.Second)).ToList(),
                TimeShift = timeShift,
                RowId = rowId,
                TestingEnabled = testingEnabled
            });
        }


        /// <summary>
        /// Reads dimension events for a translation table. The session's connection is registered
        /// as an external connection on a container that carries the batch id. A null filters list
        /// throws.
        /// </summary>
        public static IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId, TranslationTable translationTable, List<ParameterContainer> getParameters, Guid batchId, List<Pair<string, string>> filters, Guid rowId)
        {
            return DataLoadForDimension(token, sessionId, translationTable, getParameters, batchId,
                filters.Select(filter => new DataLoadFilter(filter.First, filter.Second)).ToList(), rowId);
        }

        /// <summary>
        /// The container carries the batch id, and the session's connection is added as an external
        /// connection for TranslationTablesReader.
        /// </summary>
        public static IEvent[] DataLoadForDimension(ComponentToken token, Guid sessionId, TranslationTable translationTable, List<ParameterContainer> getParameters, Guid batchId, List<DataLoadFilter> filters, Guid rowId)
        {
            var dataLoad = GetSession(sessionId);
            if (ServiceProvider.Instance.IsCloud)
            {
                ChangeConnectionToDeployBase(translationTable,
                    ServiceProvider.Instance.DocumentProvider.GetProject(token));
            }
            var executionContainer = new ExecutionContainer();
            executionContainer.BatchId = batchId;
            executionContainer.AddExternalConnection(dataLoad.DataConnectionInformation, dataLoad.GetDataConnection());
            return TranslationTablesReader.ReadMappingEvents(dataLoad.Storage, translationTable, getParameters,
                executionContainer, filters, rowId, dataLoad);
        }

        /// <summary>
        /// Changes the loaded document in place: the source tree is flattened, DBMappingDataSource
        /// entries are filtered out, and the data source of each remaining source gets the
        /// project's DataConnection.
        /// </summary>
        private static void ChangeConnectionToDeployBase(IDBMappingDocument record, ProjectDefinition project)
        {
            var sourcesList = record.DBMapping.RootSources.TreeAsEnumerable(getSources).ToList();
            var modifiableSources = sourcesList.FindAll(notDataSourceCondition);
            foreach (var modifiableSource in modifiableSources)
            {
                modifiableSource.GetDataSource().Connection = project.DataConnection;
            }
        }

        private static DirectAccessDataLoad GetSession(Guid sessionId)
        {
            return SessionProvider.GetInstance().GetSession<DirectAccessDataLoad>(sessionId);
        }

        /// <summary>
        /// Get DirectAccessDataLoad session
        /// </summary>
        internal static DirectAccessDataLoad GetDirectAccessDataLoad(Guid sessionId)
        {
            return SessionProvider.GetInstance().GetSession<DirectAccessDataLoad>(sessionId);
        }
        #endregion
    }
}
