/*
 * Represents a literal value written straight into the SQL text, paired with a DbType that decides
 * how GetSql formats it for the current database type. The typed constructors fix the DbType, the
 * object constructor derives it with SqlHelper.GetSqlDbType, and all of them pass through the one
 * that refuses ISqlCode values. GetSql checks for null, the shared Star instance and enums before
 * switching on DbType. Because the value is inlined, GetParameters returns no parameters. The
 * static Null and Star instances are compared by reference.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Data.SqlTypes;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
	[DebuggerDisplay("{Value}: {DbType}")]
	public sealed class SqlConstant : ISqlExpression, ISqlOperand, ISqlCode, ISqlLayerVisitable
	{
		private string? _aliasPrefix = null;

		/// <summary>
		/// Holds DBNull.Value, so IsNull is true for it and GetSql writes the template's null
		/// representation.
		/// </summary>
		public static SqlConstant Null { get; } = new SqlConstant(DBNull.Value);

		public static SqlConstant Star { get; } = new SqlConstant("*");

		public SqlConstant(DbType type, object? value)
		{
			// A SQL node passed as a value would be written with ToString instead of its own SQL,
			// so it is refused here, with the value's type and text in the message.
			if (value is ISqlCode)
			{
				throw new InvalidOperationException(string.Format("Invalid value for a sql constant.{0}Type: {1}{0}Value: {2}", Environment.NewLine, value.GetType(), value));
			}
			DbType = type;
			Value = value;
		}

		public SqlConstant(object? value)
			: this(SqlHelper.GetSqlDbType(value), value)
		{
		}

		public SqlConstant(Guid id)
			: this(DbType.Guid, id)
		{
		}

		public SqlConstant(string? value)
			: this(DbType.String, value)
		{
		}

		public SqlConstant(int value)
			: this(DbType.Int32, value)
		{
		}

		public SqlConstant(long value)
			: this(DbType.Int64, value)
		{
		}

		public SqlConstant(global::System.DateTime value)
			: this(DbType.DateTime, (object?)value)
		{
		}

		public DbType DbType { get; }

		public object? Value { get; }

		public string AliasPrefix
		{
			get
			{
				return string.IsNullOrEmpty(_aliasPrefix) ? "Const" : _aliasPrefix;
			}
			set
			{
				_aliasPrefix = value;
			}
		}

		public bool IsNull
		{
			get
			{
				// Null, DBNull and Type.Missing all count as null; any other value counts as null
				// only when this is the shared Null instance.
				if (Value != null && !Convert.IsDBNull(Value) && Value != global::System.Type.Missing)
				{
					return this == Null;
				}
				return true;
			}
		}

		public static bool IsStar(ISqlCode? item)
		{
			// True for the Star instance itself, or when SqlReference.Unwrap of the item returns
			// Star; both checks compare references.
			if (item != Star)
			{
				return SqlReference.Unwrap(item) == Star;
			}
			return true;
		}

		public string GetSql(SqlQueryEnvironment environment)
		{
			if (environment == null)
			{
				throw new ArgumentNullException("environment");
			}
			if (IsNull)
			{
				return environment.SQLQueryTemplate.NullRepresentation;
			}
			if (this == Star)
			{
				return "*";
			}
			// Enums are written as their numeric value whatever the DbType, so a member whose
			// value is 2 becomes 2.
			if (Value is Enum @enum)
			{
				return @enum.ToString("D");
			}
			switch (DbType)
			{
			case DbType.AnsiString:
			case DbType.String:
			case DbType.AnsiStringFixedLength:
			case DbType.StringFixedLength:
			case DbType.Xml:
			{
				// Single quotes are doubled, so O'Brien becomes 'O''Brien'; MySql5 then doubles
				// backslashes, SQL Server and Oracle get an N prefix for a Unicode literal, and
				// the Access and Excel types keep the plain literal.
				string literal = $"'{Value.ToString().Replace("'", "''")}'";
				switch (environment.ConnectionInfo.DatabaseType)
				{
				case EDatabaseType.MySql5:
					literal = literal.Replace("\\", "\\\\");
					break;
				case EDatabaseType.MS_SQL_Server:
				case EDatabaseType.Oracle:
					literal = "N" + literal;
					break;
				case EDatabaseType.Access:
				case EDatabaseType.Access2007:
				case EDatabaseType.Excel:
					break;
				}
				return literal;
			}
			case DbType.Guid:
				// The Guid text is only wrapped in quotes; no quote doubling is applied here.
				return $"'{Value}'";
			case DbType.Boolean:
				if (!Convert.ToBoolean(Value))
				{
					return "0";
				}
				return "1";
			case DbType.Currency:
			case DbType.Decimal:
			case DbType.Double:
			case DbType.Single:
				// The invariant culture keeps a dot as the separator, and the format forces at
				// least one decimal digit: 5 becomes 5.0 and 1.25 stays 1.25.
				return string.Format(CultureInfo.InvariantCulture, "{0:0.0###########################}", Value);
			case DbType.Time:
				return $"'{Value.ToString().Replace("'", "''")}'";
			case DbType.Date:
			case DbType.DateTime:
			case DbType.DateTime2:
			case DbType.DateTimeOffset:
			{
				// A DateTimeOffset gives its clock time without the offset; any other value goes
				// through Convert.ToDateTime with the invariant culture, and the result is then
				// clamped into the SqlDateTime range.
				global::System.DateTime dateTime = Value is DateTimeOffset dateTimeOffset ? dateTimeOffset.DateTime : Convert.ToDateTime(Value, CultureInfo.InvariantCulture);
				if (dateTime < SqlDateTime.MinValue.Value)
				{
					dateTime = SqlDateTime.MinValue.Value;
				}
				else if (dateTime > SqlDateTime.MaxValue.Value)
				{
					dateTime = SqlDateTime.MaxValue.Value;
				}
				// The template's _DAY_ to _MILLISECOND_ placeholders become composite format
				// indexes 0 to 6, matching the string.Format arguments below, so
				// {_YEAR_:0000}-{_MONTH_:00} turns into {2:0000}-{1:00} and is then filled from
				// Year and Month.
				StringBuilder stringBuilder = new StringBuilder(environment.SQLQueryTemplate.DateTimeFormattingString);
				stringBuilder.Replace("_DAY_", "0");
				stringBuilder.Replace("_MONTH_", "1");
				stringBuilder.Replace("_YEAR_", "2");
				stringBuilder.Replace("_HOUR_", "3");
				stringBuilder.Replace("_MINUTE_", "4");
				stringBuilder.Replace("_SECOND_", "5");
				stringBuilder.Replace("_MILLISECOND_", "6");
				string dateLiteral = string.Format(stringBuilder.ToString(), dateTime.Day, dateTime.Month, dateTime.Year, dateTime.Hour, dateTime.Minute, dateTime.Second, dateTime.Millisecond);
				// For Oracle the literal is wrapped in TO_DATE through SqlFunction, whose GetSql
				// throws if the templates lack TO_DATE for Oracle.
				if (environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle)
				{
					return new SqlFunction("TO_DATE", new SqlDirectExpression(dateLiteral)).GetSql(environment);
				}
				return dateLiteral;
			}
			// Binary values that are not byte arrays fall through to the default case.
			case DbType.Binary when Value is byte[] bytes:
				// Byte arrays are written as a hexadecimal literal, e.g. 0x0A1B.
				return "0x" + BitConverter.ToString(bytes).Replace("-", "");
			default:
				// Every other type, integers included, is written with plain ToString.
				return Value.ToString();
			}
		}

		/// <summary>
		/// Constants are inlined as text, so they never contribute parameters.
		/// </summary>
		List<SqlParam> ISqlExpression.GetParameters()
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
			visitor.VisitConstantValue(this);
		}

		[DebuggerNonUserCode]
		TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
		{
			if (visitor == null)
			{
				throw new global::System.ArgumentNullException("visitor");
			}
			return visitor.VisitConstantValue(this, context);
		}
	}
}
