using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    /// <summary>
    /// Represents SQL expression instructing DBMS to alter existing table.
    /// </summary>
    public sealed class SqlAlterTable : SqlBaseQuery, ISqlQuery
    {
        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor"/>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            // The visitor pattern here is double dispatch: the class picks its own visit method,
            // so a null visitor is rejected before dispatch rather than failing inside it.
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.VisitAlterTableValue(this);
        }

        ///<inheritdoc cref="ISqlLayerVisitable.AcceptVisitor{TContext}"/>
        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            return visitor.VisitAlterTableValue(this, context);
        }

        /// <summary>
        /// Gets columns used in ALTER TABLE statement.
        /// </summary>
        public IList<SqlColumn> Columns { get; } = new List<SqlColumn>();

        ///<summary>
        /// Creates instance of <see cref="SqlAlterTable"/> class.
        ///</summary>
        ///<param name="table">Table name.</param>
        ///<param name="operation">Column operation that should be performed.</param>
        ///<exception cref="ArgumentNullException">Output is a null reference.</exception>
        public SqlAlterTable(string table, SqlColumnOperation operation)
        {
            // GetTable is inherited and not shown here, so what it does with a null or empty name
            // is decided there, not by this constructor.
            Table           = GetTable(table);
            ColumnOperation = operation;
        }

        ///<summary>
        /// Creates instance of <see cref="SqlAlterTable"/> class.
        ///</summary>
        ///<param name="table">Table name.</param>
        ///<param name="operation">Column operation that should be performed.</param>
        ///<exception cref="ArgumentNullException">Output is a null reference.</exception>
        public SqlAlterTable(SqlTable table, SqlColumnOperation operation)
        {
            // Only this constructor rejects a null table outright; the string overload leaves the
            // check to GetTable and Verify.
            Table           = table ?? throw new ArgumentNullException("table");
            ColumnOperation = operation;
        }

        /// <summary>
        /// Creates instance of <see cref="SqlAlterTable"/> class.
        /// </summary>
        /// <param name="table">Table name.</param>
        /// <param name="operation">Column operation.</param>
        /// <param name="columns">Columns that should be altered.</param>
        /// <exception cref="ArgumentNullException">Output is a null reference.</exception>
        public SqlAlterTable(string table, SqlColumnOperation operation, params string[] columns) : this(table, operation)
        {
            if (columns != null)
            {
                foreach (string column in columns)
                {
                    // Columns given only by name get DbType.Object and are nullable, so they carry
                    // no usable type. That is enough for DROP, but not for ADD or MODIFY
                    // definitions.
                    Columns.Add(new SqlColumn(Table, column, DbType.Object, true));
                }
            }
        }

        /// <summary>
        /// Creates instance of <see cref="SqlAlterTable"/> class.
        /// </summary>
        /// <param name="table">Table name.</param>
        /// <param name="operation">Column operation.</param>
        /// <param name="columns">Columns that should be altered.</param>
        /// <exception cref="ArgumentException"><paramref name="columns"/> contains a null reference or SqlColumn
        /// specified has an invalid table.</exception>
        /// <exception cref="ArgumentNullException">Output is a null reference.</exception>
        public SqlAlterTable(SqlTable table, SqlColumnOperation operation, params SqlColumn[] columns) : this(table, operation)
        {
            if (columns != null)
            {
                foreach (SqlColumn column in columns)
                {
                    if (column == null)
                    {
                        throw new ArgumentException("One of columns is null", "columns");
                    }

                    // The check is by reference, not by name: a column built against an equal but
                    // separate SqlTable instance is rejected.
                    if (!ReferenceEquals(column.Table, Table))
                    {
                        throw new ArgumentException(
                            string.Format("One of columns has an invalid table: {0} instead of {1}.", column.Table?.ToString() ?? "<null>", Table), "columns");
                    }

                    Columns.Add(column);
                }
            }
        }

        /// <summary>
        /// Gets name of table to alter.
        /// </summary>
        public SqlTable Table { get; }

        /// <summary>
        /// Gets column operation.
        /// </summary>
        public SqlColumnOperation ColumnOperation { get; }

        /// <summary>
        /// Adds next column, that should be altered.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName)
        {
            return AddColumn(new SqlColumn (Table, columnName, DbType.Object, true));
        }

        /// <summary>
        /// Adds next column, that should be altered.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">SQL column type.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type)
        {
            return AddColumn(new SqlColumn(Table, columnName, type, true));
        }

        /// <summary>
        /// Adds next column, that should be altered.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">SQL column type.</param>
        /// <param name="canBeNull">Whether column can be null.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type, bool canBeNull)
        {
            return AddColumn(new SqlColumn(Table, columnName, type, canBeNull));
        }

        /// <summary>
        /// Adds next column, that should be altered.
        /// </summary>
        /// <param name="columnName">Column name.</param>
        /// <param name="type">SQL column type.</param>
        /// <param name="canBeNull">Whether column can be null.</param>
        /// <param name="defaultValue">Default column value.</param>
        /// <returns>Created <see cref="SqlColumn"/> instance.</returns>
        public SqlColumn AddColumn(string columnName, DbType type, bool canBeNull, object defaultValue)
        {
            return AddColumn(new SqlColumn(Table, columnName, type, canBeNull, defaultValue));
        }

        /// <summary>
        /// The public AddColumn overloads all return the column they add, so callers can go on to
        /// set Length or other properties on it.
        /// </summary>
        private SqlColumn AddColumn(SqlColumn column)
        {
            Columns.Add(column);

            return column;
        }

        /// <summary>
        /// Gets parameters
        /// </summary>
        public List<SqlParam> GetParameters()
        {
            return new List<SqlParam>();
        }

        private void Verify()
        {
            if (Table == null)
            {
                throw new SqlLayerException("Table is not specified in SQL query (ALTER TABLE)");
            }

            // An empty column list would produce ALTER TABLE with nothing after it, so it is
            // rejected before any text is built.
            if (!Columns.Any())
            {
                throw new SqlLayerException("At least one column have to be specified for ALTER TABLE query");
            }
        }
        /// <summary>
        /// Converts object to its SQL representation.
        /// </summary>
        /// <param name="environment"><see cref="SqlQueryEnvironment"/> for deferred SQL query generation.</param>
        /// <returns>SQL string.</returns>
        public string GetSql(SqlQueryEnvironment environment)
        {
            Verify();

            // GetSql sets QueryType on the shared environment, which later calls such as
            // Table.GetSql may read. It must come before the table name is rendered.
            environment.QueryType = SqlQueryType.Alter;
            var builder           = new StringBuilder();
            string tableName      = Table.GetSql(environment);
            builder.AppendLine(string.Format("ALTER TABLE {0}", tableName));
            var      connInfo        = environment.ConnectionInfo;
            switch (ColumnOperation)
            {
                case SqlColumnOperation.Add:
                    builder.AppendLine("ADD");

                    // Oracle lists added columns inside parentheses, while SQL Server and MySQL
                    // take them bare after ADD.
                    if (connInfo.DatabaseType == EDatabaseType.Oracle)
                    {
                        builder.Append("(");
                    }

                    SqlHelper.AddColumnsDefinition(builder, environment, Columns, "ADD");

                    if (connInfo.DatabaseType == EDatabaseType.Oracle)
                    {
                        builder.Append(")");
                    }

                    break;
                case SqlColumnOperation.Alter:
                    // Each engine uses its own keyword: Oracle uses MODIFY (...), MySQL uses
                    // MODIFY without parentheses, and the rest use ALTER COLUMN.
                    if (connInfo.DatabaseType == EDatabaseType.Oracle)
                    {
                        builder.Append("MODIFY (");
                    }
                    else if (connInfo.DatabaseType == EDatabaseType.MySql5)
                    {
                        builder.Append("MODIFY ");
                    }
                    else
                    {
                        builder.AppendLine("ALTER COLUMN");
                    }

                    SqlHelper.AddColumnsDefinition(builder, environment, Columns, "MODIFY");
                    if (connInfo.DatabaseType == EDatabaseType.Oracle)
                    {
                        builder.Append(")");
                    }

                    break;
                case SqlColumnOperation.Drop:
                    builder.AppendLine("DROP");

                    if (connInfo.DatabaseType == EDatabaseType.Oracle)
                    {
                        builder.Append("(");
                    }
                    else
                    {
                        builder.Append(" COLUMN ");
                    }

                    // The separator depends on the engine. For columns a, b: MySQL gives "DROP
                    // COLUMN a, DROP b", Oracle gives "DROP (a, b)", and others give "DROP COLUMN
                    // a, b".
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        builder.Append(Columns[i].GetSql(environment));

                        if (i != Columns.Count - 1)
                        {
                            if (connInfo.DatabaseType == EDatabaseType.MySql5)
                            {
                                builder.Append(", DROP ");
                            }
                            else
                            {
                                builder.Append(", ");
                            }
                        }
                    }

                    if (connInfo.DatabaseType == EDatabaseType.Oracle)
                    {
                        builder.Append(")");
                    }

                    break;
                case SqlColumnOperation.DropConstraint:
                    builder.AppendLine("DROP CONSTRAINT ");
                    // Only the first column's Name is used, as the constraint name, and any
                    // further columns are ignored. Verify guarantees that at least one is present.
                    builder.Append(Columns[0].Name);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return builder.ToString();
        }
    }
}
