using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents an SELECT clause of SELECT SQL code.
	/// </summary>
	public sealed class SqlSelect: SqlBaseQuery, ISqlQuery
	{
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitSelectValue(this);
		}

		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitSelectValue(this, context);
		}

		/// <summary>
		/// Sentinel for TopRecordsCount meaning no row limit; any other value is taken as a row
		/// count.
		/// </summary>
		public const int SELECT_ALL_RECORDS = -1;

		public bool UseAlias { get; set; } = true;

		/// <summary>
		/// Get/set the number of records, which will be returned from select query.
		/// </summary>
		public int TopRecordsCount { get; set; } = SELECT_ALL_RECORDS;

		/// <summary>
		/// Returns the list of columns to select.
		/// </summary>
		public List<ISqlExpression> Columns { get; } = new List<ISqlExpression>();

		/// <summary>
		/// Returns the list of joined tables.
		/// </summary>
		public List<SqlJoin> JoinedTables { get; } = new List<SqlJoin>();

		/// <summary>
		/// Gets/sets the where condition of select query.
		/// </summary>
		public SqlMathExpression Where { get; set; } = new SqlMathExpression();

		/// <summary>
		/// Returns the list of group by clause.
		/// </summary>
		public List<ISqlExpression> GroupBy { get; } = new List<ISqlExpression>();

		/// <summary>
		/// Gets the having clause of select query.
		/// </summary>
		public SqlMathExpression Having { get; } = new SqlMathExpression();

		/// <summary>
		/// Gets the orderByItems value.
		/// </summary>
		public List<SqlOrderBy> OrderItems { get; } = new List<SqlOrderBy>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		public SqlSelect()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		/// <param name="source">The query source - expression, table, etc.</param>
		public SqlSelect(ISqlCode source)
		{
			Source = source;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		/// <param name="fromSelect">Подзапрос для секции FROM</param>
		public SqlSelect(SqlSelect fromSelect): this((ISqlCode)fromSelect)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		/// <param name="fromTable">The table name, from which values must be selected.</param>
		public SqlSelect(string fromTable)
		{
			// No table name means a select without FROM (e.g. the rows of a UNION of constants).
			Source = fromTable == null ? null : GetTable(fromTable);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		/// <param name="fromTable">The table name, from which values must be selected.</param>
		/// <param name="columns">The names of columns to select..</param>
		public SqlSelect(string fromTable, params string[] columns)
			: this(fromTable)
		{
			if (columns != null)
			{
				foreach (var column in columns)
				{
					// The cast gives null when Source is not a SqlTable, so these columns are
					// created without a table.
					this.Columns.Add(new SqlColumn(Source as SqlTable, column, DbType.Object));
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		/// <param name="fromTable">The table name, from which values must be selected.</param>
		/// <param name="columns">The names of columns to select..</param>
		public SqlSelect(string fromTable, params ISqlExpression[] columns)
			: this(fromTable)
		{
			if (columns != null)
			{
				this.Columns.AddRange(columns);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlSelect"/> class.
		/// </summary>
		/// <param name="source">The source of the select query.</param>
		/// <param name="columns">The selected values.</param>
		/// <param name="groupBy">The group by clause.</param>
		/// <param name="joins">Joins, aplied to source.</param>
		/// <param name="where">The where clause. Collection of expressions.</param>
		/// <param name="having">The having clause. Collection of expressions.</param>
		/// <param name="orderBy">The order bye clause.</param>
		public SqlSelect(ISqlCode source = null, IEnumerable<ISqlExpression> columns = null, IEnumerable<ISqlExpression> groupBy = null,
			IEnumerable<SqlJoin> joins = null, IEnumerable<ISqlOperand> where = null, IEnumerable<ISqlOperand> having = null, IEnumerable<SqlOrderBy> orderBy = null)
		{
			// Null where/having lists produce an empty expression, which GetSql skips via
			// SqlHelper.IsEmpty.
			SqlMathExpression CreateMath(IEnumerable<ISqlOperand> items)
				=> new SqlMathExpression(items as ISqlOperand[] ?? items?.ToArray());

			Source = source;
			if (columns != null)
			{
				Columns.AddRange(columns);
			}
			if (groupBy != null)
			{
				GroupBy.AddRange(groupBy);
			}
			if (joins != null)
			{
				JoinedTables.AddRange(joins);
			}
			Where = CreateMath(where);
			Having = CreateMath(having);
			if (orderBy != null)
			{
				OrderItems.AddRange(orderBy);
			}
		}

		/// <summary>
		/// Gets the source for the query, could be SqlTable or SqlSelect.
		/// </summary>
		public ISqlCode Source { get; private set; }

		public SqlTable From
		{
			// Null when the source is a subquery or other code; the setter replaces whatever
			// Source was.
			get => Source as SqlTable;
			set => Source = value;
		}


		/// <summary>
		/// Gets/sets the value that indicates whether to use the DISTINCT SQL keyword.
		/// </summary>
		public bool Distinct { get; set; } = false;

		/// <summary>
		/// Gets the start record number of the select result.
		/// </summary>
		public int StartFromRecord { get; set; } = 0;

		public bool WithRollUp { get; set; } = false;

		protected override string DefaultAliasPrefix => "Select";

		/// <summary>
		/// Gets the generated SQL code.
		/// </summary>
		public string GetSql(SqlQueryEnvironment environment)
		{
			Verify();
			// The caller's query type is saved because a Union caller changes ORDER BY handling
			// and is restored on most paths.
			var oldQueryType = environment.QueryType;
			environment.QueryType = SqlQueryType.Select;
			var builder = new SqlTextBuilder(environment);

			builder.Text("SELECT");
			if (Distinct)
			{
				builder.Space().Text("DISTINCT");
			}
			// TOP is used only without an offset; MySQL and DB2 limits are appended later and
			// Oracle wraps the whole query.
			if ((TopRecordsCount != SELECT_ALL_RECORDS) && (StartFromRecord == 0))
			{
				if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server)
				{
					builder.
						Space().
						Text("TOP").
						Space().
						OpenParenthesis().
						Text(TopRecordsCount).
						CloseParenthesis();
				}
				else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Excel)
				{
					builder.
						Space().
						Text("TOP").
						Space().
						Text(TopRecordsCount);
				}
			}
			if (Columns.Any())
			{
				// Several columns start on their own indented lines; a single column stays on the
				// SELECT line.
				if (Columns.Count > 1)
				{
					builder.NewLine();
				}
				else
				{
					builder.Space();
				}

				using (builder.AddIndent())
				{
					builder.
						Sql(Columns, "," + Environment.NewLine, UseAlias, false).
						NewLine();
				}
			}
			if (Source != null)
			{
				builder.
					Text("FROM").
					Space().
					SqlWithAlias(Source).
					NewLine();
				if (JoinedTables.Any())
				{
					using (builder.AddIndent())
					{
						builder.
							Sql(JoinedTables, Environment.NewLine, false, false).
							NewLine();
					}
				}
			}
			else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
			{
				//
				// Oracle does not support SELECT statements without a table name.
				builder.
					Text("FROM DUAL").
					NewLine();
			}
			//
			// Process the where clause.
			if (!SqlHelper.IsEmpty(Where))
			{
				builder.
					SqlSentence("WHERE ", Where);
			}
			//
			// Process the group by clause.
			if (GroupBy.Any())
			{
				bool isCompatibleDb = environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle ||
					environment.ConnectionInfo.DatabaseType == EDatabaseType.MS_SQL_Server;
				// Oracle and SQL Server get "GROUP BY ROLLUP(a, b)"; other databases get "GROUP BY
				// a, b WITH ROLLUP".
				string prefix = "GROUP BY" + ((WithRollUp && isCompatibleDb) ? " ROLLUP(" : " ");
				string suffix = WithRollUp ? (isCompatibleDb ? ")" : " WITH ROLLUP") : String.Empty;
				builder.
					SqlSentence(prefix, GroupBy, ", ", suffix);
			}
			//
			// Process the having clause.
			if (!SqlHelper.IsEmpty(Having))
			{
				builder.
					SqlSentence("HAVING ", Having);
			}
			// ORDER BY cannot be used in "SELECT ... UNION SELECT ... ORDER BY ...", specific
			// for the ORACLE.
			if (oldQueryType != SqlQueryType.Union ||
				environment.ConnectionInfo.DatabaseType != EDatabaseType.Oracle)
			{
				var orderBy = GetOrderBy(environment);
				if (orderBy.Any())
				{
					builder.SqlSentence("ORDER BY ", orderBy, ", ");
				}
			}
			if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
			{
				if (TopRecordsCount != SELECT_ALL_RECORDS)
				{
					if (StartFromRecord != 0)
					{
						// MySQL "LIMIT offset, count", e.g. StartFromRecord 20 and TopRecordsCount
						// 10 give "LIMIT 20, 10".
						builder.Text("LIMIT {0}, {1}", StartFromRecord, TopRecordsCount);
					}
					else
					{
						builder.Text("LIMIT " + TopRecordsCount);
					}
				}
				else if (StartFromRecord != 0)
				{
					// MySQL has no offset without a count, so the largest unsigned 64-bit value
					// stands for no limit.
					builder.Text("LIMIT {0}, 18446744073709551615", StartFromRecord);
				}
				builder.NewLine();
			}
			if (TopRecordsCount != SELECT_ALL_RECORDS)
			{
				if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
				{
					// Oracle returns early with a ROWNUM wrapper; StartFromRecord is not applied.
					environment.QueryType = oldQueryType;
					return string.Format("SELECT * FROM ({0}{1}{0}){0}WHERE ROWNUM <= {2}",
						Environment.NewLine, builder, TopRecordsCount);
				}
				else if (environment.ConnectionInfo.DatabaseType == EDatabaseType.DB2)
				{
					builder.Text("FETCH FIRST {0} ROWS ONLY", TopRecordsCount);
					builder.NewLine();
				}
			}
			environment.QueryType = oldQueryType;
			return builder.ToString().Trim();
		}

		public IReadOnlyCollection<SqlOrderBy> GetOrderBy(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			// Items whose type the database cannot sort by are left out silently, so the ORDER BY
			// can end up shorter or missing.
			return OrderItems.Where(item => item.DbType == DbType.Object ||
				DBManager.CanOrderBy(environment.ConnectionInfo, item.DbType)).ToList();
		}

		/// <summary>
		/// Parameters are gathered in the order their clauses appear in the text, which
		/// order-dependent placeholders need.
		/// </summary>
		public List<SqlParam> GetParameters()
		{
			var retVal = new List<SqlParam>();
			foreach (ISqlExpression column in Columns)
			{
				retVal.AddRange(column.GetParameters());
			}
			if (Source is ISqlExpression sourceExpr)
			{
				retVal.AddRange(sourceExpr.GetParameters());
			}
			foreach (var join in JoinedTables)
			{
				if (join.Source is ISqlExpression expr)
				{
					retVal.AddRange(expr.GetParameters());
				}
				if (join.Condition != null)
				{
					retVal.AddRange(join.Condition.GetParameters());
				}
			}
			if (!SqlHelper.IsEmpty(Where))
			{
				retVal.AddRange(Where.GetParameters());
			}
			if (!SqlHelper.IsEmpty(Having))
			{
				retVal.AddRange(Having.GetParameters());
			}
			// All order items are included, even those GetOrderBy later drops from the SQL.
			foreach (var item in OrderItems)
			{
				if (!item.IsIndex)
				{
					retVal.AddRange(item.Expression.GetParameters());
				}
			}
			return retVal;
		}

		/// <summary>
		/// Adds the ORDER BY column to query.
		/// </summary>
		/// <param name="columnName">Имя колонки для сортировки</param>
		public SqlOrderBy AddOrderByColumn(string columnName)
		{
			// The column is bound to From, which is null when the source is a subquery.
			var item = new SqlOrderBy(new SqlColumn(this.From, columnName, DbType.Object));
			this.OrderItems.Add(item);
			return item;
		}

		public SqlOrderBy AddOrderByColumn(string columnName, SqlOrderByDirection direction)
		{
			var item = new SqlOrderBy(new SqlColumn(this.From, columnName, DbType.Object), direction);
			this.OrderItems.Add(item);
			return item;
		}

		public SqlOrderBy AddOrderByColumn(string columnName, SqlOrderByDirection direction, DbType type)
		{
			var item = this.AddOrderByColumn(columnName, direction);
			item.DbType = type;
			return item;
		}

		/// <summary>
		/// Adds the join.
		/// </summary>
		/// <param name="type">The join type.</param>
		/// <param name="container">The table or query to join.</param>
		/// <param name="condition">The join condition.</param>
		/// <returns>Returns the added SqlJoin object.</returns>
		private SqlJoin AddJoinCore(SqlJoinType type, ISqlCode container, ISqlExpression condition)
		{
			var join = new SqlJoin(type, container, condition, false);
			JoinedTables.Add(join);
			return join;
		}

		/// <summary>
		/// Adds the join.
		/// </summary>
		/// <param name="type">The join type.</param>
		/// <param name="table">The table to join.</param>
		/// <param name="condition">The join condition.</param>
		/// <returns>Returns the added SqlJoin object.</returns>
		public SqlJoin AddJoin(SqlJoinType type, SqlTable table, ISqlExpression condition)
		{
			return AddJoinCore(type, table, condition);
		}

		/// <summary>
		/// Adds the join.
		/// </summary>
		/// <param name="type">The join type.</param>
		/// <param name="joinedQueryAsTable">query as joined table</param>
		/// <param name="condition">The join condition.</param>
		/// <returns>Returns the added SqlJoin object.</returns>
		public SqlJoin AddJoin(SqlJoinType type, SqlSelect joinedQueryAsTable, ISqlExpression condition)
		{
			return AddJoinCore(type, joinedQueryAsTable, condition);
		}

		/// <summary>
		/// Adds the join.
		/// </summary>
		/// <param name="type">The join type.</param>
		/// <param name="tableName">The table to join.</param>
		/// <param name="condition">The join condition.</param>
		/// <returns>Returns the added SqlJoin object.</returns>
		public SqlJoin AddJoin(SqlJoinType type, string tableName, ISqlExpression condition)
		{
			return AddJoin(type, GetTable(tableName), condition);
		}

		public SqlColumn AddColumn(string columnName)
		{
			return AddColumn(new SqlColumn(this.From, columnName, DbType.Object));
		}

		public void AddColumns(IEnumerable<string> columnName)
		{
			foreach (string item in columnName)
				{
				AddColumn(new SqlColumn(this.From, item, DbType.Object));
			}
		}

		public T AddColumn<T>(T expresion) where T : ISqlExpression
		{
			Columns.Add(expresion);
			return expresion;
		}
		/// <summary>
		/// Добавляет столбцы в select
		/// </summary>
		/// <param name="expresions">выражения</param>
		/// <returns>переданные выражения</returns>
		public IEnumerable<ISqlExpression> AddColumns(IEnumerable<ISqlExpression> expresions)
		{
			if (expresions is null)
			{
				throw new ArgumentNullException(nameof(expresions));
			}

			var expressions = expresions.ToList();
			this.Columns.AddRange(expressions);
			return expressions;
		}

		/// <summary>
		/// Only the column list is checked; a query with no source passes this check.
		/// </summary>
		private void Verify()
		{
			if ((this.Columns == null ||
				this.Columns.Count == 0))
			{
				throw new SqlLayerException("At least one column have to be specified for SELECT query");
			}
		}
	}
}
