/*
 * Contract for a test runner that lists its test steps, takes parameters, runs or cancels the
 * test, and raises StepPassed for passed steps.
 */
using System.Collections.Generic;

using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.EngineStorageSchema;

namespace WcfDataService.Code.Testing
{
    public interface ITestExecuter
    {
        List<TestStep> GetTestSteps();

        List<TestStep> GetAdvancedTestStep();

        void DoTest();

        event TestPassedDelegate StepPassed;

        void SetParameters(List<ParameterContainer> list);

        void Cancel();

        int ResultCount { get; set; }
    }
}
