/*
 * Builds the text and parameter list of a SQL INSERT statement in one of three forms: rows from a
 * subquery (From), several literal rows (Rows), or a single row taken from the first row or from
 * Values. Constructors fix the target table and an optional column list. The Add methods fill the
 * query afterwards, and because the class also implements IEnumerable they can be used from a
 * collection initializer. GetSQL and GetParameters both choose the form in the same order: From
 * first, then Rows, then Values. GetSQL also writes the query type into the environment it is
 * given.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Represents an INSERT query: values, several rows or the result of a subquery.
    /// </summary>
    public sealed class Insert : SQLBaseQuery, ISQLQuery, IEnumerable
    {
        #region ISQLCodeContainer
        /// <summary>
        /// Double dispatch: hands this insert to the visitor's insert-specific method, and the
        /// generic overload below does the same while returning the visitor's context.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.VisitInsertValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            return visitor.VisitInsertValue(this, context);
        }
        #endregion

        #region fields
        /// <summary>
        /// Target columns in the order written into the column list; when empty, no column list is
        /// emitted at all.
        /// </summary>
        public List<SQLColumn> Columns { get; } = new List<SQLColumn>();
        /// <summary>
        /// Values of a single row, used only when From is null and Rows is empty.
        /// </summary>
        public List<ISQLExpression> Values { get; } = new List<ISQLExpression>();
        /// <summary>
        /// Literal rows; each inner list is one parenthesised VALUES tuple, and any row here makes
        /// Values ignored.
        /// </summary>
        public List<List<ISQLExpression>> Rows { get; } = new List<List<ISQLExpression>>();
        #endregion

        #region constructors
        /// <summary>
        /// Each column name is bound to the table resolved by GetTable; a null columns array simply
        /// leaves Columns empty.
        /// </summary>
        public Insert(string tableName, params string[] columns)
        {
            Table = GetTable(tableName);
            if (columns != null)
                Columns.AddRange(columns.Select(column => new SQLColumn(Table, column)));
        }

        /// <summary>
        /// The chained constructor runs first, so Table and Columns are already set when a null
        /// query is rejected.
        /// </summary>
        public Insert(string tableName, ISQLQuery query, params string[] columns)
            : this(tableName, columns)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            From = query;
        }

        /// <summary>
        /// Columns are validated before any is added. For example, [a, null, b] fails with "Column
        /// 1" because the index is zero-based.
        /// </summary>
        public Insert(SQLTable table, params SQLColumn[] columns)
        {
            if (table == null)
                throw new ArgumentNullException("table");
            Table = table;
            if (columns != null && columns.Any())
            {
                Tuple<SQLColumn, int> nullColumn = columns
                    .Select((item, index) => Tuple.Create(item, index))
                    .FirstOrDefault(item => item.Item1 == null);
                if (nullColumn != null)
                    throw new ArgumentException(string.Format("Column {0} is null.", nullColumn.Item2), "columns");
                // Ownership is tested by reference, so a column of an equal but separate SQLTable
                // instance is rejected.
                SQLColumn foreignColumn = columns.FirstOrDefault(item => !ReferenceEquals(item.Table, table));
                if (foreignColumn != null)
                    throw new ArgumentException(string.Format("Column \"{0}\" has an invalid table.", foreignColumn.Name), "columns");
                Columns.AddRange(columns);
            }
        }

        public Insert(SQLTable table, ISQLQuery query, params SQLColumn[] columns)
            : this(table, columns)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            From = query;
        }
        #endregion

        #region properties
        public SQLTable Table { get; }

        public ISQLQuery From { get; }
        #endregion

        #region adding
        /// <summary>
        /// Columns and values are matched by position, so AddColumn calls must follow the order of
        /// the values.
        /// </summary>
        public SQLColumn AddColumn(string columnName)
        {
            SQLColumn column = new SQLColumn(Table, columnName);
            Columns.Add(column);
            return column;
        }

        /// <summary>
        /// SQL objects typed as object are rejected here; they have to go through
        /// AddValue(ISQLExpression) rather than being wrapped as a constant.
        /// </summary>
        public void AddValue(object value)
        {
            if (value is ISQLCodeContainer)
                throw new ArgumentException(string.Format("Argument is ISQLCodeContainer: {0}.", value.GetType()), "value");
            Values.Add(new SQLConstant(value));
        }

        public void AddValue(DbType type, object value)
        {
            if (value is ISQLCodeContainer)
                throw new ArgumentException(string.Format("Argument is ISQLCodeContainer: {0}.", value.GetType()), "value");
            Values.Add(new SQLConstant(type, value));
        }

        public void AddValue(ISQLExpression expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            Values.Add(expression);
        }

        /// <summary>
        /// The sequence is copied with ToList, so later changes to the caller's collection do not
        /// reach the query.
        /// </summary>
        public void AddRow(IEnumerable<ISQLExpression> row)
        {
            if (row == null)
                throw new ArgumentNullException("row");
            Rows.Add(row.ToList());
        }

        /// <summary>
        /// Adds to Columns and Values together, which keeps their positions aligned.
        /// </summary>
        public void AddColumnAndValue(string columnName, DbType type, object value)
        {
            AddColumn(columnName);
            AddValue(type, value);
        }

        public void AddColumnAndValue(string columnName, ISQLExpression expression)
        {
            AddColumn(columnName);
            AddValue(expression);
        }

        /// <summary>
        /// Together with the IEnumerable implementation, these Add overloads let `{ e1, e2 }` fill
        /// Values and `{ row1, row2 }` fill Rows in an initializer.
        /// </summary>
        public void Add(ISQLExpression value)
        {
            AddValue(value);
        }

        public void Add(IEnumerable<ISQLExpression> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            AddRow(values);
        }

        /// <summary>
        /// Every inner sequence becomes its own row through AddRow, so a null inner sequence throws
        /// part-way through and leaves earlier rows added.
        /// </summary>
        public void Add(IEnumerable<IEnumerable<ISQLExpression>> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            foreach (IEnumerable<ISQLExpression> row in values)
                AddRow(row);
        }
        #endregion

        #region checks
        void Verify()
        {
            if (Table == null)
                throw new InvalidQueryException("Table is not specified in SQL INSERT query");
            // Any one of the three sources is enough for the query to pass.
            if (From == null && !Rows.Any() && !Values.Any())
                throw new InvalidQueryException("QUERY or VALUES is not specified in SQL INSERT query");
        }
        #endregion

        #region ISQLQuery Members
        /// <summary>
        /// Verification runs first, so an invalid query throws before the environment's QueryType
        /// is changed.
        /// </summary>
        public string GetSQL(QueryEnvironment environment)
        {
            Verify();
            environment.QueryType = EQueryType.Insert;
            SqlTextBuilder builder = new SqlTextBuilder(environment);
            builder.Text("INSERT INTO").Space().Sql((ISQLCodeContainer)Table);
            // Columns are joined with ", " inside one pair of parentheses, for example "INSERT
            // INTO T (a, b)".
            if (Columns.Any())
                builder.Space().OpenParenthesis().Sql((IEnumerable<ISQLCodeContainer>)Columns, ", ", false).CloseParenthesis();
            builder.NewLine();
            // A subquery source takes priority, and Rows and Values are then ignored.
            if (From != null)
                builder.Sql((ISQLCodeContainer)From);
            else
            {
                builder.Text("VALUES");
                int rowCount = Rows.Count;
                // With three rows the output is "VALUES", then each tuple on its own indented
                // line. Rows 0 and 1 end with ", " and the last row has no separator.
                if (rowCount > 1)
                {
                    // Disposing the indent scope restores the previous indentation once all rows
                    // are written.
                    using (builder.AddIndent())
                    {
                        for (int i = 0; i < rowCount; i++)
                        {
                            List<ISQLExpression> row = Rows[i];
                            builder.NewLine().OpenParenthesis().Sql((IEnumerable<ISQLCodeContainer>)row, ", ", false).CloseParenthesis();
                            if (i != rowCount - 1)
                                builder.Text(", ");
                        }
                    }
                }
                else
                {
                    // With exactly one row, that row is used; with no rows, Values supplies the
                    // single tuple, so "VALUES (1, 2)" stays on the same line.
                    List<ISQLExpression> row = Rows.FirstOrDefault() ?? Values;
                    builder.Space().OpenParenthesis().Sql((IEnumerable<ISQLCodeContainer>)row, ", ", false).CloseParenthesis();
                }
            }
            string sql = builder.ToString();
            // In no-logging mode DBManager receives the finished text and whether it is a subquery
            // insert, and its result replaces the plain SQL.
            if (environment.NoLogging)
            {
                bool fromQuery = From != null;
                return DBManager.CreateNoLoggingOptionForInsert(environment.ConnectionInfo, sql, fromQuery);
            }
            return sql;
        }

        /// <summary>
        /// Parameters are collected from the same source GetSQL renders, so the two stay
        /// consistent.
        /// </summary>
        public List<SQLParameter> GetParameters()
        {
            if (From != null)
                return SQLHelper.GetParametersOrEmptyList(From);
            if (Rows.Any())
                return SQLHelper.GetParameters<ISQLExpression>(Rows);
            return SQLHelper.GetParameters<ISQLExpression>(Values);
        }
        #endregion

        #region IEnumerable
        /// <summary>
        /// The enumerator yields nothing; it exists only so that the type qualifies for
        /// collection-initializer syntax.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            yield break;
        }
        #endregion
    }
}
