/*
 * Supports running a project's test cases as a background task and storing what they produce.
 * TaskArguments bundles the inputs of one session and holds a TaskState. Worker code updates that
 * TaskState with thread-safe counters and TestRun entries, while callers poll it through GetState
 * for the counts plus the runs added since a given index. TaskMetadata pairs those arguments with
 * the running Task and its CancellationTokenSource, and CalculationContext forwards component data
 * requests under one ComponentToken. TestRunResult records one test case's outcome, GetTestRunsSql
 * and GetComparisonSql build the SQL that writes runs and marks comparisons, and
 * TestRunSessionExport ties a mail attachment to a file it deletes on disposal.
 */
namespace IxbeDor.Insight.DataService.Code.TestProject
{
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.DataDefs.Components;
    using IxbeDor.Insight.DataDefs.Components.Process;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DataService;
    using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DataProcessing.TestProject;
    using IxbeDor.Insight.DBCore.SqlLayer;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Threading;
    using System.Threading.Tasks;
    using WcfDataService.Code;

    internal sealed partial class TestRunService : IDisposable
    {
        #region SQL

        /// <summary>
        /// Pairs each source view with a deferred insert into targetTable; for every item the
        /// Update slot is null and the parameter list is empty, so only the Lazy insert carries
        /// SQL, built on first access to its Value. Because this method is not an iterator, the
        /// null checks below run at call time, while the Select runs each time the result is
        /// enumerated and creates fresh Lazy instances on each pass.
        /// </summary>
        internal static IEnumerable<(SqlUpdate Update, IReadOnlyCollection<SqlParam> Params, Lazy<SqlInsert> Insert, TestRunView Data)> GetTestRunsSql(TestRunsTable targetTable, IEnumerable<TestRunView> sources)
        {
            if (targetTable == null)
                throw new ArgumentNullException(nameof(targetTable));
            if (sources == null)
                throw new ArgumentNullException(nameof(sources));

            return sources.Select<TestRunView, (SqlUpdate Update, IReadOnlyCollection<SqlParam> Params, Lazy<SqlInsert> Insert, TestRunView Data)>(item =>
            {
                // The lambda captures item, so each Lazy builds the insert for its own run only
                // when asked, and an insert whose Value is never read is never built.
                var insert = new Lazy<SqlInsert>(() =>
                {
                    var sqlInsert = new SqlInsert(targetTable.Table);

                    // Each parameter is named after the column it fills, which keeps parameter
                    // names distinct within one statement.
                    sqlInsert.AddColumnAndValue(targetTable.TestRunSessionId.Expression.Name, new SqlParam(targetTable.TestRunSessionId.Expression.Name, item.TestRun.TestRunSessionId));
                    sqlInsert.AddColumnAndValue(targetTable.TestCaseId.Expression.Name, new SqlParam(targetTable.TestCaseId.Expression.Name, item.TestRun.TestCaseId));
                    // Durations are always measured (TimeSpan) and go in as whole milliseconds; a missing
                    // Comparison is written as SQL NULL rather than as a parameter.
                    sqlInsert.AddColumnAndValue(targetTable.QueryDuration.Expression.Name, TimeSpanExpression(item.TestRun.QueryDuration));
                    sqlInsert.AddColumnAndValue(targetTable.DataProcessingDuration.Expression.Name, TimeSpanExpression(item.TestRun.DataProcessingDuration));
                    sqlInsert.AddColumnAndValue(targetTable.TotalDuration.Expression.Name, TimeSpanExpression(item.TestRun.TotalDuration));
                    // Comparison is stored as the XML produced by
                    // TestRunUtils.TestRunComparisonToXml; the cast to ISqlExpression gives both
                    // branches of the conditional one common type.
                    sqlInsert.AddColumnAndValue(targetTable.Comparison.Expression.Name, item.TestRun.Comparison.HasValue ? new SqlParam(targetTable.Comparison.Expression.Name, TestRunUtils.TestRunComparisonToXml(item.TestRun.Comparison.Value)) : (ISqlExpression)SqlConstant.Null);

                    return sqlInsert;
                });
                // Update stays null and Params empty, so consumers of this tuple get statements
                // for the run only through Insert.
                return (null
                    , Array.Empty<SqlParam>()
                    , insert
                    , item);
            });
        }

