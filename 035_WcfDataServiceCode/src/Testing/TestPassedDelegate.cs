/*
 * Handler signature that receives the details of a passed test step.
 */
using IxbeDor.Insight.DataDefs.ExternalTestExecution;

namespace WcfDataService.Code.Testing
{
    public delegate void TestPassedDelegate(TestStepPassed step);
}
