/*
 * Describes the stored calendar summary table for the SQL layer. Each instance builds its own
 * SqlTable with the given alias prefix and one typed column expression per stored field. The data
 * access code combines these into select, insert and delete statements.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using IxbeDor.Insight.DBCore.SqlLayer;

    public sealed class CalcualtedCalendarTable
    {
        public const string TableName = "InsightCalculatedCalendar";

        /// <summary>
        /// Sets the alias prefix to "Calendar"; the other constructor takes the prefix from the
        /// caller.
        /// </summary>
        public CalcualtedCalendarTable()
            : this("Calendar")
        {
        }

        public CalcualtedCalendarTable(string alias)
        {
            this.Table = new SqlTable(TableName)
            {
                AliasPrefix = alias,
            };

            // Column names and types must match the database table: Id holds the calendar's Guid,
            // and the two Total columns are integer counts.
            this.Id = this.Table.CreateColumn("Id", MetadataType.Guid);
            this.LastModifiedTime = this.Table.CreateColumn("LastModifiedTime", MetadataType.DateTime);
            this.FirstStartTime = this.Table.CreateColumn("FirstStartTime", MetadataType.DateTime);
            this.LastStartTime = this.Table.CreateColumn("LastStartTime", MetadataType.DateTime);
            this.LastEndTime = this.Table.CreateColumn("LastEndTime", MetadataType.DateTime);
            this.TotalDays = this.Table.CreateColumn("TotalDays", MetadataType.Int);
            this.TotalMinutes = this.Table.CreateColumn("TotalMinutes", MetadataType.Int);
        }


        public SqlTable Table { get; }

        public ITypedExpression<SqlColumn> Id { get; }

        public ITypedExpression<SqlColumn> LastModifiedTime { get; }

        public ITypedExpression<SqlColumn> FirstStartTime { get; }

        public ITypedExpression<SqlColumn> LastStartTime { get; }

        public ITypedExpression<SqlColumn> LastEndTime { get; }

        public ITypedExpression<SqlColumn> TotalDays { get; }
        
        public ITypedExpression<SqlColumn> TotalMinutes { get; }
    }
}
