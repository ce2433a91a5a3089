/*
 * Test steps report events through TestStepPased, StartTest resets the list and RecordRows reads
 * it. All three touch the list only under _sync, so adding, clearing and copying never overlap.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.DataDefs.Process;

namespace WcfDataService.Code.Testing
{
    /// <summary>
    /// Collects the records built during one test run (one per constructed-record step), in the
    /// order they arrive; StartTest clears them.
    /// </summary>
    public class TestDetailedResults
    {
        private readonly List<Event> _recordRows = new List<Event>();
        private readonly object _sync = new object();

        public List<Event> RecordRows
        {
            get
            {
                lock (_sync)
                {
                    // A copy is handed out, so the caller's list does not change when later steps
                    // add events or a new test clears the list.
                    return new List<Event>(_recordRows);
                }
            }
        }

        public void StartTest(bool isAdvancedTest, string category)
        {
            lock (_sync)
            {
                _recordRows.Clear();
            }
        }

        public void EndTest()
        {
        }

        public void TestStepPased(TestStepPassed step, bool isAdvancedTest)
        {
            // Step args of any other kind, or with no real event, add nothing.
            var newEvent = step.Args as TestNewEventExecutionArgs;
            if (newEvent != null && newEvent.RealEvent != null)
            {
                lock (_sync)
                {
                    _recordRows.Add(newEvent.RealEvent);
                }
            }
        }
    }
}
