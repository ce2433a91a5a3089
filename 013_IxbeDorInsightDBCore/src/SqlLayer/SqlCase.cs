/*
 * Builds a SQL CASE expression from an optional input operand, an ordered list of WHEN/THEN pairs
 * and an optional ELSE, and renders it as text through SqlTextBuilder for a given query
 * environment. The constructors chain so that pairs, Else and Input all land in the same list and
 * properties. GetSql and GetParameters both walk Input, then Cases in list order, then Else, so
 * the order of the parameters follows the order of the text. Visitors reach the node only through
 * the two explicit AcceptVisitor methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlCase : ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
	{
		private string? _aliasPrefix = null;

		/// <summary>
		/// Each pair is written as WHEN key THEN value, in list order; nothing stops the list from
		/// being empty, in which case only CASE, an optional ELSE and END are written.
		/// </summary>
		public IList<global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression>> Cases { get; } = new List<global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression>>();

		public SqlCase()
		{
		}

		/// <summary>
		/// Chains through the else constructor to the enumerable one, so pairs are added first,
		/// then Else, then Input; Input is get-only and can only be set here.
		/// </summary>
		public SqlCase(ISqlExpression columnExpression, ISqlExpression? elseExpression, params global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression>[] caseExpressions)
			: this(elseExpression, caseExpressions)
		{
			Input = columnExpression;
		}

		public SqlCase(ISqlExpression? @else, params global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression>[] cases)
			: this(cases)
		{
			Else = @else;
		}

		public SqlCase(global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression>>? cases)
		{
			// A null sequence leaves Cases empty instead of throwing.
			if (cases != null)
			{
				Sequence.Add(Cases, cases);
			}
		}

		public SqlCase(global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression> @case, ISqlExpression? @else = null)
		{
			Else = @else;
			Cases.Add(@case);
		}

		public ISqlExpression? Input { get; }

		/// <summary>
		/// Else stays settable after construction and is read at render time, so a later change
		/// shows up in the next GetSql call.
		/// </summary>
		public ISqlExpression? Else { get; set; }

		public string GetSql(SqlQueryEnvironment environment)
		{
			SqlTextBuilder sqlTextBuilder = new SqlTextBuilder(environment);
			sqlTextBuilder.Text("CASE");
			if (Input != null)
			{
				sqlTextBuilder.Space();
				sqlTextBuilder.Sql(Input);
			}
			// singleLevel is true only for exactly one pair; it is passed negated to AddIndent and
			// as is to each SpaceOrNewLine, so one-pair and multi-pair CASEs are laid out
			// differently, and zero pairs count as multi-pair.
			bool singleLevel = Cases.Count == 1;
			using (sqlTextBuilder.AddIndent(!singleLevel))
			{
				foreach (global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression> item in Cases)
				{
					sqlTextBuilder.SpaceOrNewLine(singleLevel).Text("WHEN").Space()
						.Sql(item.Key)
						.Space()
						.Text("THEN")
						.Space()
						.Sql(item.Value);
				}
				if (Else != null)
				{
					sqlTextBuilder.SpaceOrNewLine(singleLevel).Text("ELSE").Space()
						.Sql(Else);
				}
			}
			// END is written after the indent scope has been disposed, so it sits at the outer
			// level.
			sqlTextBuilder.SpaceOrNewLine(singleLevel).Text("END");
			return sqlTextBuilder.ToString();
		}

		public string AliasPrefix
		{
			get
			{
				// Null or empty falls back to "Case", so setting an empty string restores the
				// default.
				return string.IsNullOrEmpty(_aliasPrefix) ? "Case" : _aliasPrefix;
			}
			set
			{
				_aliasPrefix = value;
			}
		}

		public List<SqlParam> GetParameters()
		{
			// Parameters of Input and of the WHEN, THEN and ELSE expressions are gathered.
			List<SqlParam> parameters = new List<SqlParam>();
			if (Input != null)
			{
				parameters.AddRange(Input.GetParameters());
			}
			foreach (global::System.Collections.Generic.KeyValuePair<ISqlExpression, ISqlExpression> item in Cases)
			{
				parameters.AddRange(item.Key.GetParameters());
				parameters.AddRange(item.Value.GetParameters());
			}
			if (Else != null)
			{
				parameters.AddRange(Else.GetParameters());
			}
			return parameters;
		}

		/// <summary>
		/// Both visitor entry points reject a null visitor before dispatching to VisitCaseValue.
		/// </summary>
		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			visitor.VisitCaseValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			return visitor.VisitCaseValue(this, context);
		}
	}
}
