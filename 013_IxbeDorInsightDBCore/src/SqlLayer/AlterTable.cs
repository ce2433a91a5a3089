/*
 * Builds the text of one ALTER TABLE statement. The statement either adds, modifies or drops the
 * columns held in Columns, or drops a named constraint, and its wording depends on the database
 * type in the environment's connection info. The constructors resolve the table and fix the
 * operation. Columns come from constructor arguments or from the AddColumn overloads, and all of
 * them are bound to the same Table. GetSQL first runs Verify, marks the environment as an Alter
 * query and then renders the clause for the stored operation. SQLHelper.AddColumnsDefinition
 * writes the column definitions for add and modify.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public sealed class AlterTable : SQLBaseQuery, ISQLQuery
    {
        private SQLTable _table;
        /// <summary>
        /// Fixed at construction. GetSQL switches on it, and a value outside the four handled cases
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        private readonly ESQLColumnOperation _operation;

        public readonly List<SQLColumn> Columns = new List<SQLColumn>();

        public AlterTable(string table, ESQLColumnOperation operation) : base()
        {
            Table = GetTable(table);
            _operation = operation;
        }

        /// <summary>
        /// Each name becomes a SQLColumn bound to Table, so the chained constructor must already
        /// have set the table.
        /// </summary>
        public AlterTable(string table, ESQLColumnOperation operation, params string[] columns): this(table, operation)
        {
            foreach (var column in columns)
            {
                Columns.Add(new SQLColumn(Table, column));
            }
        }

        public AlterTable(string table, ESQLColumnOperation operation, params SQLColumn[] columns) : this(table, operation)
        {
            Columns.AddRange(columns);
        }

        public SQLTable Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public string GetSQL(QueryEnvironment environment)
        {
            Verify();
            environment.QueryType = EQueryType.Alter;
            StringBuilder sqlBuilder = new StringBuilder();

            sqlBuilder.AppendLine(string.Format("ALTER TABLE {0}",Table.GetSQL(environment)));
            switch (_operation)
            {
                case ESQLColumnOperation.Add:
                    {
                        sqlBuilder.AppendLine("ADD");

                        // Oracle wraps the added column definitions in parentheses, giving ADD (
                        // ... ). Other databases get the bare list after ADD.
                        if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                        {
                            sqlBuilder.Append("(");
                        }

                        SQLHelper.AddColumnsDefinition(sqlBuilder, environment, Columns, "ADD");

                        if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                        {
                            sqlBuilder.Append(")");
                        }
                    }
                    break;
                case ESQLColumnOperation.Alter:
                    {
                        // The modify wording differs by database. Oracle gets MODIFY ( ... ) with
                        // the closing parenthesis added below, MySQL gets MODIFY with no
                        // parentheses, and every other database gets ALTER COLUMN on its own line.
                        if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                        {
                            sqlBuilder.Append("MODIFY (");
                        }
                        else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                        {
                            sqlBuilder.Append("MODIFY ");
                        }
                        else
                        {
                            sqlBuilder.AppendLine("ALTER COLUMN");
                        }

                        SQLHelper.AddColumnsDefinition(sqlBuilder, environment, Columns, "MODIFY");

						if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
						{
							sqlBuilder.Append(")");
						}
					}
                    break;
                // For columns a and b the output is DROP then (a, b) on Oracle, COLUMN a, DROP b
                // on MySQL, and COLUMN a, b elsewhere. The separator is written only between
                // columns, never after the last one.
                case ESQLColumnOperation.Drop:
                    {
                        sqlBuilder.AppendLine("DROP");

                        if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
                        {
                            sqlBuilder.Append("(");
                        }
                        else
                        {
                            sqlBuilder.Append(" COLUMN ");
                        }
                        for (var i = 0; i < Columns.Count; i++)
                        {
                            sqlBuilder.Append(Columns[i].GetSQL(environment));
                            if (i != Columns.Count - 1)
                            {
                                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                                {
                                    sqlBuilder.Append(", DROP ");
                                }
                                else
                                {
                                    sqlBuilder.Append(", ");
                                }
                            }
                        }
						if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
						{
							sqlBuilder.Append(")");
						}
					}
                    break;
                // Only the first entry's Name is written, as the constraint name. Verify has
                // already guaranteed at least one entry, and any further columns are ignored.
                case ESQLColumnOperation.Drop_Constraint:
                    {
                        sqlBuilder.AppendLine("DROP CONSTRAINT ");
                        sqlBuilder.Append(Columns[0].Name);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return sqlBuilder.ToString();
        }

        /// <summary>
        /// DDL text carries no bind values, so the list is always new and empty.
        /// </summary>
        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        public SQLColumn AddColumn(string columnName)
        {
            return AddColumn(new SQLColumn(Table, columnName));
        }

        /// <summary>
        /// Passes true for canBeNull. The three-argument overload sets it explicitly.
        /// </summary>
        public SQLColumn AddColumn(string columnName, System.Data.DbType type)
        {
            return AddColumn(new SQLColumn(Table, columnName, type, true));
        }

        public SQLColumn AddColumn(string columnName, System.Data.DbType type, bool canBeNull)
        {
            return AddColumn(new SQLColumn(Table, columnName, type, canBeNull));
        }

        public SQLColumn AddColumn(string columnName, System.Data.DbType type, bool canBeNull, object defaultValue)
        {
            return AddColumn(new SQLColumn(Table, columnName, type, canBeNull, defaultValue));
        }

        /// <summary>
        /// Every public AddColumn overload funnels through here and returns the same instance it
        /// stored. Callers can therefore keep configuring the column after adding it.
        /// </summary>
        private SQLColumn AddColumn(SQLColumn column)
        {
            Columns.Add(column);
            return column;
        }

        /// <summary>
        /// Called at the start of GetSQL, so an empty column list fails with InvalidQueryException
        /// before any text is built. This also protects the Columns[0] access in the constraint
        /// case.
        /// </summary>
        private void Verify()
        {
            if (Table == null)
            {
                throw new InvalidQueryException("Table is not specified in SQL query (ALTER TABLE)");
            }
            if (Columns == null || Columns.Count == 0)
            {
                throw new InvalidQueryException("At least one column have to be specified for ALTER TABLE query");
            }
        }

        /// <summary>
        /// Double dispatch for the visitor. A null visitor throws before the matching
        /// VisitAlterTableValue overload is called.
        /// </summary>
        [DebuggerNonUserCode]
        protected override void AcceptVisitor(SqlLayerVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.VisitAlterTableValue(this);
        }

        [DebuggerNonUserCode]
        protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            return visitor.VisitAlterTableValue(this, context);
        }
    }
}
