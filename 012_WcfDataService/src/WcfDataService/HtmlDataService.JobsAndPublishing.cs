using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.DataService;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
using IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI;
using IxbeDor.Insight.DataDefs.FileProcessor;
using IxbeDor.Insight.DataDefs.QueryOptimizers;
using IxbeDor.Insight.DataFileProcessor;
using IxbeDor.Insight.DataFileProcessor.Common;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader;
using IxbeDor.Insight.DataFileProcessor.FtpDownloader.Common;
using IxbeDor.Insight.DataFileProcessor.ParsingEntities;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.InsightDataBaseManager;
using IxbeDor.Insight.Storage;
using IxbeDor.Insight.Storage.Repository;
using Microsoft.AnalysisServices.AdomdClient;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SqlServer.Types;
using Microsoft.WindowsAzure.ServiceRuntime;
using Newtonsoft.Json;
using WcfDataService.Code;
using WcfDataService.Code.InsightService;

namespace WcfDataService
{
    /// <summary>WcfHtml Data Service</summary>
    public partial class HtmlDataService : IHtmlDataService
    {
        /// <summary>Check Ftp Server.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="server">The object to be defined.</param>
        /// <returns>An associated object.</returns>
        public FtpServerTestResult CheckFtpServer(ComponentToken token, ServerDS server)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            DocumentBase document;
            if (_serviceProvider.DocumentProvider.TryLoadDocument(token, server.Id, server.Name, new string[] { "FileProviderDownloaderServer" }, out document))
            {
                var existingServer = document as ServerDS;
                if (existingServer != null && !server.IsNewPassword
                    && (existingServer.Host != server.Host || existingServer.Port != server.Port || existingServer.UserName != server.UserName))
                {
                    server.Password = null;
                }
                else if (!server.IsNewPassword)
                {
                    server.Password = existingServer?.Password;
                }
            }

            return FtpServerTest.CheckServer(server);
        }