        /// <summary>
        /// Builds one UPDATE that sets Comparison to IdenticalValue on rows of targetTable whose
        /// TestRunId is in testRunsLists and whose current Comparison is one of
        /// ComparisonValuesAvailableForExpectedResponse; rows holding any other comparison value
        /// keep it.
        /// </summary>
        internal static SqlUpdate GetComparisonSql(TestRunsTable targetTable, IReadOnlyCollection<SqlList> testRunsLists)
        {
            if (targetTable == null)
                throw new ArgumentNullException(nameof(targetTable));

            var sqlUpdate = new SqlUpdate(targetTable.Table);
            sqlUpdate.AddColumn(targetTable.Comparison.Expression, IdenticalValue);

            // The two IN conditions are joined with AND into one expression by Math(), so a row
            // must meet both to be changed.
            sqlUpdate.Where = new ISqlOperand[]
            {
                SqlLayerExtensions.ToSqlMath(SqlOperator.GetIn(targetTable.TestRunId.Expression, testRunsLists)),
                SqlExtensions.OpAnd,
                SqlLayerExtensions.ToSqlMath(SqlOperator.GetIn(targetTable.Comparison.Expression, ComparisonValuesAvailableForExpectedResponse))
            }.Math();

            return sqlUpdate;
        }

        #endregion

        #region Respoonses

        /// <summary>
        /// Maps a skip state to the text written into a response log. Only the three skipped states
        /// have text, and any other state throws ArgumentOutOfRangeException, so callers must pass
        /// skip states only.
        /// </summary>
        private static string GetResultLog(TestRunResultState resultState, Type componentType)
        {
            switch (resultState)
            {
                case TestRunResultState.SkippedComponentNotFound: return "Test Run skipped, because component not found or not specified in Test Case.";
                // When componentType is null, the interpolation leaves the type name empty rather
                // than throwing.
                case TestRunResultState.SkippedUnsupportedComponent: return $"Test Run skipped, because component type {componentType} is unsupported.";
                case TestRunResultState.SkippedUnsupportedRequest: return "Test Run skipped, because request has an invalid state.";

                default:
                    throw new ArgumentOutOfRangeException(nameof(resultState), resultState, string.Empty);
            }
        }

        /// <summary>
        /// Builds a default TResponse whose only content set here is the skip reason in
        /// CalculationStatistics.Log, so a new TResponse must expose a non-null
        /// CalculationStatistics. A null component is allowed and passes a null type to
        /// GetResultLog.
        /// </summary>
        private static TResponse GetEmptyResponse<TResponse>(TestRunResultState resultState, BaseComponent component) where TResponse : IDataProcessingResponse, new()
        {
            var result = new TResponse();
            result.CalculationStatistics.Log = GetResultLog(resultState, component?.GetType());
            return result;
        }

        #endregion

        /// <summary>
        /// Owns a mail attachment made from an export file and removes that file when disposed, so
        /// the file lasts only as long as the attachment.
        /// </summary>
        private sealed class TestRunSessionExport : IDisposable
        {
            /// <summary>
            /// Private, so instances come only from Create; a null or empty file name throws before
            /// the attachment is created, and log may be null.
            /// </summary>
            private TestRunSessionExport(string fileName, LogWriter log = null)
            {
                if (string.IsNullOrEmpty(fileName))
                    throw new ArgumentNullException(nameof(fileName));

                this.FileName = fileName;
                this.Log = log;
                this.Attachment = new Attachment(fileName);
            }

            #region Properties

            private string FileName { get; }
            private LogWriter Log { get; }

            public Attachment Attachment { get; }

            #endregion

            #region Methods

            public static TestRunSessionExport Create(string fileName, LogWriter log = null)
                => new TestRunSessionExport(fileName, log);

            #endregion

            #region IDisposable

            /// <summary>
            /// Disposes the attachment before deleting the file, so the attachment's own hold on
            /// the file is released first. Only IOException is caught and logged through Log; any
            /// other exception from File.Delete reaches the caller.
            /// </summary>
            public void Dispose()
            {
                this.Attachment.Dispose();
                try
                {
                    File.Delete(this.FileName);
                }
                catch (IOException ioEx)
                {
                    this.Log.PrintException(ioEx, $"Could not delete TestRun session export file {this.FileName}");
                }
            }

