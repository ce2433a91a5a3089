using System;
using System.Collections.Generic;
using System.Threading;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using log4net;

namespace IxbeDor.Insight.Storage.TestData
{
    /// <summary>
    /// One test run on the server: the steps it passes are queued until the client polls them. A
    /// run always ends with a SystemExecutionArgs step, which tells the client the test is over.
    /// </summary>
    public abstract class BaseTestExecuterServer
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(BaseTestExecuterServer));

        private readonly object _lock = new object();
        private readonly Queue<TestExecutionArgs> _steps = new Queue<TestExecutionArgs>();
        private volatile bool _isFinish;
        private volatile bool _cancelled;

        protected BaseTestExecuterServer(IDocumentStorage storage, Guid objectId, List<ParameterContainer> parameters, int resultCount, bool isAdvancedTest)
        {
            Storage = storage;
            ObjectId = objectId;
            Parameters = parameters ?? new List<ParameterContainer>();
            ResultCount = resultCount;
            IsAdvancedTest = isAdvancedTest;
            ExecutionId = Guid.NewGuid();
            LastRequestFromClient = DateTime.Now;
        }

        public Guid ExecutionId { get; private set; }

        public IDocumentStorage Storage { get; private set; }

        public Guid ObjectId { get; private set; }

        public List<ParameterContainer> Parameters { get; private set; }

        public int ResultCount { get; private set; }

        public bool IsAdvancedTest { get; private set; }

        public bool Debug { get; set; }

        public Thread ExecutedThread { get; set; }

        /// <summary>
        /// Time of the last poll; a test nobody polls any more is aborted by the test server.
        /// </summary>
        public DateTime LastRequestFromClient { get; private set; }

        public bool IsFinish
        {
            get { return _isFinish; }
        }

        public bool IsCancelled
        {
            get { return _cancelled; }
        }

        /// <summary>
        /// Runs the test on the calling thread and queues its steps.
        /// </summary>
        public void DoTest()
        {
            try
            {
                ExecuteTest();
                AddStep(new SystemExecutionArgs("Test finished", null));
            }
            catch (ThreadAbortException)
            {
                if (!_cancelled)
                {
                    AddStep(new SystemExecutionArgs("Test aborted", null));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Test failed", ex);
                AddStep(new SystemExecutionArgs("Test failed", ex));
            }
            finally
            {
                _isFinish = true;
            }
        }

        protected abstract void ExecuteTest();

        protected void AddStep(TestExecutionArgs args)
        {
            if (args == null)
            {
                return;
            }
            lock (_lock)
            {
                _steps.Enqueue(args);
            }
        }

        /// <summary>
        /// Takes up to maxStepInPackage queued steps (all of them when it is not positive).
        /// </summary>
        public List<TestExecutionArgs> GetTestResult(int maxStepInPackage)
        {
            LastRequestFromClient = DateTime.Now;
            var result = new List<TestExecutionArgs>();
            lock (_lock)
            {
                while (_steps.Count > 0 && (maxStepInPackage <= 0 || result.Count < maxStepInPackage))
                {
                    result.Add(_steps.Dequeue());
                }
            }
            return result;
        }

        public void Cancel()
        {
            _cancelled = true;
        }

        public void AddUserCancelStep()
        {
            AddStep(new SystemExecutionArgs("Test cancelled by user", null));
        }
    }
}
