/*
 * MDX counterpart of SQL code: each subclass renders itself as MDX through GetMdx and dispatches
 * to visitors through the protected AcceptVisitor pair. The explicit ISqlCode and
 * ISqlLayerVisitable members only forward to those protected members, so callers get MDX through
 * GetSql while subclasses implement just the protected ones. The static helpers bracket names and
 * lay out tuples and sets for use inside GetMdx.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable SA1649 // File name should match first type name

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    #pragma warning restore SA1649 // File name should match first type name
    public abstract class OlapCode : ISqlCode, ISqlLayerVisitable
	{
		protected abstract string GetMdx(SqlQueryEnvironment environment);

		[System.Diagnostics.DebuggerNonUserCode]
		protected abstract void AcceptVisitor(SqlLayerVisitor visitor);

		[System.Diagnostics.DebuggerNonUserCode]
		protected abstract TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context);

		/// <summary>
		/// Wraps a name in square brackets unless it already starts with '[' and ends with ']':
		/// "Sales" becomes "[Sales]", and "[Sales]" comes back unchanged. Null or empty throws
		/// ArgumentNullException.
		/// </summary>
		protected static string FormatName(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException("value");
			}
			if (value.First() == '[' && value.Last() == ']')
			{
				return value;
			}
			return "[" + value + "]";
		}

		protected static string FormatTuple(IEnumerable<string> source, string delimeter = ",")
		{
			return FormatCollection(source, "(", ")", delimeter);
		}

		protected static string FormatSet(IEnumerable<string> source)
		{
			return FormatCollection(source, "{", "}");
		}

	

        /// <summary>
        /// A single item comes back bare, without the brackets; no items give "( )" or "{ }"; two
        /// or more put each item on its own line indented two spaces, so the set {"a","b"} becomes
        /// "{", "  a,", "  b", "}" on four lines.
        /// </summary>
        private static string FormatCollection(IEnumerable<string> source, string open, string close, string delimeter = ",")
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			string[] items = source as string[] ?? source.ToArray();
			switch (items.Length)
			{
			case 0:
				return open + " " + close;
			case 1:
				return items[0];
			default:
				return open + Environment.NewLine + "  " + string.Join(delimeter + Environment.NewLine + "  ", items) + Environment.NewLine + close;
			}
		}

		public override string ToString()
		{
			SqlQueryEnvironment environment = new SqlQueryEnvironment(new ConnectionInformation(string.Empty, string.Empty, string.Empty), false);
			return GetMdx(environment);
		}

		string ISqlCode.GetSql(SqlQueryEnvironment environment)
		{
			return GetMdx(environment);
		}

		/// <summary>
		/// MDX code carries no alias prefix: the getter always returns empty and the setter
		/// discards the value.
		/// </summary>
		string ISqlCode.AliasPrefix
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return string.Empty;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
			}
		}

		[System.Diagnostics.DebuggerNonUserCode]
		void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
		{
			AcceptVisitor(visitor);
		}

		[System.Diagnostics.DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			return AcceptVisitor(visitor, context);
		}
	}
}
