/*
 * Runs one test-run session as a pipeline of up to three concurrent stages. First the requested
 * test cases are selected and each one is calculated into a TestRunResult. Next those results are
 * compared with the stored expected responses and turned into TestRun objects. Last, when the
 * session is to be saved, those runs are written out. Each stage reads the previous stage's
 * bounded BlockingCollection through a consuming enumerable and ends when that collection is
 * marked complete. Progress counters and test-run views build up on the shared args.State, and
 * separate completion and fault handlers log the outcome and release the registered session task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.Components.Map;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DataService;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;

using WcfDataService.Code;
using WcfDataService.Code.PdfHelpers;
using TaskArguments = IxbeDor.Insight.DataService.Code.TestProject.TestRunService.TaskArguments;
using TaskMetadata  = IxbeDor.Insight.DataService.Code.TestProject.TestRunService.TaskMetadata;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    internal sealed partial class TestRunService : IDisposable
    {
        /// <summary>
        /// Session entry point, taking all its inputs from args. It returns before building any
        /// collection or task when no test case is found, leaving the total at zero. After the
        /// stages finish and only if the session was not cancelled, it sends an email, and only
        /// when addresses are configured and the session was saved.
        /// </summary>
        private static void TestRunSessionTask(TaskArguments args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            // Explicit test case ids and test group ids are merged; when both lists are empty the
            // whole project is used.
            IReadOnlyCollection<TestCase> testCases = GetSessionTestCases(args.Project,
                                                                          args.Parameters.TestCasesToRun,
                                                                          args.Parameters.TestGroupsToRun,
                                                                          args.Log);
            
            int testCaseCount = testCases.Count;

            // The total is registered before any result exists, so progress counters added later
            // can be reported against it.
            args.State.AddTotal(testCaseCount);
            args.Log.Print($"Found {testCaseCount} test cases.");

            if (testCaseCount == 0)
                return;

            // Both collections are bounded to the case count, which holds the single result or run
            // each case yields. When no save stage drains testRuns, a smaller bound could block
            // ProcessTestRuns on Add for good.
            using (var testRunResults = new BlockingCollection<TestRunResult>(testCaseCount))
            using (var testRuns       = new BlockingCollection<TestRun>(testCaseCount))
            {
                // The first task to run. Run all test cases immediately.
                Task run = Task.Run(() => RunTestCases(args, testCases, testRunResults), args.CancellationToken)
                               .ContinueWith(_ => testRunResults.CompleteAdding(), args.CancellationToken);

                // Take all test run results and process them, creating test run objects.
                IEnumerable<TestRunResult> consumingResults = testRunResults.GetConsumingEnumerable(args.CancellationToken);
                // ContinueWith with default options runs after the antecedent whether it succeeded
                // or faulted, so CompleteAdding still ends the next stage's consuming loop. If the
                // token is cancelled, the continuation is cancelled instead and the consuming
                // enumerables stop through the same token.
                Task process = Task.Run(() => ProcessTestRuns(args, consumingResults, testRuns), args.CancellationToken)
                                   .ContinueWith(_ => testRuns.CompleteAdding(), args.CancellationToken);

                // A list, so the optional save stage can be appended before waiting.
                var tasks = new[] { run, process }.ToList();

                if (args.Parameters.SaveTestRunSession)
                {
                    // Take all created test runs and save them to repository.
                    IEnumerable<TestRun> consumingTestRuns = testRuns.GetConsumingEnumerable(args.CancellationToken);
                    // The save stage consumes test runs while ProcessTestRuns is still producing
                    // them, so saving overlaps calculation.
                    Task save = Task.Run(() => SaveTestRunSession(args, consumingTestRuns, null), args.CancellationToken);

                    tasks.Add(save);
                }

                // All stages must be finished before the using blocks dispose the collections;
                // disposing a BlockingCollection still being added to or consumed would make those
                // tasks fail.
                WaitTaskCancellation(tasks.ToArray(), args.CancellationToken, taskTitle: $"Wait all tasks for {"TestRunSessionId"} = {args.TestRunSessionId:B}", log: args.Log);
            }

            // if session has been cancelled, skip all subsequent tasks
            if (!args.CancellationToken.IsCancellationRequested)
            {
                // Email needs both a non-empty address list and a saved session; cancellation
                // skips it entirely.
                if (!string.IsNullOrEmpty(args.Parameters.EMailParameters.Addresses) && args.Parameters.SaveTestRunSession)
                    SendEMail(args.Services, args.SessionId, args.Project, args.TestRunSessionId, args.Parameters.EMailParameters, args.Log);
            }
        }

        /// <summary>
        /// Returns the union of the listed test cases and every case of the listed groups,
        /// deduplicated by id. Ids not found in storage are logged and skipped. For example, cases
        /// {A} and group G holding A and B give {A, B}. When both lists are empty, every TestCase
        /// document in storage is returned instead.
        /// </summary>
        private static IReadOnlyCollection<TestCase> GetSessionTestCases(
            Project                               project,
            IReadOnlyCollection<Guid>             testCases,
            IReadOnlyCollection<Guid>             testGroups,
            LogWriter                             log = null)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));
            if (testCases == null)
                throw new ArgumentNullException(nameof(testCases));
            if (testGroups == null)
                throw new ArgumentNullException(nameof(testGroups));

            var storage = project.Storage;

            // Load only requested test cases if any
            if (testCases.Count + testGroups.Count > 0)
            {
                // Comparing by id keeps a case listed both directly and through a group from
                // running twice.
                var hashSet = new HashSet<TestCase>(TestProjectService.TestCaseByIdEqualityComparer);

                foreach (Guid testCaseId in testCases)
                {
                    if (!storage.TryLoadDocument(testCaseId, out TestCase testCase))
                    {
                        log.Print($"Specified Test Case {testCaseId:B} not found in repository.");
                        // A missing test case is not fatal; the session runs with whatever was
                        // found.
                        continue;
                    }

                    hashSet.Add(testCase);
                }

                foreach (Guid testGroupId in testGroups)
                {
                    if (!storage.TryLoadDocument(testGroupId, out TestGroup testGroup))
                    {
                        log.Print($"Specified Test Group {testGroupId:B} not found in repository.");
                        continue;
                    }

                    foreach (var testCaseReference in testGroup.TestCases)
                    {
                        // A group entry whose referenced document is not loaded aborts the whole
                        // selection rather than being skipped.
                        var testCase = testCaseReference.Document ?? throw new InvalidOperationException($"{nameof(testCaseReference.Document)} is null in {testCaseReference}.");
                        hashSet.Add(testCase);
                    }
                }

                // HashSet enumeration promises no particular order, so cases do not run in the
                // order they were listed.
                return hashSet;
            }

            // Reached only when neither test cases nor groups were specified.
            return storage.GetAllDocuments<TestCase>();
        }

        /// <summary>
        /// Fault handler for the session task. When the session is still registered in Tasks and
        /// the task carries an exception, that exception is flattened, logged and its message
        /// stored on the state. Otherwise only the details line is logged.
        /// </summary>
        private void TestRunSessionTaskFaulted(Task previousTask, TaskArguments args)
        {
            if (previousTask == null)
                throw new ArgumentNullException(nameof(previousTask));
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            var details = $"{nameof(TestRunSessionTaskFaulted)}, {"TestRunSessionId"} = {args.TestRunSessionId}";

            if (Tasks.TryGetValue(args.TestRunSessionId, out _) && previousTask.Exception != null)
            {
                // Flatten merges nested AggregateExceptions, such as those from continuations or
                // Parallel.ForEach, into one level, so the stored message comes from a single
                // aggregate.
                var exception = previousTask.Exception.Flatten();

                args.Log.PrintException(exception, details);
                args.State.SetException(exception.Message);
            }
            else
            {
                args.Log.Print(details);
            }
        }

        /// <summary>
        /// Completion handler: disposes the registered session task if it is still in Tasks,
        /// otherwise logs that it was not found, then marks the state finished and logs the final
        /// state.
        /// </summary>
        private void TestRunSessionTaskCompleted(TaskArguments args)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));

            if (Tasks.TryGetValue(args.TestRunSessionId, out var task))
                task.Dispose();
            else
                args.Log.Print($"{nameof(TestRunSessionTaskCompleted)}: Session {args.TestRunSessionId} not found.");

            // Marked finished before the state text is built, so the logged state already shows
            // completion.
            args.State.SetFinished();

            // The state string is built only when one of the two logs is enabled; otherwise an
            // empty string is logged.
            var state = args.Log.IsEnabled() || args.ServiceLog.IsEnabled() ? args.State.ToString() : string.Empty;
            args.Log.End($"{nameof(TestRunSessionTaskCompleted)}, {"TestRunSessionId"} = {args.TestRunSessionId}, State = {state}");

            if (args.ServiceLog.IsInfoEnabled())
                args.ServiceLog.Print($"Session completed {"TestRunSessionId"} = {args.TestRunSessionId}, State = {state}");
        }

        #region Test Case Calculation

        /// <summary>
        /// Turns off per-definition logging and, only when the run parameter has a value, sets
        /// caching from it. For example, IsReadersCacheEnabled = false gives IgnoreCache = true. A
        /// null parameter leaves the definition's own IgnoreCache untouched.
        /// </summary>
        private static void PrepareDataDefinition(TaskArguments args, TestCase testCase, BaseComponent component, BaseDataDefinition definition)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (definition == null)
                throw new ArgumentNullException(nameof(definition));

            definition.IsLoggingEnabled = false;

            if (args.Parameters.IsReadersCacheEnabled != null)
                definition.IgnoreCache = !args.Parameters.IsReadersCacheEnabled.Value;
        }

        /// <summary>
        /// Each process filter goes through the ProcessConfiguration overload of PrepareRequest,
        /// which calls back here for that filter's own Filter, so nested filters are prepared
        /// recursively. States returned for filters are discarded.
        /// </summary>
        private static void PrepareProcessFilters(TaskArguments args, TestCase testCase, BaseComponent component, DimensionFilter filter)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            foreach (var processFilter in filter.ProcessFilters.WithCancellation(args.CancellationToken, 10))
                PrepareRequest(args, testCase, component, processFilter, isProcessFilter: true);
        }

        /// <summary>
        /// Only Map test cases alter the request; other kinds return None unchanged. For a metric
        /// Component, the component itself supplies the definition unless the request has a parent
        /// metric definition, in which case its RecordComponent does. Summary mode then sets two
        /// flags: TopNAggregateOthers gives ShowOthers only, SummaryOnly gives CalculateTotals
        /// only, AggregateOthers gives both, and any other mode clears both.
        /// </summary>
        private static TestRunResultState ApplyTestCaseKind(DataRequestConfiguration request, BaseComponent component, TestCaseKind testCaseKind)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (testCaseKind != TestCaseKind.Map)
                return TestRunResultState.None;

            if (component is Component metricComponent)
            {
                // This replaces the request's stored ComponentDefinition, so later preparation
                // acts on the component's current definition.
                Component def = request.ParentMetricComponentDefinition == null ? metricComponent : metricComponent.RecordComponent;

                request.ComponentDefinition = def.DataDefinition;

                EShowSummaryMode summaryMode = request.ComponentDefinition.SummaryMode;
                request.ShowOthers         = summaryMode == EShowSummaryMode.TopNAggregateOthers || summaryMode == EShowSummaryMode.AggregateOthers;
                request.CalculateTotals    = summaryMode == EShowSummaryMode.SummaryOnly         || summaryMode == EShowSummaryMode.AggregateOthers;

                return TestRunResultState.None;
            }

            // A null component means lookup failed; any other type cannot serve a data request.
            return component == null ? TestRunResultState.SkippedComponentNotFound : TestRunResultState.SkippedUnsupportedComponent;
        }

        /// <summary>
        /// Process counterpart of the method above: for Map test cases the request's properties are
        /// filled from the process component, with the same skip states when the component is
        /// missing or of another type.
        /// </summary>
        private static TestRunResultState ApplyTestCaseKind(ProcessConfiguration request, BaseComponent component, TestCaseKind testCaseKind)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (testCaseKind != TestCaseKind.Map)
                return TestRunResultState.None;

            if (component is ProcessComponent processComponent)
            {
                request.FillPropertiesFromComponent(processComponent);
                return TestRunResultState.None;
            }

            return component == null ? TestRunResultState.SkippedComponentNotFound : TestRunResultState.SkippedUnsupportedComponent;
        }

        /// <summary>
        /// The kind is applied first because it can swap ComponentDefinition, and the next two
        /// steps must act on the definition that will actually be sent. A skip state is still
        /// returned after preparation; it is CalculateTestCase that then makes no call.
        /// </summary>
        private static TestRunResultState PrepareRequest(TaskArguments args, TestCase testCase, BaseComponent component, DataRequestConfiguration request, bool isMap = false)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (testCase == null)
                throw new ArgumentNullException(nameof(testCase));
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            TestRunResultState result = ApplyTestCaseKind(request, component, testCase.Kind);
            PrepareDataDefinition(args, testCase, component, request.ComponentDefinition);
            PrepareProcessFilters(args, testCase, component, request.CommonFilters);

            // Every prepared request asks for its calculation log, including requests that are
            // later skipped.
            request.ReturnCalculationLog = true;

            return result;
        }

        /// <summary>
        /// With isProcessFilter set, the kind is not applied, so a nested filter keeps its own
        /// definition and never yields a skip state.
        /// </summary>
        private static TestRunResultState PrepareRequest(TaskArguments args, TestCase testCase, BaseComponent component, ProcessConfiguration request, bool isProcessFilter = false)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var result = isProcessFilter ? TestRunResultState.None : ApplyTestCaseKind(request, component, testCase.Kind);
            PrepareDataDefinition(args, testCase, component, request.ComponentDefinition);
            PrepareProcessFilters(args, testCase, component, request.Filter);

            request.ReturnCalculationLog = true;

            return result;
        }

        /// <summary>
        /// Only the map's shape request is prepared, through the data request overload; a map
        /// without one is skipped as an unsupported request.
        /// </summary>
        private static TestRunResultState PrepareRequest(TaskArguments args, TestCase testCase, BaseComponent component, MapParameter request)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            if (request.ShapeRequestConfiguration != null)
                return PrepareRequest(args, testCase, component, request.ShapeRequestConfiguration, isMap: true);

            return TestRunResultState.SkippedUnsupportedRequest;
        }

        /// <summary>
        /// Calculates one test case. The stored request is deep-cloned, prepared, and dispatched by
        /// source to the matching context method, and the whole span is timed. A source paired with
        /// a request of the wrong type, or a null request, throws. A skipped state leaves the
        /// response and statistics null in the result.
        /// </summary>
        private static TestRunResult CalculateTestCase(
            TaskArguments           args,
            CalculationContext      context,
            TestCase                testCase,
            ViewComponent           view,
            BaseComponent           component
        )
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            if (testCase == null)
                throw new ArgumentNullException(nameof(testCase));

            TestRunResultState testCaseState;
            IDataProcessingResponse response;

            var stopwatch = Stopwatch.StartNew();

            // Preparation mutates the request, so the clone keeps those changes off the stored
            // test case and off other runs of it.
            object request = testCase.Request == null ? null : CloneUtils.DeepClone(testCase.Request);

            switch (testCase.Source)
            {
                case TestCaseSource.Component when request is DataRequestConfiguration dataRequestConfiguration:
                    testCaseState = PrepareRequest(args, testCase, component, dataRequestConfiguration);
                    // When the prepared state is a skip state, no calculation call is made and the
                    // response stays default (null).
                    response = IsSkipped(testCaseState) ? default : context.GetComponent(dataRequestConfiguration);
                    break;

                case TestCaseSource.Swimlane when request is ProcessConfiguration processConfiguration:
                    testCaseState = PrepareRequest(args, testCase, component, processConfiguration);
                    response = IsSkipped(testCaseState) ? default : context.GetSwimlane(processConfiguration);
                    break;

                case TestCaseSource.TrellisSwimlane when request is ProcessConfiguration processConfiguration:
                    testCaseState = PrepareRequest(args, testCase, component, processConfiguration);
                    response = IsSkipped(testCaseState) ? default : context.GetTrellisSwimlane(processConfiguration);
                    break;

                case TestCaseSource.ProcessChart when request is ProcessConfiguration processConfiguration:
                    testCaseState = PrepareRequest(args, testCase, component, processConfiguration);
                    response = IsSkipped(testCaseState) ? default : context.GetProcessChart(processConfiguration);
                    break;

                case TestCaseSource.TrellisProcessChart when request is ProcessConfiguration processConfiguration:
                    testCaseState = PrepareRequest(args, testCase, component, processConfiguration);
                    response = IsSkipped(testCaseState) ? default : context.GetTrellisProcessChart(processConfiguration);
                    break;

                case TestCaseSource.ProcessGrid when request is ProcessConfiguration processConfiguration:
                    testCaseState = PrepareRequest(args, testCase, component, processConfiguration);
                    response = IsSkipped(testCaseState) ? default : context.GetProcessGrid(processConfiguration);
                    break;

                case TestCaseSource.Map when request is MapParameter mapParameter:
                    testCaseState = PrepareRequest(args, testCase, component, mapParameter);
                    response = IsSkipped(testCaseState) ? default : context.GetMap(mapParameter);
                    break;

                default:
                    // Also reached when the stored request is null, since every case above needs a
                    // typed request.
                    throw new InvalidOperationException($"Unsupported request for source {testCase.Source}: {testCase.Request?.ToString() ?? "<null>"}.");
            }

            // The measured time covers cloning, preparation and calculation, not just the context
            // call.
            stopwatch.Stop();

            // The total time overwrites the value in the response's statistics; a skipped case has
            // no response to write to.
            if (response != null)
                response.CalculationStatistics.TotalCalculationTime = stopwatch.Elapsed;

            return new TestRunResult(testCase, view, component, response, response?.CalculationStatistics, testCaseState);
        }

        #endregion

        #region Test Suite Handling

        /// <summary>
        /// Returns defaultValue both when the dictionary is null and when the key is absent.
        /// </summary>
        private static TValue GetValueOrDefault<TKey, TValue>(IReadOnlyDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary != null && dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        /// <summary>
        /// Producer stage. A view/component cache is built once for all cases and one calculation
        /// context is shared by every calculation. Each case adds one result in order of checks:
        /// SkippedInvalid with the validator's message, SkippedComponentNotFound when no view holds
        /// the component, otherwise the calculated result. Add with the token throws once the
        /// session is cancelled.
        /// </summary>
        private static void RunTestCases(TaskArguments args, IReadOnlyCollection<TestCase> testCases, BlockingCollection<TestRunResult> testRunResults)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (testCases == null)
                throw new ArgumentNullException(nameof(testCases));
            if (testRunResults == null)
                throw new ArgumentNullException(nameof(testRunResults));

            var cache = TestProjectService.ViewComponentsCache(args.Project, testCases);

            if (args.Log.IsInfoEnabled())
                args.Log.Print($"Found {cache.ComponentCount} component(-s) in {cache.ViewCount} view(-s).");

            var context = CalculationContext.Create(args);

            // The execution timer starts here; ProcessTestRuns stops it when the session is not
            // saved.
            args.Log.StartTimer(ExecutionDurationTimerName);

            if (args.Parameters.IsParallel)
            {
                // The degree of parallelism comes from the service's test-run settings; the token
                // also lets Parallel.ForEach stop scheduling new cases after cancellation.
                int maxParallelJobCount = TestRunSettings.MaxDegreeOfParallelism(TestRunSettings.GetTestRunSettings(args.Services));
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = maxParallelJobCount, CancellationToken = args.CancellationToken };

                // Results are added from several threads, which BlockingCollection allows, and
                // arrive in completion order rather than input order. The shared context is used
                // concurrently here.
                Parallel.ForEach(testCases, parallelOptions, testCase =>
                {
                    if (!TestCaseValidator.IsValid(testCase, out var invalidError))
                    {
                        testRunResults.Add(new TestRunResult(testCase, default, default, default, default, TestRunResultState.SkippedInvalid, message: invalidError), args.CancellationToken);
                        return;
                    }

                    if (!TryFindTestComponentView(cache, testCase, out var view))
                        testRunResults.Add(new TestRunResult(testCase, default, default, default, default, TestRunResultState.SkippedComponentNotFound), args.CancellationToken);
                    else
                        testRunResults.Add(CalculateTestCase(args, context, testCase, view.View, view.Component), args.CancellationToken);
                });
            }
            else
            {
                foreach (TestCase testCase in testCases)
                {
                    if (!TestCaseValidator.IsValid(testCase, out var invalidError))
                    {
                        testRunResults.Add(new TestRunResult(testCase, default, default, default, default, TestRunResultState.SkippedInvalid, message: invalidError), args.CancellationToken);
                        continue;
                    }

                    if (!TryFindTestComponentView(cache, testCase, out var view))
                        testRunResults.Add(new TestRunResult(testCase, default, default, default, default, TestRunResultState.SkippedComponentNotFound), args.CancellationToken);
                    else
                        testRunResults.Add(CalculateTestCase(args, context, testCase, view.View, view.Component), args.CancellationToken);
                }
            }
        }

        /// <summary>
        /// Decides how a result compares with the expected responses. Null responses or a failed
        /// result give null, and a skipped result gives Skipped. With an expected text and a
        /// response, the result is ErrorOccurred if statistics flag an error, otherwise Identical
        /// or Different. An expected text without a response gives OriginalMissing.
        /// </summary>
        private static TestRunComparison? GetTestRunComparison(TestRunResult result, IReadOnlyDictionary<Guid, string> responses = null)
        {
            if (result == null)
                throw new ArgumentNullException(nameof(result));
            if (responses == null || result.IsFailed)
                return default;

            if (result.IsSkipped)
                return TestRunComparison.Skipped;

            if (responses.TryGetValue(result.TestCaseId, out string expectedResponseText))
            {
                if (result.Response != null)
                {
                    if (result.Statistics.IsErrorOccurred)
                        return TestRunComparison.ErrorOccurred;

                    // String equality is ordinal and case-sensitive, so one differing character or
                    // whitespace makes the run Different.
                    return result.ResponseText == expectedResponseText ? TestRunComparison.Identical : TestRunComparison.Different;
                }

                return TestRunComparison.OriginalMissing;
            }

            // ExpectedMissing means data was produced but no expected response was stored;
            // BothMissing means neither exists.
            return result.Response != null ? TestRunComparison.ExpectedMissing : TestRunComparison.BothMissing;
        }

        private static TestRun ProcessTestRun(
            TaskArguments                   args,
            TestRunResult                   result,
            IReadOnlyDictionary<Guid, string> responses = null
        )
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (result == null)
                throw new ArgumentNullException(nameof(result));

            CalculationStatistics statistics = result.Statistics;

            var comparison = GetTestRunComparison(result, responses);

            // Every call creates a new TestRunId. QueryDuration adds execution and reading time,
            // so 120 ms of execution plus 30 ms of reading gives 150 ms, while data processing and
            // total time are copied separately.
            return new TestRun
            {
                TestRunId            = Guid.NewGuid(),
                TestRunSessionId     = args.TestRunSessionId,
                TestCaseId           = result.TestCaseId,
                Response             = result.Response,
                QueryDuration        = statistics.QueryExecutionTime + statistics.QueryReadingTime,
                DataProcessingDuration = statistics.DataProcessingTime,
                TotalDuration        = statistics.TotalCalculationTime,
                Log                  = statistics.Log,
                RequestText          = statistics.Request,
                ResponseText         = result.ResponseText.Or(result.ExceptionMessage),
                Comparison           = comparison,
            };
        }

        /// <summary>
        /// Middle stage. Expected responses are loaded once from the predefined expected session,
        /// then each result is turned into a TestRun. Comparison counters update only for passed
        /// results. A view is recorded on the state and the run is passed on to the save stage. It
        /// ends when the run stage completes the results collection or when cancellation is seen.
        /// </summary>
        private static void ProcessTestRuns(TaskArguments args, IEnumerable<TestRunResult> results, BlockingCollection<TestRun> testRuns)
        {
            if (args == null)
                throw new ArgumentNullException(nameof(args));
            if (results == null)
                throw new ArgumentNullException(nameof(results));
            if (testRuns == null)
                throw new ArgumentNullException(nameof(testRuns));

            var predefinedExpectedResponses = GetExpectedResponses(args.Project, GlobalConstants.PredefinedExpectedTestRunSessionId, args.Log);
            
            args.Log.Print($"Found {predefinedExpectedResponses.Count} expected responses."); 

            foreach (TestRunResult result in results)
            {
                TestRun testRun = ProcessTestRun(args, result, predefinedExpectedResponses);

                // Three outcomes, ExpectedMissing, OriginalMissing and BothMissing, all add to one
                // missing counter; Skipped adds to none.
                if (result.IsPassed)
                {
                    switch (testRun.Comparison)
                    {
                        case TestRunComparison.Skipped: break;
                        case TestRunComparison.Identical: args.State.AddIdentical(1); break;
                        case TestRunComparison.Different: args.State.AddDifferent(1); break;
                        case TestRunComparison.ExpectedMissing: args.State.AddMissing(1); break;
                        case TestRunComparison.OriginalMissing: args.State.AddMissing(1); break;
                        case TestRunComparison.BothMissing: args.State.AddMissing(1); break;
                        case TestRunComparison.ErrorOccurred: args.State.AddErrorOccurred(1); break;
                    }
                }

                // The check comes after counting, so on cancellation the current result is counted
                // but neither recorded as a view nor passed on.
                if (args.CancellationToken.IsCancellationRequested)
                    break;

                // The view copies test case fields so it can be shown without the test case
                // document. The title is RequestTitle when set, otherwise the component's
                // appearance title, or null when the component is missing.
                var testRunView = new TestRunView
                {
                    TestRun = testRun,
                    TestCase = new TestCaseView
                    {
                        TestCaseId       = result.TestCase.Id,
                        Name             = result.TestCase.Name,
                        Source           = result.TestCase.Source,
                        Kind             = result.TestCase.Kind,
                        ApplicationType  = result.TestCase.ApplicatioinType,
                        RequestSource    = result.TestCase.RequestSource,
                        ViewId           = result.TestCase.ViewId,
                        ViewName         = result.View?.Name,
                        ComponentId      = result.TestCase.ComponentId,
                        ComponentName    = result.Component?.Name,
                        ComponentTitle   = string.IsNullOrEmpty(result.TestCase.RequestTitle) ? (result.Component == null ? null : TextDataProvider.GetTitleText(result.Component.ComponentAppearance)) : result.TestCase.RequestTitle,
                        ComponentType    = result.TestCase.ComponentType,
                        Comment          = result.TestCase.Comment,
                    }
                };

                args.State.AddTestRuns(testRunView);
                // Capacity equals the case count, so this Add cannot block even when no save stage
                // consumes the collection.
                testRuns.Add(testRun, args.CancellationToken);
            }

            // Without a save stage, the end of this loop is the end of session work, so the
            // execution timer started in RunTestCases stops here.
            if (!args.Parameters.SaveTestRunSession)
                StopSessionExecutionTimer(args);
        }

        #endregion
    }
}
