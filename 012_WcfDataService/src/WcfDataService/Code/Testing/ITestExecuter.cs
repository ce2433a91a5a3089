/*
 * A test runner contract: it exposes its test steps, takes parameter containers, runs with DoTest
 * and can be cancelled. It raises StepPassed with a TestStepPassed value for each reported step.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;
using IxbeDor.Insight.DataDefs.ExternalTestExecution;

namespace WcfDataService.Code.Testing
{
    public interface ITestExecuter
    {
        int ResultCount 
        { 
            get; set; 
        }
        List<TestStep> GetTestSteps();
        List<TestStep> GetAdvancedTestStep();
        void DoTest();
        event TestPassedDelegate StepPassed;
        void SetParameters(List<ParameterContainer> list);


        void Cancel();
    }

    

    /// <summary>
    /// Handler signature for StepPassed, which receives the step data.
    /// </summary>
    public delegate void TestPassedDelegate(TestStepPassed step);
}
