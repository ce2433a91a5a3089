/*
 * Maintains baseline test-run rows, which are the rows stored under the expected session id in the
 * test runs table, and flags other runs whose comparison state depends on them. There are two
 * entry points. UpdateExpectedResults works from in-memory run views, and UpdateSource copies from
 * runs already stored, selected by id. Each first updates the baseline rows, and when the affected
 * row count shows some are absent, it runs an insert that is built lazily. It then sets Comparison
 * to the changed value on other sessions' runs of the same test cases, with every statement
 * running in the transaction that QueryExecution.Retry passes in and committed only after the last
 * one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataProcessing;
using IxbeDor.Insight.DataProcessing.TestProject;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataService.Code.TestProject
{
	sealed partial class TestRunService : IDisposable
	{
		/// <summary>
		/// All statements are built once, before the connection opens, so every run of the
		/// transaction lambda executes the same objects.
		/// </summary>
		private void UpdateExpectedResults(Project project, IReadOnlyCollection<TestRunView> testRunViews)
		{
			if (testRunViews == null) throw new ArgumentNullException(nameof(testRunViews));
			// An empty collection returns before any SQL is built; this also spares
			// UpdateOtherResults from calling Single on zero session ids, which would throw.
			if (!Sequence.Any(testRunViews)) return;

			TestRunsTable testRunsTable = new TestRunsTable();
			// Each tuple pairs one view's update with its parameters and a lazy insert that reuses
			// those parameters, so an insert is built only for views whose baseline row is
			// missing.
			IEnumerable<(SqlUpdate update, IReadOnlyCollection<SqlParam> parameters, Lazy<SqlInsert> insert, TestRunView testRunView)> updates = GetTestRunsSql(testRunsTable, testRunViews);
			SqlUpdate updateOthers = UpdateOtherResults(project, testRunsTable, testRunViews);

			using (ConnectionContext context = QueryExecution.CreateConnectionContext(project, Log))
			{
				QueryExecution.Retry(context, transaction =>
				{
					foreach ((SqlUpdate update, IReadOnlyCollection<SqlParam> parameters, Lazy<SqlInsert> insert, TestRunView testRunView) in updates)
					{
						// Zero affected rows means no baseline row matched this view, so the
						// insert runs with the same parameters; for example, three views where one
						// has no baseline give three updates and one insert.
						if (QueryExecution.ExecuteNonQuery(transaction, update, parameters) == 0)
						{
							Log.Print($"Expected Test Run for Test Run {testRunView.TestRun.TestRunId:B} not found, create it.");
							QueryExecution.ExecuteNonQuery(transaction, insert.Value, parameters);
						}
					}

					// Runs after the upserts in the same transaction, so the flags and the new
					// baseline rows are committed together.
					QueryExecution.ExecuteNonQuery(transaction, updateOthers);
					QueryExecution.Commit(transaction);
				}, true);
			}
		}

		/// <summary>
		/// Builds, but does not run, an update that sets Comparison to ExpectedChangedValue on rows
		/// of the sources' test cases that belong to any session other than the expected one and
		/// the sources' own.
		/// </summary>
		private SqlUpdate UpdateOtherResults(Project project, TestRunsTable targetTable, IReadOnlyCollection<TestRunView> sources)
		{
			if (targetTable == null) throw new ArgumentNullException(nameof(targetTable));
			if (sources == null) throw new ArgumentNullException(nameof(sources));
			IEnumerable<Guid> caseIds = sources.Select(it => it.TestRun.TestCaseId);
			// Single requires every source to share one session id; views from two different
			// sessions throw InvalidOperationException.
			Guid sessionId = sources.Select(it => it.TestRun.TestRunSessionId).Distinct().Single();

			SqlUpdate update = new SqlUpdate(targetTable.Table, null, null, null)
			{
				Columns =
				{
					SetColumn(targetTable.Comparison, ExpectedChangedValue)
				}
			};

			// The list alternates operands and AND operators, which SqlExtensions.Math joins into
			// one WHERE expression.
			List<ISqlOperand> conditions = new List<ISqlOperand>();
			conditions.Add(
				SqlOperator.GetIn(
					targetTable.TestCaseId.Expression,
					caseIds,
					project.SourceId.DeployDatabaseType,
					false));
			conditions.Add(SqlExtensions.OpAnd);
			conditions.Add(
				SqlOperator.GetNotIn(
					targetTable.TestRunSessionId.Expression,
					new ISqlExpression[] { ExpectedTestRunSessionIdValue.Expression, sessionId.ToSqlConstant() }));
			conditions.Add(SqlExtensions.OpAnd);
			// Only rows whose Comparison is currently in
			// ComparisonValuesDependedOnExpectedResponse change; rows in any other state keep
			// their value.
			conditions.Add(
				SqlOperator.GetIn(
					targetTable.Comparison.Expression,
					ComparisonValuesDependedOnExpectedResponse,
					EDatabaseType.Unknown,
					false));
			update.Where = SqlExtensions.Math(conditions.ToArray());
			return update;
		}

		/// <summary>
		/// Promotes stored runs, given by TestRunId, to baseline: copies their request, response,
		/// log and durations onto the expected rows of the same test cases, inserting rows when
		/// needed, then applies GetComparisonSql's update and flags other sessions.
		/// </summary>
		private void UpdateSource(Project project, IReadOnlyCollection<Guid> testRunIds)
		{
			var targetTable = new TestRunsTable();
			var sourceTable = new TestRunsTable("Source");
			// The same partitioned lists feed every statement below, so they all select the same
			// source runs.
			List<SqlList> testRunsLists = SqlList.Partitions(testRunIds, project.SourceId.DeployDatabaseType).ToList();
			var (update, insert) = CreateUpdateWithInsert(project, targetTable, sourceTable, testRunsLists);

			SqlUpdate updateSource = GetComparisonSql(targetTable, testRunsLists);
			SqlUpdate updateOthers = CreateUpdate(project, targetTable, sourceTable, testRunsLists);

			using (ConnectionContext context = QueryExecution.CreateConnectionContext(project, Log))
			{
				QueryExecution.Retry(context, transaction =>
				{
					// One updated row per id is expected; any other affected count, for example 2
					// for 3 ids, triggers the insert.
					if (QueryExecution.ExecuteNonQuery(transaction, update) != testRunIds.Count)
					{
						Log.Print("Some expected Test Run not found, create it.");
						// The insert selects all listed source runs by TestRunId, with no
						// Comparison filter.
						QueryExecution.ExecuteNonQuery(transaction, insert.Value);
					}

					// Baseline rows are written first, then the comparison update, then the flags
					// on other sessions.
					QueryExecution.ExecuteNonQuery(transaction, updateSource);
					QueryExecution.ExecuteNonQuery(transaction, updateOthers);
					QueryExecution.Commit(transaction);
				}, true);
			}
		}
		
		/// <summary>
		/// The update writes expected-session rows with values from the source row joined on
		/// TestCaseId, and only for listed source runs whose Comparison is in
		/// ComparisonValuesAvailableForExpectedResponse.
		/// </summary>
		private (SqlUpdate, Lazy<SqlInsert>) CreateUpdateWithInsert(Project project, TestRunsTable targetTable, TestRunsTable sourceTable, IReadOnlyCollection<SqlList> testRunsLists)
		{
			if (targetTable == null) throw new ArgumentNullException(nameof(targetTable));
			if (sourceTable == null) throw new ArgumentNullException(nameof(sourceTable));
			SqlUpdate update = new SqlUpdate(targetTable.Table, null, null, null)
			{
				Columns =
				{
					SetColumn(targetTable.RequestText, sourceTable.RequestText),
					SetColumn(targetTable.Response, sourceTable.Response),
					SetColumn(targetTable.ResponseText, sourceTable.ResponseText),
					SetColumn(targetTable.Log, sourceTable.Log),
					SetColumn(targetTable.QueryDuration, sourceTable.QueryDuration),
					SetColumn(targetTable.DataProcessingDuration, sourceTable.DataProcessingDuration),
					SetColumn(targetTable.TotalDuration, sourceTable.TotalDuration),
				},
				Joins =
				{
					SqlJoin.Inner(
						sourceTable.Table,
						targetTable.TestCaseId.Expression,
						sourceTable.TestCaseId.Expression,
						false)
				}
			};
			update.Where = SqlExtensions.Math(new ISqlOperand[]
			{
				targetTable.TestRunSessionId.Expression,
				SqlExtensions.OpEqual,
				ExpectedTestRunSessionIdValue.Expression,
				SqlExtensions.OpAnd,
				SqlLayerExtensions.ToSqlMath(
					SqlOperator.GetIn(
						sourceTable.TestRunId.Expression, 
						testRunsLists, 
						false)),
				SqlExtensions.OpAnd,
				SqlLayerExtensions.ToSqlMath(
					SqlOperator.GetIn(
						sourceTable.Comparison.Expression, 
						ComparisonValuesAvailableForExpectedResponse,
						EDatabaseType.Unknown,
						false))
			});
			// Built only when Value is read, which happens only when UpdateSource's row count
			// falls short.
			Lazy<SqlInsert> insert = Lazy.Create(() => CreateExpectedInsert(project, targetTable, sourceTable, testRunsLists), false);
			return (update, insert);
		}

		/// <summary>
		/// Does the same flagging as UpdateOtherResults, but the test case ids and the excluded
		/// session ids come from subqueries over the listed source runs rather than from in-memory
		/// values.
		/// </summary>
		private SqlUpdate CreateUpdate(Project project, TestRunsTable targetTable, TestRunsTable sourceTable, IReadOnlyCollection<SqlList> testRunsLists)
		{
			if (targetTable == null) throw new ArgumentNullException(nameof(targetTable));
			if (sourceTable == null) throw new ArgumentNullException(nameof(sourceTable));
			if (testRunsLists == null) throw new ArgumentNullException(nameof(testRunsLists));
			SqlUpdate update = new SqlUpdate(targetTable.Table, null, null, null)
			{
				Columns =
				{
					SetColumn(targetTable.Comparison, ExpectedChangedValue)
				}
			};

			List<ISqlOperand> conditions = new List<ISqlOperand>(10);
			conditions.Add(
				SqlOperator.GetIn(
					targetTable.TestCaseId.Expression, 
					(ISqlExpression)SelectExpectedValue(
						project,
						sourceTable, 
						sourceTable.TestCaseId, 
						sourceTable,
						testRunsLists),
					false));
			conditions.Add(SqlExtensions.OpAnd);
			// This not-equal excludes the baseline itself, because the NOT IN below excludes only
			// the sessions of the listed source runs.
			conditions.Add(targetTable.TestRunSessionId.Expression);
			conditions.Add(SqlExtensions.OpNotEqual);
			conditions.Add(ExpectedTestRunSessionIdValue.Expression);
			conditions.Add(SqlExtensions.OpAnd);
			conditions.Add(SqlOperator.GetNotIn(
				targetTable.TestRunSessionId.Expression, 
				(ISqlExpression)SelectExpectedValue(
					project,
					sourceTable, 
					sourceTable.TestRunSessionId, 
					sourceTable,
					testRunsLists)));
			conditions.Add(SqlExtensions.OpAnd);
			conditions.Add(
				SqlOperator.GetIn(
					targetTable.Comparison.Expression, 
					ComparisonValuesDependedOnExpectedResponse,
					EDatabaseType.Unknown,
					false));
			update.Where = SqlExtensions.Math(conditions.ToArray());
			return update;
		}

		/// <summary>
		/// Baseline rows for the listed source runs, copied from them under the expected session id
		/// (the columns CreateUpdateWithInsert copies, the same insert form as GetTestRunsSql).
		/// </summary>
		private SqlInsert CreateExpectedInsert(Project project, TestRunsTable targetTable, TestRunsTable sourceTable, IReadOnlyCollection<SqlList> testRunsLists)
		{
			// Select columns map by position onto the insert columns: the expected session id
			// constant goes to TestRunSessionId, then TestCaseId through TotalDuration in the same
			// order, so a new column must go in both lists at the same position.
			var select = new SqlSelect(
				sourceTable.Table,
				new ISqlExpression[] { ExpectedTestRunSessionIdValue.Expression, sourceTable.TestCaseId.Expression, sourceTable.RequestText.Expression, sourceTable.Response.Expression, sourceTable.ResponseText.Expression, sourceTable.Log.Expression, sourceTable.QueryDuration.Expression, sourceTable.DataProcessingDuration.Expression, sourceTable.TotalDuration.Expression },
				null,
				null,
				SqlOperator.GetIn(sourceTable.TestRunId.Expression, testRunsLists, false),
				null,
				null);
			return new SqlInsert(targetTable.Table, select, targetTable.TestRunSessionId.Expression, targetTable.TestCaseId.Expression, targetTable.RequestText.Expression, targetTable.Response.Expression, targetTable.ResponseText.Expression, targetTable.Log.Expression, targetTable.QueryDuration.Expression, targetTable.DataProcessingDuration.Expression, targetTable.TotalDuration.Expression);
		}

		/// <summary>
		/// Returns a one-column subquery over the listed source runs for use in IN or NOT IN; every
		/// caller here passes the same instance as table and sourceTable.
		/// </summary>
		private ISqlQuery SelectExpectedValue(Project project, TestRunsTable table, ITypedExpression<ISqlExpression> expression, TestRunsTable sourceTable, IReadOnlyCollection<SqlList> testRunsLists)
		{
			var select = new SqlSelect(
				table.Table,
				new ISqlExpression[] { expression.Expression },
				null,
				null,
				SqlOperator.GetIn(
					sourceTable.TestRunId.Expression, 
					testRunsLists, 
					false),
				null,
				null);
			// For SQL Azure the plain select is used; other database types wrap the subquery in an
			// outer select that reads its columns by reference.
			if (project.SourceId.DeployDatabaseType == EDatabaseType.SqlAzure)
			{
				return select;
			}

			// The outer select re-exposes each inner column by reference, so the result still has
			// that single column.
			return new SqlSelect(
				select,
				select.Columns.Select(item => item.Reference(select)),
				null,
				null,
				null,
				null,
				null);
		}
	}
}
