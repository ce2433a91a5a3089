/*
 * Runs a test of a database mapping document remotely and streams its results back as StepPassed
 * events. The document's IsInsertSelectQuery flag picks the channel for every call: an in-process
 * DataService, or an AdapterManagementProxy opened to the scheduler host and port from the
 * solution configuration. DoTest sends the start command and keeps the returned test id. A
 * one-second timer then polls for result packages with that id until the answer reports finished.
 * Cancel sends a stop command and fetches a last package. Failures in starting or polling become a
 * SystemExecutionArgs step rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using IxbeDor.Insight.ApplicationResources;
using IxbeDor.Insight.CommLib;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Adapter;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.DocumentModels.Configuration;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DBCore;
using log4net;

namespace WcfDataService.Code.Testing
{
    public class ExternalDataBaseTestExecuter : ITestExecuter
    {
        private readonly string _category;
        private readonly DimensionItemCollection _items;
        private readonly DataRowMapper _mapper;
        public event TestPassedDelegate StepPassed;
        private List<ParameterContainer> _parameters;
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ExternalDataBaseTestExecuter));
        private readonly string _host;
        private readonly int _port;
        private readonly Guid _id;
        /// <summary>
        /// Set by DoTest from the start reply; CheckResult and Cancel both send it, so they need
        /// DoTest to have run first.
        /// </summary>
        private Guid _testId;
        /// <summary>
        /// Elapsed fires on thread-pool threads, so ticks can overlap; TimerTick guards against
        /// this with _pollLock.
        /// </summary>
        private readonly Timer _timer;
        private readonly object _pollLock = new object();
        private readonly IDBMappingDocument _document;
        private readonly IDocumentStorage _storage;
        private readonly ComponentToken _token;
        private readonly string _userName;

        public ExternalDataBaseTestExecuter(string category, IDBMappingDocument document, DimensionItemCollection items, IDocumentStorage storage,
         string documentName, Guid documentId, bool directQuery, ComponentToken token, string userName)
        {
            _token = token;
            _userName = userName;
            _document = document;
            _category = category;
            _items = items;
            // The mapper is built once here, and its TableGroups count decides whether the step
            // lists include a child query step.
            _mapper = DataRowMapper.Create(document, items, storage, documentName, documentId, directQuery);
            _id = documentId;
            _storage = storage;

            // Loads the configuration document, or creates one, to read where the scheduler
            // listens.
            var configuration = _storage.LoadOrCreateDocument<SolutionConfiguration>();
            var schedulerConfiguration = configuration.Scheduler;
            _host = schedulerConfiguration.Host;
            _port = schedulerConfiguration.Port;

            _timer = new Timer(1000);
            _timer.Elapsed += TimerTick;
        }

        public int ResultCount { get; set; }

        public int MaxStepInPackage { get; set; }

        public bool IsAdvancedTest { get; set; }

        public string Sql { get; set; }

        public string Category { get { return _category; } }

        public void SetParameters(List<ParameterContainer> parameterContainers)
        {
            _parameters = parameterContainers;
        }

        public virtual List<TestStep> GetTestSteps()
        {
            var steps = new List<TestStep>();
            steps.Add(new TestStep(Resource.ConnectToDatabase, "ConnectToDatabase", true));
            steps.Add(new TestStep(Resource.ExecuteMainQuery, "CreateMainRecord", true));
            // With two or more table groups, a CreateChildRecord step is added; with one group,
            // the list has three steps.
            if (_mapper.TableGroups.Count > 1)
            {
                steps.Add(new TestStep(Resource.ExecuteChildQuery, "CreateChildRecord"));
            }
            steps.Add(new TestStep(Resource.ConstructEvent, "ConstructRecord"));
            return steps;
        }

        /// <summary>
        /// Follows the same sequence as GetTestSteps, with ClassGenerated first and
        /// RowTransformation before ConstructRecord. One table group gives five steps, and more
        /// give six.
        /// </summary>
        public virtual List<TestStep> GetAdvancedTestStep()
        {
            var steps = new List<TestStep>();
            steps.Add(new TestStep(Resource.GenerateMapper, "ClassGenerated", true));
            steps.Add(new TestStep(Resource.ConnectToDatabase, "ConnectToDatabase", true));
            steps.Add(new TestStep(Resource.ExecuteMainQuery, "CreateMainRecord", true));
            if (_mapper.TableGroups.Count > 1)
            {
                steps.Add(new TestStep(Resource.ExecuteChildQuery, "CreateChildRecord"));
            }
            steps.Add(new TestStep(Resource.RowTransformation, "RowTransformation"));
            steps.Add(new TestStep(Resource.ConstructEvent, "ConstructRecord"));
            return steps;
        }

        public void DoTest()
        {
            try
            {
                // The command carries the current ResultCount, IsAdvancedTest and Sql, so these
                // properties and SetParameters must be set before DoTest. The user name is passed
                // through CryptoManager.Crypt.
                var command = new ExecuteTestCommand(_token.ProjectId, _id, _parameters, ResultCount, _category, IsAdvancedTest, Sql)
                {
                    UserName = CryptoManager.Crypt(_userName)
                };
                
                if (_document.IsInsertSelectQuery)
                {
                    var service = new DataService();
                    _testId = service.StartExecuteTest(_token, command);
                }
                else
                {
                    using (var trasport = new AdapterManagementProxy())
                    {
                        trasport.OpenConnection(_host, _port);
                        var answer = (ExecuteTestCommand)trasport.SendCommand(command);
                        // The reply is cast to ExecuteTestCommand, and its test id identifies this
                        // run in later polls and in Cancel.
                        _testId = answer.TestId;
                    }
                }
                // Polling starts only once a test id is obtained; on failure the timer stays off
                // and a single failed step is reported.
                _timer.Start();
            }
            catch (Exception ex)
            {
                _logger.Error("Execute test failed", ex);
                OnStepPassed(new SystemExecutionArgs("Test failed", ex));
            }
        }

        private void TimerTick(object state, ElapsedEventArgs elapsedEventArgs)
        {
            // A tick that arrives while an earlier poll is still running returns at once instead
            // of queuing behind it.
            if (!System.Threading.Monitor.TryEnter(_pollLock))
            {
                return;
            }
            try
            {
                CheckResult();
            }
            catch (Exception ex)
            {
                // Any polling error stops the timer, so polling does not continue after a failure.
                _timer.Stop();
                _logger.Error("Check result failed", ex);
                OnStepPassed(new SystemExecutionArgs("Test failed", ex));
            }
            finally
            {
                System.Threading.Monitor.Exit(_pollLock);
            }
        }

        private void CheckResult(bool isFinish = false)
        {
            GetTestResult answer;
            // MaxStepInPackage and the isFinish flag go to the server along with the test id;
            // Cancel is the only caller that passes true.
            var command = new GetTestResult(_testId, MaxStepInPackage)
            {
                IsFinish = isFinish
            };
            if (_document.IsInsertSelectQuery)
            {
                var service = new DataService();
                answer = service.GetResult(command);
            }
            else
            {
                using (var trasport = new AdapterManagementProxy())
                {
                    trasport.OpenConnection(_host, _port);
                    answer = (GetTestResult)trasport.SendCommand(command);
                }
            }
            // Each result in the package is raised as its own StepPassed event, in the order
            // received.
            if (answer.Result != null && answer.Result.Count > 0)
            {
                foreach (var testExecutionArgses in answer.Result)
                {
                    OnStepPassed(testExecutionArgses);
                }
            }

            // In a normal run, the server's finished flag is what ends polling.
            if (answer.IsFinish)
            {
                _timer.Stop();
            }
        }

        protected void OnStepPassed(TestExecutionArgs args)
        {
            var newEventArgs = args as TestNewEventExecutionArgs;
            if (newEventArgs != null)
            {
                // New-event results are stamped with this executer's dimension items before
                // listeners see them.
                newEventArgs.EventType = _items;
            }
            var stepPassedArgs = new TestStepPassed(args);
            if (StepPassed != null)
            {
                StepPassed(stepPassedArgs);
            }
        }

        public void Cancel()
        {
            var command = new StopExecuteTestCommand(_testId);
            if (_document.IsInsertSelectQuery)
            {
                var service = new DataService();
                service.CancelTest(command);
            }
            else
            {
                using (var trasport = new AdapterManagementProxy())
                {
                    trasport.OpenConnection(_host, _port);
                    trasport.SendCommand(command);
                }
            }
            // After the stop command, fetches once more with isFinish set so that results produced
            // before the stop still reach StepPassed, then stops the timer.
            CheckResult(true);
            _timer.Stop();
        }

        protected List<ParameterContainer> GetAllParameters()
        {
            var result = new List<ParameterContainer>();

            var parameters = _storage.GetAllDocuments<IxbeDor.Insight.DataDefs.CalculationParameters.Parameter>();
            foreach (var item in parameters)
            {
                // A parameter with no default value is sent as 0, and every parameter is typed
                // numeric.
                result.Add(new ParameterContainer(item.Name, item.DefaultValue ?? 0, ETypeKind.Numeric));
            }
            return result;
        }
    }
}
