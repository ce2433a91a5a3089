/*
 * Describes the per-run table. The constructor registers each column with a metadata type and
 * exposes it as a typed column expression for building SQL. The parameterless constructor supplies
 * the alias "TestRuns". Each row refers to a session and a test case through Guid columns, and
 * TestRunSessionId has the same column name as in the session table.
 */
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	public sealed class TestRunsTable : DbTableSchema
	{
		public const string TableName = "InsightTestRuns";

		public TestRunsTable() : this("TestRuns")
		{
		}

		public TestRunsTable(string alias) : base(TableName, alias)
		{
			TestRunId = AddColumn(nameof(TestRunId), MetadataType.Guid);
			// The session and case ids use non-nullable Guid columns, so every run row carries
			// both.
			TestRunSessionId = AddColumn(nameof(TestRunSessionId), MetadataType.Guid);
			TestCaseId = AddColumn(nameof(TestCaseId), MetadataType.Guid);
			RequestText = AddColumn(nameof(RequestText), MetadataType.NullableString);
			ResponseText = AddColumn(nameof(ResponseText), MetadataType.NullableString);
			Log = AddColumn(nameof(Log), MetadataType.NullableString);

			// The three durations are non-nullable Int columns; nothing here states their unit.
			QueryDuration = AddColumn(nameof(QueryDuration), MetadataType.Int);
			DataProcessingDuration = AddColumn(nameof(DataProcessingDuration), MetadataType.Int);
			TotalDuration = AddColumn(nameof(TotalDuration), MetadataType.Int);
			// The response is kept as nullable binary next to ResponseText. Comparison uses the
			// short nullable name type from TestCasesTable.
			Response = AddColumn(nameof(Response), MetadataType.NullableBinary);
			Comparison = AddColumn(nameof(Comparison), TestCasesTable.ShortNullableNameType);
		}

		public ITypedExpression<SqlColumn> TestRunId { get; }
		public ITypedExpression<SqlColumn> TestRunSessionId { get; }
		public ITypedExpression<SqlColumn> TestCaseId { get; }
		public ITypedExpression<SqlColumn> RequestText { get; }
		public ITypedExpression<SqlColumn> ResponseText { get; }
		public ITypedExpression<SqlColumn> Log { get; }
		public ITypedExpression<SqlColumn> QueryDuration { get; }
		public ITypedExpression<SqlColumn> DataProcessingDuration { get; }
		public ITypedExpression<SqlColumn> TotalDuration { get; }
		public ITypedExpression<SqlColumn> Response { get; }
		public ITypedExpression<SqlColumn> Comparison { get; }
	}
}
