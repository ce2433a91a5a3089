using System;
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing.TestProject;

namespace IxbeDor.Insight.InsightDataBaseManager
{
    /// <summary>
    /// Test cases recorded in this session while its user runs a test session: per project, the
    /// parameters the recording started with and the cases recorded since.
    /// </summary>
    public partial class Session
    {
        // Kept in memory only: not part of the serialized session.
        [NonSerialized]
        private Dictionary<Guid, TestCaseSessionParameters> _testSessionParameters;
        [NonSerialized]
        private TestCaseSessionParameters _testSessionDefaultParameters;
        [NonSerialized]
        private Dictionary<Guid, List<TestCase>> _testProjectCases;

        private readonly object _testCasesSync = new object();

        private Dictionary<Guid, TestCaseSessionParameters> TestSessionParameters =>
            _testSessionParameters ?? (_testSessionParameters = new Dictionary<Guid, TestCaseSessionParameters>());

        private Dictionary<Guid, List<TestCase>> TestProjectCases =>
            _testProjectCases ?? (_testProjectCases = new Dictionary<Guid, List<TestCase>>());

        /// <summary>
        /// Starts recording; the parameters hold for the project, or for every project when none
        /// is given.
        /// </summary>
        public void StartTestProjectCaseSession(Guid? projectId, TestCaseSessionParameters parameters)
        {
            lock (_testCasesSync)
            {
                if (projectId.HasValue)
                    TestSessionParameters[projectId.Value] = parameters;
                else
                    _testSessionDefaultParameters = parameters;
            }
        }

        /// <summary>
        /// Records a test case of the project (and its New-kind twin, when there is one).
        /// </summary>
        public void AddTestProjectCase(Guid projectId, TestCase testCase, TestCase newTestCase)
        {
            lock (_testCasesSync)
            {
                List<TestCase> cases;
                if (!TestProjectCases.TryGetValue(projectId, out cases))
                {
                    cases = new List<TestCase>();
                    TestProjectCases.Add(projectId, cases);
                }
                if (testCase != null)
                    cases.Add(testCase);
                if (newTestCase != null)
                    cases.Add(newTestCase);
            }
        }

        /// <summary>
        /// Hands over what was recorded, per project, and clears it: a second call finds nothing.
        /// </summary>
        public IReadOnlyDictionary<Guid, (TestCaseSessionParameters parameters, IReadOnlyCollection<TestCase> testCases)> ReleaseProjectTestSession()
        {
            lock (_testCasesSync)
            {
                var result = new Dictionary<Guid, (TestCaseSessionParameters parameters, IReadOnlyCollection<TestCase> testCases)>();
                foreach (var pair in TestProjectCases)
                {
                    TestCaseSessionParameters parameters;
                    if (!TestSessionParameters.TryGetValue(pair.Key, out parameters))
                        parameters = _testSessionDefaultParameters;
                    result.Add(pair.Key, (parameters, pair.Value));
                }
                _testProjectCases = new Dictionary<Guid, List<TestCase>>();
                _testSessionParameters = new Dictionary<Guid, TestCaseSessionParameters>();
                _testSessionDefaultParameters = null;
                return result;
            }
        }
    }
}
