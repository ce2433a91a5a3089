/*
 * Nested helpers of TestRunService that build and run the SQL for storing expected test-run
 * responses, compute test-case results and filter session tasks. TestRunStatementFactory turns one
 * TestRunView into an UPDATE keyed by the expected session id and test case id, plus an INSERT
 * built only on demand. ExpectedResponseUpdate runs that update, falls back to the insert when
 * fewer rows change than expected, runs two follow-up updates and commits, all in one transaction.
 * ExpectedResponseInsert builds an INSERT ... SELECT that copies chosen runs from a source table
 * into the expected session. TestCaseCalculation resolves a test case's view and component through
 * ViewComponentsCache, computes a result, counts it in the shared state and queues it for a
 * consumer.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.Components;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

// ReSharper disable SuggestBaseTypeForParameter

namespace IxbeDor.Insight.DataService.Code.TestProject
{
    sealed partial class TestRunService : IDisposable
    {
        struct UpdateScope
        {
            public TestRunsTable sourceTable;
            /// <summary>
            /// Lists of test run ids; in ExpectedResponseInsert a collection of this type feeds an
            /// IN filter on TestRunId.
            /// </summary>
            public IReadOnlyCollection<SqlList> testRunsLists;
        }

        /// <summary>
        /// Holds statements prepared elsewhere; all fields must be set before Execute, which
        /// dereferences each of them.
        /// </summary>
        sealed class ExpectedResponseUpdate
        {
            public SqlUpdate update;
            public Lazy<SqlInsert> insert;
            public SqlUpdate updateSource;
            public SqlUpdate updateOthers;
            public StatementSession session;

            /// <summary>
            /// Runs the statements in a fixed order on the caller's transaction and commits it as
            /// the last step, so a failure in any earlier statement leaves nothing committed by
            /// this method.
            /// </summary>
            internal void Execute(ITransactionContext transaction)
            {
                // We need not a Scalar here, rather only a ChangesCount.
                // And if no Existing found - insert new Response and also update others
                if (QueryExecution.ExecuteNonQuery(transaction, update, null) != session.testRunViews.Count)
                {
                    // The update's affected-row count is compared with the number of views in the
                    // session; for example, 3 views but 2 changed rows means an expected row is
                    // missing, so the insert is run.
                    session.connection.Log.Print("Some expected Test Run not found, create it.");
                    // Reading insert.Value builds the SqlInsert on first access only, so the
                    // insert statement is created only when the counts differ.
                    QueryExecution.ExecuteNonQuery(transaction, insert.Value, null);
                }

                // The source and others updates run with null parameters, after the update/insert
                // step and in this order.
                SqlParam[] updateSourceParameters = null;

                QueryExecution.ExecuteNonQuery(transaction, updateSource, updateSourceParameters);

                SqlParam[] updateOthersParameters = null;

                QueryExecution.ExecuteNonQuery(transaction, updateOthers, updateOthersParameters);

                // The commit covers the update, the optional insert and both follow-up updates
                // together.
                QueryExecution.Commit(transaction);
            }
        }

        sealed partial class TestRunStatementFactory
        {
            /// <summary>
            /// Table the statements write into; it must be set before CreateStatements, which reads
            /// it for every column.
            /// </summary>
            public TestRunsTable targetTable;

            /// <summary>
            /// Returns the UPDATE, the four value parameters it references, a deferred INSERT using
            /// the same values, and the input view so the caller can match results back to it.
            /// </summary>
            internal (SqlUpdate, IReadOnlyCollection<SqlParam>, Lazy<SqlInsert>, TestRunView) CreateStatements(TestRunView testRunView)
            {
                if (testRunView is null)
                {
                    throw new ArgumentNullException(nameof(testRunView));
                }

                TestRun testRun = testRunView.TestRun;

                // Text, response and log values go through named parameters rather than inline
                // constants; each parameter is named after its target column, and the insert later
                // looks the parameters up by that name.
                SqlParam pRequestText = new SqlParam(targetTable.RequestText.Expression.Name, testRun.RequestText, DbType.String);
                // The response object is serialized to XML bytes and stored as binary; the result
                // may be null.
                byte[]? responseBytes = SerializeObjectToXml(testRun.Response);
                SqlParam pResponse = new SqlParam(targetTable.Response.Expression.Name, responseBytes, DbType.Binary);
                SqlParam pResponseText = new SqlParam(targetTable.ResponseText.Expression.Name, testRun.ResponseText, DbType.String);
                SqlParam pLog = new SqlParam(targetTable.Log.Expression.Name, testRun.Log, DbType.String);

                // Keyed by parameter name; if two of these columns shared a name, the collection
                // initializer would throw on the duplicate key.
                Dictionary<string, SqlParam> parameters = new Dictionary<string, SqlParam>(4)
                {
                    { pRequestText.Name, pRequestText },
                    { pResponse.Name, pResponse },
                    { pResponseText.Name, pResponseText },
                    { pLog.Name, pLog }
                };

                #pragma warning disable IDE0037
                // Durations are inlined as expressions rather than parameters. The WHERE matches
                // rows in the expected session (ExpectedTestRunSessionIdValue) with this run's
                // TestCaseId, so only that case's rows in that session change.
                SqlUpdate update = new SqlUpdate(targetTable.Table)
                {
                    Columns =
                    {
                        SetColumn(targetTable.RequestText, pRequestText),
                        SetColumn(targetTable.Response, pResponse),
                        SetColumn(targetTable.ResponseText, pResponseText),
                        SetColumn(targetTable.Log, pLog),
                        SetColumn(targetTable.QueryDuration, TimeSpanExpression(testRun.QueryDuration)),
                        SetColumn(targetTable.DataProcessingDuration, TimeSpanExpression(testRun.DataProcessingDuration)),
                        SetColumn(targetTable.TotalDuration, TimeSpanExpression(testRun.TotalDuration))
                    },
                    Where = SqlExtensions.Math
                    (
                        targetTable.TestRunSessionId.Expression,
                        SqlExtensions.OpEqual, ExpectedTestRunSessionIdValue.Expression,
                        SqlExtensions.OpAnd,
                        targetTable.TestCaseId.Expression,
                        SqlExtensions.OpEqual, testRun.TestCaseId.ToSqlConstant()
                    )
                };
                #pragma warning restore IDE0037

                //We need a lazy here as we have no way to update the Test Run Result status query returned rows >= 1, likewise we cannot insert when returned was = 0. So, we need to first try UPDATE, and we do INSERT when no rows affected.
                Lazy<SqlInsert> insert = Lazy.Create(() =>
                {
                    // Column order here must match the Values order below, one value for each of
                    // the 10 columns.
                    SqlColumn[] columnsToInsert = TypedExpression.Expressions<SqlColumn>(
                        targetTable.TestRunId,
                        targetTable.TestRunSessionId,
                        targetTable.TestCaseId,
                        targetTable.RequestText,
                        targetTable.Response,
                        targetTable.ResponseText,
                        targetTable.Log,
                        targetTable.QueryDuration,
                        targetTable.DataProcessingDuration,
                        targetTable.TotalDuration
                    );

                    SqlInsert insert = new SqlInsert(targetTable.Table, columnsToInsert)
                    {
                        Values =
                        {
                            Guid.NewGuid().ToSqlConstant(),
                            ExpectedTestRunSessionIdValue.Expression,
                            testRun.TestCaseId.ToSqlConstant(),
                            parameters[targetTable.RequestText.Expression.Name],
                            parameters[targetTable.Response.Expression.Name],
                            parameters[targetTable.ResponseText.Expression.Name],
                            parameters[targetTable.Log.Expression.Name],
                            TimeSpanExpression(testRun.QueryDuration),
                            TimeSpanExpression(testRun.DataProcessingDuration),
                            TimeSpanExpression(testRun.TotalDuration)
                        }
                    };

                    return insert;
                });

                // parameters.Values exposes the same SqlParam objects that the update and the
                // insert reference.
                return (
                    update,
                    parameters.Values,
                    insert,
                    testRunView
                );
            }
        }

        /// <summary>
        /// Fields must be set before Build; sourceTable supplies the rows, and testRunsLists picks
        /// which run ids are copied.
        /// </summary>
        sealed class ExpectedResponseInsert
        {
            public TestRunsTable targetTable;
            public TestRunsTable sourceTable;
            public IReadOnlyCollection<SqlList> testRunsLists;
            public StatementSession session;

            internal SqlInsert Build()
            {
                // Eleven target columns; the select items below map onto them by position, so both
                // lists must keep the same order.
                SqlColumn[] columnsToInsert = TypedExpression.Expressions<SqlColumn>
                (
                    targetTable.TestRunId,
                    targetTable.TestRunSessionId,
                    targetTable.TestCaseId,
                    targetTable.RequestText,
                    targetTable.Response,
                    targetTable.ResponseText,
                    targetTable.Log,
                    targetTable.QueryDuration,
                    targetTable.DataProcessingDuration,
                    targetTable.TotalDuration,
                    targetTable.Comparison
                );

                TestRunsTable testRunsExisting = new TestRunsTable("Existing");

                // The EXISTS subquery looks in a second TestRunsTable instance for a row in the
                // expected session whose TestCaseId equals the current source row's TestCaseId.
                SqlExists existsExistingResponse = testRunsExisting.Table.BuildExists
                (
                    new ISqlOperand[]
                    {
                        testRunsExisting.TestRunSessionId.Expression, SqlExtensions.OpEqual, TestRunService.ExpectedTestRunSessionIdValue.Expression,
                        SqlExtensions.OpAnd,
                        testRunsExisting.TestCaseId.Expression, SqlExtensions.OpEqual, sourceTable.TestCaseId.Expression
                    },
                    session.project.SourceId.DeployDatabaseType,
                    true
                );

                // Each selected row gets a fresh GUID made by SQL, the expected session id, the
                // source's case id, texts, response, log and durations, and a null Comparison. The
                // Where entries limit it to runs in testRunsLists whose Comparison is one of
                // ComparisonValuesAvailableForExpectedResponse, together with the
                // existsExistingResponse condition.
                SqlSelect sqlSelect = new SqlSelectBuilder
                {
                    Source = sourceTable.Table,
                    Items =
                    {
                        SqlExtensions.CreateGuid().Typed(MetadataType.Guid),
                        TypedExpression.ShadowCopy((TestRunService.ExpectedTestRunSessionIdValue)),
                        sourceTable.TestCaseId,
                        sourceTable.RequestText,
                        sourceTable.Response,
                        sourceTable.ResponseText,
                        sourceTable.Log,
                        sourceTable.QueryDuration,
                        sourceTable.DataProcessingDuration,
                        sourceTable.TotalDuration,
                        TypedExpression.ShadowCopy(SqlExtensions.Null.Typed(MetadataType.NullableString))
                    },
                    Where =
                    {
                        SqlOperator.GetIn(sourceTable.TestRunId.Expression, testRunsLists, negative: false),
                        new SqlExists[] { existsExistingResponse },
                        //fix for MED-1512 Executing a Test Run generates error when test case result is comparison is not available for expected response
                        SqlOperator.GetIn(sourceTable.Comparison.Expression, TestRunService.ComparisonValuesAvailableForExpectedResponse, EDatabaseType.UniversalSql, negative: false)
                    }
                }.ToSqlSelect();

                // Passing columnsToInsert maps the select items onto the target columns by
                // position.
                return new SqlInsert(targetTable.Table, sqlSelect, columnsToInsert);
            }
        }

        [Serializable]
        sealed class TaskSelectors
        {
            /// <summary>
            /// Pairs a task with its own Arguments, so later selectors read both from one value.
            /// </summary>
            internal TaskPair<TaskMetadata, TaskArguments> ToTaskPair(TaskMetadata item)
            {
                TaskArguments taskArg = item.Arguments;
                return new TaskPair<TaskMetadata, TaskArguments>(item, taskArg);
            }

            /// <summary>
            /// Projects a task to (session id, project id, test run session id, state); GetState is
            /// called with null.
            /// </summary>
            internal ValueTuple<Guid, Guid, Guid, TestRunSessionState> ToSessionInfo(TaskPair<TaskMetadata, TaskArguments> a)
            {
                return new ValueTuple<Guid, Guid, Guid, TestRunSessionState>(a.args.SessionId, a.args.Project.Id, a.args.TestRunSessionId, a.item.GetState(null));
            }
        }

        /// <summary>
        /// Fields must be set before Calculate; each call adds its result to the shared
        /// testRunResults and to the counters in args.State.
        /// </summary>
        sealed class TestCaseCalculation
        {
            public ViewComponentsCache components;
            public TaskArguments args;
            public CalculationContext context;
            public BlockingCollection<TestRunResult> testRunResults;

            internal void Calculate(TestCase testCase)
            {
                if (testCase is null)
                    throw new ArgumentNullException(nameof(testCase));

                IDataProcessingRequest? dataProcessingRequest = testCase.Request as IDataProcessingRequest;

                // Ids on the test case take precedence; a null one falls back to the request's id,
                // and only when the request is an IDataProcessingRequest. For example, a null
                // ViewId on the case and ViewId X on the request gives X.
                Guid? viewId = testCase.ViewId ?? dataProcessingRequest?.ViewId;
                Guid? componentId = testCase.ComponentId ?? dataProcessingRequest?.ComponentId;
                // Either returned object may be null when the cache holds no match.
                ValueTuple<ViewComponent?, BaseComponent?> components = this.components.Find(viewId, componentId);
                ViewComponent? viewComponent = components.Item1;
                BaseComponent? baseComponent = components.Item2;

                TestRunResult testRunResult;
                // Exceptions whose inner exception is an OperationCanceledException are not caught
                // and propagate; any other becomes a result that carries the exception text, so
                // one failing case does not stop the others.
                try
                {
                    testRunResult = TestRunService.CalculateTestCase(args, context, testCase, viewComponent, baseComponent);
                }
                catch (Exception exception) when (exception.InnerException is not OperationCanceledException)
                {
                    string exceptionText = LogWriter.GetExceptionText(exception);
                    testRunResult = new TestRunResult(testCase, viewComponent, baseComponent, exceptionText);
                }

                // Exactly one counter increases per call: failed wins over skipped, and anything
                // else counts as passed.
                if (testRunResult.IsFailed)
                {
                    args.State.AddFailed();
                }
                else if (testRunResult.IsSkipped)
                {
                    args.State.AddSkipped();
                }
                else
                {
                    args.State.AddPassed();
                }

                // After cancellation the result is still counted but not queued; Add also takes
                // the token, so it throws OperationCanceledException if cancellation comes while
                // it waits on a bounded collection.
                if (!args.CancellationToken.IsCancellationRequested)
                {
                    testRunResults.Add(testRunResult, args.CancellationToken);
                }
            }
        }

        struct ComponentScope
        {
            public BaseComponent component;
        }

        /// <summary>
        /// now is set once, so every check in one pass uses the same reference time.
        /// </summary>
        sealed class SessionExpiry
        {
            public DateTime now;

            internal bool IsExpired(TaskPair<TaskMetadata, TaskArguments> a)
            {
                // A session is expired only when its task has finished and more than
                // TestRunSessionLifetime has passed since it started; for example, with a
                // 60-minute lifetime, a completed task started 90 minutes before now is expired,
                // while a running task never is.
                return a.item.Task.IsCompleted && now - a.args.Started > TestRunService.TestRunSessionLifetime;
            }
        }

        enum TestRunResultState
        {
            /// <summary>
            /// None is the default (zero) value.
            /// </summary>
            None,
            SkippedComponentNotFound,
            SkippedUnsupportedComponent,
            SkippedUnsupportedRequest,

            // Names the service (012/035) reads
            Canceled,
            Completed,
            Faulted,
            SkippedInvalid,
            Waiting
        }
    }
}
