/*
 * Gathers the progress events of one test run into named stages and renders them as HTML.
 * StartTest builds the stage list for the given mode and category and resets the row count. Each
 * TestStepPased call maps the event's argument type to a stage and adds to that stage's count,
 * time, state and step list. GetHtmlResults writes the stages as an HTML fragment, and Export
 * wraps the same output in a full page. TestStageCollection keys stages by name, which is how the
 * stage constants are looked up.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;
using IxbeDor.Insight.ApplicationResources;

namespace WcfDataService.Code.Testing
{
    public class TestSimpleResults
    {
        /// <summary>
        /// Looked up by the stepName_ constants, since the collection keys each stage by its Name.
        /// </summary>
        private readonly TestStageCollection _testStages = new TestStageCollection();

        private const string stepName_GeneratingRecordMapping = "GeneratingRecordMapping";
        private const string stepName_ConnectingToDatabase = "ConnectingToDatabase";
        private const string stepName_ExecutingMainQuery = "ExecutingMainQuery";
        private const string stepName_RowTransformation = "RowTransformation";
        private const string stepName_ConstructingRecord = "ConstructingRecord";
        private const string stepName_TestExecutedStatus = "TestExecutedStatus";

        /// <summary>
        /// Set to the stage created for a system event, which is appended after the fixed stages.
        /// </summary>
        private TestStage _totalStep;
        private int _rowsCount = 0;

        public TestStageCollection TestStages
        {
            get
            {
                return _testStages;
            }
        }

        public int RowsCount
        {
            get
            {
                return _rowsCount;
            }
        }

        public string GetHtmlResults()
        {
            StringBuilder strBuilder = new StringBuilder();
            StringWriter sw = new StringWriter(strBuilder);

            foreach (TestStage step in _testStages)
            {
                WriteHtml(sw, step);
            }

            return strBuilder.ToString();
        }

        /// <summary>
        /// Worked example: an advanced test of category "MetricStandard" gets four stages:
        /// connecting, main query, row transformation and constructing record. An advanced test of
        /// another category also gets record mapping first, five in all, and a simple test gets
        /// three.
        /// </summary>
        private void CreateSteps(bool isAdvancedTest, string category)
        {
            _testStages.Clear();

            if (isAdvancedTest && category != "MetricStandard")
            {
                _testStages.Add(new TestStage(stepName_GeneratingRecordMapping, "Generating record mapping"));
            }

            _testStages.Add(new TestStage(stepName_ConnectingToDatabase, "Connecting to database"));
            _testStages.Add(new TestStage(stepName_ExecutingMainQuery, "Executing main query"));

            if (isAdvancedTest)
            {
                _testStages.Add(new TestStage(stepName_RowTransformation, "Row transformation"));
            }

            _testStages.Add(new TestStage(stepName_ConstructingRecord, "Constructing record"));
        }

        /// <summary>
        /// Returns null, so nothing is counted, for message, compiled-mapping and begin-query
        /// events. It also returns null for transform and generated-class events in a simple test.
        /// Any argument type not listed throws NotSupportedException.
        /// </summary>
        private TestStage ProcessTestStep(TestStepPassed step, bool isAdvancedTest)
        {
            TestStage next = null;
            if (step.Args is TestNewEventExecutionArgs)
            {
                // Each new-event step counts as one produced row.
                _rowsCount++;
                next = _testStages[stepName_ConstructingRecord];
            }
            else if (step.Args is TestTransformExecutionArgs)
            {
                if (isAdvancedTest)
                {
                    next = _testStages[stepName_RowTransformation];
                }
            }
            else if (step.Args is TestQueryExecutionArgs)
            {
                next = _testStages[stepName_ExecutingMainQuery];
            }
            else if (step.Args is SystemExecutionArgs)
            {
                // Each system event adds a new stage at the end, named TestExecutedStatus and
                // captioned with the event's step text.
                next = new TestStage(stepName_TestExecutedStatus, step.Args.Step, false);
                _totalStep = next;
                _testStages.Add(_totalStep);
            }
            else if (step.Args is MessageExecutionArgs) { }
            else if (step.Args is ConnectTodatabaseExecutionArgs)
            {
                next = _testStages[stepName_ConnectingToDatabase];
            }
            else if (step.Args is GeneratedClassCreatedExecutionArgs)
            {
                if (isAdvancedTest)
                {
                    next = _testStages[stepName_GeneratingRecordMapping];
                }
            }
            else if (step.Args is EventMappingCompilledArgs)
            {
            }
            else if (step.Args is BeginExecuteQuery)
            {    
            }
            else
            {
                throw new NotSupportedException(step.Args.GetType().Name);

            }
            return next;
        }

        public void StartTest(bool isAdvancedTest, string category)
        {
            CreateSteps(isAdvancedTest, category);
            // The row counter restarts with each new stage list, so RowsCount covers only the
            // current run.
            _rowsCount = 0;
        }

        public void EndTest()
        {
        }

        public void TestStepPased(TestStepPassed step, bool isAdvancedTest)
        {
            // Count rises by one and the event's time is added per step. For example, two steps of
            // 30 and 50 ticks give Count 2 and TimeTiks 80. The step itself is kept for the HTML
            // rows.
            TestStage passedStep = ProcessTestStep(step, isAdvancedTest);
            if (passedStep != null)
            {
                passedStep.Count += 1;
                passedStep.TimeTiks += step.Args.Time;
                if (step.Args.ExMessage != null)
                {
                    // An error on a stage that so far passed turns it into the mixed errorMessage
                    // state, and a mixed stage stays mixed; otherwise it becomes error.
                    if (passedStep.State == TestStepState.passed || passedStep.State == TestStepState.errorMessage)
                    {
                        passedStep.State = TestStepState.errorMessage;
                    }
                    else
                    {
                        passedStep.State = TestStepState.Error;
                    }
                }
                else
                {
                    // A success after an error turns the stage into the mixed state rather than
                    // clearing the error, and a mixed stage stays mixed.
                    if (passedStep.State == TestStepState.Error || passedStep.State == TestStepState.errorMessage)
                    {
                        passedStep.State = TestStepState.errorMessage;
                    }
                    else
                    {
                        passedStep.State = TestStepState.passed;
                    }
                }
                passedStep.Steps.Add(step);
            }
        }

        public string Export()
        {
            StringBuilder strBuilder = new StringBuilder();
            StringWriter sw = new StringWriter(strBuilder);

            // The page adds an Html, Head and Body wrapper with a UTF-8 content-type meta around
            // the same per-stage output that GetHtmlResults produces.
            sw.WriteLine(@"<Html>");
            sw.WriteLine(@"<Head>");
            sw.WriteLine(@"<META HTTP-EQUIV=""Content-Type"" CONTENT=""text/html; charset=UTF-8"">");
            sw.WriteLine(@"</Head>");
            sw.WriteLine(@"<Body>");

            foreach (TestStage step in _testStages)
            {
                WriteHtml(sw, step);
            }

            sw.WriteLine("</Body>");
            sw.WriteLine("</Html>");

            return strBuilder.ToString();
        }

        private void WriteHtml(TextWriter stream, TestStage testStage)
        {
            stream.Write("<H3>{0}</H3>{1}",  testStage.Caption, Environment.NewLine);
            // The header shows the number of stored steps and the stage's total time, formatted by
            // TimeIntervalUtils.
            stream.Write("{0}={1}</br>{2}={3}{4}",  Resource.Count , testStage.Steps.Count, Resource.Time, TimeIntervalUtils.TimeRepresentation(testStage.TimeTiks), Environment.NewLine);

            stream.WriteLine(@"<table width=""100%="" border=""1"">");
            stream.WriteLine(@"<tr><td>{0}</td><td  width=""70"">{1}</td><td  width=""70"">{2}</td></tr>",  Resource.Steps, Resource.Count , Resource.Time);

            foreach (TestStepPassed step in testStage.Steps)
            {

                // Each row shows the step's own HTML. The count column repeats the stage's total
                // step count on every row, and the time column is left empty.
                stream.Write(@"<tr><td>{0}</td><td  width=""70"">{1}</td><td  width=""70"">{2}</td></tr>{3}",
                                        step.Args.ToHTMLRepresentation(),
                                        testStage.Steps.Count,
                                        "",
                                         Environment.NewLine);
            }
            stream.WriteLine(@"</table>");
            stream.WriteLine(@"<HR>");
        }
    }

    /// <summary>
    /// Keys each stage by its Name, so indexing by a name string returns that stage.
    /// </summary>
    public class TestStageCollection : KeyedObservableCollection<string, TestStage>
    {
        protected override string GetKeyForItem(TestStage item)
        {
            return item.Name;
        }
    }

    public class TestStepEventArgs : EventArgs
    {

        public TestStepEventArgs(TestStage step)
        {
            this.Step = step;
        }

        public TestStage Step { get; private set; }
    }
}
