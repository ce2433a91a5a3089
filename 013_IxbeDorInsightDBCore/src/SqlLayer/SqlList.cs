/*
 * Holds a sequence of SQL expressions that renders as a bracketed, comma-separated list. Callers
 * can read the items but cannot change them. The Create overloads turn raw values into constant
 * expressions through ToSqlConstants. The Partitions overloads split a long input into several
 * lists: for Oracle or an unknown database each list holds at most 1000 expressions, and any other
 * database gets a single list. The typed Partitions overloads drop duplicate values first, while
 * Create keeps them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public sealed class SqlList : ISqlExpression, IReadOnlyList<ISqlExpression>
	{
		/// <summary>
		/// This is the chunk size for Oracle and for an unknown database type, so 2500 expressions
		/// become lists of 1000, 1000 and 500.
		/// </summary>
		private const int OracleMaximumNumberOfExpressionsInList = 1000;
		private string _aliasPrefix;
		#region Sql Visitable
		[System.Diagnostics.DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			visitor.VisitListValue(this);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			return visitor.VisitListValue(this, context);
		}
		#endregion

		private List<ISqlExpression> Items { get; } = new List<ISqlExpression>();

		public SqlList(IEnumerable<ISqlExpression> operands)
		{
			// AddRange copies the operands, so the list does not follow later changes to the
			// source; Partitions relies on this when it clears its buffer after each yield.
			Items.AddRange(operands);
		}

		/// <summary>
		/// The null check runs as soon as this is called, because only the local function is an
		/// iterator; splitting waits until the result is enumerated, and enumerating twice walks
		/// the input twice.
		/// </summary>
		public static IEnumerable<SqlList> Partitions(IEnumerable<ISqlExpression> expressions, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
		{
			if (expressions == null)
				throw new ArgumentNullException(nameof(expressions));
			switch (databaseType)
			{
				case EDatabaseType.Oracle:
				case EDatabaseType.Unknown_Database:
					return Partitions(OracleMaximumNumberOfExpressionsInList);
				default:
					// An input that is already a SqlList is returned as the same instance, and an
					// empty input still yields one empty list.
					return new[] { expressions as SqlList ?? new SqlList(expressions) };
			}

			IEnumerable<SqlList> Partitions(int partitionSize)
			{
				if (partitionSize <= 0)
					throw new ArgumentOutOfRangeException(nameof(partitionSize), partitionSize, null);
				var counter = 0;
				var part = new List<ISqlExpression>(partitionSize);
				foreach (ISqlExpression expression in expressions)
				{
					part.Add(expression);
					// With size 1000, the 1000th and 2000th items each close a chunk, and part can
					// then be cleared because the new SqlList holds its own copy.
					if ((++counter) % partitionSize == 0)
					{
						yield return new SqlList(part);
						part.Clear();
					}
				}
				// This yields the leftover tail; after an exact multiple of the size, or with an
				// empty input, part is empty and nothing more is yielded.
				if (part.Any())
					yield return new SqlList(part);
			}
		}

		public static IEnumerable<SqlList> Partitions(IEnumerable<Guid> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			// Distinct uses default equality, so for strings the duplicate check is ordinal and
			// case-sensitive.
			return Partitions(values.Distinct().ToSqlConstants(), databaseType);
		}

		public static IEnumerable<SqlList> Partitions(IEnumerable<int> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return Partitions(values.Distinct().ToSqlConstants(), databaseType);
		}

		public static IEnumerable<SqlList> Partitions(IEnumerable<long> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return Partitions(values.Distinct().ToSqlConstants(), databaseType);
		}

		public static IEnumerable<SqlList> Partitions(IEnumerable<string> values, EDatabaseType databaseType = EDatabaseType.Unknown_Database)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return Partitions(values.Distinct().ToSqlConstants(), databaseType);
		}

		public static SqlList Create(IEnumerable<object> values)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return new SqlList(values.ToSqlConstants());
		}

		public static SqlList Create(IEnumerable<Guid> values)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return new SqlList(values.ToSqlConstants());
		}

		public static SqlList Create(IEnumerable<int> values)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return new SqlList(values.ToSqlConstants());
		}

		public static SqlList Create(IEnumerable<long> values)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return new SqlList(values.ToSqlConstants());
		}

		public static SqlList Create(IEnumerable<string> values)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));
			return new SqlList(values.ToSqlConstants());
		}

		/// <summary>
		/// Prefix for alias.
		/// </summary>
		string ISqlCode.AliasPrefix
		{
			// When no prefix is set, or it is set to an empty string, the fixed prefix List is
			// used.
			get => string.IsNullOrEmpty(_aliasPrefix) ? "List" : _aliasPrefix;
			set => _aliasPrefix = value;
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			string result;

			// create builder
			SqlTextBuilder builder = new SqlTextBuilder(environment);

			// open bracket
			builder.Text("(");

			// do separator opportunity
			bool isOneItem = Items.Count > 1;

			// text for values
			builder.Sql(Items, ", ", false, isOneItem);

			// close bracket
			builder.Text(")");

			// get text
			result = builder.ToString();

			return result;
		}

		public List<SqlParam> GetParameters()
		{
			return SqlHelper.GetParameters(Items);
		}

		public int Count => Items.Count;

		public ISqlExpression this[int index] => this.Items[index];

		/// <summary>
		/// Returning the List struct enumerator lets foreach over a SqlList-typed variable avoid
		/// boxing; the explicit versions below serve callers that hold interface types.
		/// </summary>
		public List<ISqlExpression>.Enumerator GetEnumerator() => Items.GetEnumerator();

		IEnumerator<ISqlExpression> IEnumerable<ISqlExpression>.GetEnumerator() => Items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
	}
}
