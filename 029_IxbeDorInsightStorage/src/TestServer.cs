/*
 * Keeps a process-wide registry of running test executions for records, standard metrics and
 * translation tables, each on its own thread. StartExecuteTest picks an executor by document
 * category, registers it under its execution id and starts its thread. Clients then poll GetResult
 * for batches of steps until the test reports finished, and may stop it with CancelTest. A timer
 * checks once a minute and aborts tests whose client has not called in for five minutes. Every
 * access to the registry locks on the dictionary, because the timer runs on a separate thread.
 */
namespace IxbeDor.Insight.Storage
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Timers;

    using IxbeDor.Insight.DataDefs;
    using IxbeDor.Insight.DataDefs.Adapter;
    using IxbeDor.Insight.Storage.TestData;

    public class TestServer
    {
        /// <summary>
        /// Created lazily by GetInstance under lockObj; the constructor starts the timer, so the
        /// dead-test check runs from first use onward.
        /// </summary>
        private static TestServer _instance;

        private static object lockObj = new object();

        private Dictionary<Guid, BaseTestExecuterServer> _runningTests = new Dictionary<Guid, BaseTestExecuterServer>();

        /// <summary>
        /// Fires every 60,000 ms (one minute) on a thread-pool thread.
        /// </summary>
        private readonly System.Timers.Timer _testTimeOut = new System.Timers.Timer(60000);

        /// <summary>
        /// Five minutes without a client request marks a test as dead.
        /// </summary>
        private TimeSpan _timeOut = new TimeSpan(0, 0, 5, 0);

        private TestServer()
        {
            _testTimeOut.Elapsed += CheckDeadTest;
            _testTimeOut.Start();
        }

        public static TestServer GetInstance()
        {
            if (_instance == null)
            {
                lock (lockObj)
                {
                    if (_instance == null)
                    {
                        _instance = new TestServer();
                    }
                }
            }

            return _instance;
        }

        internal void CheckDeadTest(object sender, ElapsedEventArgs e)
        {
            // Keys are collected first and removed after the loop, because removing from a
            // Dictionary while enumerating it throws InvalidOperationException.
            var timeoutList = new List<Guid>();
            lock (_runningTests)
            {
                foreach (var data in _runningTests)
                {
                    if ((DateTime.Now - data.Value.LastRequestFromClient) > _timeOut)
                    {
                        timeoutList.Add(data.Key);
                        data.Value.ExecutedThread.Abort();
                    }
                }

                timeoutList.ForEach(
                    guid =>
                        {
                            _runningTests.Remove(guid);
                        });
            }
        }

        /// <summary>
        /// Returns up to MaxStepInPackage steps per call. Finish is reported only once a poll
        /// returns no steps and the executor says it is done, so every step is delivered before the
        /// entry is dropped. A client that sets IsFinish itself also causes removal. An unknown id
        /// returns the command with no result.
        /// </summary>
        public GetTestResult GetResult(GetTestResult command)
        {
            lock (_runningTests)
            {
                if (_runningTests.ContainsKey(command.TestId))
                {
                    command.Result = _runningTests[command.TestId].GetTestResult(command.MaxStepInPackage);
                    if (!command.IsFinish)
                    {
                        if ((command.Result == null) || (command.Result.Count == 0))
                        {
                            command.IsFinish = _runningTests[command.TestId].IsFinish;
                        }
                    }

                    if (command.IsFinish)
                    {
                        _runningTests.Remove(command.TestId);
                    }
                }
            }

            return command;
        }

        public ExecuteTestCommand StartExecuteTest(ExecuteTestCommand testCommand, IDocumentStorage storage)
        {
            BaseTestExecuterServer exec = null;

            switch (testCommand.DocumentCategory)
            {
                case "Record":
                    exec = new RecordTestExecuterServer(
                        storage,
                        testCommand.ObjectId,
                        testCommand.Parameters,
                        testCommand.ResultCount,
                        testCommand.IsAdvancedTest);
                    break;
                case "MetricStandard":
                    exec = new StandardMetricTestExecuterServer(
                        storage,
                        testCommand.ObjectId,
                        testCommand.Parameters,
                        testCommand.ResultCount,
                        testCommand.IsAdvancedTest)
                               {
                                   Sql = testCommand.Sql
                               };
                    break;
                case "TranslationTable":
                    exec = new TranslationTableTestExecuterServer(
                        storage,
                        testCommand.ObjectId,
                        testCommand.Parameters,
                        testCommand.ResultCount,
                        testCommand.IsAdvancedTest);
                    break;
            }

            if (exec != null)
            {
                // Registered before the thread starts, so the first GetResult poll already finds
                // it.
                testCommand.TestId = exec.ExecutionId;
                lock (_runningTests)
                {
                    _runningTests.Add(exec.ExecutionId, exec);
                }
                exec.Debug = testCommand.Debug;
                exec.ExecutedThread = new Thread(exec.DoTest);
                exec.ExecutedThread.Start();
            }
            else
            {
                // Category names must match exactly; any other value throws, and nothing is
                // registered.
                throw new Exception("Category is not valid. Category=" + testCommand.DocumentCategory);
            }

            return testCommand;
        }

        /// <summary>
        /// Failures, including a command that is not a GetTestResult, come back as an
        /// ExceptionResponse carrying only the message.
        /// </summary>
        public TransportCommand GetResult(TransportCommand command)
        {
            try
            {
                return GetResult((GetTestResult)command);
            }
            catch (Exception ex)
            {
                return new ExceptionResponse(ex.Message);
            }
        }

        public TransportCommand CancelTest(TransportCommand command)
        {
            // The cast is outside the try, so a wrong command type throws to the caller instead of
            // becoming an ExceptionResponse.
            var cmd = (StopExecuteTestCommand)command;
            try
            {
                CancelTest(cmd);
                return cmd;
            }
            catch (Exception ex)
            {
                return new ExceptionResponse(ex.Message);
            }
        }

        /// <summary>
        /// Signals cancellation, records a user-cancel step and aborts the thread. The entry is not
        /// removed here; GetResult or the timeout check removes it later. An unknown id throws.
        /// </summary>
        public void CancelTest(StopExecuteTestCommand command)
        {
            lock (_runningTests)
            {
                if (_runningTests.ContainsKey(command.Id))
                {
                    _runningTests[command.Id].Cancel();
                    _runningTests[command.Id].AddUserCancelStep();
                    _runningTests[command.Id].ExecutedThread.Abort();
                }
                else
                {
                    throw new Exception("Test was not found.");
                }
            }
        }
    }
}
