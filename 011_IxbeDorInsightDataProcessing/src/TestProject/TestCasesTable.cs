/*
 * Describes the InsightTestCases database table for the SQL layer. The constructor registers each
 * column with its storage type, gives two of them a default, and exposes each one as a typed
 * column expression for building queries. Enum-valued fields such as Source, Kind and
 * ApplicationType are stored as short strings. TestCaseView takes its table name from TableName.
 */
namespace IxbeDor.Insight.DataProcessing.TestProject
{
    using IxbeDor.Insight.DataDefs.DataService.RequestConfigurations;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using DBCore.SqlLayer;

    public sealed class TestCasesTable: DbTableSchema
    {
        /// <summary>
        /// A non-null string capped at 50 characters, used for the enum-name columns. The nullable
        /// variant below is the same type with nullability switched on.
        /// </summary>
        public static MetadataType ShortNameType { get; } = MetadataType.String.WithLength(50);
        public static MetadataType ShortNullableNameType { get; } = ShortNameType.WithIsNullable(true);
        /// <summary>
        /// A nullable string capped at 255 characters, used for the name, view name, component name
        /// and component title columns.
        /// </summary>
        public static MetadataType LongNullableNameType { get; } = MetadataType.NullableString.WithLength(255);

        /// <summary>
        /// These defaults are enum member names stored as text. A row inserted without Kind or
        /// RequestSource therefore gets the name of TestCaseKind.Default or of
        /// EDataRequestSource.Unknown.
        /// </summary>
        private static readonly string KindDefaultValue = TestCaseKind.Default.ToString();
        private static readonly string RequestSourceDefaultValue = EDataRequestSource.Unknown.ToString();

        public const string TableName = "InsightTestCases";
        /// <summary>
        /// The parameterless form uses the alias TestCases.
        /// </summary>
        public TestCasesTable(): this("TestCases")
        {
        }

        public TestCasesTable(string alias): base(TableName, alias)
        {
            TestCaseId = AddColumn(nameof(TestCaseId), MetadataType.Guid);
            Name = AddColumn(nameof(Name), LongNullableNameType);
            Source = AddColumn(nameof(Source), ShortNameType);
            Kind = AddColumn(nameof(Kind), ShortNameType, new SqlConstant(KindDefaultValue));
            ApplicationType = AddColumn(nameof(ApplicationType), ShortNameType);
            RequestSource = AddColumn(nameof(RequestSource), ShortNameType, new SqlConstant(RequestSourceDefaultValue));
            ViewId = AddColumn(nameof(ViewId), MetadataType.NullableGuid);
            ViewName = AddColumn(nameof(ViewName), LongNullableNameType);
            ComponentId = AddColumn(nameof(ComponentId), MetadataType.NullableGuid);
            ComponentName = AddColumn(nameof(ComponentName), LongNullableNameType);
            ComponentTitle = AddColumn(nameof(ComponentTitle), LongNullableNameType);
            ComponentType = AddColumn(nameof(ComponentType), ShortNullableNameType);
            // Comment is the only nullable string column that gets no length here.
            Comment = AddColumn(nameof(Comment), MetadataType.NullableString);
        }

        public ITypedExpression<SqlColumn> TestCaseId { get; }
        public ITypedExpression<SqlColumn> Name { get; }
        public ITypedExpression<SqlColumn> Source { get; }
        public ITypedExpression<SqlColumn> Kind { get; }
        public ITypedExpression<SqlColumn> ApplicationType { get; }
        public ITypedExpression<SqlColumn> RequestSource { get; }
        public ITypedExpression<SqlColumn> ViewId { get; }
        public ITypedExpression<SqlColumn> ViewName { get; }
        public ITypedExpression<SqlColumn> ComponentId { get; }
        public ITypedExpression<SqlColumn> ComponentName { get; }
        public ITypedExpression<SqlColumn> ComponentTitle { get; }
        public ITypedExpression<SqlColumn> ComponentType { get; }
        public ITypedExpression<SqlColumn> Comment { get; }
    }
}
