using System;
using System.Collections.Concurrent;
using IxbeDor.Insight.Common;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeDor.Insight.DashboardServer.Common;
using IxbeDor.Insight.DataBaseManager;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    internal sealed partial class TestRunService : IDisposable
    {
        /// <summary>
        /// Stops a Test Run session with the specified identifier.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <returns>The Test Run session state.</returns>
        public TestRunSessionState StopSession(
            Guid sessionId,
            Guid projectId)
        {
            if (!TryGetTestRunSession(sessionId, projectId, out TaskMetadata metadata))
            {
                Log.Print($"Can not {nameof(StopSession)}: Task for session {sessionId:B} and project {projectId:B} not found.");
                // Both a missing mapping and a stale one (removed by TryGetTestRunSession) give a
                // faulted state with an empty identifier, not an exception.
                return TestRunSessionState.Faulted(Guid.Empty, "Task not found.");
            }

            if (!metadata.Task.IsCompleted)
            {
                Log.Print($@"Canceling test run session ""{metadata}""");

                // Cancellation is signalled first. The wait then lets the task observe the token
                // before its metadata is disposed, so the task never uses a disposed token source.
                metadata.CancellationTokenSource.Cancel(throwOnFirstException: true);
                WaitTaskCancellation(metadata.Task, $"Canceling test run session \"{metadata}\"", Log);
                metadata.Dispose();
            }

            // The session is marked finished even when the task had already completed, because
            // SaveSession rejects any session that is not finished.
            metadata.Arguments.State.SetFinished();

            return metadata.GetState();
        }

        /// <summary>
        /// Saves a Test Run session with the specified identifier into a document index.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="testRunSessionId">The Test Run session identifier.</param>
        /// <param name="name">The session name.</param>
        /// <returns>The Test Run session state.</returns>
        public TestRunSessionState SaveSession(
            Guid sessionId,
            Guid projectId,
            Guid testRunSessionId,
            string name = null)
        {
            if (!TryGetTestRunSession(sessionId, projectId, out TaskMetadata metadata))
            {
                Log.Print($"Can not {nameof(SaveSession)}: Task for session {sessionId:B} and project {projectId:B} not found.");
                return TestRunSessionState.Faulted(Guid.Empty, "Session not found.");
            }

            // The (sessionId, projectId) pair can be reused by a newer run. Saving is allowed only
            // while the caller's testRunSessionId is still the current one, so an older run's
            // identifier cannot save the newer run's results.
            if (metadata.Arguments.TestRunSessionId != testRunSessionId)
            {
                Log.Print($"Can not {nameof(SaveSession)}: Current session {sessionId:B} and project {projectId:B} starts new Test Run session.");
                return TestRunSessionState.Faulted(Guid.Empty, "Session is not actual.");
            }

            if (!metadata.Arguments.State.IsFinished)
            {
                Log.Print($"Can not {nameof(SaveSession)}: Session {testRunSessionId:B} is not finished.");
                return TestRunSessionState.Faulted(Guid.Empty, "Session not finished.");
            }

            // A finished session can be saved only once. Repeated calls return a faulted state and
            // do not write the runs again.
            if (metadata.Arguments.State.IsSaved)
            {
                Log.Print($"Can not {nameof(SaveSession)}: Session {testRunSessionId:B} already saved.");
                return TestRunSessionState.Faulted(Guid.Empty, "Session saved.");
            }

            using (Log.Begin(
                $"{nameof(SaveSession)}({nameof(sessionId)}: {sessionId:B}, {nameof(projectId)}: {projectId:B}, {nameof(testRunSessionId)}: {testRunSessionId:B}, {nameof(name)}: \"{name}\")"
                )
            )
            {
                // The runs are collected once, so the save works on one consistent set of results.
                var allTestRuns = metadata.Arguments.State.GetAllTestRuns();

                SaveTestRunSession(metadata.Arguments, allTestRuns, name);

                return metadata.GetState();
            }
        }

        /// <summary>
        /// Gets a <see cref="TestRunSession"/> collection from the specified <see cref="Project"/>.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <returns>The collection of test run sessions.</returns>
        public (IReadOnlyCollection<TestRunSession> TestRunSessions, int? TotalCount) GetTestRunSessions(
            Project project,
            TestProjectQueryParameters parameters = default)
        {
            // Passing a null session identifier returns every session of the project, not just
            // one.
            return TestProjectDataAccess.GetTestRunSessions(project, sessionId: null, parameters, Log);
        }

        /// <summary>
        /// Gets a <see cref="TestRun"/> collection from the specified <see cref="Project"/>.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="testRunSessionId">The Test Run session identifier.</param>
        /// <param name="includeTestCases">Specifies whether to include test cases.</param>
        /// <param name="parameters">The query parameters.</param>
        /// <returns>The collection of test run sessions.</returns>
        public (IReadOnlyCollection<TestRunView> TestRuns, int? TotalCount) GetTestRuns(
            Project project,
            Guid testRunSessionId,
            bool includeTestCases,
            TestProjectQueryParameters parameters = default)
        {
            // The false argument excludes the predefined "Expected" runs. GetTestCaseDetails
            // passes true to read them.
            return TestProjectDataAccess.GetTestRuns(project, testRunSessionId, false, includeTestCases, filter: null, parameters, Log);
        }

        /// <summary>
        /// Deletes a <see cref="TestRunSession"/> with the specified identifier from the specified <see cref="Project"/>.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="testRunSessionIds">The identifier of test run sessions to delete.</param>
        public void DeleteTestRunSession(
            Project project,
            IEnumerable<Guid> testRunSessionIds)
        {
            if (project is null)
                throw new ArgumentNullException(nameof(project));

            if (testRunSessionIds is null)
                return;

            // The input is materialised once, so a lazy sequence is not enumerated again by Any,
            // Contains, the log message and the partitioning.
            var items = testRunSessionIds as IReadOnlyCollection<Guid> ?? testRunSessionIds.ToList();

            if (!items.Any())
                return;

            // The predefined "Expected" session holds the reference test cases that
            // GetTestCaseDetails reads. If it appears anywhere in the list, the whole request is
            // rejected and nothing is deleted.
            if (items.Contains(GlobalConstants.PredefinedExpectedTestRunSessionId))
            {
                throw new InvalidOperationException(
                    $"Can not delete a predefined Test Run session {GlobalConstants.PredefinedExpectedTestRunSessionId:B}.");
            }

            using (Log.Begin($"{nameof(DeleteTestRunSession)}({nameof(project)}: [{project.SourceId}], {nameof(testRunSessionIds)}: {String.Join(", ", items)})"))
            {
                // The identifiers are split into IN-list partitions according to the database
                // type, so one statement never goes over that database's limit on list size.
                var partitions = SqlList.Partitions(items, project.SourceId.DeployDatabaseType).ToList();
                var testRuns = new TestRunsTable();

                var deleteTestRuns = new SqlDelete(
                    testRuns.Table,
                    SqlOperator.GetIn(
                        testRuns.TestRunSessionId.Expression,
                        partitions,
                        negative: false
                    )
                );

                var testRunSessions = new TestRunSessionsTable();

                var deleteTestRunSessions = new SqlDelete(
                    testRunSessions.Table,
                    SqlOperator.GetIn(
                        testRunSessions.TestRunSessionId.Expression,
                        partitions,
                        negative: false
                    )
                );

                using (var connection = QueryExecution.CreateConnectionContext(project, Log))
                {
                    connection.Retry(transaction =>
                    {
                        // Test runs are deleted before their sessions, and both deletes are in one
                        // transaction. A failure therefore leaves neither a session without its
                        // runs nor runs without their session, and Retry repeats the whole unit.
                        transaction.ExecuteNonQuery(deleteTestRuns);
                        transaction.ExecuteNonQuery(deleteTestRunSessions);

                        transaction.Commit();
                    }, true);
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="TestRun"/> details with the specified identifier from the specified <see cref="Project"/>.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="testCaseId">Specifies the identifier of the <see cref="TestCase"/>.</param>
        /// <returns>The Test Run details of the specified <see cref="TestCase"/> or <c>null</c> if not found.</returns>
        public TestRunView GetTestCaseDetails(
            Project project,
            Guid testCaseId)
        {
            // Only the predefined "Expected" session is searched. The filter matches a single test
            // case identifier, and SingleOrDefault throws if more than one run matches.
            var testRuns = TestProjectDataAccess.GetTestRuns(
                project,
                GlobalConstants.PredefinedExpectedTestRunSessionId,
                true,
                true,
                (_, testCases) => new ISqlOperand[]
                {
                    testCases.TestCaseId.Expression,
                    SqlExtensions.OpEqual,
                    new SqlConstant(testCaseId)
                },
                parameters: default,
                Log).TestRuns;

            return testRuns.SingleOrDefault();
        }

        /// <summary>
        /// E-mail a Test Run session with the specified identifier.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="project">The project, owning the Test Run session.</param>
        /// <param name="testRunSessionId">The Test Run session identifier.</param>
        /// <param name="parameters">The parameters.</param>
        public void EMailTestRunSession(
            Guid sessionId,
            Project project,
            Guid testRunSessionId,
            TestSessionEMailParameters parameters)
        {
            if (project is null)
                throw new ArgumentNullException(nameof(project));

            if (parameters is null)
                throw new ArgumentNullException(nameof(parameters));

            SendEMail(Services, sessionId, project, testRunSessionId, parameters, Log);
        }

        /// <summary>
        /// Recalculates the specified collection of "Current" <see cref="TestCase"/> items and replaces
        /// "Expected" ones in case if a "Current" <see cref="TestCase"/> item is marked as "Identical".
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="project">The owner <see cref="Project"/>.</param>
        /// <param name="testCases">The collection of "Current" <see cref="TestCase"/> items.</param>        
        public void CalculateCurrentTestCases(
            Guid sessionId,
            Project project,
            IEnumerable<TestCase> testCases)
        {
            if (testCases is null)
                throw new ArgumentNullException(nameof(testCases));

            // Selects the actual TestCase items only.
            var currentCases = testCases.Where(item => item.Kind == TestCaseKind.Current).ToReadOnlyList();

            if (!currentCases.Any())
            {
                Log.Print($"No {nameof(TestCaseKind.Current)} {nameof(TestCase)}s were found for project: {project}.");
                return;
            }

            using (Log.Begin($"{nameof(TestRunService)}::{nameof(CalculateCurrentTestCases)}",
                Lazy.Create(() => $"Project: {project}, {nameof(TestCase)}s: {currentCases.Count}")))
            {
                // The single testRunSessionId to use.
                var testRunSessionId = Guid.NewGuid();

                // Runs are sequential and do not use the readers cache, so every case is
                // recalculated from fresh data.
                var parameters = new TestRunParameters
                {
                    IsParallel = false,
                    IsReadersCacheEnabled = false
                };

                var state = new TaskState();

                // Fake non-started Arguments.
                var arguments = new TaskArguments(
                    testRunSessionId,
                    Services,
                    sessionId,
                    project,
                    parameters,
                    state,
                    Log);


                // The bound equals the number of cases, which fits one result per case.
                // CompleteAdding must come before the enumeration below, or Where on the blocking
                // collection would wait for more items forever.
                var results = new BlockingCollection<TestRunResult>(currentCases.Count);

                RunTestCases(arguments, currentCases, results);

                results.CompleteAdding();

                // In case "Current" items are identical to "Expected" ones,
                // they must be re-calculated, because "Current" responses are huge!
                foreach (var result in results.Where(result => result.IsPassed && !result.Statistics.IsErrorOccurred))
                {
                    result.TestCase.Response = result.Response;
                }
            }
        }

        /// <summary>
        /// Formats identifiers for logging. For example, with 3 items and explicitItemsCount 1 the
        /// result is "[{first}, …3 item(-s)]". A null or empty collection gives "[]".
        /// </summary>
        private static string LogItems(IReadOnlyCollection<Guid> items, int explicitItemsCount = 1)
        {
            string FirstItems() => String.Join(", ", items.Take(explicitItemsCount).Select(item => item.ToString("B")));

            if (items is null || !items.Any())
                return "[]";

            if (items.Count == 1)
                return $"{items.First():B}";

            if (items.Count <= explicitItemsCount)
                return FirstItems();

            return $"[{FirstItems()}, …{items.Count} item(-s)]";
        }

        /// <summary>
        /// Starts a Test Run session with the specified identifiers.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="testRunSessionId">The Test Run session identifier.</param>
        /// <returns>A Test Run session identifier or the specified <paramref name="testRunSessionId"/>.</returns>
        /// <remarks>
        /// Calling this method awaits a Test Run session, with which to start a new one.
        /// </remarks>
        private Guid StartTestRunSession(
            Guid sessionId,
            Guid projectId,
            Guid testRunSessionId)
        {
            // The key (sessionId, projectId) maps to one Test Run session at a time. When the
            // mapped task exists and is not finished, the existing identifier is kept and
            // returned, so a result different from testRunSessionId tells the caller to wait for
            // that task before starting again. The update delegate may run more than once under
            // contention, so it only reads Tasks and has no side effects.
            return TestRunSessions.AddOrUpdate(
                (sessionId, projectId),
                testRunSessionId,
                (key, existing) =>
                {
                    // The existing Task is canceled and is not removed yet.
                    // Tells the caller to wait a Test Run session cancellation.
                    if (Tasks.TryGetValue(existing, out var task) && !task.Arguments.State.IsFinished)
                        return existing;

                    // Task doesn't exist or is not running, overwrite the Test Run session identifier.
                    return testRunSessionId;
                });
        }

        /// <summary>
        /// Gets a Test Run session with the specified identifier.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="metadata">The Test Run session metadata.</param>
        /// <returns><c>true</c> if the Test Run session was found; otherwise, <c>false</c>.</returns>
        private bool TryGetTestRunSession(
            Guid sessionId,
            Guid projectId,
            [NotNullWhen(returnValue: true)] out TaskMetadata metadata)
        {
            // A mapping whose task is gone is treated as stale: it is removed here so later
            // lookups for the same session and project do not keep finding it.
            if (TestRunSessions.TryGetValue((sessionId, projectId), out var testRunSessionId))
            {
                if (!Tasks.TryGetValue(testRunSessionId, out metadata))
                {
                    Log.Print($"Session {(sessionId, projectId)} exists, but task {testRunSessionId} not found. Remove session.");

                    TestRunSessions.TryRemove((sessionId, projectId), out _);

                    return false;
                }

                return true;
            }

            metadata = default;

            return false;
        }

        /// <summary>
        /// Removes a Test Run session with the specified identifiers.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="projectId">The project identifier.</param>
        /// <param name="testRunSessionId">The Test Run session identifier.</param>
        private void RemoveTestRunSession(
            Guid sessionId,
            Guid projectId,
            Guid testRunSessionId)
        {
            // The mapping is removed only when it still points to this testRunSessionId, so a
            // newer Test Run session started for the same session and project is left in place.
            var session = Pair.Create((sessionId, projectId), testRunSessionId);

            if (!TestRunSessions.AsCollection().Remove(session))
            {
                Log.Print($"Test Run session [{(sessionId, projectId)}, {testRunSessionId:B}] not found and not removed.");
            }

            // The task entry is removed and disposed even when the mapping was already gone or
            // replaced, so an expired task is never left behind in Tasks.
            if (Tasks.TryRemove(testRunSessionId, out var task))
            {
                task.Dispose();
            }
            else
            {
                Log.Print($"Task {testRunSessionId:B} not found and not removed.");
            }
        }

        private void ClearTasks(CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Waits one check interval per pass. Cancelling the token ends the wait with
                    // OperationCanceledException, or an AggregateException wrapping it, and both
                    // are caught below to end the loop.
                    Task.Delay(TestRunSessionLifetimeCheck, cancellationToken).Wait(cancellationToken);

                    // Age is measured from Started, not from the last activity, so even a
                    // running task is removed once it is older than TestRunSessionLifetime. For
                    // example, with a lifetime of 60 minutes, a task started 61 minutes ago is
                    // removed on the next pass.
                    var now = DateTime.Now;
                    var canceled = Tasks.Values
                        .Select(item => new Pair<TaskMetadata, TaskArguments>(item, item.Arguments))
                        .Where(item => now - item.Second.Started > TestRunSessionLifetime);

                    // The values are taken from each task's own Arguments, so RemoveTestRunSession
                    // receives the exact (sessionId, projectId, testRunSessionId) triple it was
                    // registered with.
                    foreach (var (session, projectId, testRunSessionId, state) in canceled.Select(item => (item.First.Arguments.SessionId, item.First.Arguments.Project.Id, item.First.Arguments.TestRunSessionId, item.Second.GetState())))
                    {
                        if (Log.IsDebugEnabled())
                        {
                            Log.Print($"Clear task {testRunSessionId} from session {session} and project {projectId} with state {state}.");
                        }

                        RemoveTestRunSession(
                            session,
                            projectId,
                            testRunSessionId);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Fine.
            }
            catch (AggregateException exception) when(exception.IsOperationCanceledException())
            {
                // Fine.
            }
        }

        public void Dispose()
        {
            try
            {
                // Stops the cleanup loop. A token source that is already disposed is ignored, so
                // Dispose can be called again without throwing.
                ClearTasksCancellationTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Fine.
            }

            // The cleanup loop must have ended before its token source is disposed. Otherwise the
            // running Delay could observe a disposed source.
            WaitTaskCancellation(ClearTasksTask, $"Disposing {nameof(TestRunService)}", Log);

            ClearTasksCancellationTokenSource.Dispose();
        }

        /// <summary>
        /// Creates a column assignment from the specified typed column and typed expression.
        /// </summary>
        internal static KeyValuePair<SqlColumn, ISqlExpression> SetColumn(
            ITypedExpression<SqlColumn> column,
            ITypedExpression<ISqlExpression> expression)
        {
            return Pair.Create(column.Expression, expression.Expression);
        }

        /// <summary>
        /// Creates a column assignment from the specified typed column and expression.
        /// </summary>
        internal static KeyValuePair<SqlColumn, ISqlExpression> SetColumn(
            ITypedExpression<SqlColumn> column,
            ISqlExpression expression)
        {
            return Pair.Create(column.Expression, expression);
        }
    }
}