            #endregion
        }
        /// <summary>
        /// Holds one ComponentToken and one CommonDataProvider, so every data request made through
        /// an instance uses the same provider with the same session and project identity.
        /// </summary>
        private sealed class CalculationContext
        {
            private CalculationContext(ComponentToken token, CommonDataProvider provider)
            {
                this.ComponentToken = token ?? throw new ArgumentNullException(nameof(token));
                this.Provider = provider ?? throw new ArgumentNullException(nameof(provider));
            }

            #region Properties

            private ComponentToken ComponentToken { get; }
            private CommonDataProvider Provider { get; }

            #endregion

            #region Methods

            /// <summary>
            /// Builds the token from args.SessionId and args.Project.Id and resolves
            /// CommonDataProvider from args.Services; GetRequiredService throws when no such
            /// service is registered.
            /// </summary>
            public static CalculationContext Create(TaskArguments args)
            {
                if (args == null)
                    throw new ArgumentNullException(nameof(args));

                var token = new ComponentToken(args.SessionId, args.Project.Id);
                var data = args.Services.GetRequiredService<CommonDataProvider>();

                return new CalculationContext(token, data);
            }

            /// <summary>
            /// Each getter below passes its request, together with the shared token, to the
            /// matching provider method and returns the result unchanged.
            /// </summary>
            public ComponentData GetComponent(DataRequestConfiguration request)
                => this.Provider.GetComponentData(this.ComponentToken, request);
            public SwimlaneChartData GetSwimlane(ProcessConfiguration request)
                => this.Provider.GetSwimlaneData(this.ComponentToken, request);
            public TrellisSwimlaneChartData GetTrellisSwimlane(ProcessConfiguration request)
                => this.Provider.GetTrellisSwimlaneData(this.ComponentToken, request);
            public ProcessChartData GetProcessChart(ProcessConfiguration request)
                => this.Provider.GetProcessChartData(this.ComponentToken, request);
            public TrellisProcessChartData GetTrellisProcessChart(ProcessConfiguration request)
                => this.Provider.GetTrellisProcessChartData(this.ComponentToken, request);
            public ComponentData GetProcessGrid(ProcessConfiguration request)
                => this.Provider.GetProcessGridData(this.ComponentToken, request);
            public IxbeDor.Insight.DataDefs.Components.Map.MapData GetMap(IxbeDor.Insight.DataDefs.Components.Map.MapParameter request)
                => this.Provider.GetMapData(this.ComponentToken, request);

            #endregion
        }
        /// <summary>
        /// Shared progress of one test run session. Counters are changed with Interlocked, the two
        /// flags are stored as ints so they can be set atomically, and the TestRun collection is
        /// guarded by TestRunViewsSyncRoot. Worker code writes to it, while status queries read it
        /// through Save and ToString.
        /// </summary>
        internal sealed class TaskState
        {
            #region Properties

            private int _total;
            private int _passed;
            private int _failed;
            private int _skipped;
            private int _identical;
            private int _different;
            private int _missing;
            private int _errorOccurred;
            /// <summary>
            /// Marked volatile so that readers see a message written on another thread without
            /// taking a lock; the last call to SetException wins.
            /// </summary>
            private volatile string _exceptionMessage;
            /// <summary>
            /// _finished and _saved are counters used as flags: any value other than zero reads as
            /// true, so calling SetFinished or SetSaved a second time changes nothing that readers
            /// can see.
            /// </summary>
            private int _finished;
            private int _saved;

            public bool IsFinished => this._finished != 0;
            public bool IsSaved => this._saved != 0;

            private object TestRunViewsSyncRoot { get; } = new object();
            /// <summary>
            /// Created on the first AddTestRuns call, so null means no run has been added yet. It
            /// keeps insertion order, so the positions read by GetAllTestRuns and GetTestRunViews
            /// match the order in which runs were added.
            /// </summary>
            private OrderedDictionary<Guid, TestRunView> TestRunViews { get; set; }

            #endregion

            #region AddCounters
            /// <summary>
            /// Shared by all counters below; value defaults to 1 and can be any int, so a negative
            /// value lowers the counter.
            /// </summary>
            private static void Add(ref int field, int value = 1) => Interlocked.Add(ref field, value);
            public void AddTotal(int value = 1) => Add(ref this._total, value);
            public void AddPassed(int value = 1) => Add(ref this._passed, value);
            public void AddFailed(int value = 1) => Add(ref this._failed, value);
            public void AddSkipped(int value = 1) => Add(ref this._skipped, value);
            public void AddIdentical(int value = 1) => Add(ref this._identical, value);
            public void AddDifferent(int value = 1) => Add(ref this._different, value);
            public void AddMissing(int value = 1) => Add(ref this._missing, value);
            public void AddErrorOccurred(int value = 1) => Add(ref this._errorOccurred, value);
            #endregion