        /// <summary>Gets the Job List.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="statuses">An optional parameter.</param>
        /// <param name="executedFrom">An optional parameter.</param>
        /// <param name="executedTo">An optional parameter.</param>
        /// <returns>An associated object.</returns>
        public MultiSortingList<JobDetails> GetJobList(ComponentToken token, ExecutionStatus[] statuses, DateTime? executedFrom, DateTime? executedTo)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var context = CreateDataAccessManager(token);
            return _serviceProvider.DocumentProvider.GetJobList(context, statuses, executedFrom, executedTo);
        }
              /// <summary>Gets the Batch Files.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="batchFile">The Batch File to be returned.</param>
        /// <returns>An associated object.</returns>
        public List<string> GetBatchFiles(ComponentToken token, BatchFileDS batchFile)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            DataService service = new DataService();
            return service.GetBatchFiles(token, batchFile);
        }

        /// <summary>Gets the Task Logs.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="events">An optional parameter.</param>
        /// <param name="createdFrom">An optional parameter.</param>
        /// <param name="createdTo">An optional parameter.</param>
        /// <returns>An associated object.</returns>
        public List<TaskLog> GetTaskLogs(ComponentToken token, TaskLogEventType[] events, DateTime? createdFrom, DateTime? createdTo)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            return CreateDataAccessManager(token).GetTaskLog(null, events, createdFrom, createdTo);
        }

        /// <summary>Delete Task Logs.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="taskLogId">The identifier for the object in question.</param>
        public void DeleteTaskLogs(ComponentToken token, long taskLogId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            CreateDataAccessManager(token).DeleteTaskLog((int)taskLogId);
        }

        /// <summary>Saves the Job.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="job">The object to be saved.</param>
        /// <param name="jobId">The identifier for the object in question.</param>
        /// <returns>An associated object.</returns>
        public long SaveJob(ComponentToken token, JobDS job, long jobId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var connectionInformation = _serviceProvider.DocumentProvider.GetPublishDbConnection(token);
            return _serviceProvider.DocumentProvider.SaveJob(connectionInformation, job, jobId);
        }

        /// <summary>Deletes the Job.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="jobId">The identifier for the object in question.</param>
        /// <param name="isDeleteLoadedData">An optional parameter.</param>
        public void DeleteJob(ComponentToken token, long jobId, bool isDeleteLoadedData)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
                var context = CreateDataAccessManager(token);
            var loadedDbConnection = isDeleteLoadedData ? context.GetStagingConnection() : null;
            _serviceProvider.DocumentProvider.DeleteJob(context, context.GetDataLoaderConnection(), jobId, isDeleteLoadedData, loadedDbConnection);
        }

        /// <summary>Executes the Job.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="jobId">The identifier for the object in question.</param>
        public void RunJob(ComponentToken token, long jobId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            DataService service = new DataService();
            service.RunJob(token, jobId);
        }

        /// <summary>Gets the Job Log.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="jobId">The identifier for the object in question.</param>
        /// <param name="fromId">An optional parameter.</param>
        /// <param name="fromErrorId">An optional parameter.</param>
        /// <returns>An associated object.</returns>
        public JobLogDS GetJobLog(ComponentToken token, long jobId, long fromId, long fromErrorId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var context = CreateDataAccessManager(token);
            return _serviceProvider.DocumentProvider.GetJobLog(context, jobId, fromId, fromErrorId);
        }

        /// <summary>Gets the Job Errors.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="jobId">The identifier for the object in question.</param>
        /// <param name="count">The number of items that should be processed.</param>
        /// <returns>An associated object.</returns>
        public string GetJobErrors(ComponentToken token, long jobId, int count)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            StringBuilder sb = new StringBuilder();
            long lastId;

            CreateDataAccessManager(token).GetJobErrors(jobId, count, out lastId, 0L).ForEach(item => sb.AppendLine($"{item.Time} {item.Message}"));

            return sb.ToString();
        }
        /// <summary>Gets the Data Load History.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <returns>An associated object.</returns>
        public List<HistoryItem> GetDataLoadHistory(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.DataLoadConnections);

            _serviceProvider.GetSession(token.SessionId);

            var result = _serviceProvider.DocumentProvider.LoadHistory(token, null);

            result.ForEach(item => item.Times.ForEach(pair => pair.First = CryptoManager.Crypt(pair.First)));

            return result;
        }

        /// <summary>Save History.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="historyItems">An optional parameter.</param>
        public void SaveHistory(ComponentToken token, List<HistoryItem> historyItems)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.DataLoadConnections);

            _serviceProvider.GetSession(token.SessionId);

            historyItems.ForEach(item => item.Times.ForEach(pair => pair.First = CryptoManager.Decrypt(pair.First)));

            _serviceProvider.DocumentProvider.SaveHistory(token, historyItems);
        }

        /// <summary>Delete History.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="itemGuids">The identifier for the object in question.</param>
        public void DeleteHistory(ComponentToken token, List<Guid> itemGuids)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.DataLoadConnections);

            _serviceProvider.GetSession(token.SessionId);

            _serviceProvider.DocumentProvider.DeleteHistory(token, itemGuids);
        }

        /// <summary>Get Events Info Used Tablegroup.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="tableGroupKey">TableGroup Identifier for checking events info usage.</param>
        /// <returns>Events Info that is used table group.</returns>
        public UsedInEventInfo[] GetEventsInfoUsedTableGroup(ComponentToken token, TableGroupKey tableGroupKey)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            return _serviceProvider.DocumentProvider.GetEventsInfoUsedTableGroup(token, tableGroupKey);
        }

       /// <summary>Calculate Regression Metric.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="regressionMetric">An optional parameter.</param>
        /// <returns>An associated object.</returns>
        public RegressionParameters CalculateRegressionMetric(ComponentToken token, RegressionMetric regressionMetric)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);

            DataProvider dataProvider = new DataProvider(_serviceProvider);

            Session session = _serviceProvider.GetSession(token.SessionId);
            Project project = _serviceProvider.GetProject(token.ProjectId, session);
            IDocumentStorage repository = _serviceProvider.LoginService.GetStorage(token.SessionId, null);
            SessionDocuments sessionDocuments = new SessionDocuments(session, repository);

            BaseDataDefinition chartDefinition = new BaseDataDefinition
                                                 {
                                                     SummaryMode = EShowSummaryMode.Entire,
                                                     TimeSettings = new TimeSettings
                                                                    {
                                                                        Interval = regressionMetric.AnalyzeTimeInterval,
                                                                        ChartDateType = EChartDateType.CreateCumulativeData
                                                                    }
                                                 };
                  chartDefinition.Series.AddRange(regressionMetric.Entries.Select(e => new MetricSeries{Metric = e.Metric, SeriesId = Guid.NewGuid()}));
            chartDefinition.Series.Add(new MetricSeries(){Metric = regressionMetric.TargetMetric, SeriesId = Guid.NewGuid()});

            List<BaseDrillDown> drillDowns = new List<BaseDrillDown>();

            if (regressionMetric.AggregateDimension.TimeInterval.HasValue)
            {
                drillDowns.Add(new TimeDrillDown{ChartDimensionId = "Dimension1", Frequency = regressionMetric.AggregateDimension.TimeInterval.Value});
            }
            else
            {
                drillDowns.Add(new DimensionDrillDown{ChartDimensionId = "Dimension1", DimensionId = regressionMetric.AggregateDimension.DimensionId});
            }

            drillDowns.Add(new SeriesDrillDown() { ChartDimensionId = "Dimension2"});

            chartDefinition.DrillDowns = drillDowns;

            DataRequestConfiguration parameters = new DataRequestConfiguration
                                                  {
                                                      ComponentDefinition = chartDefinition,
                                                      CalculateTotals = true,
                                                      CalculateSubTotals = true,
                                                      CalculateRegression = true,
                                                      ComponentId = Guid.NewGuid(),
                                                      ComponentType = EComponentType.Chart,
                                                      DrillDownIds = new List<string>{chartDefinition.DrillDowns.First().Id},
                                                      SeriesFilters = chartDefinition.Series.Select(s => new SeriesFilter(s.SeriesId)).ToList()
                                                  };

            DateFilter dateFilter = null;

            return dataProvider.GetData(sessionDocuments, project, parameters).RegressionParameter;
        }

        /// <summary>Create a Data Cache Accelerator.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="tableIds">The source table GUIDs to be cached.</param>
        /// <returns>An associated object.</returns>
        public DataCacheAccelerator CreateDataCacheAccelerator(ComponentToken token, List<Guid> tableIds)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var repository = _serviceProvider.DocumentProvider.GetRepository(token);

            return DataCacheProvider.Instance.CreateDataCacheAccelerator(tableIds, repository);
        }

        /// <summary>Regenerate queries in a Data Cache Accelerator.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="document">The object to be checked</param>
        /// <returns>Cache will be regenerated in the document</returns>
        public DataCacheAccelerator RegenerateAllQueries(ComponentToken token, DataCacheAccelerator document)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var repository = _serviceProvider.DocumentProvider.GetRepository(token);
            document.SetUsedInEvents(repository);

            DataCacheProvider.Instance.RegenerateAllQueries(document, repository);

            return document;
        }

        /// <summary>Generates the temporary table name.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="document">The object to be checked</param>
        /// <returns>Table name.</returns>
        public string InitTableName(ComponentToken token, DataCacheAccelerator document)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var repository = _serviceProvider.DocumentProvider.GetRepository(token);
            return DataCacheProvider.Instance.InitTableName(document, repository);
        }

        /// <summary>Gets the Cached Tables.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <returns>List of Cachable Tables.</returns>
        public List<TableGroupKey> GetCachableTables(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var repository = _serviceProvider.DocumentProvider.GetRepository(token);
            return DataCacheProvider.Instance.GetCachableTables(repository);
        }

        /// <summary>Save Studio Settings.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="settings">The object to be Saved.</param>
        /// <param name="globalSettings">An optional parameter.</param>
        public void SaveStudioSettings(ComponentToken token, StudioSettings settings, DashboardSettings globalSettings)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            _serviceProvider.SaveStudioSettings(token, settings, globalSettings);
        }

        /// <summary>Load Studio Settings.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <returns>An associated object.</returns>
        public StudioSettings LoadStudioSettings(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor, EApplicationType.Studio, EApplicationType.ViewAnalysis);
            return _serviceProvider.LoadStudioSettings(token);
        }

        /// <summary>Search.</summary>
        /// <param name="sessionId">The identifier for the object in question.</param>
        /// <param name="value">The value of the object representation.</param>
        /// <returns>An associated object.</returns>
        public List<IndexObject> Search(Guid sessionId, string value)
        {
            _serviceProvider.CheckStatus(new ComponentToken(sessionId),
                                      EApplicationType.ViewAnalysis,
                                      EApplicationType.FileProcessor);
            return _serviceProvider.LoginService.Search(sessionId, value);
        }

        /// <summary>Get Audit Items.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="filter">An optional parameter.</param>
        /// <returns>An associated object.</returns>
        public List<AuditEntry> GetAuditItems(ComponentToken token, AuditItemsFilter filter)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            return _serviceProvider.DocumentProvider.GetAuditItems(token, filter);
        }

        /// <summary>Generate Standard Metric Query.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="metricPool">The metric pool.</param>
        /// <param name="standardMetricId">Standard Metric ID.</param>
        /// <param name="queryDefinition">This will given as parameter of GenerateStandardMetricQuery.</param>
        /// <returns>Generated query.</returns>
        public string GenerateStandardMetricQuery(ComponentToken token, MetricPool metricPool, Guid standardMetricId, QueryDefinition queryDefinition)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);

            try
            {
                Session session = _serviceProvider.GetSession(token.SessionId);
                Project project = _serviceProvider.GetProject(token.ProjectId, session);
                string locale = session.User.UserCultureInfo.Locale;

                return DataProcessingQueryBuilder.GenerateStandardMetricQuery(project, standardMetricId, locale, queryDefinition);
            }
            catch (Exception ex)
            {
                WebServiceProvider.Log("Could not generate query.", ex, ELogMessageType.Error);
                throw;
            }
        }

        /// <summary>Execute Query.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="query">The Query to be Executed.</param>
        /// <param name="metricPool">Metric Pool Value. This is used to check user.</param>
        /// <param name="standardMetricId">Standard Metric ID.</param>
        /// <param name="dateTimeInterval">The interval date used to take datas from Query.</param>
        /// <param name="filters">Filtering parameters as QueryParameterValue.</param>
        /// <returns>An associated object.</returns>
        public QueryExecutionResult ExecuteQuery(ComponentToken token, string query, MetricPool metricPool, Guid standardMetricId, DateTimeInterval dateTimeInterval, List<QueryParameterValue> filters)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);

            try
            {
                Session session = _serviceProvider.GetSession(token.SessionId);
                var repository = _serviceProvider.DocumentProvider.GetRepository(token);
                User user = _serviceProvider.GetCurrentUser(token, false);
                _serviceProvider.DocumentProvider.SecureProvider.CheckDocumentAccess(token, user, metricPool, ERight.View, true, repository, null);

                query = DataProcessingQueryBuilder.ReplaceQueryParameters(_serviceProvider.GetProject(token.ProjectId, session), query, standardMetricId, dateTimeInterval, filters.ToDictionary(filter => filter.Name, filter => (IList<object>)new List<object>{filter.Value}), null, null);

                if (metricPool.Template.DBMapping.RootSources.Count == 0)
                {
                    throw new ApplicationException("Metric pool must contain at least one data source");
                }

                var access = DocumentHandler.GetAccessInfo(metricPool.GetType());

                ((DirectDocumentStorage)repository).ApplyBuilderForDocument(metricPool, access);
                var dataSource = metricPool.Template.DBMapping.RootSources[0].GetDataSource();
                
                if (dataSource == null)
                {
                    throw new ApplicationException("Data source not found");
                }

                return new QueryExecutionResult{Results = SqlDirectQueryExecutor.ExecuteQuery(dataSource.Connection, query)};
            }
            catch (Exception ex)
            {
                WebServiceProvider.Log("Could not execute query.", ex, ELogMessageType.Error);
                return new QueryExecutionResult{ExceptionMessage = ex.Message};
            }
        }
        /// <summary>Check Project Before Publish.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <returns>A list of found problems (empty if project is valid).</returns>
        public List<ProblemDescription> CheckProjectBeforePublish(ComponentToken token)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            return _serviceProvider.PublishProvider.CheckProjectBeforePublish(token);
        }

        /// <summary>Publish Project.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="reCreateDatabase">Set to true if database must be re created during publish.</param>
        public void Publish(ComponentToken token,bool reCreateDatabase)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor);
            var repository = _serviceProvider.DocumentProvider.GetHolder(token).Work;

            _serviceProvider.PublishProvider.Publish(token,
                _serviceProvider.GetProjectHolder(token),
                _serviceProvider.DocumentProvider.GetDataConnection(token),
                reCreateDatabase,
                repository,
                null);
        }

        /// <summary>Delete Data For Document.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="documents">The object to be deleted.</param>
        /// <param name="dataLoadParameter">The file for loading data.</param>
        /// <returns>Number of deleted rows.</returns>
        public int DeleteDataForDocument(ComponentToken token, List<Guid> documents, DataLoadParameter dataLoadParameter)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor, EApplicationType.DataLoadConnections);

            dataLoadParameter.DocumentIds = documents.ToArray();

            return _serviceProvider.PublishProvider.DeleteDataForDocument(token, dataLoadParameter, Guid.Empty);
        }

        /// <summary>Delete Data For Document Async.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="dataLoadParameter">The file for loading data.</param>
        /// <returns>Data load info</returns>
        public DataLoadInfo StartDeleteDataForDocument(ComponentToken token, DataLoadParameter dataLoadParameter)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor, EApplicationType.DataLoadConnections);

            return _serviceProvider.PublishProvider.StartDeleteDataForDocument(token, dataLoadParameter);
        }

        /// <summary>Stop Delete Data For Document.</summary>
        /// <param name="token">Session / Project / RepositoryType information. Repository type will always be Work.</param>
        /// <param name="processId">The identifier for the object in question.</param>
        public void StopDeleteDataForDocument(ComponentToken token, Guid processId)
        {
            _serviceProvider.CheckStatus(token, EApplicationType.FileProcessor, EApplicationType.DataLoadConnections);

            _serviceProvider.PublishProvider.StopDeleteDataForDocument(processId);
        }

     }
}
