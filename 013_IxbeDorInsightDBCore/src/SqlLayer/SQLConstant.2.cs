/*
 * SQLConstant turns one fixed value into literal SQL text for the target database. A constructor
 * fixes the DbType, either given explicitly or inferred from the value by SQLHelper.GetSqlDbType.
 * GetSQL handles null, the STAR singleton and enums first, then switches on DbType to quote and
 * escape strings, format numbers and dates, and write byte arrays as hex. GetParameters returns an
 * empty list, so the value is always written into the SQL text itself. Both AcceptVisitor
 * overloads hand the instance to the visitor's VisitConstantValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Text;
using System.Globalization;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    // SQL expression that represents a hardcoded constant.
    [DebuggerDisplay ("{Value}: {DbType}")]
    public sealed class SQLConstant : ISQLExpression
    {
        // Constant that represents a NULL value
        public static readonly SQLConstant NULL = new SQLConstant(DBNull.Value);
        // Constant that represents the value '*', which can represent all the
        // columns in a table e.g. SELECT * FROM Customers
        public static readonly SQLConstant STAR = new SQLConstant("*");

        /// <summary>
        /// To maintain the prefix in SQLConstant field
        /// </summary>
        string _aliasNamePrefix = "Const";

        // Minimum and maximum date supported by the SmallDateTime type.
        // Both are inclusive (>= and <=)
        public static DateTime SmallDateTimeMinValue = new DateTime(1900, 1, 1);
        public static DateTime SmallDateTimeMaxValue = new DateTime(2079, 6, 6);

        public SQLConstant(DbType type, object value)
        {
            // A value that is itself SQL code cannot be a constant, so it is rejected, and the
            // message shows its type and text.
            if (value is ISQLCodeContainer)
                throw new InvalidOperationException(String.Format("Invalid value for a sql constant.{0}Type: {1}{0}Value: {2}", Environment.NewLine, value.GetType(), value));
            Value = value;
            DbType = type;
        }

        public SQLConstant(object value) : this(SQLHelper.GetSqlDbType(value), value)
        {
            Value = value;
        }

        public SQLConstant(Guid id)
            : this(DbType.Guid, id)
        {
        }

        public SQLConstant(string value)
            : this(DbType.String, value)
        {
        }

        public SQLConstant(int value)
            : this(DbType.Int32, value)
        {
        }

        public SQLConstant(long value)
            : this(DbType.Int64, value)
        {
        }

        public SQLConstant(DateTime value)
            : this(DbType.DateTime, value)
        {
        }

        public DbType DbType { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// Comparison is by reference, so only the shared STAR instance counts, even when it is
        /// wrapped in an alias; a separately built SQLConstant("*") does not.
        /// </summary>
        public static bool IsStar(ISQLCodeContainer item)
        {
            return item == STAR || SQLObjectWithAlias.Unwrap(item) == STAR;
        }

        public static String GetSQL(object value, ConnectionInformation connectionInformation)
        {
            // Builds a throwaway constant with an inferred type and a new QueryEnvironment for the
            // given connection.
            return new SQLConstant(value).GetSQL(new QueryEnvironment(connectionInformation, false));
        }

        public string GetSQL(QueryEnvironment environment)
        {
            // Null, DBNull, Type.Missing and the NULL singleton all give the template's null text;
            // this check comes first, so the branches below can call Value.ToString() without a
            // null check.
            if (Value == null || this == NULL || Convert.IsDBNull(Value) || Value == Type.Missing)
                return environment.SQLQueryTemplate.NullRepresentation;
            // Reference check: only the STAR instance is written bare, while any other "*" string
            // goes through the string branch and comes out quoted.
            if (this == STAR)
                return "*";

            // An enum is written as its number whatever the DbType, so a member whose value is 3
            // becomes 3.
            Enum valueAsEnum = Value as Enum;
            if (valueAsEnum != null)
                return valueAsEnum.ToString("D");

            switch (DbType)
            {
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    // Doubling single quotes keeps the literal closed: O'Brien becomes 'O''Brien'.
                    var stringSql = string.Format("'{0}'", Value.ToString().Replace("'", "''"));
                    switch (environment.ConnectionInfo.DatabaseType)
                    {
                        case EDatabaseType.MySql5:
                            // On MySql5, backslashes are doubled as well, so a\b becomes 'a\\b'.
                            stringSql = stringSql.Replace(@"\", @"\\");
                            break;
                        case EDatabaseType.MS_SQL_Server:
                        case EDatabaseType.Oracle:
                            // SQL Server and Oracle get an N prefix, turning 'abc' into N'abc';
                            // the Access, Access2007 and Excel cases keep the plain quoted form.
                            stringSql = "N" + stringSql;
                            break;
                        case EDatabaseType.Access:
                            break;
                        case EDatabaseType.Access2007:
                            break;
                        case EDatabaseType.Excel:
                            break;
                    }

                    return stringSql;
                case DbType.Guid:
                    return string.Format("'{0}'", Value);
                case DbType.Boolean:
                    // Booleans become 1 or 0, not TRUE or FALSE.
                    return Convert.ToBoolean(Value) ? "1" : "0";
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.Currency:
                    // The invariant culture makes the decimal point a dot, and the format keeps at
                    // least one decimal digit: 5 gives 5.0 and 1.25 gives 1.25.
                    return String.Format(CultureInfo.InvariantCulture, "{0:0.0###########################}", Value);
                case DbType.Time:
                    return string.Format("'{0}'", Value.ToString().Replace("'", "''"));
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    {
                        // A DateTimeOffset keeps only its DateTime part, so its offset is dropped;
                        // other values are converted with the invariant culture.
                        var dateTimeValue = Value is DateTimeOffset dateTimeOffset ? dateTimeOffset.DateTime : Convert.ToDateTime(Value, CultureInfo.InvariantCulture);

                        // Values are clamped to the SqlDateTime range, so DateTime.MinValue is
                        // written as 1 January 1753.
                        dateTimeValue = (dateTimeValue < SqlDateTime.MinValue.Value) ? SqlDateTime.MinValue.Value :
                                        (dateTimeValue > SqlDateTime.MaxValue.Value) ? SqlDateTime.MaxValue.Value : dateTimeValue;

                        // Each placeholder becomes a composite-format index, so a template such as
                        // {_YEAR_}-{_MONTH_:00} turns into {2}-{1:00} before string.Format fills
                        // in the date parts.
                        StringBuilder dateTimeSql = new StringBuilder(environment.SQLQueryTemplate.DateTimeFormattingString);
                        dateTimeSql.Replace("_DAY_", "0");
                        dateTimeSql.Replace("_MONTH_", "1");
                        dateTimeSql.Replace("_YEAR_", "2");
                        dateTimeSql.Replace("_HOUR_", "3");
                        dateTimeSql.Replace("_MINUTE_", "4");
                        dateTimeSql.Replace("_SECOND_", "5");
                        dateTimeSql.Replace("_MILLISECOND_", "6");

                        var resultDateTime = string.Format(dateTimeSql.ToString(), dateTimeValue.Day, dateTimeValue.Month, dateTimeValue.Year,
                            dateTimeValue.Hour, dateTimeValue.Minute, dateTimeValue.Second, dateTimeValue.Millisecond);

                        switch (environment.ConnectionInfo.DatabaseType)
                        {
                            case EDatabaseType.Oracle:
                                // Oracle wraps the formatted text in a TO_DATE call, which is
                                // built through SQLFunction so that it uses the same environment.
                                return new SQLFunction("TO_DATE", new SQLDirectExpression(resultDateTime)).GetSQL(environment);
                            default:
                                return resultDateTime;
                        }
                    }
                // The pattern only matches when Value really is a byte[]; any other Binary value
                // falls through to the default ToString.
                case DbType.Binary when Value is byte[] bytes:
                    // Byte arrays are written as a hexadecimal literal, e.g. 0x0A1B.
                    return "0x" + BitConverter.ToString(bytes).Replace("-", "");
                default:
                    // Every remaining type, such as integers, is written with its own ToString and
                    // no quoting.
                    return Value.ToString();
            }
        }

        public List<SQLParameter> GetParameters()
        {
            // A new empty list is returned on each call because the constant adds no bind
            // parameters.
            return new List<SQLParameter>();
        }

        /// <summary>
        /// To get or set the prefix aliase name of SQLConstant
        /// </summary>
        public string AliasNamePrefix
        {
            get { return _aliasNamePrefix; }
            set { _aliasNamePrefix = value; }
        }

        [DebuggerNonUserCode]
        void ISqlLayerVisitable.AcceptVisitor(SqlLayerVisitor visitor)
        {
            // A null visitor is rejected at once, before any dispatch is attempted.
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.VisitConstantValue(this);
        }

        [DebuggerNonUserCode]
        TContext ISqlLayerVisitable.AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            // The context is passed through unchanged, and whatever the visitor returns becomes
            // this method's result.
            return visitor.VisitConstantValue(this, context);
        }
    }
}
