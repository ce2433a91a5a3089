/*
 * Runs test-run sessions as background tasks and saves their results through the SQL layer.
 * StartSession registers one test run session per Insight session and project in TestRunSessions,
 * stores its TaskMetadata in Tasks under the new id, and only then starts the task, whose
 * continuations handle faults and completion. Status and view lookups go through
 * TryGetTestRunSession with the same session and project pair. SaveTestRunSession stops the
 * execution timer, then writes the test run rows and the session row in one retried transaction.
 * Responses are stored as XML bytes through serializers cached per type, and a ClearTasks loop
 * started in the constructor shares a cancellation source owned by this class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System.Threading;
using System.Threading.Tasks;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    internal sealed partial class TestRunService : IDisposable
    {
        /// <summary>
        /// Shared with the ClearTasks loop started in the constructor; cancelling this source is
        /// how that loop is told to stop.
        /// </summary>
        private CancellationTokenSource ClearTasksCancellationTokenSource { get; } = new CancellationTokenSource();

        /// <summary>
        /// Maps an (Insight session, project) pair to the id of its running test run session, so a
        /// second StartSession for the same pair is answered with the existing id.
        /// </summary>
        private ConcurrentDictionary<(Guid SessionId, Guid ProjectId), Guid> TestRunSessions { get; } = new ConcurrentDictionary<(Guid SessionId, Guid ProjectId), Guid>();

        /// <summary>
        /// Holds, per test run session id, the arguments, result task and cancellation source of a
        /// started session; StartSession adds an entry before the task is started.
        /// </summary>
        private ConcurrentDictionary<Guid, TaskMetadata> Tasks { get; } = new ConcurrentDictionary<Guid, TaskMetadata>();

        private LogWriter Log { get; } = LogWriter.Create(typeof(TestRunService));

        public TestRunService(IServiceProvider services)
        {
            Services = services ?? throw new ArgumentNullException(nameof(services));

            // The shared token is passed to StartNew, so cancelling the source before the task is
            // scheduled keeps ClearTasks from running at all.
            ClearTasksTask = Task.Factory.StartNew(_ => { ClearTasks(ClearTasksCancellationTokenSource.Token); }, TaskCreationOptions.LongRunning, ClearTasksCancellationTokenSource.Token);
        }

        public IServiceProvider Services { get; }

        private Task ClearTasksTask { get; }

        /// <summary>
        /// Precomputed SQL constants shared by all instances: the predefined expected session id
        /// typed as a Guid, and the XML forms of the ExpectedChanged and Identical comparisons.
        /// </summary>
        private static ITypedExpression<SqlConstant> ExpectedTestRunSessionIdValue { get; } = new SqlConstant(GlobalConstants.PredefinedExpectedTestRunSessionId).Typed(MetadataType.Guid);

        private static ISqlExpression ExpectedChangedValue { get; } = TestRunUtils.TestRunComparisonToXml(TestRunComparison.ExpectedChanged).ToSqlConstant();

        private static ISqlExpression IdenticalValue { get; } = TestRunUtils.TestRunComparisonToXml(TestRunComparison.Identical).ToSqlConstant();

        private static TimeSpan TestRunSessionLifetime { get; } = TimeSpan.FromMinutes(60);

        private static TimeSpan TestRunSessionLifetimeCheck { get; } = TimeSpan.FromMinutes(1);

        /// <exception cref="ArgumentNullException">
        /// <paramref name="project"/> is <see langword="null"/>.
        /// </exception>
        private static IReadOnlyDictionary<Guid, string> GetExpectedResponses(Project project, Guid testRunSessionId, LogWriter log = null)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            // Reads TestCaseId and ResponseText for one test run session into a map from test case
            // to response text, opening a fresh connection context for each call.
            var testRunsTable = new TestRunsTable();
            SqlSelect query;
            {
                var select = new SqlSelectBuilder();
                select.Source = testRunsTable.Table;

                select.Items.Add(testRunsTable.TestCaseId);
                select.Items.Add(testRunsTable.ResponseText);

                // Keeps only rows of the requested session whose Response and ResponseText are
                // both non-null.
                select.Where.Add(new ISqlOperand[] { testRunsTable.TestRunSessionId.Expression, SqlExtensions.OpEqual, new SqlConstant(testRunSessionId) });
                select.Where.Add(new ISqlOperand[] { testRunsTable.Response.Expression, SqlExtensions.OpIsNotNull });
                select.Where.Add(new ISqlOperand[] { testRunsTable.ResponseText.Expression, SqlExtensions.OpIsNotNull });

                query = select.ToSqlSelect();
            }

            var responses = new Dictionary<Guid, string>();
            using (var context = QueryExecution.CreateConnectionContext(project, log))
            using (var reader = context.ExecuteReader(query).WithLogging(context.Log))
            {
                while (reader.Read())
                {
                    Guid id = reader.GetGuid(0);
                    string response = reader.GetTypedString(1);
                    // Empty response text is skipped even though the query already excludes NULL.
                    // If a test case id appeared twice, Dictionary.Add would throw
                    // ArgumentException.
                    if (!string.IsNullOrEmpty(response))
                        responses.Add(id, response);
                }
            }

            // Returned read-only, and empty when no rows match.
            return responses.AsReadOnly();
        }

        private static SqlInsert GetTestRunSessionInsert(TaskArguments args, string name = null)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // Project settings supply the analytics version; when no settings come back, the
            // column gets an empty string.
            var settings = args.Project.Storage.LoadOrCreateDocument<ProjectSettings>();
            TestRunSessionState state = args.GetState();

            // Duration is read from the execution timer, so callers stop that timer first to store
            // a final value. Passed, Failed, Identical, Different, Missing and ErrorOccurred are
            // set to null whenever Total has no value, so those columns get NULL rather than
            // partial counts. The name falls back through Or to the parameters' name.
            var session = new TestRunSession
                          {
                                  TestRunSessionId = args.TestRunSessionId,
                                  Name = name.Or(args.Parameters.Name),
                                  Created = args.Started,
                                  InsightVersion = BAMConfiguration.GetCurrentVersion(),
                                  AnalyticsVersion = settings?.AnalyticProjectVersion ?? string.Empty,
                                  Duration = args.Log.GetTimerValue(ExecutionDurationTimerName),
                                  Log = args.Log.GetBuffer(),
                                  Statistics =
                                  {
                                          Total = state.Total,
                                          Passed = state.Total.HasValue ? state.Passed : null,
                                          Failed = state.Total.HasValue ? state.Failed : null,
                                          Identical = state.Total.HasValue ? state.Identical : null,
                                          Different = state.Total.HasValue ? state.Different : null,
                                          Missing = state.Total.HasValue ? state.Missing : null,
                                          ErrorOccurred = state.Total.HasValue ? state.ErrorOccurred : null
                                  },
                                  Options = { IsParallel = args.Parameters.IsParallel, IsReadersCacheEnabled = args.Parameters.IsReadersCacheEnabled }
                          };

            var testRunSessionsTable = new TestRunSessionsTable();
            // Columns and Values match by position, 17 each, so a new column needs its value at
            // the same index. Name and AnalyticsVersion go through the column's Truncate. A null
            // or empty Log becomes a copy of the shared NULL expression; otherwise it is bound as
            // a named string parameter rather than an inline constant.
            var insert = new SqlInsert(testRunSessionsTable.Table)
                         {
                                 Columns =
                                 {
                                         testRunSessionsTable.TestRunSessionId.Expression,
                                         testRunSessionsTable.Name.Expression,
                                         testRunSessionsTable.Created.Expression,
                                         testRunSessionsTable.InsightVersion.Expression,
                                         testRunSessionsTable.AnalyticsVersion.Expression,
                                         testRunSessionsTable.Duration.Expression,
                                         testRunSessionsTable.Log.Expression,
                                         testRunSessionsTable.IsParallel.Expression,
                                         testRunSessionsTable.IsReadersCacheEnabled.Expression,
                                         testRunSessionsTable.TotalCases.Expression,
                                         testRunSessionsTable.PassedCases.Expression,
                                         testRunSessionsTable.FailedCases.Expression,
                                         testRunSessionsTable.SkippedCases.Expression,
                                         testRunSessionsTable.IdenticalCases.Expression,
                                         testRunSessionsTable.DifferentCases.Expression,
                                         testRunSessionsTable.MissingCases.Expression,
                                         testRunSessionsTable.ErrorOccurred.Expression
                                 },
                                 Values =
                                 {
                                         session.TestRunSessionId.ToSqlConstant(),
                                         testRunSessionsTable.Name.Truncate(session.Name),
                                         session.Created.ToSqlConstant(),
                                         session.InsightVersion.ToSqlConstant(true),
                                         testRunSessionsTable.AnalyticsVersion.Truncate(session.AnalyticsVersion),
                                         TimeSpanExpression(session.Duration),
                                         string.IsNullOrEmpty(session.Log)
                                                 ? SqlExtensions.Null.ShadowCopy()
                                                 : new SqlParam(testRunSessionsTable.Log.Expression.Name, session.Log, DbType.String),
                                         session.Options.IsParallel.ToSqlConstant(),
                                         session.Options.IsReadersCacheEnabled.ToSqlConstant(),
                                         session.Statistics.Total.ToSqlConstant(),
                                         session.Statistics.Passed.ToSqlConstant(),
                                         session.Statistics.Failed.ToSqlConstant(),
                                         session.Statistics.Skipped.ToSqlConstant(),
                                         session.Statistics.Identical.ToSqlConstant(),
                                         session.Statistics.Different.ToSqlConstant(),
                                         session.Statistics.Missing.ToSqlConstant(),
                                         session.Statistics.ErrorOccurred.ToSqlConstant()
                                 }
                         };
            return insert;
        }

        /// <summary>
        /// Delegates to the state of the session registered for the pair, and returns false with a
        /// null view when no session is found.
        /// </summary>
        private bool TryGetCurrentTestRunView(Guid sessionId, Guid projectId, Guid testRunId, out TestRunView testRunView)
        {
            if (TryGetTestRunSession(sessionId, projectId, out var metadata))
                return metadata.Arguments.State.TryGetTestRunView(testRunId, out testRunView);

            testRunView = null;
            return false;
        }

        /// <summary>
        /// The return value only reports whether a session was found. True is returned whatever
        /// TryGetTestRunViews reports, so the views may be partial or empty. With no session, the
        /// out array is empty and the result is false.
        /// </summary>
        private bool TryGetCurrentTestRunViews(Guid sessionId, Guid projectId, IEnumerable<Guid> testRunIds, out TestRunView[] testRunViews)
        {
            if (TryGetTestRunSession(sessionId, projectId, out var metadata))
            {
                metadata.Arguments.State.TryGetTestRunViews(testRunIds, out testRunViews);
                return true;
            }

            testRunViews = Array.Empty<TestRunView>();
            return false;
        }

        public TestRunSessionState StartSession(Guid sessionId, Project project, TestRunParameters parameters = null)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            // A fresh id is offered to StartTestRunSession. If a different id comes back, the pair
            // already has a running session: that is reported as faulted under the existing id,
            // and nothing is started.
            var testRunSessionId = Guid.NewGuid();
            Guid existedTestRunSessionId = StartTestRunSession(sessionId, project.Id, testRunSessionId);
            if (testRunSessionId != existedTestRunSessionId)
                return TestRunSessionState.Faulted(existedTestRunSessionId, $"Test Run session already running under current Insight session for project \"{project.Name}\".");
            
            // A per-call writer with a buffer, passed to TaskArguments next to the service-wide
            // Log. It brackets this call with Start here and End in the finally block.
            var requestResponseLog = (LogWriter.Create(typeof(TaskMetadata)) as LogWriter).WithBuffer();
            requestResponseLog.Start($"{nameof(StartSession)}({nameof(sessionId)} = {sessionId}, {nameof(project)} = [{project.SourceId}], {nameof(parameters)} = {parameters?.ToString() ?? "<null>"})");

            var taskState = new TaskState();
            var cancellationTokenSource = new CancellationTokenSource();
            TaskMetadata metadata = null;
            try
            {
                var args = new TaskArguments(testRunSessionId, Services, sessionId, project, parameters, taskState, Log, requestResponseLog, cancellationTokenSource.Token);
                // The task is created but not started, so it cannot run before its metadata is
                // registered in Tasks.
                var task = new Task(state => TestRunSessionTask((TaskArguments) state), args, cancellationTokenSource.Token, TaskCreationOptions.LongRunning);
                // The first continuation runs only if the task faults. The second follows the
                // first whether that one ran or was cancelled by OnlyOnFaulted, so
                // TestRunSessionTaskCompleted runs after success and after fault unless the token
                // is cancelled first. resultTask is the end of this chain.
                Task resultTask = task.ContinueWith(previous => TestRunSessionTaskFaulted(previous, args), cancellationTokenSource.Token, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default)
                                      .ContinueWith(_ => TestRunSessionTaskCompleted(args), cancellationTokenSource.Token);
                metadata = new TaskMetadata(args, resultTask, cancellationTokenSource);

                // On a duplicate key the task is never started: its metadata is disposed and a
                // faulted state with the new id is returned.
                if (!Tasks.TryAdd(testRunSessionId, metadata))
                {
                    metadata.Dispose();
                    return TestRunSessionState.Faulted(testRunSessionId, $"Task with Id = {testRunSessionId} already added.");
                }

                if (args.ServiceLog.IsInfoEnabled())
                    args.ServiceLog.Print($"Start session {nameof(args.TestRunSessionId)} = {testRunSessionId}");

                // Started only after the metadata is in Tasks, so the running task always has its
                // entry in place.
                task.Start();

                // If the whole continuation chain has already completed, the real state comes from
                // the metadata; otherwise a new state carrying only the id is returned.
                return resultTask.IsCompleted ? metadata.GetState() : new TestRunSessionState(testRunSessionId);
            }
            catch (Exception ex)
            {
                // On any exception the registration is undone by calling RemoveTestRunSession with
                // the same ids used for it, and the exception is then rethrown. The token source
                // is disposed directly because metadata may still be null.
                requestResponseLog.PrintException(ex);
                metadata?.Dispose();
                cancellationTokenSource.Dispose();

                RemoveTestRunSession(sessionId, project.Id, testRunSessionId);

                throw;
            }
            finally
            {
                requestResponseLog.End($"{nameof(StartSession)}({nameof(sessionId)} = {sessionId}, {nameof(project)} = [{project.SourceId}], …)");
            }
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="testRuns"/> is <see langword="null"/>.
        /// </exception>
        public static SqlFastInsert GetTestRunsInsert(IEnumerable<TestRun> testRuns)
        {
            if (testRuns == null)
                throw new ArgumentNullException(nameof(testRuns));

            // Eleven columns, and each AddRow below passes its values in the same order.
            var table = new TestRunsTable();
            var insert = new SqlFastInsert(table.Table);
            SqlColumn[] columns = TypedExpression.Expressions(table.TestRunId, table.TestRunSessionId, table.TestCaseId, table.RequestText, table.ResponseText,
                                                              table.Log, table.QueryDuration, table.DataProcessingDuration, table.TotalDuration, table.Response, table.Comparison);
            insert.AddColumns(columns);

            foreach (var testRun in testRuns)
            {
                // The response object is stored as XML bytes, or null when there is none.
                byte[] serializedResponse = SerializeObjectToXml(testRun.Response);

                // Durations are stored as whole milliseconds; the int cast drops the fraction, so
                // 12.9 ms becomes 12.
                insert.AddRow(testRun.TestRunId,
                              testRun.TestRunSessionId,
                              testRun.TestCaseId,
                              testRun.RequestText.OrDbNull(),
                              testRun.ResponseText.OrDbNull(),
                              testRun.Log.OrDbNull(),
                              (int) testRun.QueryDuration.TotalMilliseconds,
                              (int) testRun.DataProcessingDuration.TotalMilliseconds,
                              (int) testRun.TotalDuration.TotalMilliseconds,
                              serializedResponse,
                              testRun.Comparison?.ToString().OrDbNull());
            }

            return insert;
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="args"/> is <see langword="null"/><br/>
        /// … or <paramref name="testRuns"/> is <see langword="null"/>.
        /// </exception>
        private static void SaveTestRunSession(TaskArguments args, IEnumerable<TestRun> testRuns, string name = null)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            if (testRuns == null)
                throw new ArgumentNullException(nameof(testRuns));

            SqlFastInsert insertTestRuns = GetTestRunsInsert(testRuns);
            // The session insert is built lazily, so it is only created when there are test run
            // rows to write.
            Lazy<SqlInsert> insertSession = Lazy.Create(() => GetTestRunSessionInsert(args, name));

            // Stopped before the lazy insert is evaluated, because GetTestRunSessionInsert reads
            // this timer into Duration; this order stores the final duration.
            StopSessionExecutionTimer(args);

            // With no test run rows, neither insert runs, yet the state is still marked saved
            // below.
            if (insertTestRuns.Rows.Any())
            {
                using (var context = QueryExecution.CreateConnectionContext(args.Project, args.Log))
                    context.Retry(transaction =>
                                  {
                                      transaction.ExecuteNonQuery(insertTestRuns);
                                      transaction.ExecuteNonQuery(insertSession.Value);
                                      transaction.Commit();
                                  }, true);
            }

            args.State.SetSaved();
        }

        private static XmlSerializer GetResponseSerializer(Type type)
        {
            // One XmlSerializer per type is cached in ResponseSerializers. The Lazy wrapper means
            // a factory call that loses a GetOrAdd race builds no serializer, since only the
            // stored wrapper's Value is read.
            return ResponseSerializers.GetOrAdd(type, key => Lazy.Create(() => new XmlSerializer(key))).Value;
        }

        private static byte[] SerializeObjectToXml(object value)
        {
            // A null response yields null bytes, which GetTestRunsInsert writes into the Response
            // column.
            if (value == null)
                return null;

            // The runtime type, not a declared one, picks the serializer, so
            // DeserializeObjectFromXml needs that same type to read the bytes back.
            Type type = value.GetType();
            var serializer = GetResponseSerializer(type);

            // The output carries no XML declaration.
            XmlWriterSettings settings = new XmlWriterSettings {OmitXmlDeclaration = true};
            using (MemoryStream stream = new MemoryStream())
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                serializer.Serialize(writer, value);
                return stream.ToArray();
            }
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="responseType"/> is <see langword="null"/>.
        /// </exception>
        private static object DeserializeObjectFromXml(Type responseType, byte[] value)
        {
            if (responseType == null)
                throw new ArgumentNullException(nameof(responseType));

            // Null or empty bytes, as stored for a missing response, come back as null.
            if (value == null || value.Length == 0)
                return null;

            var serializer = GetResponseSerializer(responseType);
            using (var stream = new MemoryStream(value))
                return serializer.Deserialize(stream);
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="args"/> is <see langword="null"/>.
        /// </exception>
        private static void StopSessionExecutionTimer(TaskArguments args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            Stopwatch timer = args.Log.GetTimer(ExecutionDurationTimerName);
            // Only a running timer is stopped and logged, so a repeated call does nothing and the
            // elapsed time is printed once.
            if (timer != null && timer.IsRunning)
            {
                timer.Stop();
                args.Log.PrintOperationTime(timer.Elapsed, $"Execution TestRun session {args.TestRunSessionId:B}");
            }
        }

        private static void WaitTaskCancellation(Task task, string taskTitle, LogWriter log = null)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));

            try
            {
                // Waits at most WaitCancelledTaskTimeout. A timeout is only logged, cancellation
                // is swallowed, and any other failure is logged flattened, so the task's outcome
                // never throws from here.
                if (!task.Wait(WaitCancelledTaskTimeout))
                    log.Print($"Waiting task #{task.Id}: [{taskTitle}] failed with timeout.");
            }
            catch (AggregateException ex) when (ex.IsOperationCanceledException())
            {
            }
            catch (AggregateException ex)
            {
                log.PrintException(ex.Flatten(), $"Waiting task #{task.Id}: [{taskTitle}] failed.");
            }
        }

        private static void WaitTaskCancellation(Task[] tasks, CancellationToken cancellationToken, string taskTitle, LogWriter log = null)
        {
            if (tasks == null)
                throw new ArgumentNullException(nameof(tasks));

            try
            {
                // First waits for all tasks until the token cancels, then gives them one more wait
                // bounded by WaitCancelledTaskTimeout. Cancellation-only failures are swallowed in
                // both waits, but any other AggregateException from either wait reaches the
                // caller.
                Task.WaitAll(tasks, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                try
                {
                    if (!Task.WaitAll(tasks, WaitCancelledTaskTimeout))
                        log.Print($"Waiting {tasks.Length} task(-s) [{taskTitle}] failed with timeout.");
                }
                catch (AggregateException ex) when (ex.IsOperationCanceledException())
                {
                }
            }
            catch (AggregateException ex) when (ex.IsOperationCanceledException())
            {
            }
        }

        /// <summary>
        /// A calculated or finished run (None, Completed, Faulted, Canceled) counts as not skipped;
        /// a run never started (Waiting) and every Skipped* state count as skipped. Any state not
        /// listed throws, so new enum members must be added here.
        /// </summary>
        private static bool IsSkipped(TestRunResultState state)
        {
            switch (state)
            {
                case TestRunResultState.None:
                case TestRunResultState.Completed:
                case TestRunResultState.Faulted:
                case TestRunResultState.Canceled:
                    return false;
                case TestRunResultState.Waiting:
                case TestRunResultState.SkippedComponentNotFound:
                case TestRunResultState.SkippedUnsupportedComponent:
                case TestRunResultState.SkippedUnsupportedRequest:
                case TestRunResultState.SkippedInvalid:
                    return true;
                default:
                    throw new InvalidOperationException($"Unsupported {nameof(TestRunResultState)}: {state}.");
            }
        }

        public TestRunSessionState GetSessionStatus(Guid sessionId, Guid projectId, int? testRunsStartIndex = null)
        {
            // Returns null, not a faulted state, when no session is registered for the pair;
            // testRunsStartIndex is passed to the metadata's GetState unchanged.
            if (TryGetTestRunSession(sessionId, projectId, out var metadata))
            {
                TestRunSessionState result = metadata.GetState(testRunsStartIndex);
                if (Log.IsDebugEnabled())
                    Log.Print($"{nameof(GetSessionStatus)}({nameof(sessionId)} = {sessionId}, {nameof(projectId)} = {projectId:B}, " + $"{nameof(testRunsStartIndex)} = {testRunsStartIndex?.ToString() ?? "<null>"}) => {result}");

                return result;
            }

            return null;
        }
    }
}
