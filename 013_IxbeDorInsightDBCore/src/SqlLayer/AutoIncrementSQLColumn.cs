/*
 * Defines an exception for invalid queries and a column whose SQL text depends on the query type
 * and database type. The column is left out of non-Oracle inserts, becomes a
 * last-generated-identity expression in selects, and is otherwise rendered through the query
 * template's field-name formatting.
 */
namespace IxbeDor.Insight.DBCore.SQLLayer
{
    using System;
    using System.Data;

    public class InvalidQueryException : Exception
    {
        public InvalidQueryException(string message) : base(message)
        {
        }

        public InvalidQueryException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }

    public class AutoIncrementSQLColumn : SQLColumn
    {
        public AutoIncrementSQLColumn(SQLTable table, string name) : base(table, name)
        {
        }

        public AutoIncrementSQLColumn(SQLTable table, string name, DbType type, bool canBeNull) : base(table, name, type, canBeNull)
        {
        }

        public AutoIncrementSQLColumn(SQLTable table, string name, DbType type) : base(table, name, type)
        {
        }

        public AutoIncrementSQLColumn(SQLTable table, string name, DbType type, bool canBeNull, object defaultValue) : base(table, name, type, canBeNull, defaultValue)
        {
        }

        public override string GetSQL(QueryEnvironment environment)
        {
            // Verify is called before any branch, so its checks also apply when the column ends up
            // omitted.
            this.Verify();
            // Non-Oracle inserts get an empty string for this column; Oracle inserts fall through
            // to the formatted name.
            if (((environment.QueryType == EQueryType.Insert) && (environment.ConnectionInfo.DatabaseType != EDatabaseType.Oracle)))
            {
                return "";
            }
            string name = DBManager.ConvertColumnName(environment.ConnectionInfo, base.Name);
            if (environment.QueryType == EQueryType.Select)
            {
                switch (environment.ConnectionInfo.DatabaseType)
                {
                    case EDatabaseType.MySql5:
                        return "LAST_INSERT_ID()";

                    case EDatabaseType.Oracle:
                        // Reads the current value of a sequence named SEQ_ plus the table name,
                        // e.g. table ORDERS gives "SEQ_ORDERS".currval.
                        return ("\"SEQ_" + base._table.Name + "\".currval");
                }
                // Every other database type gets SCOPE_IDENTITY().
                return "SCOPE_IDENTITY()";
            }
            string quotWrappedName = environment.SQLQueryTemplate.GetFormattedCreateFieldName(new ExternalQueryTemplateValue(name, String.Empty, string.Empty, environment.ConnectionInfo, false));
            if ((Name != null && Name.Trim() == "*"))
            {
                // For a wildcard name, the quoted "*" from the template is turned back into a bare
                // *.
                return quotWrappedName.Replace(String.Format("\"{0}\"", Name), "*");
            }
            return quotWrappedName;
        }
    }
}
