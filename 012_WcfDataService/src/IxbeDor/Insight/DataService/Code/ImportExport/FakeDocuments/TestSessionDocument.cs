/*
 * Data carriers for a test run session handled as a fake document in import and export. A session
 * holds its timings, version texts, optional outcome counts and its runs. Each run refers back to
 * its session and its test case by Guid.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Repository;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using log4net;
using System;
using IxbeDor.Insight.DataBaseManager;
using System.IO.Compression;
using System.Data.SqlClient;
using WcfDataService.Code;
using IxbeDor.Insight.DataDefs.DataService;

namespace IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments
{
    public class TestRun
    {
        public Guid TestRunId { get; set; }
        public Guid TestRunSessionId { get; set; }
        public Guid TestCaseId { get; set; }
        public String Kind { get; set; }
        public String RequestText { get; set; }
        public String ResponseText { get; set; }
        public String Log { get; set; }
        public int QueryDuration { get; set; }
        public int DataProcessingDuration { get; set; }
        public int TotalDuration { get; set; }
        public byte[] Response { get; set; }
        public String Comparison { get; set; }
    }

    public class TestSessionDocument : IFakeDocumentBase
    {
        /// <summary>
        /// The category is one static value, so every instance reports the same Category, and code
        /// can read it without an instance.
        /// </summary>
        public static readonly String DocumentCategory = "TestSession";

        public String Category
        {
            get
            {
                return DocumentCategory;
            }
        }

        /// <summary>
        /// The document's identity is the session key itself, so setting TestRunSessionId also
        /// changes Id.
        /// </summary>
        public Guid Id
        {
            get
            {
                return TestRunSessionId;
            }
        }

        public Guid TestRunSessionId { get; set; }
        public String Name { get; set; }
        public DateTime Created { get; set; }
        public String InsightVersion { get; set; }
        public String AnalyticsVersion { get; set; }
        public int Duration { get; set; }
        public String Log { get; set; }
        public bool IsParallel { get; set; }
        public Boolean? IsReadersCacheEnabled { get; set; }
        public Guid? ExpectedTestRunSessionId { get; set; }
        public int? Total { get; set; }
        public int? Passed { get; set; }
        public int? Failed { get; set; }
        public int? Skipped { get; set; }
        public int? Identical { get; set; }
        public int? Different { get; set; }

        /// <summary>
        /// Starts as an empty array, so a session built without runs enumerates nothing instead of
        /// holding null, unless a caller sets null.
        /// </summary>
        public TestRun[] TestRuns { get; set; } = new TestRun[0];
    }
}
