/*
 * Points at an already aliased expression, so a query names it by alias instead of repeating its
 * SQL. GetSql gets the alias of the wrapped expression from the environment's AliasManager. It
 * formats that alias either alone or qualified by the alias of the owner. It returns no
 * parameters, and its alias prefix follows the wrapped expression unless one is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlReference : ISqlExpression
	{
		private string _aliasPrefix;
		#region Sql Visitable
		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			visitor.VisitReferenceValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			return visitor.VisitReferenceValue(this, context);
		}
		#endregion
		public SqlReference(ISqlCode expression, ISqlCode owner = null)
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			Expression = expression;
			Owner = owner;
		}

		/// <summary>
		/// The expression to reference.
		/// </summary>
		public ISqlCode Expression { get; }

		/// <summary>
		/// The object in context of which the expression is referenced.
		/// </summary>
		public ISqlCode Owner { get; }

		/// <summary>
		/// Get an expression wrapped in a reference.
		/// </summary>
		public static ISqlCode Unwrap(ISqlCode item)
		{
			ISqlCode result = item;
			// This follows chains of nested references down to the innermost expression; a
			// non-reference or a null input is returned unchanged.
			while (result is SqlReference reference)
			{
				result = reference.Expression;
			}
			return result;
		}

		#region Implementation of ISqlExpression

		public List<SqlParam> GetParameters()
		{
			return new List<SqlParam>();
		}

		/// <summary>
		/// Prefix for alias.
		/// </summary>
		public string AliasPrefix
		{
			get => string.IsNullOrEmpty(_aliasPrefix) ? Expression.AliasPrefix : _aliasPrefix;
			set => _aliasPrefix = value;
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			// A star constant has no alias, so its own SQL text takes the alias's place; any other
			// expression is resolved through the AliasManager.
			string alias = SqlConstant.IsStar(Expression) ? Expression.GetSql(environment) : environment.AliasManager.GetAlias(Expression);

			if (Owner == null)
			{
				ExternalQueryTemplateValue aliasContext = new ExternalQueryTemplateValue(environment.ConnectionInfo, string.Empty, alias, null, false);
				return environment.SQLQueryTemplate.GetFormattedAliasName(aliasContext);
			}
			else
			{
				string ownerAlias = environment.AliasManager.GetAlias(Owner);
				// The owner alias fills both the table name slot and the alias slot, so the field
				// is qualified by the owner's alias and not by a real table name.
				ExternalQueryTemplateValue columnContext = new ExternalQueryTemplateValue(environment.ConnectionInfo, ownerAlias, ownerAlias, alias, false);
				return environment.SQLQueryTemplate.GetFormattedFieldName(columnContext);
			}
		}

		#endregion
	}
}
