/*
 * Turns a .NET value into literal SQL text for the target database, written straight into the
 * query, and GetParameters returns an empty list. Each constant pairs a value with a DbType,
 * either fixed by a typed constructor or inferred from the value. GetSQL picks the rendering by
 * checking null-like values first, then the two shared instances, then enums, and finally the
 * DbType. String and date output also depend on the QueryEnvironment: the connection's database
 * type selects escaping or wrapping, and the query template supplies the null keyword and the date
 * format.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DBCore.SQLLayer.Expressions
{
    [DebuggerDisplay("{Value}: {DbType}")]
    public class SQLConstant : ISQLExpression, ISQLOperand, ISQLCodeContainer
    {
        /// <summary>
        /// These shared instances are compared by reference in GetSQL: NULL renders as the
        /// template's null keyword and STAR as a bare asterisk, whereas a separately built
        /// SQLConstant("*") is quoted as the string '*'.
        /// </summary>
        public static readonly SQLConstant NULL = new SQLConstant(DBNull.Value);
        public static readonly SQLConstant STAR = new SQLConstant("*");
        private DbType _dbType;
        private object _value;

        public static DateTime SmallDateTimeMinValue = new DateTime(1900,
                                                                    1,
                                                                    1);
        public static DateTime SmallDateTimeMaxValue = new DateTime(2079,
                                                                    6,
                                                                    6);
        public SQLConstant(DbType type,
                           object value)
        {
            // Rejects values that are themselves SQL code containers, such as another expression,
            // by throwing InvalidOperationException with a message that lists the value's type and
            // text.
            if (value is ISQLCodeContainer)
            {
                string message = string.Format("Invalid value for a sql constant.{0}Type: {1}{0}Value: {2}",
                                               Environment.NewLine,
                                               value.GetType(),
                                               value.ToString());
                throw new InvalidOperationException(message);
            }

            Value = value;
            DbType = type;
        }

        /// <summary>
        /// The DbType is inferred from the value by SQLHelper.GetSqlDbType, whereas the typed
        /// overloads below fix it, so an int always becomes DbType.Int32.
        /// </summary>
        public SQLConstant(object value)
            : this(SQLHelper.GetSqlDbType(value),
                   value)
        {
            Value = value;
        }

        public SQLConstant(Guid id)
            : this(DbType.Guid,
                   id)
        {
        }

        public SQLConstant(string value)
            : this(DbType.String,
                   value)
        {
        }

        public SQLConstant(int value)
            : this(DbType.Int32,
                   value)
        {
        }

        public SQLConstant(long value)
            : this(DbType.Int64,
                   value)
        {
        }

        public SQLConstant(DateTime value)
            : this(DbType.DateTime,
                   value)
        {
        }

        public DbType DbType
        {
            get { return _dbType; }
            private set { _dbType = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public static string GetSQL(object value,
                                    ConnectionInformation connectionInformation)
        {
            return new SQLConstant(value).GetSQL(new QueryEnvironment(connectionInformation,
                                                                      false));
        }

        public string GetSQL(QueryEnvironment environment)
        {
            // Null, DBNull and Type.Missing all render as the template's null keyword before any
            // DbType is looked at.
            if (Value == null || this == NULL || Value == DBNull.Value || Value == Type.Missing)
            {
                return environment.SQLQueryTemplate.NullRepresentation;
            }

            if (this == STAR)
            {
                return "*";
            }

            // Enums are emitted as their numeric value, unquoted, whatever the DbType.
            if (Value is Enum)
            {
                return ((int)Value).ToString();
            }
            switch (DbType)
            {
                case DbType.AnsiString:
                case DbType.Guid:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    // Single quotes are doubled, so O'Brien becomes 'O''Brien'; Guids are quoted
                    // the same way.
                    string value = string.Format("'{0}'",
                                                 Value.ToString().Replace("'",
                                                                          "''"));

                    // MySQL also doubles backslashes, so a\b becomes 'a\\b'. SQL Server gets an N
                    // prefix for a Unicode literal, giving N'O''Brien'. Access, Excel and any
                    // unlisted type keep the plain quoted form.
                    switch (environment.ConnectionInfo.DatabaseType)
                    {
                        case EDatabaseType.MySql4:
                        case EDatabaseType.MySql5:
                            value = value.Replace("\\",
                                                  "\\\\");
                            break;
                        case EDatabaseType.Access:
                        case EDatabaseType.Access2007:
                        case EDatabaseType.Excel:
                        case EDatabaseType.Excel2007:
                            break;
                        case EDatabaseType.MS_SQL_Server:
                            value = 'N' + value;
                            break;
                    }
                    return value;
                case DbType.Binary:
                    var bytes = Value as byte[];
                    if (bytes != null)
                    {
                        // Bytes are written as a hex literal, so {0x0A, 0xFF} gives 0x0AFF; a
                        // Value that is not a byte array breaks out to the ToString fallback at
                        // the end.
                        return "0x" + BitConverter.ToString(bytes).Replace("-",
                                                                            "");
                    }
                    break;
                case DbType.Boolean:
                    // Booleans are written as 1 or 0.
                    return Convert.ToBoolean(Value) ? "1" : "0";
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                    // The invariant culture keeps the dot as the decimal separator, and the
                    // pattern forces at least one decimal digit, so 2 renders as 2.0 and 3.25 as
                    // 3.25.
                    return string.Format(CultureInfo.InvariantCulture,
                                         "{0:0.0###########################}",
                                         Value);
                case DbType.Time:
                    return string.Format("'{0}'",
                                         Value.ToString().Replace("'",
                                                                  "''"));
                case DbType.DateTime:
                case DbType.DateTime2:
                    var dt = Convert.ToDateTime(Value,
                                                CultureInfo.InvariantCulture);
                    // Clamps the value to the range SqlDateTime supports, 1753-01-01 to 9999-12-31
                    // 23:59:59.997, so DateTime.MinValue is written as the 1753 minimum.
                    if (dt < SqlDateTime.MinValue.Value)
                    {
                        dt = SqlDateTime.MinValue.Value;
                    }
                    else if (dt > SqlDateTime.MaxValue.Value)
                    {
                        dt = SqlDateTime.MaxValue.Value;
                    }
                    // The template names date parts with placeholders, which are swapped for the
                    // positional indexes of the Format arguments below; for example, {_YEAR_}
                    // becomes {2} and is filled with dt.Year.
                    var formattingTemplate = new StringBuilder(environment.SQLQueryTemplate.DateTimeFormattingString);
                    formattingTemplate.Replace("_DAY_",
                                               "0");
                    formattingTemplate.Replace("_MONTH_",
                                               "1");
                    formattingTemplate.Replace("_YEAR_",
                                               "2");
                    formattingTemplate.Replace("_HOUR_",
                                               "3");
                    formattingTemplate.Replace("_MINUTE_",
                                               "4");
                    formattingTemplate.Replace("_SECOND_",
                                               "5");
                    formattingTemplate.Replace("_MILLISECOND_",
                                               "6");
                    string formattingString = formattingTemplate.ToString();
                    string dateTimeCode = string.Format(formattingString,
                                                        dt.Day,
                                                        dt.Month,
                                                        dt.Year,
                                                        dt.Hour,
                                                        dt.Minute,
                                                        dt.Second,
                                                        dt.Millisecond);
                    switch (environment.ConnectionInfo.DatabaseType)
                    {
                        case EDatabaseType.Access:
                        case EDatabaseType.Access2007:
                            // For Access, the formatted text is wrapped in a TO_DATE call rendered
                            // through SQLFunction; every other database gets the formatted text as
                            // it is.
                            return new SQLFunction("TO_DATE",
                                                   new SQLDirectExpression(dateTimeCode)).GetSQL(environment);
                        default:
                            return dateTimeCode;
                    }
            }
            // Remaining types, such as integers, are written with the value's own ToString,
            // unquoted, so Int32 42 gives 42.
            return Value.ToString();
        }

        public List<SQLParameter> GetParameters()
        {
            return new List<SQLParameter>();
        }

        public string AliasNamePrefix
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return GetType().Name; }
        }
    }
}
