/*
 * Renders an EXISTS or NOT EXISTS predicate around a required subquery, with Negative choosing the
 * keyword. The subquery is written through SqlTextBuilder.SqlIndented, and it is the only source
 * of parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	[DebuggerDisplay("{Negative ? \"NOT EXISTS\" : \"EXISTS\", nq}")]
	public sealed class SqlExists : ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
	{
		private const string SymbolExists = "EXISTS";

		private const string SymbolNotExists = "NOT EXISTS";

		private string? _aliasPrefix = null;

		public SqlSelect Select { get; }

		public bool Negative { get; }

		public SqlExists(SqlSelect select, bool negative = false)
		{
			if (select == null)
			{
				throw new global::System.ArgumentNullException("select");
			}
			Select = select;
			Negative = negative;
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			SqlTextBuilder sqlTextBuilder = new SqlTextBuilder(environment);
			string symbol;
			if (Negative)
			{
				symbol = SymbolNotExists;
			}
			else
			{
				symbol = SymbolExists;
			}
			// The keyword and a space come before the subquery, and the three true flags are
			// passed on to SqlIndented unchanged.
			sqlTextBuilder.Text(symbol).Space().SqlIndented(Select, true, true, true);
			return sqlTextBuilder.ToString();
		}

		public List<SqlParam> GetParameters()
		{
			return Select.GetParameters();
		}

		/// <summary>
		/// The explicit ISqlCode members forward to the public GetSql and keep AliasPrefix, which
		/// defaults to "Exists", off the public surface.
		/// </summary>
		string ISqlCode.GetSql(SqlQueryEnvironment environment)
		{
			return GetSql(environment);
		}

		string ISqlCode.AliasPrefix
		{
			get
			{
				return string.IsNullOrEmpty(_aliasPrefix) ? "Exists" : _aliasPrefix;
			}
			set
			{
				_aliasPrefix = value;
			}
		}

		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			visitor.VisitExistsValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			return visitor.VisitExistsValue(this, context);
		}
	}
}