            #region Methods

            /// <summary>
            /// Adds a view keyed by its TestRunId under the lock. The dictionary is created lazily
            /// and sized from the current _total: for example, AddTotal(50) before the first add
            /// gives an initial capacity of 50.
            /// </summary>
            public void AddTestRuns(TestRunView item)
            {
                if (item == null)
                    throw new ArgumentNullException(nameof(item));

                lock (this.TestRunViewsSyncRoot)
                {
                    var testRunViews = this.TestRunViews;
                    if (testRunViews == null)
                        this.TestRunViews = testRunViews = new OrderedDictionary<Guid, TestRunView>(capacity: this._total);

                    testRunViews.Add(item.TestRun.TestRunId, item);
                }
            }

            private int GetTestRunsCount()
            {
                lock (this.TestRunViewsSyncRoot)
                    return this.TestRunViews?.Count ?? 0;
            }

            /// <summary>
            /// Returns the TestRun of each stored view in insertion order, in a new array filled
            /// under the lock; the TestRun objects are the stored instances, not copies.
            /// </summary>
            public TestRun[] GetAllTestRuns()
            {
                lock (this.TestRunViewsSyncRoot)
                {
                    var src = this.TestRunViews?.Values;
                    if (src == null)
                        return Array.Empty<TestRun>();

                    var srcCount = src.Count;
                    if (srcCount == 0)
                        return Array.Empty<TestRun>();

                    var result = new TestRun[srcCount];
                    for (var index = 0; index < srcCount; index++)
                        result[index] = src[index].TestRun;

                    return result;
                }
            }
            /// <summary>
            /// Returns copies of the views from startIndex onward, so a poller receives only the
            /// runs added since its previous position. Example: with 10 runs stored and startIndex
            /// 7, srcCount is 3 and the runs at positions 7, 8 and 9 come back; with startIndex 12,
            /// srcCount is -2 and the result is an empty array.
            /// </summary>
            private TestRunView[] GetTestRunViews(int startIndex)
            {
                if (startIndex < 0)
                    throw new ArgumentOutOfRangeException(nameof(startIndex), startIndex, null);

                TestRunView[] result;
                // Only the slice is taken under the lock; the copying below runs outside it, on
                // the local array.
                lock (this.TestRunViewsSyncRoot)
                {
                    var src = this.TestRunViews?.Values;
                    if (src == null)
                        return Array.Empty<TestRunView>();

                    var srcCount = src.Count - startIndex;
                    if (srcCount <= 0)
                        return Array.Empty<TestRunView>();

                    result = new TestRunView[srcCount];
                    for (var index = 0; index < srcCount; index++)
                        result[index] = src[startIndex + index];
                }

                // Each TestRun is rebuilt field by field, so the caller can change or serialize
                // the result without touching the stored runs; TestCase is still the same shared
                // reference.
                return Array.ConvertAll(result, item => new TestRunView
                {
                    TestCase = item.TestCase,
                    TestRun = new TestRun
                    {
                        TestRunId = item.TestRun.TestRunId,
                        TestRunSessionId = item.TestRun.TestRunSessionId,
                        TestCaseId = item.TestRun.TestCaseId,
                        QueryDuration = item.TestRun.QueryDuration,
                        DataProcessingDuration = item.TestRun.DataProcessingDuration,
                        TotalDuration = item.TestRun.TotalDuration,
                        Comparison = item.TestRun.Comparison,
                    }
                });
            }

            /// <summary>
            /// Looks up a single run by id. While no run has been added the dictionary is null, and
            /// the method falls through to return false with a null view.
            /// </summary>
            public bool TryGetTestRunView(Guid testRunId, out TestRunView testRunView)
            {
                lock (this.TestRunViewsSyncRoot)
                {
                    var testRunViews = this.TestRunViews;
                    if (testRunViews != null)
                        return testRunViews.TryGetValue(testRunId, out testRunView);
                }

                testRunView = null;
                return false;
            }

