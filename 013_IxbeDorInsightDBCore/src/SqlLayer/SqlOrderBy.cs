/*
 * Renders one ORDER BY item as SQL text: either a select-list position number or an expression,
 * followed by ASC or DESC unless the direction is None. Index constructors leave Expression null,
 * and IsIndex tests exactly that, so it decides which form GetSql writes. Expression constructors
 * leave ColumnIndex at 0. DbType is Object unless a three-argument constructor or the setter
 * changes it. Visitors reach VisitOrderByValue through explicit interface implementations.
 */
using System;
using System.Data;
using System.Text;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	/// <summary>
	/// Represents an ORDER BY clause of SELECT clause.
	/// </summary>
	public sealed partial class SqlOrderBy: ISqlCode
	{
		/// <summary>
		/// These are the only two keywords GetSql appends, and neither is written when Direction is
		/// None.
		/// </summary>
		private const string Ascending = "ASC";
		private const string Descending = "DESC";

		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.VisitOrderByValue(this);
		}

		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new ArgumentNullException("visitor");
			}
			return visitor.VisitOrderByValue(this, context);
		}

		public SqlOrderBy(int columnIndex):
			this(columnIndex, SqlOrderByDirection.None)
		{
		}

		public SqlOrderBy(int columnIndex, SqlOrderByDirection direction, DbType type):
			this(columnIndex, direction)
		{
			DbType = type;
		}

		public SqlOrderBy(int columnIndex, SqlOrderByDirection direction)
		{
			ColumnIndex = columnIndex;
			Direction = direction;
			// Object is the default type here, and DbType stays settable afterwards.
			DbType = DbType.Object;
		}

		public SqlOrderBy(ISqlExpression expression):
			this(expression, SqlOrderByDirection.None)
		{
		}

		public SqlOrderBy(ISqlExpression expression, SqlOrderByDirection direction)
		{
			Expression = expression;
			Direction = direction;
			DbType = DbType.Object;
		}

		public SqlOrderBy(ISqlExpression expression, SqlOrderByDirection direction, DbType type):
			this(expression, direction)
		{
			DbType = type;
		}

		/// <summary>
		/// Выражение для сортировки
		/// </summary>
		public ISqlExpression Expression { get; }

		/// <summary>
		/// Индекс колонки выборки, по которой выполняется сортировка.
		/// Добавленнно для совместимости с СУБД MySQL.
		/// </summary>
		public int ColumnIndex { get; }

		/// <summary>
		/// Направление сортировки
		/// </summary>
		public SqlOrderByDirection Direction { get; }

		/// <summary>
		/// Settable so a caller can give an item a type after creation.
		/// </summary>
		public DbType DbType { get; set; }

		/// <summary>
		/// Добавленно для совместимости с СУБД MySQL.
		/// </summary>
		public bool IsIndex => Expression == null;

		#region Члены ISqlCode

		string ISqlCode.AliasPrefix { get; set; }

		#endregion

		private static bool NeedBrackets(ISqlExpression expr)
		{
			// True when the expression is a query, which GetSql then wraps in parentheses.
			return expr.Is<ISqlQuery>();
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			var builder = new StringBuilder();
			// For example, index 2 with Descending gives "2 DESC", and a subquery with Ascending
			// gives "(SELECT ...) ASC".
			if (IsIndex)
			{
				builder.Append(ColumnIndex);
			}
			else
			{
				string exprSql = Expression.GetSql(environment);
				//
				// Добавленно для совместимости с СУБД Oracle.
				if (NeedBrackets(Expression))
				{
					builder.Append("(").Append(exprSql).Append(")");
				}
				else
				{
					builder.Append(exprSql);
				}
			}
			if (Direction != SqlOrderByDirection.None)
			{
				builder.Append(" ");
				// Any direction other than Ascending and None produces DESC.
				string direct = (Direction == SqlOrderByDirection.Ascending) ? Ascending : Descending;
				builder.Append(direct);
			}
			return builder.ToString();
		}

	}
}
