/*
 * Starts test runs for database mapping documents, keeps them by run id, and answers stop, status
 * and result requests for them. One shared instance holds a cache of TestRun objects. StartTest
 * turns a metric pool into the SQL of its select and swaps in the pool's first child metric. It
 * then builds an executer, applies the parameters, and registers the run under its id. Only after
 * that does it start the run and return the id. The other public methods look up the run by that
 * id and delegate to it.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ArchetypeDataHandlers;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DBCore;
using WcfDataService.Code.Testing;
using log4net;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.InsightDataBaseManager;

namespace WcfDataService.Code
{
    public class TestProvider
    {
        private static TestProvider _instance;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SchedulerProvider));
        private static readonly object SyncStaticObject = new object();
        private readonly Cache<Testing.TestRun> _testRuns;

        private TestProvider()
        {
            // Runs are kept in a cache built with a one-hour TimeSpan and the logger.
            _testRuns = new Cache<Testing.TestRun>(new TimeSpan(1, 0, 0), Logger);
        }

        internal static TestProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncStaticObject)
                    {
                        if (_instance == null)
                        {
                            _instance = new TestProvider();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// limitRecords, 100 when not given, is passed on to the run's LimitRecords.
        /// </summary>
        public Guid StartTest(ComponentToken token, DocumentBase document, List<ParameterContainer> parameters, 
          IDocumentStorage storage, bool isAdvancedTest, int limitRecords = 100)
        {
            string sql = null;
            var metricPool = document as MetricPool;
            if (metricPool != null)
            {
                var selectedMetricPool = storage.LoadDocument<MetricPool>(document.Id);
                var range = new DateTimeInterval();
                // The "<FromDate>" and "<ToDate>" parameters are optional; a missing one leaves
                // that end of the range at its default. A present one must hold a DateTime, or the
                // cast throws.
                if (parameters.Exists(p => p.Name == "<FromDate>"))
                {
                    range.From = (DateTime)parameters.Find(p => p.Name == "<FromDate>").Value;
                }
                if (parameters.Exists(p => p.Name == "<ToDate>"))
                {
                    range.To = (DateTime)parameters.Find(p => p.Name == "<ToDate>").Value;
                }
                // The builder answers the load insert's source select itself.
                var query = DataProcessingQueryBuilder.BuildMetricPoolSelect(Project.CreateChecked(ServiceProvider.Instance.DocumentProvider.GetProject(token), storage), selectedMetricPool, range,
                    EDatabaseType.MS_SQL_Server, null, null);
                // The SQL is rendered against an on-demand connection built from the pool's
                // template and the storage's connection information.
                sql = query.GetSql(MetricExtensions.GetOnDemandConnection(
                    (IDBMappingDocument)selectedMetricPool.Template, storage.ConnectionInformation, null));
                var serviceProvider = ServiceProvider.Instance;
                var documentProvider = serviceProvider.DocumentProvider;
                // The metric pool itself is not run. Its first child Metric becomes the tested
                // document, and it carries the pool's SQL. A pool with no child metric fails with
                // an ApplicationException.
                var metricContainers = storage.FindChildDocuments<Metric>(document.Id, document.Name);
                if (metricContainers.Count > 0)
                {
                    document = (DocumentBase)documentProvider.LoadDocument(token, metricContainers[0].Id,
                       metricContainers[0].Name);
                }
                else
                {
                    throw new ApplicationException("Metric not found");
                }
            }
            
            // For any other document, sql stays null. The document must implement
            // IDBMappingDocument, because CreateTestExecuter reads its type, items and name.
            var testExecuter = CreateTestExecuter(token, document as IDBMappingDocument, storage, sql);

            testExecuter.SetParameters(parameters);

            var testRun = new TestRun(testExecuter);
            testRun.LimitRecords = limitRecords;

            // The run is registered before it starts, so status calls made with the returned id
            // can find it while it is still running.
            _testRuns.Add(testRun.Id, testRun);
            testRun.StartTest(isAdvancedTest);
            return testRun.Id;
        }

        protected ExternalDataBaseTestExecuter CreateTestExecuter(ComponentToken token, IDBMappingDocument document,
            IDocumentStorage storage, string sql)
        {
            // The category comes from the access info for the document's runtime type. The user
            // name comes from the session found by the token's session id.
            var category = DocumentHandler.GetAccessInfo(document.GetType()).GetCategory();

            var session = ServiceProvider.Instance.GetSession(token.SessionId);

            return new ExternalDataBaseTestExecuter(category, document, document.Items, storage, document.Name,
                document.Id, document.IsInsertSelectQuery, token, session.User.Name)
            {
                Sql = sql
            };
        }

        public void StopTest(Guid testId)
        {
            // Lookup methods index the cache directly by id; what an unknown or expired id yields
            // is decided by Cache's indexer.
            var testRun = _testRuns[testId];
            testRun.CancelTest();
        }

        public List<TestStage> GetSimpleTestResults(Guid testId)
        {
            var testRun = _testRuns[testId];
            return testRun.GetSimpleResults();
        }

        public object GetDetailedTestResults(Guid testId)
        {
            var testRun = _testRuns[testId];
            return testRun.GetDetailedResults();
        }

        public string ExportTestResults(Guid testId)
        {
            var testRun = _testRuns[testId];
            return testRun.Export();
        }

        public bool IsTestFinished(Guid testId)
        {
            var testRun = _testRuns[testId];
            // A run counts as finished once it has a test result.
            return testRun.HasTestResult;
        }
    }
}