            /// <summary>
            /// Returns the stored views for the requested ids in the order of testRunIds. Ids that
            /// are not found are skipped, and an id listed twice yields its view twice. Null ids,
            /// an empty list, no stored runs or no matches all give an empty array, never null.
            /// </summary>
            public void TryGetTestRunViews(IEnumerable<Guid> testRunIds, out TestRunView[] testRunViews)
            {
                if (testRunIds == null)
                {
                    testRunViews = Array.Empty<TestRunView>();
                    return;
                }

                // The ids are materialized once, so the emptiness check and the loop do not
                // enumerate a lazy sequence twice, and Count can size the result list.
                var testRunIdsList = testRunIds as IReadOnlyCollection<Guid> ?? testRunIds.ToList();
                if (!testRunIdsList.Any())
                {
                    testRunViews = Array.Empty<TestRunView>();
                    return;
                }

                lock (this.TestRunViewsSyncRoot)
                {
                    var testRunViewsInt = this.TestRunViews;
                    if (testRunViewsInt == null)
                    {
                        testRunViews = Array.Empty<TestRunView>();
                        return;
                    }

                    // The list is created only on the first match, so a request in which no id
                    // matches allocates no list.
                    List<TestRunView> result = null;
                    foreach (var testRunId in testRunIdsList)
                    {
                        if (!testRunViewsInt.TryGetValue(testRunId, out var testRunView))
                            continue;

                        if (result == null)
                            result = new List<TestRunView>(testRunIdsList.Count);
                        result.Add(testRunView);
                    }
                    if (result == null || !result.Any())
                    {
                        testRunViews = Array.Empty<TestRunView>();
                        return;
                    }

                    testRunViews = result.ToArray();
                }
            }

            /// <summary>
            /// Stores only the message text; the counters are not touched, so errors are counted
            /// separately through AddErrorOccurred.
            /// </summary>
            public void SetException(string exceptionMessage)
                => this._exceptionMessage = exceptionMessage;
            public void SetFinished()
                => Interlocked.Increment(ref this._finished);
            public void SetSaved()
                => Interlocked.Increment(ref this._saved);

            /// <summary>
            /// Reads every counter and flag into one tuple for Save and ToString. Each field is
            /// read separately and not under a shared lock, so while workers are still running the
            /// values can come from slightly different moments.
            /// </summary>
            private (int Total, int Passed, int Failed, int Skipped, int Identical, int Difference, int Missing, int ErrorOccurred, string ExceptionMessage, bool IsFinished, bool IsSaved) GetState()
            {
                var identical = this._identical;
                var missing = this._missing;
                var differrent = this._different;
                var errorOccurred = this._errorOccurred;
                var passed = this._passed;
                var failed = this._failed;
                var skipped = this._skipped;
                var total = this._total;
                var exceptionMessage = this._exceptionMessage;
                var isFinished = this._finished != 0;
                var isSaved = this._saved != 0;

                return (total, passed, failed, skipped, identical, differrent, missing, errorOccurred, exceptionMessage, isFinished, isSaved);
            }

            /// <summary>
            /// Copies the current state into value. A null testRunsStartIndex leaves value.TestRuns
            /// null, while a number hands back the runs from that position. CanSaveTestRunSession
            /// is filled in only when the caller left it null, so a false set beforehand stays
            /// false.
            /// </summary>
            public void Save(TestRunSessionState value, int? testRunsStartIndex = default)
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                value.TestRuns = testRunsStartIndex != null ? this.GetTestRunViews(testRunsStartIndex.Value) : null;

                var (total, passed, failed, skipped, identical, difference, missing, errorOccurred, exceptionMessage, isFinished, isSaved) = this.GetState();

                value.Total = total;
                value.Passed = passed;
                value.Failed = failed;
                value.Skipped = skipped;
                value.Identical = identical;
                value.Different = difference;
                value.Missing = missing;
                value.ErrorOccurred = errorOccurred;
                value.ExceptionMessage = exceptionMessage;
                value.IsFinished = isFinished;
                // Example via TaskArguments.GetState: with SaveTestRunSession true, the property
                // starts null and becomes true until SetSaved is called, then false; with
                // SaveTestRunSession false, it starts false and stays false.
                if (value.CanSaveTestRunSession == null)
                    value.CanSaveTestRunSession = !isSaved;
            }

