/*
 * Drives one test run of an ExternalDataBaseTestExecuter and gathers its results into simple and
 * detailed result objects. StartTest prepares the executer and queues DoTest on the thread pool.
 * The executer's StepPassed events, raised from its polling threads, are buffered under a lock. A
 * one-millisecond timer drains that buffer into both result objects. The run ends on a
 * SystemExecutionArgs step or on cancel, and the result getters return data only after a run has
 * ended.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;

namespace WcfDataService.Code.Testing
{
    public class TestRun : IDisposable
    {
        private const int MaxStepInPackage = 1000;
        private readonly Guid _id;
        private List<TestStepPassed> _processSteps;
        private bool _isAdvancedTest;
        private ExternalDataBaseTestExecuter _executer;
        private readonly object _syncObjectProcessSteps = new object();
        private readonly object _syncObjectProcessing = new object();
        private readonly System.Timers.Timer uiTimer;
        private readonly TestSimpleResults _testSimpleResults = new TestSimpleResults();
        private readonly TestDetailedResults _testDetailedResults = new TestDetailedResults();

        public TestRun(ExternalDataBaseTestExecuter executer)
        {
            _id = Guid.NewGuid();
            _executer = executer;

            // Default row limit, copied to the executer's ResultCount at each start.
            LimitRecords = 100;

            CanStartTest = true;
            CanCancelTest = false;
            HasTestResult = false;

            // Interval of one millisecond; UiTimerTick skips ticks that overlap a drain still in
            // progress.
            uiTimer = new System.Timers.Timer(1.0);
            uiTimer.Elapsed += new ElapsedEventHandler(UiTimerTick);
        }

        public Guid Id { get { return _id; } }
        public int LimitRecords { get; set; }

        public bool CanStartTest { get; set; }
        public bool CanCancelTest { get; set; }

        public bool HasTestResult { get; set; }
        public event EventHandler<CancelEventArgs> TestStarting;

        public virtual void OnTestStarting(CancelEventArgs e)
        {
            if (TestStarting != null) TestStarting(this, e);
        }

        public void StartTest(bool isAdvancedTest)
        {
            var isStartTestCanceled = new CancelEventArgs();
            this.OnTestStarting(isStartTestCanceled);
            // A TestStarting handler can veto the start by setting Cancel, in which case nothing
            // is changed.
            if (isStartTestCanceled.Cancel) return;
            
            // A fresh buffer for each run drops any steps left over from an earlier run.
            _processSteps = new List<TestStepPassed>();
            _isAdvancedTest = isAdvancedTest;

            if (!uiTimer.Enabled)
                uiTimer.Start();

            _executer.ResultCount = LimitRecords;
            // 1000 plus 4, so the executer sends 1004.
            _executer.MaxStepInPackage = MaxStepInPackage + 4;
            _executer.IsAdvancedTest = isAdvancedTest;
            // Subscribed on each start and removed again in EndTest, which keeps a single
            // subscription across repeated runs.
            _executer.StepPassed += Executer_StepPassed;

            _testSimpleResults.StartTest(isAdvancedTest, _executer.Category);
            _testDetailedResults.StartTest(isAdvancedTest, _executer.Category);

            CanStartTest = false;
            // Cancelling stays disabled until DoTest has returned and a test id exists.
            CanCancelTest = false;

            AddAsyncAction(DoTestInternal);
        }

        private void DoTestInternal()
        {
            _executer.DoTest();

            Invoke(() =>
            {
                CanCancelTest = true;

            });
        }

        public void CancelTest()
        {
            if (CanCancelTest)
            {
                // Cleared before queuing, so a second call while the cancel is pending does
                // nothing.
                CanCancelTest = false;
                AddAsyncAction(CancelTestInternal);
            }
        }

        private void CancelTestInternal()
        {
            _executer.Cancel();
            // EndTest runs after Cancel has sent its stop command and fetched the last package.
            Invoke(EndTest);
        }

        private void EndTest()
        {
            if (_executer != null)
            {
                _executer.StepPassed -= Executer_StepPassed;
            }

            _testSimpleResults.EndTest();
            _testDetailedResults.EndTest();

            CanStartTest = true;
            CanCancelTest = false;
            // From here on, the result getters return data instead of null.
            HasTestResult = true;
        }

        public string GetHtmlResults()
        {
            if (HasTestResult)
                return _testSimpleResults.GetHtmlResults();
            return null;
        }

        public List<TestStage> GetSimpleResults()
        {
            if (HasTestResult)
                return _testSimpleResults.TestStages.ToList();
            return null;
        }

        public object GetDetailedResults()
        {
            if (HasTestResult)
                return _testDetailedResults.RecordRows;
            return null;
        }

        public string Export()
        {
            return _testSimpleResults.Export();
        }

        private void AddAsyncAction(Action action)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(param => action());
        }

        private void Invoke(Action method)
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, method);
        }

        private void UiTimerTick(object sender, EventArgs e)
        {
            // Ticks that fire while a drain is still running return at once.
            if (!Monitor.TryEnter(_syncObjectProcessing)) return;
            try
            {
                ProcessResivedSteps();
            }
            finally
            {
                Monitor.Exit(_syncObjectProcessing);
            }
        }

        private void Executer_StepPassed(TestStepPassed step)
        {
            lock (_syncObjectProcessSteps)
            {
                _processSteps.Add(step);
            }
        }

        private void ProcessResivedSteps()
        {
            // The unlocked check avoids taking the lock on the many empty ticks, and it is
            // repeated under the lock before the swap.
            if (_processSteps != null && _processSteps.Count > 0)
            {
                List<TestStepPassed> historySteps = null;
                lock (_syncObjectProcessSteps)
                {
                    if (_processSteps != null && _processSteps.Count > 0)
                    {
                        // The filled list is swapped for an empty one, so steps are processed
                        // outside the lock and the executer's threads wait only for the swap.
                        historySteps = _processSteps;
                        _processSteps = new List<TestStepPassed>();
                    }
                }

                if (historySteps != null)
                {
                    foreach (var step in historySteps)
                    {
                        ProcessStep(step);
                    }
                }
            }
        }

        private void ProcessStep(TestStepPassed step)
        {
            _testSimpleResults.TestStepPased(step, _isAdvancedTest);
            _testDetailedResults.TestStepPased(step, _isAdvancedTest);

            // A system step, which the executer raises when starting or polling fails, ends the
            // run.
            if (step.Args is SystemExecutionArgs)
            {
                EndTest();
            }
        }

        /// <summary>
        /// Stops and disposes only the drain timer.
        /// </summary>
        public void Dispose()
        {
            if (uiTimer.Enabled)
            {
                uiTimer.Stop();
            }

            uiTimer.Dispose();
        }
    }
}
