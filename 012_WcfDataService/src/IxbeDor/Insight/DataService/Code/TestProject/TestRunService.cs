using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.ImportExport;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataService.Code.ImportExport;
using IxbeDor.Insight.DataService.Code.InsightService;
using System.ServiceModel;
using Ixbedor.Insight.DocumentServiceClient;

using IxbeDor.Insight.DataService.Code.ImportExport.FakeDocuments;
using TestRun = IxbeDor.Insight.DataProcessing.TestProject.TestRun;
using WcfDataService.Code.ImportExport;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    internal sealed partial class TestRunService : IDisposable
    {
        private const String ExecutionDurationTimerName = "TestRunService::Duration";
        private const Int32 MaxLoggedRows = 5;

        /// <summary>
        /// Outcomes that exist only when a baseline response was present; NotCompared and
        /// NoExpectedResponse are the two extra values in the list below.
        /// </summary>
        static IReadOnlyList<TestRunComparison> ComparisonsDependedOnExpectedResponse { get; } = new[]
            {
                TestRunComparison.OriginalLengthDiffersFromExpected,
                TestRunComparison.OriginalContentDiffersFromExpected,
                TestRunComparison.OriginalContentMatchesExpected
            };

        static IReadOnlyList<TestRunComparison> ComparisonsAvailableForExpectedResponse { get; } = new[]
            {
                TestRunComparison.NotCompared,
                TestRunComparison.NoExpectedResponse,
                TestRunComparison.OriginalLengthDiffersFromExpected,
                TestRunComparison.OriginalContentDiffersFromExpected,
                TestRunComparison.OriginalContentMatchesExpected
            };

        #region Static fields and members

        /// <summary>
        /// The XML string forms of the comparison lists, precomputed once for use in SQL filters
        /// over the stored Comparison column.
        /// </summary>
        static IReadOnlyList<String> ComparisonValuesDependedOnExpectedResponse { get; }
            = ComparisonsDependedOnExpectedResponse.Select(TestRunUtils.TestRunComparisonToXml)
                .ToReadOnlyList();

        static IReadOnlyList<String> ComparisonValuesAvailableForExpectedResponse { get; }
            = ComparisonsAvailableForExpectedResponse.Select(TestRunUtils.TestRunComparisonToXml)
                .ToReadOnlyList();

        /// <summary>
        /// Truncates toward zero to whole milliseconds; spans longer than Int32.MaxValue ms, about
        /// 24.8 days, do not fit.
        /// </summary>
        static ISqlExpression TimeSpanExpression(TimeSpan value)
        {
            return ((Int32)value.TotalMilliseconds).ToSqlConstant();
        }

        #endregion

        public void CopyTestRunToExpected(Guid sessionId, Project project, IEnumerable<Guid> testRunIds, Boolean isCurrentTestRunSession = false)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (testRunIds == null)
            {
                return;
            }

            // Materialised once so the emptiness check and the later lookup do not enumerate the
            // caller's sequence twice. An input that already is a read-only collection is used as
            // is.
            var runIds = testRunIds as IReadOnlyCollection<Guid> ?? testRunIds.ToList();

            if (!runIds.Any())
            {
                return;
            }

            using (Log.Begin($"{nameof(CopyTestRunToExpected)}({nameof(project)}: [{project.SourceId}], {nameof(testRunIds)}: {LogItems(runIds, 1)}, {nameof(isCurrentTestRunSession)}: {isCurrentTestRunSession})"))
            {
                // The lookup result is checked only in the current-session branch, so in the
                // saved-session branch a failed lookup does not stop the reset loop from running
                // over whatever views came back.
                Boolean resultSuccess = TryGetCurrentTestRunViews(
                    sessionId,
                    project.Id,
                    runIds,
                    out TestRunView[] currentViews);

                // Only runs whose comparison is set and is one of the five values a baseline
                // comparison can produce are reset below. A run with a null comparison is skipped.
                TestRunView[] views = Array.FindAll(currentViews,
                    item => item.TestRun.Comparison.HasValue &&
                            ComparisonsAvailableForExpectedResponse.Contains(item.TestRun.Comparison.Value));

                if (isCurrentTestRunSession)
                {
                    // In current-session mode a failed lookup is an error rather than a silent
                    // no-op, because copying to the baseline from an incomplete set would leave it
                    // partly updated.
                    if (!resultSuccess)
                    {
                        Log.Print("Could not find current test runs.");

                        throw new InvalidOperationException("Could not find current test runs.");
                    }

                    UpdateExpectedResults(project, views);
                }
                else
                {
                    UpdateSource(project, runIds);
                }

                // Сбросим состояние сравнения для выбранных записей об обращении к веб-сервису 
                foreach (TestRunView testRunView in views)
                {
                    // The stored comparison was made against the old baseline, so once the
                    // baseline changes it no longer holds and must be recomputed.
                    testRunView.TestRun.Comparison = TestRunComparison.NotCompared;
                }
            }
        }

        static void SendEMail(IServiceProvider services,
            Guid sessionId,
            Project project,
            Guid testRunSessionId,
            TestSessionEMailParameters parameters,
            LogWriter log = null)
        {
            if (services == null)
                throw new ArgumentNullException(nameof(services));

            // log defaults to null but is dereferenced here, as are parameters and its arrays
            // below, so callers must pass them.
            log.Print(
                $"Sending Test Run session email. SessionId = \"{testRunSessionId}\", Addresses = \"{parameters.Addresses}\"");

            TestRunSession session = TestProjectDataAccess.GetTestRunSession(project, testRunSessionId, log);
            if (session == null)
            {
                throw new ArgumentException($"Test Run session with id = \"{testRunSessionId}\" is not found.",
                    nameof(testRunSessionId));
            }

            // An empty filter is passed when no test cases or groups are selected.
            IReadOnlyList<Guid> testCaseIdsFilter =
                parameters.SelectedTestCases.Length + parameters.SelectedTestGroups.Length > 0
                    ? GetSessionTestCases(project, parameters.SelectedTestCases, parameters.SelectedTestGroups, log)
                        .Select(item => item.Id)
                        .ToReadOnlyList()
                    : Sequence.EmptyReadOnlyList<Guid>();

            IReadOnlyCollection<TestRunView> testRuns = TestProjectDataAccess.GetTestRuns(
                project, testRunSessionId, parameters.TestCasesEMailOptions, testCaseIdsFilter, includeTestCases: true, log: log);

            // The expected session's runs of the same test cases: the e-mail compares with them.
            IReadOnlyCollection<TestRunView> testRunsExcluded = TestProjectDataAccess.GetTestRuns(
                project, testRunSessionId, parameters.TestCasesEMailOptions, testCaseIdsFilter, includeTestCases: true, isExpectedSession: true, log: log);

            // First throws if no settings object is stored.
            EMailNotificationsSettings settings = services.GetRequiredService<InsightServiceProvider>()
                .GetAllObjects<EMailNotificationsSettings>(sessionId, true, null)
                .First();

            // The export is disposed after sending, so its attachment must not be used once Send
            // returns.
            using (TestRunSessionExport export = parameters.SendTestSessionExport ?
                    GetTestRunSessionExport(services, sessionId, project, session, log: log) :
                    null)
            {
                Attachment[] attachments = export != null
                    ? new[] { export.Attachment }
                    : null;

                TestProjectEMail.Send(settings,
                    project,
                    parameters,
                    session,
                    testRuns,
                    testRunsExcluded,
                    attachments: attachments,
                    log: log);
            }
        }

        static TestRunSessionExport GetTestRunSessionExport(IServiceProvider services,
            Guid sessionId,
            Project project,
            TestRunSession currentSession,
            IEnumerable<Guid> testCaseIds = null,
            LogWriter log = null)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }
            if (currentSession == null)
            {
                throw new ArgumentNullException(nameof(currentSession));
            }

            // A null testCaseIds exports every test case through one aggregate descriptor instead
            // of listing ids.
            IEnumerable<DocumentDescriptor> SelectTestCasesOrAll()
            {
                if (testCaseIds == null)
                {
                    // Export all test cases
                    return Sequence.Single(new DocumentDescriptor
                    {
                        Id = AllTestCases.DocumentId,
                        Category = AllTestCases.DocumentCategory
                    });
                }

                return testCaseIds.Select(id => new DocumentDescriptor
                {
                    Id = id,
                    Category = "TestCase"
                });
            }

            DocumentDescriptor current = new()
            {
                Id = currentSession.TestRunSessionId,
                Name = currentSession.Name,
                Category = TestSessionDocument.DocumentCategory
            };
            // Добавляем в экспорт о прогонах, если они есть
            DocumentDescriptor expected = new()
            {
                Id = GlobalConstants.PredefinedExpectedTestRunSessionId,
                Category = TestSessionDocument.DocumentCategory
            };
            List<DocumentDescriptor> documents = SelectTestCasesOrAll()
                .Append(current)
                .Append(expected)
                .Where(item => item != null)
                .ToList();

            ExportProjectOptions exportOptions = new ExportProjectOptions
            {
                Documents = documents
            };

            ImportExportProvider provider = services.GetRequiredService<ImportExportProvider>();

            ComponentToken token = new(sessionId, project.Id);

            return TestRunSessionExport.Create(provider.ExportProject(token, exportOptions), log);
        }

        public TestRunsCompareView GetTestRunsCompare(Guid sessionId, Project project, Guid testRunId, Boolean isCurrentTestRunSession = false)
        {
            TestRunsCompareView GetCurrent()
            {
                if (!TryGetCurrentTestRunView(sessionId, project.Id, testRunId, out TestRunView currentTestRunView))
                {
                    Log.Print($"Could not find current test run {testRunId:B}.");

                    // An empty view, with neither side set, signals that the current run itself
                    // was not found.
                    return new TestRunsCompareView();
                }

                TestRunsTable table = new TestRunsTable();
                SqlSelect select = new SqlSelectBuilder
                {
                    Top = 1,
                    Source = table.Table,
                    Items =
                    {
                        table.TestRunId,
                        table.TestRunSessionId,
                        table.RequestText,
                        table.ResponseText,
                        table.Log,
                        table.QueryDuration,
                        table.DataProcessingDuration,
                        table.TotalDuration,
                        table.Comparison
                    },
                    Where =
                    {
                        new ISqlOperand[]
                        {
                            table.TestRunSessionId.Expression, SqlExtensions.OpEqual, ExpectedTestRunSessionIdValue.Expression
                        },
                        new ISqlOperand[]
                        {
                            table.TestCaseId.Expression, SqlExtensions.OpEqual, currentTestRunView.TestRun.TestCaseId.ToSqlConstant()
                        }
                    }
                }.ToSqlSelect();

                using (ConnectionContext context = QueryExecution.CreateConnectionContext(project, Log))
                {
                    using (IDataReader reader = context.ExecuteReader(select).WithLogging(context.Log, MaxLoggedRows))
                    {
                        if (reader.Read())
                        {
                            // The column index advances in the same order as the Items list of the
                            // select above, so reordering either one shifts every field. The last
                            // read uses i without incrementing because it is the final column.
                            Int32 i = 0;
                            TestRun expected = new TestRun
                            {
                                TestRunId = reader.GetTypedGuid(i++),
                                TestRunSessionId = reader.GetTypedGuid(i++),
                                TestCaseId = currentTestRunView.TestRun.TestCaseId,
                                RequestText = reader.GetTypedNullableString(i++),
                                ResponseText = reader.GetTypedNullableString(i++),
                                Log = reader.GetTypedNullableString(i++),
                                QueryDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                DataProcessingDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                TotalDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                Comparison = reader.GetTypedNullableEnumFromString<TestRunComparison>(i)
                            };

                            return new TestRunsCompareView
                            {
                                Original = currentTestRunView.TestRun,
                                Expected = expected
                            };
                        }
                    }
                }

                // A current run with no baseline row for its test case still returns the original,
                // leaving Expected null.
                return new TestRunsCompareView
                {
                    Original = currentTestRunView.TestRun
                };
            }

            TestRunsCompareView GetSaved()
            {
                // The same table is aliased twice so that the original run and its baseline row
                // can be selected side by side.
                TestRunsTable original = new TestRunsTable("Original");
                TestRunsTable expected = new TestRunsTable("Expected");
                SqlSelect query = new SqlSelectBuilder
                {
                    Top = 1,
                    Source = original.Table,
                    Items =
                    {
                        original.TestRunSessionId,
                        original.TestCaseId,
                        original.RequestText,
                        original.ResponseText,
                        original.Log,
                        original.QueryDuration,
                        original.DataProcessingDuration,
                        original.TotalDuration,
                        original.Comparison,

                        expected.TestRunId,
                        expected.TestRunSessionId,
                        expected.RequestText,
                        expected.ResponseText,
                        expected.Log,
                        expected.QueryDuration,
                        expected.DataProcessingDuration,
                        expected.TotalDuration,
                        expected.Comparison
                    },
                    Joins =
                    {
                        SqlJoin.Left(expected.Table,
                            SqlExtensions.Math(new ISqlOperand[]
                            {
                                expected.TestRunSessionId.Expression, SqlExtensions.OpEqual, ExpectedTestRunSessionIdValue.Expression,
                                SqlExtensions.OpAnd,
                                original.TestCaseId.Expression, SqlExtensions.OpEqual, expected.TestCaseId.Expression
                            }))
                    },
                    Where =
                    {
                        new ISqlOperand[]
                        {
                            original.TestRunId.Expression, SqlExtensions.OpEqual, testRunId.ToSqlConstant()
                        }
                    }
                }.ToSqlSelect();

                using (ConnectionContext context = QueryExecution.CreateConnectionContext(project, Log))
                {
                    using (IDataReader reader = context.ExecuteReader(query).WithLogging(context.Log, MaxLoggedRows))
                    {
                        if (reader.Read())
                        {
                            // Column order here must match Items: nine original columns, then the
                            // expected run id, then the remaining expected columns.
                            Int32 i = 0;
                            Guid testCaseId;
                            TestRun original_ = new TestRun
                            {
                                TestRunId = testRunId,
                                TestRunSessionId = reader.GetTypedGuid(i++),
                                TestCaseId = testCaseId = reader.GetTypedGuid(i++),
                                RequestText = reader.GetTypedNullableString(i++),
                                ResponseText = reader.GetTypedNullableString(i++),
                                Log = reader.GetTypedNullableString(i++),
                                QueryDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                DataProcessingDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                TotalDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                Comparison = reader.GetTypedNullableEnumFromString<TestRunComparison>(i++)
                            };

                            // A null expected run id means the left join found no baseline. The
                            // other expected columns are then not read, so Expected stays null.
                            Guid? expectedTestRunId = reader.GetTypedNullableGuid(i++);
                            TestRun expected_ = expectedTestRunId == null
                                        ? null
                                        : new TestRun
                                        {
                                            TestRunId = expectedTestRunId.Value,
                                            TestRunSessionId = reader.GetTypedGuid(i++),
                                            TestCaseId = testCaseId,
                                            RequestText = reader.GetTypedNullableString(i++),
                                            ResponseText = reader.GetTypedNullableString(i++),
                                            Log = reader.GetTypedNullableString(i++),
                                            QueryDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                            DataProcessingDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                            TotalDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(i++)),
                                            Comparison = reader.GetTypedNullableEnumFromString<TestRunComparison>(i)
                                        };
                            return new TestRunsCompareView
                            {
                                Original = original_,
                                Expected = expected_
                            };
                        }
                    }
                }

                // No row means the run id does not exist, so both sides are left empty.
                return new TestRunsCompareView();
            }

            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            using (Log.Begin($"{nameof(GetTestRunsCompare)}({nameof(sessionId)}: {sessionId:B}, {nameof(project)}: [{project.SourceId}], {nameof(testRunId)}: {testRunId}, {nameof(isCurrentTestRunSession)}: {isCurrentTestRunSession})"))
            {
                // Current-session mode reads the original run through the current-run lookup and
                // then queries the baseline separately; saved mode reads both sides in one query
                // joined on test case.
                return isCurrentTestRunSession ? GetCurrent() : GetSaved();
            }
        }

        #region Cached result deserialization

#if XML_SERIALIZATION_TYPES // ReflectionUtils is in no part, and nothing reads ResponseTypes
        /// <summary>
        /// Built once per process and shared by every instance.
        /// </summary>
        private static IReadOnlyDictionary<TestCaseSource, Type> ResponseTypes { get; } =
            ReflectionUtils.DecodeXmlSerializationTypes();
#endif

        /// <summary>
        /// Lazy inside the concurrent dictionary keeps racing threads from each building an
        /// XmlSerializer for the same type, since GetOrAdd may run its factory more than once.
        /// </summary>
        private static ConcurrentDictionary<Type, Lazy<XmlSerializer>> ResponseSerializers { get; } =
            new ConcurrentDictionary<Type, Lazy<XmlSerializer>>();

        private static TimeSpan WaitCancelledTaskTimeout { get; } = TimeSpan.FromMilliseconds(100);

        #endregion
    }
}
