/*
 * A callback type that takes one TestExecutionArgs and returns nothing.
 */
namespace IxbeDor.Insight.DataDefs.ExternalTestExecution
{
    public delegate void TestExecutionDelegate(TestExecutionArgs args);
}
