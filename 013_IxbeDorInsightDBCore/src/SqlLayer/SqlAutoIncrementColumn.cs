/*
 * Renders an auto-increment column in one of three ways, depending on query type and database. On
 * a non-Oracle insert it renders nothing. In a select it renders the expression for the last
 * generated identity. Otherwise it renders the column name quoted by the query template.
 */
using System.Data;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public class SqlAutoIncrementColumn : SqlColumn
    {
        public SqlAutoIncrementColumn(
            SqlTable table,
            string name,
            DbType type = DbType.Object,
            bool nullable = true)
            : base(table, name, type, nullable)
        {
        }

        public SqlAutoIncrementColumn(
            SqlTable table,
            string name,
            DbType type,
            bool nullable,
            object defaultValue)
            : base(table, name, type, nullable, defaultValue)
        {
        }

        public override string GetSql(SqlQueryEnvironment environment)
        {
            Verify();
            // An empty result drops the column from the statement. SqlTextBuilder treats empty SQL
            // as skipped and removes the separator it wrote before it. Oracle inserts fall through
            // to the quoted name.
            if (environment.QueryType == SqlQueryType.Insert && environment.ConnectionInfo.DatabaseType != EDatabaseType.Oracle)
            {
                return "";
            }
            string columnname = DBManager.ConvertColumnName(environment.ConnectionInfo, Name);
            // In a select the output reads the last generated value rather than the column. MySql5
            // gets LAST_INSERT_ID(). Oracle gets currval of the table's sequence. Every other
            // database type falls through to SCOPE_IDENTITY().
            if (environment.QueryType == SqlQueryType.Select)
            {
                switch (environment.ConnectionInfo.DatabaseType)
                {
                    case EDatabaseType.MySql5:
                        return "LAST_INSERT_ID()";
                    case EDatabaseType.Oracle:
                        string seq = DBManager.GetOracleSequenceName(Table.Name);
                        return string.Format("\"{0}\".currval", seq);
                }
                return "SCOPE_IDENTITY()";
            }
            string nameQuoted = environment.SQLQueryTemplate.GetFormattedCreateFieldName(new ExternalQueryTemplateValue(
                environment.ConnectionInfo,
                string.Empty,
                string.Empty,
                columnname,
                false));
            // A star name keeps its star unquoted: any double-quoted copy of the name inside the
            // formatted text is replaced by a bare *.
            if (Name != null
                    && Name.Trim() == "*")
            {
                return nameQuoted.Replace(string.Format("\"{0}\"", Name), "*");
            }
            return nameQuoted;
        }
    }
}
