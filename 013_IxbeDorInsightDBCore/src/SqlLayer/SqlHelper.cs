/*
 * Shared helpers for building SQL text and parameter lists. They collect parameters from
 * expression trees and map CLR types to DbType and back. They also write item lists and column
 * definitions into a StringBuilder, using a SqlQueryEnvironment for the SQL of each item, its
 * aliases and the database type. The writers only append to the caller's builder, so the caller
 * controls what comes before and after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public static class SqlHelper
    {
        /// <summary>
        /// Whitespace-only strings count as empty, so "  " returns true, as does null.
        /// </summary>
        public static bool IsEmpty(string s)
        {
            return s == null || s.Trim() == string.Empty;
        }

        /// <summary>
        /// A null expression and one with no items are treated alike, which lets callers such as
        /// AppendAnd skip the leading operator on the first operand.
        /// </summary>
        public static bool IsEmpty(this SqlMathExpression expression)
        {
            return expression == null || !expression.Items.Any();
        }

        public static List<SqlParam> GetParameters(IEnumerable<ISqlExpression> expressions)
        {
            var result = new List<SqlParam>();
            // A null sequence is treated as empty rather than throwing; the query yields each
            // expression's parameters in sequence order.
            result.Add(from expr in expressions ?? Enumerable.Empty<ISqlExpression>()
                       from param in expr.GetParameters()
                       select param);
            return result;
        }

        public static List<SqlParam> GetParameters(IEnumerable<IEnumerable<ISqlExpression>> expressions)
        {
            var result = new List<SqlParam>();
            // Same as the single-level overload, but flattens a sequence of expression groups;
            // only the outer sequence is null-guarded.
            result.Add(from exprList in expressions ?? Enumerable.Empty<IEnumerable<ISqlExpression>>()
                       from expr in exprList
                       from param in expr.GetParameters()
                       select param);
            return result;
        }

        public static List<SqlParam> GetParametersOrEmptyList(ISqlExpression expression)
        {
            // Returns an empty list both when the expression is null and when it returns null for
            // its parameters.
            return expression?.GetParameters() ?? new List<SqlParam>();
        }

        /// <summary>
        /// Null and DBNull map to Object because there is no runtime type to inspect; any other
        /// value is classified by its actual runtime type.
        /// </summary>
        public static DbType GetSqlDbType(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return DbType.Object;
            }

            return ConvertToDbType(value.GetType());
        }

        /// <summary>
        /// Checks exact types in order, then enums; anything else, for example byte or byte[],
        /// falls through to Binary.
        /// </summary>
        public static DbType ConvertToDbType(Type type)
        {
            if (type == typeof(int))
            {
                return DbType.Int32;
            }
            else if (type == typeof(long))
            {
                return DbType.Int64;
            }
            else if (type == typeof(float))
            {
                return DbType.Single;
            }
            else if (type == typeof(double))
            {
                return DbType.Double;
            }
            else if (type == typeof(string))
            {
                return DbType.String;
            }
            else if (type == typeof(Guid))
            {
                return DbType.Guid;
            }
            else if (type == typeof(bool))
            {
                return DbType.Boolean;
            }
            else if (type == typeof(DateTime))
            {
                return DbType.DateTime;
            }
            else if (type == typeof(short))
            {
                return DbType.Int16;
            }
            else if (type == typeof(decimal))
            {
                return DbType.Decimal;
            }
            else if (type.IsEnum)
            {
                return DbType.Int16;
            }

            return DbType.Binary;
        }

        /// <summary>
        /// Not an exact inverse of ConvertToDbType. For example, an enum maps to Int16 there and
        /// comes back here as short, and float maps to Single and comes back as float.
        /// </summary>
        public static Type ConvertToType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.Xml:
                    return typeof(string);
                case DbType.Binary:
                    return typeof(byte[]);
                case DbType.Byte:
                    return typeof(byte);
                case DbType.Boolean:
                    return typeof(bool);
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.VarNumeric:
                    return typeof(decimal);
                case DbType.Date:
                case DbType.DateTime:
                    return typeof(DateTime);
                case DbType.Time:
                    return typeof(TimeSpan);
                case DbType.Double:
                    return typeof(double);
                case DbType.Guid:
                    return typeof(Guid);
                case DbType.Int16:
                    return typeof(short);
                case DbType.Int32:
                    return typeof(int);
                case DbType.Int64:
                    return typeof(long);
                case DbType.Object:
                    return typeof(object);
                case DbType.SByte:
                    return typeof(sbyte);
                case DbType.Single:
                    return typeof(float);
                case DbType.String:
                    return typeof(string);
                case DbType.UInt16:
                    return typeof(ushort);
                case DbType.UInt32:
                    return typeof(uint);
                case DbType.UInt64:
                    return typeof(ulong);
                // DbType members not listed, such as DateTime2 or DateTimeOffset, map to object.
                default:
                    return typeof(object);
            }
        }

        /// <summary>
        /// Writes each item's SQL followed by a separator, then always writes end, even for an
        /// empty list. An item with null or empty SQL is skipped together with its separator.
        /// </summary>
        public static void PrintList<T>(StringBuilder s, IReadOnlyList<T> list, SqlQueryEnvironment environment, string separator, string end) where T : ISqlCode
        {
            for (var i = 0; i < list.Count; i++)
            {
                var name = list[i].GetSql(environment);
                if (!string.IsNullOrEmpty(name))
                {
                    s.Append(name);
                    // The last item gets no separator; end is written after the loop instead.
                    if (i != list.Count - 1)
                    {
                        s.Append(separator);
                    }
                }
            }

            s.Append(end);
        }

        /// <summary>
        /// Writes one line per item: the prefix, the item's SQL (optionally with an alias), then
        /// the separator or, for the last item, lastLineEnd and a newline. An empty list writes
        /// nothing. Only builder is null-checked.
        /// </summary>
        public static void PrintListByLines<T>(StringBuilder builder,
                                               IReadOnlyList<T> list,
                                               SqlQueryEnvironment environment,
                                               string linePrefix,
                                               string separator,
                                               string lastLineEnd,
                                               bool useAliases) where T : class, ISqlCode
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            for (int i = 0; i < list.Count; i++)
            {
                builder.Append(linePrefix);
                var item = list[i];
                var itemSql = item.GetSql(environment);
                // The star item never gets an alias, because "* AS x" would not be valid SQL.
                if (useAliases && !SqlConstant.IsStar(item))
                {
                    // The alias text is used both as the table name and as the alias in the
                    // template value, so the template formats it like a plain alias.
                    var alias = environment.AliasManager.GetAlias(item);
                    var td = new ExternalQueryTemplateValue(environment.ConnectionInfo, alias, alias, null, false);
                    string formattedAlias = environment.SQLQueryTemplate.GetFormattedAliasName(td);
                    // If the template yields no alias text, the item is written without AS.
                    if (!string.IsNullOrEmpty(formattedAlias))
                    {
                        // A column is written bare before AS, while any other item, such as a
                        // subquery or an expression, is wrapped in parentheses. For example, a
                        // column gives "t.c AS a" and an expression gives "(t.c + 1) AS a".
                        string aliasSql = item is SqlColumn
                                              ? "{0} AS {1}"
                                              : "({0}) AS {1}";
                        builder.AppendFormat(aliasSql, itemSql, formattedAlias);
                    }
                    else
                    {
                        builder.Append(itemSql);
                    }
                }
                else
                {
                    builder.Append(itemSql);
                }

                if (i != list.Count - 1)
                {
                    builder.AppendLine(separator);
                }
                else
                {
                    builder.AppendLine(lastLineEnd);
                }
            }
        }

        /// <summary>
        /// Appends a column list for a table definition. Each column becomes "\t&lt;sql&gt;
        /// &lt;native type&gt;", followed by an optional DEFAULT, NOT NULL and auto-increment
        /// clauses. Columns are joined by ",", with a newline after each.
        /// </summary>
        public static void AddColumnsDefinition(StringBuilder columnsList,
                                                SqlQueryEnvironment environment,
                                                IList<SqlColumn> columns,
                                                string columnsSeparator)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                SqlColumn column = columns[i];
                // The native type name comes from DBManager for the connection's database type
                // name, using the column's type, length, UDT type and special type.
                string nativeType = DBManager.GetCompatibleSQLType(column.Type, column.Length, column.UdtType, environment.ConnectionInfo.DatabaseTypeName, column.SpecialType);
                columnsList.Append(String.Format("\t{0} {1}", column.GetSql(environment), nativeType));

                if (column.DefaultValue != null)
                {
                    // A default that is a null SqlConstant is left out entirely, so no "DEFAULT
                    // NULL" is written; any other default is rendered through its own SQL.
                    if (!(column.DefaultValue is SqlConstant && (column.DefaultValue as SqlConstant).IsNull))
                    {
                        columnsList.Append(String.Format(" DEFAULT {0}", column.DefaultValue.GetSql(environment)));
                    }
                }

                if (!column.IsNullable)
                {
                    columnsList.Append(" NOT NULL");
                }

                // Auto-increment only adds text for SQL Server and MySql5; for other database
                // types the column is written without it.
                if (column is SqlAutoIncrementColumn)
                {
                    switch (environment.ConnectionInfo.DatabaseType)
                    {
                        case EDatabaseType.MS_SQL_Server:
                            columnsList.Append(" IDENTITY(1,1)");
                            break;
                        case EDatabaseType.MySql5:
                            // MySQL puts the primary key inline with the column. For a column Id
                            // this writes " AUTO_INCREMENT, PRIMARY KEY (Id)" after the type.
                            columnsList.Append(String.Format(" AUTO_INCREMENT, PRIMARY KEY ({0})", column.GetSql(environment)));
                            break;
                    }
                }

                if (i != columns.Count - 1)
                {
                    columnsList.AppendLine(",");
                    // The extra separator is only written for MySql5 and only between columns. It
                    // is placed after the comma and newline, at the start of the next column's
                    // line.
                    if (columnsSeparator != null && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                    {
                        columnsList.Append(columnsSeparator + " ");
                    }
                }
                else
                {
                    columnsList.AppendLine();
                }
            }
        }
    }
}
