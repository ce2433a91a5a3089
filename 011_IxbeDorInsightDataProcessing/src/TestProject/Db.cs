namespace IxbeDor.Insight.DataProcessing.TestProject
{
    /// <summary>
    /// Schemas of the database tables of the test project, one shared instance per table, so
    /// column names can be taken from them with nameof.
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// The test project tables stored in the Insight database.
        /// </summary>
        public static class InsightTable
        {
            public static TestCasesTable TestCases { get; } = new TestCasesTable();

            public static TestRunsTable TestRuns { get; } = new TestRunsTable();

            public static TestRunSessionsTable TestRunSessions { get; } = new TestRunSessionsTable();
        }
    }
}
