/*
 * Renders a run of operands and operators in order through SqlTextBuilder. A space goes between
 * adjacent items except right after a left-bracket operator or right before a right-bracket
 * operator, so left bracket, a, plus, b, right bracket gives (a + b). NeedParenthesis tells a
 * containing math expression whether to bracket this one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlMathExpression : ISqlExpression
	{
		private string _aliasPrefix;
		#region Sql Visitable
		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			visitor.VisitMathExpressionValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			return visitor.VisitMathExpressionValue(this, context);
		}
		#endregion
		public SqlCodeCollection<ISqlOperand> Items { get; } = new SqlCodeCollection<ISqlOperand>();

		public SqlMathExpression()
		{
		}

		public SqlMathExpression(params ISqlOperand[] operands)
		{
			Items.Add(operands ?? Array.Empty<ISqlOperand>());
		}

		public bool? SkipParenthesis { get; set; }

		public bool NeedParenthesis
		{
			get
			{
				// The lifted negation keeps null as null: SkipParenthesis true gives false and
				// false gives true. When it is unset, brackets are used only with more than one
				// item, so three items are bracketed and a single item is not.
				bool? result = !SkipParenthesis;
				if (result == null)
					result = Items.Count > 1;
				return result.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Prefix for alias.
		/// </summary>
		public string AliasPrefix
		{
			get => string.IsNullOrEmpty(_aliasPrefix) ? "Expr" : _aliasPrefix;
			set => _aliasPrefix = value;
		}

		public List<SqlParam> GetParameters() => Items.GetParameters();

		public string GetSql(SqlQueryEnvironment environment)
		{
			bool IsOperator(ISqlOperand operand, SqlOperatorType type) => operand is SqlOperator op && op.Type == type;

			// text builder
			SqlTextBuilder builder = new SqlTextBuilder(environment);

			// real math block
			for (int index = 0; index < Items.Count; index++)
			{
				// Main expression is inside brackets
				ISqlOperand operand = Items[index];

				// A nested math expression uses its own NeedParenthesis only when it has siblings;
				// as the sole item it takes the branch below, where only subqueries ask for
				// brackets.
				if (operand is SqlMathExpression expression && Items.Count > 1)
				{
					builder.SqlIndented(operand, false, expression.NeedParenthesis, false);
				}
				else
				{
					var isQuery = operand is ISqlQuery;
					builder.SqlIndented(operand, null, isQuery, null);
				}

				// need separator?
				if (index != Items.Count - 1 && !IsOperator(operand, SqlOperatorType.LeftBracket) && !IsOperator(Items[index + 1], SqlOperatorType.RightBracket))
					builder.Space();
			}

			// result
			return builder.ToString();
		}
	}
}
