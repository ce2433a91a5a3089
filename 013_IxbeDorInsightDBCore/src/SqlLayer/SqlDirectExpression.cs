/*
 * Holds raw SQL text that is written verbatim, with an optional separate text for each database
 * type and a default text for the rest. Each constructor produces a read-only map from
 * EDatabaseType to text plus a non-null DefaultExpression. GetSql then picks the entry for the
 * environment's database type and falls back to the default when there is none. The text is never
 * parsed, so it carries no parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	[DebuggerDisplay("{DebuggerDisplay}")]
	public sealed class SqlDirectExpression : ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
	{
		private string? _aliasPrefix = null;

		/// <summary>
		/// Used only as the initial capacity of the map built from pairs.
		/// </summary>
		private static readonly int DatabaseTypesCount = Enum.GetValues(typeof(EDatabaseType)).Length;

		public ReadOnlyDictionary<EDatabaseType, string?> Expressions { get; }

		public string DefaultExpression { get; }

		public SqlDirectExpression(string? defaultExpression)
		{
			Expressions = Sequence.EmptyReadOnlyDictionary<EDatabaseType, string?>();
			DefaultExpression = defaultExpression ?? string.Empty;
		}

		public SqlDirectExpression(global::System.Collections.Generic.IEnumerable<global::System.Collections.Generic.KeyValuePair<EDatabaseType, string?>> expressions, string? defaultExpression = null)
		{
			if (expressions == null)
			{
				throw new global::System.ArgumentNullException("expressions");
			}
			Expressions = expressions.ToDictionary().AsReadOnly();
			DefaultExpression = defaultExpression ?? string.Empty;
		}

		/// <summary>
		/// A pair with no database type sets the default; for the default and for each database
		/// type the first occurrence wins and later ones are ignored, so (null, A), (MySql5, B),
		/// (null, C), (MySql5, D) gives default A and MySql5 B.
		/// </summary>
		public SqlDirectExpression(global::System.Collections.Generic.IEnumerable<IxbeDor.Insight.Common.Pair<EDatabaseType?, string?>> expressions)
		{
			if (expressions == null)
			{
				throw new global::System.ArgumentNullException("expressions");
			}
			Dictionary<EDatabaseType, string?> expressionByDatabaseType = new Dictionary<EDatabaseType, string?>(SqlDirectExpression.DatabaseTypesCount);
			string? defaultExpression = null;
			var defaultExpressionExpected = false;
			foreach (var item in expressions)
			{
				if (!item.First.HasValue)
				{
					if (!defaultExpressionExpected)
					{
						defaultExpressionExpected = true;
						defaultExpression = item.Second;
					}
				}
				else if (!expressionByDatabaseType.ContainsKey(item.First.Value))
				{
					expressionByDatabaseType.Add(item.First.Value, item.Second);
				}
			}
			Expressions = expressionByDatabaseType.AsReadOnly();
			DefaultExpression = defaultExpression ?? string.Empty;
		}

		public string AliasPrefix
		{
			get
			{
				return string.IsNullOrEmpty(_aliasPrefix) ? "Direct" : _aliasPrefix;
			}
			set
			{
				_aliasPrefix = value;
			}
		}

		private string? DebuggerDisplay
		{
			get
			{
				// FirstOrDefault yields null both for an empty map and for a null first value, and
				// either way the default text is shown.
				return Expressions.Values.FirstOrDefault() ?? DefaultExpression;
			}
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			// A database type present in the map with a null text yields an empty string, not the
			// default; only a missing type uses DefaultExpression.
			return Expressions.GetValueOrDefault(environment.ConnectionInfo.DatabaseType, DefaultExpression) ?? string.Empty;
		}

		public List<SqlParam> GetParameters()
		{
			return new List<SqlParam>();
		}

		[DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			visitor.VisitDirectExpressionValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			return visitor.VisitDirectExpressionValue(this, context);
		}
	}
}