            /// <summary>
            /// Renders the statistics, exception message, both flags and the number of stored runs
            /// into one log string; the run count is read under the lock through GetTestRunsCount.
            /// </summary>
            public override string ToString()
            {
                var (total, passed, failed, skipped, identical, difference, missing, errorOccurred, exceptionMessage, isFinished, isSaved) = this.GetState();
                var statistics = TestRunStatistics.ToString(total, passed, failed, skipped, identical, difference, missing, errorOccurred);

                var log = LogBuilder.Create()
                    .Value("ExceptionMessage", exceptionMessage)
                    .Value(null, statistics)
                    .Value(nameof(this.IsFinished), isFinished)
                    .Value(nameof(this.IsSaved), isSaved)
                    .Value(nameof(this.TestRunViews), this.GetTestRunsCount(), value => $"{value} item(-s)");
                return log.ToString();
            }

            #endregion
        }
        /// <summary>
        /// Inputs of one test run task, fixed at construction. Services, project and state are
        /// required, a null parameters object is replaced with a default TestRunParameters, and
        /// both logs may be null.
        /// </summary>
        internal sealed class TaskArguments
        {
            public TaskArguments(Guid testRunSessionId, IServiceProvider services, Guid sessionId, Project project, TestRunParameters parameters, TaskState state, LogWriter serviceLog = null, LogWriter taskLog = null, CancellationToken cancellationToken = default)
            {
                this.TestRunSessionId = testRunSessionId;
                this.Services = services ?? throw new ArgumentNullException(nameof(services));
                this.SessionId = sessionId;
                this.Project = project ?? throw new ArgumentNullException(nameof(project));
                this.Parameters = parameters ?? new TestRunParameters();
                this.State = state ?? throw new ArgumentNullException(nameof(state));
                this.ServiceLog = serviceLog;
                this.Log = taskLog;
                this.CancellationToken = cancellationToken;
            }

            #region Properties
            public Guid TestRunSessionId { get; }
            public IServiceProvider Services { get; }
            public Guid SessionId { get; }
            public Project Project { get; }
            public TestRunParameters Parameters { get; }
            public TaskState State { get; }
            public LogWriter ServiceLog { get; }
            public LogWriter Log { get; }
            public CancellationToken CancellationToken { get; }
            /// <summary>
            /// Set once, in local time, when the arguments object is constructed.
            /// </summary>
            public DateTime Started { get; } = DateTime.Now;
            #endregion

            #region Methods
            /// <summary>
            /// Builds a fresh TestRunSessionState for a poll. CanSaveTestRunSession is preset to
            /// false when saving is not requested, and left null otherwise, so that TaskState.Save
            /// fills it in from whether the session was already saved.
            /// </summary>
            public TestRunSessionState GetState(int? testRunsStartIndex = default)
            {
                var result = new TestRunSessionState(this.TestRunSessionId)
                {
                    CanSaveTestRunSession = this.Parameters.SaveTestRunSession ? (bool?)null : false
                };
                this.State.Save(result, testRunsStartIndex);
                return result;
            }
            #endregion

            #region Overrides of Object
            public override string ToString() => this.State.ToString();
            #endregion
        }
        /// <summary>
        /// Binds a running task to its arguments and cancellation source, so the service can query
        /// its state, cancel it or release it; Dispose releases only the CancellationTokenSource,
        /// not the Task.
        /// </summary>
        internal sealed class TaskMetadata : IDisposable
        {
            public TaskMetadata(TaskArguments arguments, Task task, CancellationTokenSource cancellationTokenSource)
            {
                this.Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
                this.Task = task ?? throw new ArgumentNullException(nameof(task));
                this.CancellationTokenSource = cancellationTokenSource ?? throw new ArgumentNullException(nameof(cancellationTokenSource));
            }

            #region Properties
            public TaskArguments Arguments { get; }
            public Task Task { get; }
            public CancellationTokenSource CancellationTokenSource { get; }
            private bool IsDisposed { get; set; }
            #endregion

            #region Methods
            public TestRunSessionState GetState(int? testRunsStartIndex = default)
                => this.Arguments.GetState(testRunsStartIndex);
            #endregion

            #region Overrides of Object
            public override string ToString() => $"Project = {this.Arguments.Project.SourceId}, SessionId = {this.Arguments.SessionId}, IsDisposed = {this.IsDisposed}";
            #endregion

