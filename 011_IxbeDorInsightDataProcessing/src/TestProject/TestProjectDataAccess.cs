/*
 * Reads test-run sessions and test runs from the project database and maps each row into document
 * models. Each query is built with SqlSelectBuilder. ApplyQueryParameters then adds optional
 * filters, ordering and paging, and the rows are read back by position. Both public GetTestRuns
 * overloads share one query path, and the e-mail overload turns its option into a filter delegate
 * for it. After reading, UpdateTotalCount infers a total row count when the paginated query did
 * not return one. Rows are read by position, so the order in which columns are added to the
 * builder must match the order of the reads in each loop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;
using IxbeDor.Insight.DBCore.SqlLayer;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
    /// <summary>
    /// Stateless apart from two lazily built mapping tables; every query opens and disposes its own
    /// connection.
    /// </summary>
    public static class TestProjectDataAccess
    {
        /// <summary>
        /// Maps TestRunSession JSON property names to database columns, built on first use.
        /// ApplyQueryParameters uses it to resolve filter and sort keys for session queries.
        /// </summary>
        private static Lazy<ReadOnlyDictionary<string, DbMapping>> TestRunSessionMappings { get; } =
            Lazy.Create(() => DbMappings.GetForJson(typeof(TestRunSession)));

        /// <summary>
        /// Same lookup for TestRunView, resolved against the runs table and, when joined, the test
        /// cases table.
        /// </summary>
        private static Lazy<ReadOnlyDictionary<string, DbMapping>> TestRunViewMappings { get; } =
            Lazy.Create(() => DbMappings.GetForJson(typeof(TestRunView)));

        /// <summary>
        /// Caps how many result rows WithLogging writes to the connection log per query.
        /// </summary>
        public const int MaxLoggedRows = 5;

        /// <summary>
        /// Passing a session id restricts the query to that id with Top 1, so SingleOrDefault
        /// yields the session or null when no row exists.
        /// </summary>
        public static TestRunSession? GetTestRunSession(Project project, Guid sessionId, LogWriter? log = null)
        {
            return GetTestRunSessionsCore(project, sessionId, log: log).Item1.SingleOrDefault();
        }

        /// <summary>
        /// Without a session id every session except the predefined expected one is returned. The
        /// second tuple item is a total count, null unless paging with CalculateTotalCount produced
        /// one.
        /// </summary>
        public static (IReadOnlyCollection<TestRunSession>, int?) GetTestRunSessions(Project project,
            Guid? sessionId = null, TestProjectQueryParameters? parameters = null, LogWriter? log = null)
        {
            return GetTestRunSessionsCore(project, sessionId, parameters, log);
        }

        private static (IReadOnlyCollection<TestRunSession>, int?) GetTestRunSessionsCore(Project project,
            Guid? sessionId = null, TestProjectQueryParameters? parameters = null, LogWriter? log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            using var _ = log.Begin(
                $"{nameof(TestProjectDataAccess)}::{nameof(GetTestRunSessions)}({nameof(project)}: [{project.SourceId}]"
                + $", {nameof(sessionId)}: {sessionId?.ToString() ?? "<null>"})");

            if (parameters != null && log.IsEnabled())
            {
                log!.Print($"Parameters:{Environment.NewLine}{parameters.ToLogString()}");
            }

            var table = new TestRunSessionsTable();

            // Top is 1 for a single-session lookup; otherwise -1 is passed.
            var builder = new SqlSelectBuilder
            {
                Source = table.Table,
                Top = sessionId != null ? 1 : -1,
            };

            // Added in the order the read loop consumes them: column 0 is the id and column 15 is
            // ErrorOccurred.
            builder.Items.Add(table.TestRunSessionId);
            builder.Items.Add(table.Name);
            builder.Items.Add(table.Created);
            builder.Items.Add(table.InsightVersion);
            builder.Items.Add(table.AnalyticsVersion);
            builder.Items.Add(table.Duration);
            builder.Items.Add(table.IsParallel);
            builder.Items.Add(table.IsReadersCacheEnabled);
            builder.Items.Add(table.TotalCases);
            builder.Items.Add(table.PassedCases);
            builder.Items.Add(table.FailedCases);
            builder.Items.Add(table.SkippedCases);
            builder.Items.Add(table.IdenticalCases);
            builder.Items.Add(table.DifferentCases);
            builder.Items.Add(table.MissingCases);
            builder.Items.Add(table.ErrorOccurred);

            // A given id is matched exactly. Without one, the predefined expected session is
            // excluded so listings contain only real sessions.
            builder.Where.Add(sessionId != null
                ? new ISqlOperand[] { table.TestRunSessionId.Expression, SqlExtensions.OpEqual, new SqlConstant(sessionId) }
                : new ISqlOperand[] { table.TestRunSessionId.Expression, SqlExtensions.OpNotEqual, new SqlConstant(GlobalConstants.PredefinedExpectedTestRunSessionId) });

            var select = builder.ToSqlSelect();

            // totalRowCountIndex is the column where the paginator placed a total-count value, or
            // null when it added none.
            var (selectWithParams, totalRowCountIndex) = ApplyQueryParameters(project, select, TestRunSessionMappings, parameters,
                table);

            var result = new List<TestRunSession>();
            int? totalRowCount = null;

            // Both the connection and the reader are disposed when the method returns, the reader
            // first.
            using var connection = QueryExecution.CreateConnectionContext(project, log);
            using var reader = QueryExecution.ExecuteReader(connection, selectWithParams).WithLogging(
                connection.Log,
                MaxLoggedRows);

            while (reader.Read())
            {
                // Each read post-increments the counter. The final statistics field uses the bare
                // index because nothing is read after it.
                var column = 0;

                var value = new TestRunSession
                {
                    TestRunSessionId = reader.GetTypedGuid(column++),
                    Name = reader.GetTypedNullableString(column++),
                    Created = reader.GetTypedDateTime(column++),
                    InsightVersion = reader.GetTypedNullableString(column++),
                    AnalyticsVersion = reader.GetTypedNullableString(column++),
                    Duration = TimeSpan.FromMilliseconds(reader.GetTypedInt(column++)),
                    Options =
                    {
                        IsParallel = reader.GetTypedBool(column++), IsReadersCacheEnabled =
                            reader.GetTypedNullableBool(column++)
                    },
                    Statistics =
                    {
                        Total = reader.GetTypedNullableInt(column++), Passed = reader.GetTypedNullableInt(column++),
                        Failed = reader.GetTypedNullableInt(column++), Skipped = reader.GetTypedNullableInt(column++),
                        Identical = reader.GetTypedNullableInt(column++), Different = reader.GetTypedNullableInt(column++),
                        Missing = reader.GetTypedNullableInt(column++), ErrorOccurred = reader.GetTypedNullableInt(column)
                    }
                };

                // The total is taken from the first row only; later rows are not consulted.
                if (totalRowCountIndex.HasValue && !totalRowCount.HasValue)
                {
                    totalRowCount = reader.GetTypedInt(totalRowCountIndex.Value);
                }

                result.Add(value);
            }

            // Fills the total from the page size when the query itself supplied none.
            totalRowCount = UpdateTotalCount(result, parameters, totalRowCount);

            return (result, totalRowCount);
        }

        /// <summary>
        /// Translates the e-mail option into a row filter and delegates to the full overload
        /// without request, response or log columns. The total count is discarded.
        /// </summary>
        public static IReadOnlyCollection<TestRunView> GetTestRuns(Project project, Guid testRunSessionId,
            TestCasesEMailOptions testCasesEMailOptions, IReadOnlyCollection<Guid> selectedTestCases,
            bool includeTestCases,
            bool isExpectedSession = false, LogWriter? log = null)
        {
            Func<TestRunsTable, TestCasesTable, ISqlOperand[]>? filter;

            switch (testCasesEMailOptions)
            {
                case TestCasesEMailOptions.Failed:
                    // Keeps runs whose comparison is null or differs from the stored text of
                    // Identical. The brackets keep the OR grouped when it is ANDed with the
                    // session condition.
                    filter = (testRuns, _) =>
                        new ISqlOperand[]
                        {
                            SqlExtensions.OpLeftBracket, testRuns.Comparison.Expression, SqlExtensions.OpIsNull,
                            SqlExtensions.OpOr, testRuns.Comparison.Expression, SqlExtensions.OpNotEqual,
                            new SqlConstant(TestRunComparison.Identical.ToString()), SqlExtensions.OpRightBracket
                        };

                    break;

                case TestCasesEMailOptions.Selected:
                    // An empty or missing selection returns an empty list without touching the
                    // database.
                    if (selectedTestCases == null || !Sequence.Any(selectedTestCases))
                    {
                        return Sequence.EmptyReadOnlyList<TestRunView>();
                    }

                    // Builds an IN list over the selected ids, phrased for the project's deploy
                    // database type.
                    filter = (testRuns, _) => SqlOperator.GetIn(testRuns.TestCaseId.Expression, selectedTestCases,
                        project.SourceId.DeployDatabaseType, false);

                    break;

                // Neither option restricts rows, so every run of the session is returned.
                case TestCasesEMailOptions.None:
                case TestCasesEMailOptions.All:
                    filter = null;
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(testCasesEMailOptions), testCasesEMailOptions, null);
            }

            // For an expected session, rows come from the predefined expected session, limited to
            // test cases whose run in testRunSessionId passes the filter. For example, with
            // Failed, a case that is non-identical in that session gets its expected-session run
            // returned.
            if (isExpectedSession)
            {
                var expectedRun = new TestRunsTable();

                var expectedSession =
                    new SqlMathExpression(new ISqlOperand[]
                            { expectedRun.TestRunSessionId.Expression, SqlExtensions.OpEqual, new SqlConstant(testRunSessionId) });
                
                var expectedFilter = filter != null
                    ? filter(expectedRun, null)
                    : null;

                // Subquery yielding the TestCaseId of every run in testRunSessionId, combined with
                // the option filter; it is embedded as an IN clause below.
                var expectedSelect = new SqlSelect(expectedRun.Table, new[] { expectedRun.TestCaseId.Expression }, null,
                    null, expectedSession.AndAdd(expectedFilter).Items);

                return GetTestRuns(project, GlobalConstants.PredefinedExpectedTestRunSessionId, includeTestRunDetails: false, includeTestCases,
                    filter: (testRuns, testCases) => new ISqlOperand[]
                        { testRuns.TestCaseId.Expression, SqlExtensions.OpIn, SqlExtensions.OpLeftBracket, expectedSelect, SqlExtensions.OpRightBracket }, log: log).Item1;
            }
            else
            {
                return GetTestRuns(project, testRunSessionId, includeTestRunDetails: false, includeTestCases, filter,
                    log: log).Item1;
            }
        }

        /// <summary>
        /// Returns the runs of one session, optionally with their request, response and log text
        /// and with joined test-case data. The caller-supplied filter and query parameters are
        /// ANDed onto the session condition.
        /// </summary>
        public static (IReadOnlyCollection<TestRunView> TestRuns, int? TotalCount) GetTestRuns(Project project, Guid testRunSessionId,
            bool includeTestRunDetails, bool includeTestCases,
            Func<TestRunsTable, TestCasesTable?, ISqlOperand[]?>? filter = null, TestProjectQueryParameters? parameters = null,
            LogWriter? log = null)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            using var _ = log.Begin(
                $"{nameof(TestProjectDataAccess)}::{nameof(GetTestRuns)}({nameof(project)}: {project.SourceId}, {nameof(testRunSessionId)}: {testRunSessionId:B}, " +
                $"{nameof(includeTestRunDetails)}: {includeTestRunDetails}, {nameof(includeTestCases)}: {includeTestCases}, ...)");

            if (parameters != null && log.IsEnabled())
            {
                log!.Print($"Parameters:{Environment.NewLine}{parameters.ToLogString()}");
            }

            var runs = new TestRunsTable();

            // These six columns always occupy positions 0 to 5 of each row.
            var builder = new SqlSelectBuilder
            {
                Source = runs.Table,
                Items =
                {
                    runs.TestRunId,
                    runs.TestCaseId,
                    runs.QueryDuration,
                    runs.DataProcessingDuration,
                    runs.TotalDuration,
                    runs.Comparison
                },
                Where = { new ISqlOperand[] { runs.TestRunSessionId.Expression, SqlExtensions.OpEqual, new SqlConstant(testRunSessionId) } }
            };

            // The detail columns take positions 6 to 8, pushing every test-case column three
            // places to the right.
            if (includeTestRunDetails)
            {
                builder.Items.Add(runs.RequestText);
                builder.Items.Add(runs.ResponseText);
                builder.Items.Add(runs.Log);
            }

            // When cases are not requested this stays null, and the filter delegate and schema
            // lookup receive null.
            var cases = includeTestCases ? new TestCasesTable() : null;

            if (includeTestCases)
            {
                // A left join keeps runs whose test case no longer exists; their case columns come
                // back as NULL.
                builder.Joins.Add(SqlJoin.Left(cases!.Table, runs.TestCaseId.Expression, cases.TestCaseId.Expression));

                // The joined TestCaseId is read only as a null check that tells whether a matching
                // case row exists.
                builder.Items.AddRange(new ITypedExpression<SqlColumn>[]
                {
                    cases.TestCaseId,
                    cases.Name,
                    cases.Source,
                    cases.Kind,
                    cases.ApplicationType,
                    cases.RequestSource,
                    cases.ViewId,
                    cases.ViewName,
                    cases.ComponentId,
                    cases.ComponentName,
                    cases.ComponentTitle,
                    cases.ComponentType,
                    cases.Comment
                });
            }

            // A null or empty operand array from the filter adds no condition.
            var filterResult = filter != null ? filter(runs, cases) : null;

            if (filterResult != null && filterResult.Any())
            {
                builder.Where.Add(filterResult);
            }

            var select = builder.ToSqlSelect();

            // Both tables are passed as schemas so parameter keys resolve against run or case
            // columns; cases may be null here.
            var (selectWithParams, totalRowCountIndex) = ApplyQueryParameters(project, select, TestRunViewMappings, parameters, runs, cases);

            var result = new List<TestRunView>();
            int? totalRowCount = null;

            using var connection = QueryExecution.CreateConnectionContext(project, log);
            using var reader = QueryExecution.ExecuteReader(connection, selectWithParams).WithLogging(
                connection.Log,
                MaxLoggedRows);

            while (reader.Read())
            {
                var column = 0;
                // Captured from the run row and reused for TestCase, because the joined id column
                // only serves the null check.
                Guid testCaseId;

                var value = new TestRunView
                {
                    TestRun = new TestRun
                    {
                        TestRunId = reader.GetTypedGuid(column++),
                        TestRunSessionId = testRunSessionId,
                        TestCaseId = testCaseId = reader.GetTypedGuid(column++),
                        QueryDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(column++)),
                        DataProcessingDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(column++)),
                        TotalDuration = TimeSpan.FromMilliseconds(reader.GetTypedInt(column++)),
                        Comparison = reader.GetTypedNullableEnumFromString<TestRunComparison>(column++),
                        RequestText = includeTestRunDetails ? reader.GetTypedNullableString(column++) : null,
                        ResponseText = includeTestRunDetails ? reader.GetTypedNullableString(column++) : null,
                        Log = includeTestRunDetails ? reader.GetTypedNullableString(column++) : null
                    },

                    TestCase = includeTestCases && !reader.IsDBNull(column++)
                        ? new TestCaseView
                        {
                            TestCaseId = testCaseId,
                            Name = reader.GetTypedNullableString(column++),
                            Source = (TestCaseSource)Enum.Parse(typeof(TestCaseSource), reader.GetTypedString(column++)),
                            Kind = (TestCaseKind)Enum.Parse(typeof(TestCaseKind), reader.GetTypedString(column++)),
                            ApplicationType = (EApplicationType)Enum.Parse(typeof(EApplicationType), reader.GetTypedString(column++)),
                            RequestSource = (EDataRequestSource)Enum.Parse(typeof(EDataRequestSource), reader.GetTypedString(column++)),
                            ViewId = reader.GetTypedNullableGuid(column++),
                            ViewName = reader.GetTypedNullableString(column++),
                            ComponentId = reader.GetTypedNullableGuid(column++),
                            ComponentName = reader.GetTypedNullableString(column++),
                            ComponentTitle = reader.GetTypedNullableString(column++),
                            ComponentType = reader.GetTypedNullableEnumFromString<EComponentType>(column++),
                            Comment = reader.GetTypedNullableString(column)
                        }
                        : null
                };

                // As for sessions, the total is read from the first row only.
                if (totalRowCountIndex.HasValue && !totalRowCount.HasValue)
                {
                    totalRowCount = reader.GetTypedInt(totalRowCountIndex.Value);
                }

                result.Add(value);
            }

            totalRowCount = UpdateTotalCount(result, parameters, totalRowCount);

            return (result, totalRowCount);
        }

        /// <summary>
        /// Adds filters, ordering and paging to an existing select and returns the resulting select
        /// with the index of the total-count column, if one was added. Filter and sort keys are
        /// resolved to columns through the mapping table across the given schemas.
        /// </summary>
        private static (SqlSelect, int?) ApplyQueryParameters(Project project, SqlSelect select,
            Lazy<ReadOnlyDictionary<string, DbMapping>> mappings, TestProjectQueryParameters? parameters, params IDbTableSchema?[] schemas)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (select == null)
            {
                throw new ArgumentNullException(nameof(select));
            }

            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }

            // With no parameters, or empty ones, the select is returned unchanged and no count
            // column is reported.
            if (parameters == null || parameters.IsEmpty)
            {
                return (select, null);
            }

            if (Sequence.Any(parameters.Filters))
            {
                var operands = FilterValueExtensions.BuildOperands(
                    item => DbMappings.FindMapping(mappings.Value, item, schemas), project.SourceId.DeployDatabaseType,
                    parameters.Filters);

                // Filter operands are ANDed into the existing WHERE clause of the select passed
                // in.
                select.Where.AndAdd(operands);
            }

            // Sort keys that resolve to no column are dropped rather than failing the query.
            var sort = parameters.Sorting
                .Select(item => new { item, column = DbMappings.FindMapping(mappings.Value, item.Key, schemas) })
                .Where(a => a.column != null)
                .Select(a => new SqlOrderBy(a.column!.Expression, a.item.Value.Direction()));

            // The paginator supplies the final select and, when CalculateTotalCount is set, the
            // position of the total-count column.
            return QueryPaginator.Paginate(select, parameters.Paging, sort, project.SourceId.DeployDatabaseType,
                parameters.CalculateTotalCount);
        }

        /// <summary>
        /// Derives a total when the query did not return one but paging is active and a count was
        /// requested. A page shorter than its size must be the last page, so total = StartIndex +
        /// rows read; for example, StartIndex 40, Size 20 and 7 rows give 47.
        /// </summary>
        private static int? UpdateTotalCount<T>(IReadOnlyCollection<T> values, TestProjectQueryParameters? parameters,
            int? totalRowCount)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            if (!totalRowCount.HasValue && parameters != null)
            {
                if (!parameters.Paging.IsEmpty && parameters.CalculateTotalCount)
                {
                    // A full page leaves the total null, because more rows may follow.
                    if (values.Count < parameters.Paging.Size)
                    {
                        totalRowCount = parameters.Paging.StartIndex + values.Count;
                    }
                }
            }

            return totalRowCount;
        }
    }
}
