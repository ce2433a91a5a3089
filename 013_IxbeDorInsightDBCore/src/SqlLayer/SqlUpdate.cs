/*
 * Builds an UPDATE statement from SET pairs in Columns, optional joins, and a WHERE expression.
 * GetSql first validates through Verify. With no joins it emits a plain UPDATE. With joins it
 * picks a dialect form: UPDATE alias ... FROM ... joins for SQL Server, MERGE INTO ... USING ...
 * ON ... WHEN MATCHED THEN UPDATE for Oracle, and UPDATE table joins SET for MySQL. AppendSets and
 * AppendWhere are shared by all forms. Each form assigns environment.QueryType directly, so the
 * passed environment keeps that value after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public sealed class SqlUpdate : SqlBaseQuery, ISqlQuery, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
    {
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            visitor.VisitUpdateValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
            {
                throw new ArgumentNullException(nameof(visitor));
            }

            return visitor.VisitUpdateValue(this, context);
        }

        /// <summary>
        /// SET assignments in output order; nothing prevents the same column from being added
        /// twice.
        /// </summary>
        public IList<KeyValuePair<SqlColumn, ISqlExpression>> Columns { get; } =
            new List<KeyValuePair<SqlColumn, ISqlExpression>>();

        public IList<SqlJoin> Joins { get; } = new List<SqlJoin>();

        /// <summary>
        /// Starts as an empty expression, so WHERE is omitted until operands are added (tested
        /// through SqlHelper.IsEmpty).
        /// </summary>
        public SqlMathExpression Where { get; set; } = new SqlMathExpression();

        /// <summary>
        /// Goes through GetTable; a null name gives an unnamed table rather than an exception.
        /// </summary>
        public SqlUpdate(string table)
        {
            Table = GetTable(table);
        }

        /// <summary>
        /// The collections are optional; null leaves Columns and Joins empty and keeps the empty
        /// Where.
        /// </summary>
        public SqlUpdate(SqlTable table, IEnumerable<KeyValuePair<SqlColumn, ISqlExpression>> values = null,
            IEnumerable<SqlJoin> joins = null, IEnumerable<ISqlOperand> where = null)
        {
            Table = table ?? throw new ArgumentNullException(nameof(table));

            if (values != null)
            {
                Columns.AddRange(values);
            }

            if (joins != null)
            {
                Joins.AddRange(joins);
            }

            if (where != null)
            {
                // Reuses the sequence directly when it is already an ISqlOperand array; otherwise
                // it copies it with ToArray.
                Where = new SqlMathExpression(where as ISqlOperand[] ?? where.ToArray());
            }
        }

        public SqlTable Table { get; }

        /// <summary>
        /// Convenience for building entries of the values argument of the constructor.
        /// </summary>
        public static KeyValuePair<SqlColumn, ISqlExpression> Row(SqlColumn column, ISqlExpression expression)
        {
            return Pair.Create(column, expression);
        }

        public SqlColumn AddColumn(string columnName, ISqlExpression expression)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // Columns created by name are bound to this query's Table and typed as DbType.Object.
            var column = new SqlColumn(Table, columnName, DbType.Object, true);
            return AddColumn(column, expression);
        }

        public SqlColumn AddColumn(SqlColumn column, ISqlExpression expression)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof(column));
            }

            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            Columns.Add(new KeyValuePair<SqlColumn, ISqlExpression>(column, expression));

            return column;
        }

        /// <summary>
        /// Wraps the raw value in a SqlConstant of the given type and adds it as the SET
        /// expression.
        /// </summary>
        public SqlColumn AddColumn(string columnName, DbType type, object value)
        {
            return AddColumn(columnName, new SqlConstant(type, value));
        }

        private void Verify(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            if (Table == null)
            {
                throw new SqlLayerException("FROM table is not specified in SQL query");
            }

            // An UPDATE with no SET pairs is rejected with SqlLayerException.
            if (Columns == null || Columns.Count == 0)
            {
                throw new SqlLayerException("At least one column have to be specified for UPDATE query");
            }

            // Joins are allowed only for the databases listed in JoinIsSupported, so an
            // unsupported database fails here before any text is built.
            if (Joins.Any() && !JoinIsSupported(environment.ConnectionInfo.DatabaseType))
            {
                throw new SqlLayerException(
                    $"Update query with Joins isn't supported for database {environment.ConnectionInfo.DatabaseType}");
            }
        }

        public List<SqlParam> GetParameters()
        {
            // Parameters follow text order: SET values first in column order, then the WHERE
            // parameters when WHERE is not empty.
            var result = Columns.SelectMany(item => item.Value.GetParameters()).ToList();
            if (!SqlHelper.IsEmpty(Where))
            {
                result.AddRange(Where.GetParameters());
            }

            return result;
        }

        public string GetSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            Verify(environment);

            // With no joins, every database uses the same plain form.
            if (!Joins.Any())
            {
                return UpdateSimple(environment);
            }

            switch (environment.ConnectionInfo.DatabaseType)
            {
                case EDatabaseType.MS_SQL_Server:
                    return UpdateWithJoinMsSql(environment);
                case EDatabaseType.Oracle:
                    return UpdateWithJoinOracle(environment);
                case EDatabaseType.MySql5:
                    return UpdateWithJoinMySql(environment);
                default:
                    throw new SqlLayerException(
                        $"Update query with Joins isn't supported for database {environment.ConnectionInfo.DatabaseType}");
            }
        }

        private string UpdateSimple(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // The plain form renders under the Update query type, while the join forms below use
            // Select.
            environment.QueryType = SqlQueryType.Update;

            var builder = new SqlTextBuilder(environment);

            builder.Text("UPDATE ").Sql(Table).NewLine();

            AppendSets(builder, Columns);

            AppendWhere(builder);

            return builder.ToString();
        }

        private string UpdateWithJoinMsSql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            environment.QueryType = SqlQueryType.Select;
            var builder = new SqlTextBuilder(environment);
            var tableAlias = Table.GetAlias(builder.Environment);
            // SQL Server form: UPDATE names the alias, and the FROM clause that follows defines
            // that alias on the target table.
            builder.Text($"UPDATE {tableAlias}").NewLine();

            AppendSets(builder, Columns);

            builder.Text("FROM ").SqlWithAlias(Table).NewLine();

            if (Joins.Any())
            {
                using (builder.AddIndent())
                {
                    builder.Sql(Joins, Environment.NewLine).NewLine();
                }
            }

            AppendWhere(builder);

            return builder.ToString();
        }

        private string UpdateWithJoinOracle(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            // More than one join throws; Verify has already rejected the case of zero joins when
            // join-unsupported, and GetSql only reaches here with at least one join, so Single
            // succeeds.
            if (Joins.Count > 1)
            {
                throw new InvalidOperationException("Oracle UPDATE query supports only one join");
            }

            var singleJoin = Joins.Single();

            // Null when the join source is not a plain table; in that case the source is rendered
            // as a parenthesized subquery with its alias.
            var table = singleJoin.Source as SqlTable;

            environment.QueryType = SqlQueryType.Select;

            // Copies Columns into a new list of pairs, keeping each key and value unchanged and in
            // the same order.
            var columns =
                Columns.Select(item => new
                {
                    item,
                    key = item.Key
                }).Select(a => new
                {
                    a,
                    value = a.item.Value
                }).Select(a => Pair.Create(a.a.key, a.value)).ToList();

            var builder = new SqlTextBuilder(environment);

            // The target table name is written in double quotes with its alias, so Oracle keeps
            // the name's case as stored.
            builder.Text($"MERGE INTO \"{Table.Name}\" {Table.GetAlias(environment)}").NewLine();
            builder.Text("USING ");

            if (table != null)
            {
                builder.Text($"\"{table.Name}\" {singleJoin.Source.GetAlias(environment)}");
            }
            else
            {
                builder.Text("(").Sql(singleJoin.Source).Text(") ").Text(singleJoin.Source.GetAlias(environment));
            }

            builder.NewLine();
            // MERGE needs the join condition in parentheses after ON.
            builder.Text("ON (").Sql(singleJoin.Condition).Text(")").NewLine();
            builder.Text("WHEN MATCHED THEN UPDATE").NewLine();

            AppendSets(builder, columns);

            // A WHERE placed after the MERGE UPDATE SET clause limits which matched rows are
            // updated.
            AppendWhere(builder);

            return builder.ToString();
        }

        private string UpdateWithJoinMySql(SqlQueryEnvironment environment)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            environment.QueryType = SqlQueryType.Select;
            var builder = new SqlTextBuilder(environment);

            // MySQL form: the table with its alias and then the joins come before SET.
            builder.Text("UPDATE ").SqlWithAlias(Table).NewLine();

            if (Joins.Any())
            {
                using (builder.AddIndent())
                {
                    builder.Sql(Joins, Environment.NewLine).NewLine();
                }
            }

            AppendSets(builder, Columns);

            AppendWhere(builder);

            return builder.ToString();
        }

        /// <summary>
        /// Writes "SET" and then each pair as "key = value", with a comma after every pair but the
        /// last and a line break after each. Whether exactly one pair exists is passed to
        /// SpaceOrNewLine. Example: pairs A=1 and B=2 give "SET", then "A = 1," on one line and "B
        /// = 2" on the next.
        /// </summary>
        private static void AppendSets<TColumn, TValue>(SqlTextBuilder builder,
            IList<KeyValuePair<TColumn, TValue>> columns) where TColumn : ISqlCode
            where TValue : ISqlCode
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            builder.Text("SET").SpaceOrNewLine(columns.Count == 1);

            for (int i = 0; i < columns.Count; i++)
            {
                var pair = columns[i];
                builder.Sql(pair.Key);

                builder.Text(" = ");
                builder.Sql(pair.Value);

                if (i < columns.Count - 1)
                {
                    builder.Text(",");
                }

                builder.NewLine();
            }
        }

        private void AppendWhere(SqlTextBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (!SqlHelper.IsEmpty(Where))
            {
                builder.SqlSentence("WHERE ", Where);
            }
        }

        /// <summary>
        /// Lists the same three databases that GetSql handles with join-specific forms.
        /// </summary>
        private static bool JoinIsSupported(EDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case EDatabaseType.Oracle:
                case EDatabaseType.MS_SQL_Server:
                case EDatabaseType.MySql5:
                    return true;
                default:
                    return false;
            }
        }
    }
}