            #region IDisposable
            /// <summary>
            /// Marks the metadata disposed, logs the session id at info level, then disposes the
            /// cancellation source, after which that source can no longer be used to cancel.
            /// </summary>
            public void Dispose()
            {
                this.IsDisposed = true;

                var log = this.Arguments.ServiceLog;
                // The message string is built only when info logging is enabled on ServiceLog.
                if (log.IsInfoEnabled())
                    log.Print($"{nameof(TestRunService)}+{nameof(TaskMetadata)}::{nameof(Dispose)}({nameof(this.Arguments.TestRunSessionId)} = {this.Arguments.TestRunSessionId})");

                this.CancellationTokenSource.Dispose();
            }
            #endregion
        }
        /// <summary>
        /// Outcome of one test case run: the first constructor builds a computed or skipped result,
        /// the second builds a failure, and the two are told apart by ExceptionMessage and State.
        /// </summary>
        private sealed class TestRunResult
        {
            /// <summary>
            /// A skipped result (state) carries no response or statistics; message says why.
            /// </summary>
            public TestRunResult(TestCase testCase, ViewComponent view, BaseComponent component, object response, CalculationStatistics statistics, TestRunResultState state, string message = null)
            {
                this.TestCase = testCase ?? throw new ArgumentNullException(nameof(testCase));
                this.View = view;
                this.Component = component;
                // A null response is accepted only for a skipped state; for any other state it
                // throws ArgumentNullException.
                this.Response = response ?? (TestRunService.IsSkipped(state) ? null : throw new ArgumentNullException(nameof(response)));
                // The text form is built once, here, and only when the response implements
                // IDataProcessingResponse; any other response gets an empty string.
                this.ResponseText = this.Response is IDataProcessingResponse value ? ResultFormatter.ToLogString(value) : string.Empty;
                // Stores a clone of the statistics rather than the caller's instance. A skipped
                // result without statistics gets an empty CalculationStatistics, and any other
                // state without statistics throws.
                this.Statistics = statistics?.Clone() ?? (TestRunService.IsSkipped(state) ? new CalculationStatistics() : throw new ArgumentNullException(nameof(statistics)));
                this.State = state;
                // The empty exception message keeps IsFailed false for every result built by this
                // constructor.
                this.ExceptionMessage = string.Empty;
                this.Message = message ?? string.Empty;
            }
            /// <summary>
            /// Builds a failed result with no response and empty statistics; State is not assigned
            /// here and keeps the default value of TestRunResultState.
            /// </summary>
            public TestRunResult(TestCase testCase, ViewComponent view, BaseComponent component, string exceptionMessage)
            {
                this.TestCase = testCase ?? throw new ArgumentNullException(nameof(testCase));
                this.View = view;
                this.Component = component;
                this.Response = null;
                this.ResponseText = string.Empty;
                this.Statistics = new CalculationStatistics();
                // This check comes after the other fields are set, but a null or empty message
                // still throws before any object is returned, since a failed result is defined by
                // having a message.
                if (string.IsNullOrEmpty(exceptionMessage))
                    throw new ArgumentNullException(nameof(exceptionMessage));
                this.ExceptionMessage = exceptionMessage;
                this.Message = string.Empty;
            }

            #region Properties

            public TestCase TestCase { get; }
            public ViewComponent View { get; }
            public BaseComponent Component { get; }
            public Guid TestCaseId => this.TestCase.Id;
            public object Response { get; }
            public string ResponseText { get; }
            public CalculationStatistics Statistics { get; }
            public TestRunResultState State { get; }
            public string ExceptionMessage { get; }
            public string Message { get; }
            /// <summary>
            /// Passed means neither skipped nor failed, so a result that carries an exception
            /// message is never passed.
            /// </summary>
            public bool IsPassed => !this.IsSkipped && !this.IsFailed;
            public bool IsSkipped => TestRunService.IsSkipped(this.State);
            public bool IsFailed => !string.IsNullOrEmpty(this.ExceptionMessage);

            #endregion

            #region Methods

            #region Overrides of Object

            /// <summary>
            /// Returns the exception message, which is empty for results from the first
            /// constructor.
            /// </summary>
            public override string ToString() => this.ExceptionMessage;

            #endregion
            #endregion
        }
    }
}
