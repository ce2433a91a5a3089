using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    /// <summary>
    /// Tells whether a stored test case can be run at all.
    /// </summary>
    internal static class TestCaseValidator
    {
        /// <summary>
        /// A case without a request (e.g. one whose request could not be read back) is not run;
        /// error says why.
        /// </summary>
        public static bool IsValid(TestCase testCase, out string error)
        {
            if (testCase == null)
            {
                error = "The test case is missing.";
                return false;
            }
            if (testCase.Request == null)
            {
                error = $"The test case \"{testCase.Name}\" has no request.";
                return false;
            }
            error = null;
            return true;
        }
    }
}
