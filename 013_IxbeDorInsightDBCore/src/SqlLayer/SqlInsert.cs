using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents an INSERT SQL code.
	/// </summary>
	public sealed class SqlInsert: SqlBaseQuery, ISqlQuery, IEnumerable
	{
		/// <summary>
		/// Accept methods hand this node to the visitor's insert handler; both overloads reject a
		/// null visitor before dispatch.
		/// </summary>
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitInsertValue(this);
		}

		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitInsertValue(this, context);
		}
	
		/// <summary>
		/// Returns the collection of columns of the exdended insert query
		/// </summary>
		public List<SqlColumn> Columns { get; } = new List<SqlColumn>();

		/// <summary>
		/// Returns the collection of values of the simple insert query
		/// </summary>
		public List<ISqlExpression> Values { get; } = new List<ISqlExpression>();

		/// <summary>
		/// Returns the collection of values of the extended insert query
		/// </summary>
		public List<List<ISqlExpression>> Rows { get; } = new List<List<ISqlExpression>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlInsert"/> class.
		/// </summary>
		/// <param name="tableName">The name of the table, where new records have to be inserted.</param>
		/// <param name="columns">The names of the columns to insert.</param>
		public SqlInsert(string tableName, params string[] columns)
		{
			Table = GetTable(tableName);
			if (columns != null)
			{
				// Columns built from names get DbType.Object; no type checks are done here, and a
				// null or empty name array adds no columns.
				Columns.AddRange(columns.Select(column => new SqlColumn(Table, column, DbType.Object)));
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlInsert"/> class.
		/// </summary>
		/// <param name="tableName">The name of the table, where new records have to be inserted.</param>
		/// <param name="query">The body of the extended INSERT query.</param>
		/// <param name="columns">The names of the columns to insert.</param>
		public SqlInsert(string tableName, ISqlQuery query, params string[] columns)
			: this(tableName, columns)
		{
			// The delegated constructor has already set Table and Columns, so a null query is
			// rejected only after that work; the instance is never returned.
			if (query == null)
			{
				throw new ArgumentNullException("query");
			}
			From = query;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SqlInsert"/> class.
		/// </summary>
		/// <param name="table">The table to insert.</param>
		/// <param name="columns">The columns to insert.</param>
		public SqlInsert(SqlTable table, params SqlColumn[] columns)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			Table = table;
			// A null or empty array leaves Columns empty, which later omits the column list from
			// the generated INSERT.
			if (columns != null && columns.Any())
			{
				// Pairs each column with its position so the error names the index, e.g. "Column 2
				// is null." for the third element.
				var nullColumn = columns.Select((item, index) => Tuple.Create(item, index))
					.FirstOrDefault(item => item.Item1 == null);
				if (nullColumn != null)
				{
					throw new ArgumentException(string.Format("Column {0} is null.", nullColumn.Item2), "columns");
				}
				// Columns must belong to the very same SqlTable instance; reference comparison
				// means an equal table built separately is rejected.
				var wrongTableColumn = columns.FirstOrDefault(item => item.Table != table);
				if (wrongTableColumn != null)
				{
					throw new ArgumentException(string.Format("Column \"{0}\" has an invalid table.",
						wrongTableColumn.Name), "columns");
				}
				Columns.AddRange(columns);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlInsert"/> class.
		/// </summary>
		/// <param name="table">The table to insert.</param>
		/// <param name="query">The body of the extended INSERT query.</param>
		/// <param name="columns">The columns to insert.</param>
		public SqlInsert(SqlTable table, ISqlQuery query, params SqlColumn[] columns)
			: this(table, columns)
		{
			if (query == null)
			{
				throw new ArgumentNullException("query");
			}
			From = query;
		}

		public SqlTable Table { get; }

		/// <summary>
		/// Gets the SQL source query.
		/// </summary>
		public ISqlQuery From { get; }

		/// <summary>
		/// Add a column to extended INSERT query.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		/// <returns>Added column.</returns>
		public SqlColumn AddColumn(string columnName)
		{
			// Every call adds a new column, so calling it twice with one name yields a duplicate
			// column in the output.
			var column = new SqlColumn(Table, columnName, DbType.Object);
			Columns.Add(column);
			return column;
		}

		/// <summary>
		/// Adds a value to simple INSERT query.
		/// </summary>
		/// <param name="value">The value to add.</param>
		public void AddValue(object value)
		{
			// Raw values must be plain data; SQL code objects belong in the ISqlExpression
			// overload, which adds them without wrapping.
			if (value is ISqlCode)
			{
				throw new ArgumentException(string.Format("Argument is ISQLCodeContainer: {0}.", value.GetType()), "value");
			}
			// A null value is accepted and wrapped as a constant like any other.
			Values.Add(new SqlConstant(value));
		}

		/// <summary>
		/// Adds a value to simple INSERT query.
		/// </summary>
		/// <param name="type">The parameter db type.</param>
		/// <param name="value">The value to add.</param>
		public void AddValue(DbType type, object value)
		{
			if (value is ISqlCode)
			{
				throw new ArgumentException(string.Format("Argument is ISQLCodeContainer: {0}.", value.GetType()), "value");
			}
			Values.Add(new SqlConstant(type, value));
		}

		/// <summary>
		/// Adds a value to simple INSERT query.
		/// </summary>
		/// <param name="expression">The value to add.</param>
		public void AddValue(ISqlExpression expression)
		{
			if (expression == null)
			{
				throw new ArgumentNullException("expression");
			}
			Values.Add(expression);
		}

		/// <summary>
		/// Adds the row to extended INSERT query.
		/// </summary>
		/// <param name="row">The row values to add.</param>
		public void AddRow(IEnumerable<ISqlExpression> row)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			// The row is copied with ToList, so later changes to the caller's sequence do not
			// affect this query.
			Rows.Add(row.ToList());
		}

		/// <summary>
		/// Adds a column and a value to SQL INSERT query only.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="type">The parameter type.</param>
		/// <param name="value">The parameter value.</param>
		public void AddColumnAndValue(string columnName, DbType type, object value)
		{
			// Adds to Columns and Values, so columns and values stay aligned only if all values
			// are added through paired calls.
			AddColumn(columnName);
			AddValue(type, value);
		}

		/// <summary>
		/// Adds a column and a value to SQL INSERT query only.
		/// </summary>
		/// <param name="columnName">Name of the column.</param>
		/// <param name="expression">The value to add.</param>
		public void AddColumnAndValue(string columnName, ISqlExpression expression)
		{
			AddColumn(columnName);
			AddValue(expression);
		}

		/// <summary>
		/// Adds the value to simple INSERT query: "INSERT INTO x VALUES (value1[, value2][, valueN])".
		/// </summary>
		/// <param name="value">The value to add.</param>
		public void Add(ISqlExpression value)
		{
			AddValue(value);
		}

		/// <summary>
		/// Adds the values row to extended INSERT query.
		/// This method signature is used as initializer in collection initializer.
		/// </summary>
		/// <param name="values">Row values to add.</param>
		public void Add(IEnumerable<ISqlExpression> values)
		{
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}
			AddRow(values);
		}

		/// <summary>
		/// Add the set of value rows to extended INSERT query.
		/// This method signature is used as initializer in collection initializer.
		/// </summary>
		/// <param name="values">The collection of values.</param>
		public void Add(IEnumerable<IEnumerable<ISqlExpression>> values)
		{
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}
			// Each inner row goes through AddRow, so a null inner row throws partway and leaves
			// earlier rows added.
			foreach (var item in values)
			{
				AddRow(item);
			}
		}

		/// <summary>
		/// Requires a table and at least one data source: a source query, rows or simple values.
		/// </summary>
		private void Verify()
		{
			if (Table == null)
			{
				throw new SqlLayerException("Table is not specified in SQL INSERT query");
			}
			// Columns may be empty here; the count of values is not checked against the count of
			// columns.
			if ((From == null) && !Rows.Any() && !Values.Any())
			{
				throw new SqlLayerException("QUERY or VALUES is not specified in SQL INSERT query");
			}
		}

		/// <summary>
		/// Gets the SQL code of the INSERT query.
		/// </summary>
		/// <param name="environment">The SQL query environment.</param>
		public string GetSql(SqlQueryEnvironment environment)
		{
			Verify();
			// Sets the shared environment's query type without restoring it afterwards, unlike
			// SqlSelect.GetSql.
			environment.QueryType = SqlQueryType.Insert;
			var builder = new SqlTextBuilder(environment);

			builder.Text("INSERT INTO").Space().Sql(Table);
			//
			// Add columns
			//
			if (Columns.Any())
			{
				builder.
					Space().
					OpenParenthesis().
					Sql(Columns, ", ", false, false).
					CloseParenthesis();
			}
			builder.NewLine();
			//
			// Add values
			string retVal;
			// A source query wins over Rows and Values; any rows or values added alongside it are
			// ignored in the SQL.
			if (From != null)
			{
				builder.Sql(From);
			}
			else
			{
				builder.Text("VALUES");
				int rowCount = Rows.Count;
				// Only two or more rows use the multi-row form; e.g. 3 rows give three
				// parenthesised lines joined by ", ".
				if (rowCount > 1)
				{
					//
					// Extended notation: add each row on a new line.
					using (builder.AddIndent())
					{
						for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
						{
							var row = Rows[rowIndex];
							builder.
								NewLine().
								OpenParenthesis().
								Sql(row, ", ", false, false).
								CloseParenthesis();
							if (rowIndex != rowCount - 1)
							{
								builder.Text(", ");
							}
						}
					}
				}
				else
				{
					// A single row is emitted like simple values; when Rows is empty the Values
					// list is used instead.
					var rowValues = Rows.FirstOrDefault() ?? Values;
					builder.
						Space().
						OpenParenthesis().
						Sql(rowValues, ", ", false, false).
						CloseParenthesis();
				}
			}
			retVal = builder.ToString();
			// With NoLogging the built text is handed to DBManager, which receives whether the
			// source is a query.
			if (environment.NoLogging)
			{
				var withSelect = From != null;
				return DBManager.CreateNoLoggingOptionForInsert(environment.ConnectionInfo, retVal, withSelect);
			}
			else
			{
				return retVal;
			}
		}

		/// <summary>
		/// Gets the query parameters collection.
		/// </summary>
		public List<SqlParam> GetParameters()
		{
			// Parameter collection follows the same priority as GetSql: source query, then Rows,
			// then Values.
			if (From != null)
			{
				return SqlHelper.GetParametersOrEmptyList(From);
			}
			else if (Rows.Any())
			{
				return SqlHelper.GetParameters(Rows);
			}
			else
			{
				return SqlHelper.GetParameters(Values);
			}
		}

		#region IEnumerable Members

		/// <summary>
		/// Exists only so collection-initializer syntax compiles; enumerating an insert always
		/// yields nothing.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			yield break;
		}

		#endregion
	}
}
