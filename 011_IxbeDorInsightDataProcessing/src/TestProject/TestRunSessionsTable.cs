/*
 * Describes the test run session table. The constructor registers each column with a metadata type
 * and keeps the returned typed column expression in a property for building SQL. TableName holds
 * the stored table name, and the parameterless constructor supplies the alias "TestRunSessions".
 * TestRunStatistics maps its counts onto this table's statistics columns by those properties'
 * names.
 */
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing.TestProject
{
	public sealed class TestRunSessionsTable : DbTableSchema
	{
		public const string TableName = "InsightTestRunSessions";

		public TestRunSessionsTable() : this("TestRunSessions")
		{
		}

		public TestRunSessionsTable(string alias) : base(TableName, alias)
		{
			// Column names come from nameof of the properties, so renaming a property renames its
			// column. The nameof-based DbMapping entries in TestRunStatistics follow that rename.
			TestRunSessionId = AddColumn(nameof(TestRunSessionId), MetadataType.Guid);
			// Name and version columns use the nullable text types defined on TestCasesTable, so
			// their definitions match that table's columns.
			Name = AddColumn(nameof(Name), TestCasesTable.LongNullableNameType);
			Created = AddColumn(nameof(Created), MetadataType.DateTime);
			InsightVersion = AddColumn(nameof(InsightVersion), TestCasesTable.ShortNullableNameType);
			AnalyticsVersion = AddColumn(nameof(AnalyticsVersion), TestCasesTable.ShortNullableNameType);
			Duration = AddColumn(nameof(Duration), MetadataType.Int);
			Log = AddColumn(nameof(Log), MetadataType.NullableString);
			IsParallel = AddColumn(nameof(IsParallel), MetadataType.Bool);
			IsReadersCacheEnabled = AddColumn(nameof(IsReadersCacheEnabled), MetadataType.NullableBool);

			// Statistics columns are nullable to match the nullable counts in TestRunStatistics,
			// where null means the value is not known yet.
			TotalCases = AddColumn(nameof(TotalCases), MetadataType.NullableInt);
			PassedCases = AddColumn(nameof(PassedCases), MetadataType.NullableInt);
			FailedCases = AddColumn(nameof(FailedCases), MetadataType.NullableInt);
			SkippedCases = AddColumn(nameof(SkippedCases), MetadataType.NullableInt);
			IdenticalCases = AddColumn(nameof(IdenticalCases), MetadataType.NullableInt);
			DifferentCases = AddColumn(nameof(DifferentCases), MetadataType.NullableInt);
			MissingCases = AddColumn(nameof(MissingCases), MetadataType.NullableInt);
			// This column has no "Cases" suffix. TestRunStatistics maps it with nameof of its own
			// ErrorOccurred property, which yields the same text.
			ErrorOccurred = AddColumn(nameof(ErrorOccurred), MetadataType.NullableInt);
		}

		public ITypedExpression<SqlColumn> TestRunSessionId { get; }
		public ITypedExpression<SqlColumn> Name { get; }
		public ITypedExpression<SqlColumn> Created { get; }
		public ITypedExpression<SqlColumn> InsightVersion { get; }
		public ITypedExpression<SqlColumn> AnalyticsVersion { get; }
		public ITypedExpression<SqlColumn> Duration { get; }
		public ITypedExpression<SqlColumn> Log { get; }
		public ITypedExpression<SqlColumn> IsParallel { get; }
		public ITypedExpression<SqlColumn> IsReadersCacheEnabled { get; }
		public ITypedExpression<SqlColumn> TotalCases { get; }
		public ITypedExpression<SqlColumn> PassedCases { get; }
		public ITypedExpression<SqlColumn> FailedCases { get; }
		public ITypedExpression<SqlColumn> SkippedCases { get; }
		public ITypedExpression<SqlColumn> IdenticalCases { get; }
		public ITypedExpression<SqlColumn> DifferentCases { get; }
		public ITypedExpression<SqlColumn> MissingCases { get; }
		public ITypedExpression<SqlColumn> ErrorOccurred { get; }
	}
}
