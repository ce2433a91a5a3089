/*
 * Renders a named SQL function whose text for each database comes from the templates held by
 * QueryTemplateLoader, optionally followed by WITHIN GROUP and an OVER window built from
 * PartitionBy and OrderBy. GetSql first checks that the template exists, renders the arguments
 * itself and hands them to the loader, and then appends the extra clauses. GetParameters walks the
 * same parts in the order arguments, partitions, order items and within group. The alias prefix
 * defaults to the function name through DefaultAliasPrefix.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	[DebuggerDisplay("{Name}")]
	public sealed class SqlFunction : SqlBaseQuery, ISqlQuery, ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable, global::System.ICloneable
	{
		public List<ISqlExpression> Arguments { get; } = new List<ISqlExpression>();

		public List<ISqlExpression> PartitionBy { get; } = new List<ISqlExpression>();

		public List<SqlOrderBy> OrderBy { get; } = new List<SqlOrderBy>();

		public SqlFunction(string name, params ISqlExpression[] arguments)
		{
			Name = name ?? string.Empty;
			Arguments.AddRange(arguments);
		}

		public string Name { get; }

		public bool DistinctBeforeFirstParameter { get; set; }

		public SqlOrderBy? WithinGroup { get; set; }

		protected override string DefaultAliasPrefix
		{
			get
			{
				return Name;
			}
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			// An unknown name for the connection's database type throws SqlLayerException before
			// any argument is rendered.
			if (!QueryTemplateLoader.Instance.ContainsSQLFunction(Name, environment.ConnectionInfo.DatabaseTypeName, environment.ConnectionInfo))
			{
				throw new SqlLayerException(string.Format("Can't get function definition. SQL Function '{0}' is absent in {1}", Name, "QueryTemplates.xml"));
			}
			List<string> arguments = new List<string>();
			for (int i = 0; i < Arguments.Count; i++)
			{
				string argument = Arguments[i].GetSql(environment);
				// DISTINCT goes only before the first argument, so with arguments x and y it
				// yields DISTINCT x and y; with no arguments the flag has no effect.
				if (i == 0 && DistinctBeforeFirstParameter)
				{
					argument = "DISTINCT " + argument;
				}
				arguments.Add(argument);
			}
			string functionSql = QueryTemplateLoader.Instance.GetFunctionRepresentation(Name, environment.ConnectionInfo.DatabaseTypeName, arguments, environment.ConnectionInfo);
			// WITHIN GROUP is appended after the loader's whole output, so it follows the end of
			// the template text.
			if (WithinGroup != null)
			{
				string sql = WithinGroup.GetSql(environment);
				functionSql += string.Format(" WITHIN GROUP(ORDER BY {0})", sql);
			}
			var partitionByExpected = PartitionBy.Count > 0;
			var orderByExpected = OrderBy.Count > 0;
			// Without partition or order items no OVER clause is written at all.
			if (!partitionByExpected && !orderByExpected)
			{
				return functionSql;
			}
			StringBuilder stringBuilder = new StringBuilder(functionSql);
			// Every database, MySQL (8) and MariaDB too, takes the window as an OVER (...) clause.
			stringBuilder.Append(" OVER (");
			if (partitionByExpected)
			{
				stringBuilder.Append("PARTITION BY ");
				SqlHelper.PrintList(stringBuilder, PartitionBy, environment, ", ", string.Empty);
			}
			// Order items whose type the database cannot sort on are dropped, and
			// DbType.Object is always kept; if all are dropped, no ORDER BY is written.
			List<SqlOrderBy> expressions = OrderBy.FindAll((SqlOrderBy item) => item.DbType == global::System.Data.DbType.Object || DBManager.CanOrderBy(environment.ConnectionInfo, item.DbType));
			// The OVER clause was opened on the unfiltered OrderBy count, so if every order item
			// is dropped and there is no PartitionBy the result ends in OVER (); PartitionBy [a]
			// with OrderBy [b] gives OVER (PARTITION BY a ORDER BY b).
			if (expressions.Count > 0)
			{
				if (partitionByExpected)
				{
					stringBuilder.Append(" ");
				}
				stringBuilder.Append("ORDER BY ");
				SqlHelper.PrintList(stringBuilder, expressions, environment, ", ", string.Empty);
			}
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}

		public List<SqlParam> GetParameters()
		{
			List<SqlParam> parameters = new List<SqlParam>();
			Sequence.Add(parameters, SqlHelper.GetParameters(Arguments));
			Sequence.Add(parameters, SqlHelper.GetParameters(PartitionBy));
			// Order items flagged IsIndex are skipped, so only expression-based items add
			// parameters.
			Sequence.Add(parameters, from item in OrderBy
			where !item.IsIndex
			from parameter in item.Expression.GetParameters()
			select parameter);
			Sequence.Add(parameters, WithinGroup?.Expression.GetParameters() ?? Enumerable.Empty<SqlParam>());
			return parameters;
		}

		/// <summary>
		/// The clone gets its own lists from the initializers but fills them with the same
		/// expression and order objects and shares WithinGroup, so changing a shared element
		/// affects both copies.
		/// </summary>
		public object Clone()
		{
			SqlFunction sqlFunction = new SqlFunction(Name, Arguments.ToArray())
			{
				DistinctBeforeFirstParameter = DistinctBeforeFirstParameter
			};
			Sequence.Add(sqlFunction.PartitionBy, PartitionBy);
			Sequence.Add(sqlFunction.OrderBy, OrderBy);
			sqlFunction.WithinGroup = WithinGroup;
			return sqlFunction;
		}

		/// <summary>
		/// Both visitor overrides reject a null visitor before dispatching to VisitFunctionValue.
		/// </summary>
		[DebuggerNonUserCode]
		protected override void AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			visitor.VisitFunctionValue(this);
		}

		[DebuggerNonUserCode]
		protected override TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			return visitor.VisitFunctionValue(this, context);
		}
	}
}
