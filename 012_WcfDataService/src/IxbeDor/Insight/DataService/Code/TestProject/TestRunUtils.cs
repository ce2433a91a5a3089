using IxbeDor.Insight.DataProcessing.TestProject;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    /// <summary>
    /// Forms test-run values take in the test project tables.
    /// </summary>
    internal static class TestRunUtils
    {
        /// <summary>
        /// The text the Comparison column holds for the value: the member's name, as the data
        /// access writes and reads it (TestProjectDataAccess).
        /// </summary>
        public static string TestRunComparisonToXml(TestRunComparison comparison)
        {
            return comparison.ToString();
        }
    }
}
