namespace IxbeDor.Insight.DBCore.SQLLayer
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;

    /// <summary>
	/// Helper class
	/// </summary>
	public static class SQLHelper
    {
        #region Code

        /// <summary>
        /// Check <b>string</b> for <b>null</b> or empty.
        /// </summary>
        /// <param name="s">string value.</param>
        /// <returns><b>string</b> is empty</returns>
        public static bool IsEmpty(string s)
        {
            // Whitespace-only text counts as empty.
            return s == null || s.Trim() == string.Empty;
        }

        /// <summary>
        /// Gets the parameters of (SQL expression + SQL query) collection
        /// </summary>
        /// <typeparam name="T">object, derived from <b>ISQLExpression</b></typeparam>
        /// <param name="expressions"><b>Expressions</b> or <b>Queries</b> list</param>
        /// <returns><b>SQLParameter</b> collection</returns>
        public static List<SQLParameter> GetParameters<T>(List<T> expressions) where T : ISQLExpression
        {
            var result = new List<SQLParameter>();
            if (expressions == null)
            {
                return result;
            }

            foreach (T item in expressions)
            {
                result.AddRange(item.GetParameters());
            }
            return result;
        }

        /// <summary>
        /// Forms the diagram with queries parameters.
        /// </summary>
        /// <typeparam name="T">object, derived from <b>ISQLExpression</b></typeparam>
        /// <param name="expressions">Expressions or Queries.</param>
        /// <returns>
        /// SQLParameterItem Object
        /// </returns>
        public static List<SQLParameter> GetParameters<T>(List<List<T>> expressions) where T : ISQLExpression
        {
            var result = new List<SQLParameter>();
            if (expressions == null)
            {
                return result;
            }

           foreach (List<T> group in expressions)
            {
                result.AddRange(GetParameters(group));
            }

            return result;
        }

        /// <summary>
        /// Returns the <see cref="ISQLQuery"/> SQLParameterItems or a new list if no any parameters.
        /// </summary>
        /// <param name="expression">The expression object.</param>
        /// <returns>A parameters list.</returns>
        public static List<SQLParameter> GetParametersOrEmptyList(ISQLExpression expression)
        {
            if (expression != null)
            {
                return expression.GetParameters();
            }

            return new List<SQLParameter>();
        }

        /// <summary>
        /// Defines a <see cref="DbType"/> of a specified value.
        /// </summary>
        /// <param name="value">An object to get a <see cref="DbType"/> for.</param>
        /// <returns>A <see cref="DbType"/>.</returns>
        public static DbType GetSqlDbType(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return DbType.Object;
            }

            var type = value.GetType();

            return ConvertToDbType(type);
        }

        /// <summary>
        /// Converts from a <see cref="Type"/> to a <see cref="DbType"/>.
        /// </summary>
        /// <param name="type">A value to convert.</param>
        /// <returns>A <see cref="DbType"/>.</returns>
        public static DbType ConvertToDbType(Type type)
        {
            if (type == typeof(int))
            {
                return DbType.Int32;
            }
            if (type == typeof(long))
            {
                return DbType.Int64;
            }
            if (type == typeof(float))
            {
                return DbType.Single;
            }
            if (type == typeof(double))
            {
                return DbType.Double;
            }
            if (type == typeof(string))
            {
                return DbType.String;
            }
            if (type == typeof(Guid))
            {
                return DbType.Guid;
            }
            if (type == typeof(bool))
            {
                return DbType.Boolean;
            }
            if (type == typeof(DateTime))
            {
                return DbType.DateTime;
            }
            if (type == typeof(Int16))
            {
                return DbType.Int16;
            }
            if (type == typeof(decimal))
            {
                return DbType.Decimal;
            }
            // Enums map to Int16 whatever their underlying type, so an enum with values outside
            // the Int16 range will not fit.
            if (type.IsEnum)
            {
                return DbType.Int16;
            }

            return DbType.Binary;
        }

        /// <summary>
        /// Converts from a <see cref="DbType"/> to a <see cref="Type"/>.
        /// </summary>
        /// <param name="dbType">A value to convert.</param>
        /// <returns>A <see cref="Type"/>.</returns>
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
                    return typeof(Int16);

                case DbType.Int32:
                    return typeof(int);

                case DbType.Int64:
                    return typeof(Int64);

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
                    return typeof(UInt32);

                case DbType.UInt64:
                    return typeof(UInt64);
            }

            return typeof(object);
        }

        /// <summary>
        /// Append SQL to string builder
        /// </summary>
        /// <param name="s">destination string builder</param>
        /// <param name="list">expression or query list</param>
        /// <param name="environment">query environment</param>
        /// <param name="separator">list items separator</param>
        /// <param name="end">last element ending value</param>
        public static void PrintList<T>(StringBuilder s, List<T> list, QueryEnvironment environment, string separator, string end) where T : ISQLCodeContainer
        {
            for (var i = 0; i < list.Count; i++)
            {
                var item = list[i];
                var sql = item.GetSQL(environment);

                if (!string.IsNullOrEmpty(sql))
                {
                    s.Append(sql);
                    if (i != list.Count - 1)
                        s.Append(separator);
                }
            }
            s.Append(end);
        }

        /// <summary>
        /// Each line gets the prefix, even when its item renders to empty. Every line ends with a
        /// newline, whether it carries the separator or the last-line ending.
        /// </summary>
        public static void PrintListByLines<T>(StringBuilder builder, IReadOnlyList<T> list, QueryEnvironment environment, string linePrefix, string separator, string lastLineEnd, bool useAliases) where T : class, ISQLCodeContainer
        {
            if (builder == null) throw new ArgumentNullException("builder");

            for (var i = 0; i < list.Count; i++)
            {
                builder.Append(linePrefix);
                var item = list[i];

                var sql = item.GetSQL(environment);

                // This checks for the STAR instance by reference, so a separate "*" constant would
                // still get an alias.
                if (useAliases && item != SQLConstant.STAR)
                {
                    //object has alias, its adding to list
                    //make alias only if field is not star
                    var rightAlias = environment.AliasManager.GetAlias(item);

                    var value = new ExternalQueryTemplateValue(string.Empty, rightAlias, rightAlias, environment.ConnectionInfo,
                        false);

                    var aliasName = environment.SQLQueryTemplate.GetFormattedAliasName(value);

                    if (!string.IsNullOrEmpty(aliasName))
                    {
                        // Columns are aliased bare, and any other expression is wrapped in
                        // parentheses first. For example, a column gives "col AS a", and an
                        // expression gives "(a+b) AS a".
                        var queryTemplate = item is SQLColumn ? "{0} AS {1}" : "({0}) AS {1}";
                        builder.AppendFormat(queryTemplate, sql, aliasName);
                    }
                    else
                    {
                        builder.Append(sql);
                    }
                }
                else
                {
                    builder.Append(sql);
                }

                if (i != list.Count - 1)
                    builder.AppendLine(separator);
                else
                    builder.AppendLine(lastLineEnd);
            }
        }

        /// <summary>
        /// Dynamically adds the columns definition with using the <see cref="QueryEnvironment" /> and <see cref="SQLColumn" />.
        /// </summary>
        /// <param name="columnsList">The columns string builder.</param>
        /// <param name="environment">The SQL query environment.</param>
        /// <param name="columns">The columns list.</param>
        public static void AddColumnsDefinition(StringBuilder columnsList, QueryEnvironment environment, List<SQLColumn> columns, string columnsSeparator)
        {
            for (var i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                var type = !string.IsNullOrEmpty(column.OracleStringType) && environment.ConnectionInfo.DatabaseType == EDatabaseType.Oracle
                    ? column.OracleStringType
                    : DBManager.GetCompatibleSQLType(column.Type, column.Length, column.UdtType, environment.ConnectionInfo.DatabaseTypeName, column.SpecialType);

                columnsList.Append(string.Format("\t{0} {1}", column.GetSQL(environment), type));

                // A NOT NULL column whose default is the null constant gets no DEFAULT clause: MySQL
                // rejects "DEFAULT NULL NOT NULL" (invalid default value).
                if (column.DefaultValue != null && !(!column.CanBeNull && column.DefaultValue is SQLConstant && ((SQLConstant)column.DefaultValue).Value == null))
                {
                    columnsList.Append(string.Format(" DEFAULT {0}", column.DefaultValue.GetSQL(environment)));
                }

                if (!column.CanBeNull)
                    columnsList.Append(" NOT NULL");

                // Only SQL Server and MySQL 5 get identity syntax. On other engines an
                // auto-increment column gets no extra clause.
                if (column is AutoIncrementSQLColumn)
                    switch (environment.ConnectionInfo.DatabaseType)
                    {
                        case EDatabaseType.MS_SQL_Server:
                            columnsList.Append(" IDENTITY(1,1)");
                            break;
                        case EDatabaseType.MySql5:
                            // On MySQL the primary key is declared inline with the column, so the
                            // table gets one PRIMARY KEY clause for each auto-increment column.
                            columnsList.Append(string.Format(" AUTO_INCREMENT, PRIMARY KEY ({0})", column.GetSQL(environment)));
                            break;

                    }

                if (i != columns.Count - 1)
                {
                    columnsList.AppendLine(",");
                    // The separator is written only for MySQL and only between columns, after the
                    // comma and newline.
                    if (columnsSeparator != null && environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                    {
                        columnsList.Append(columnsSeparator + " ");
                    }
                }
                else columnsList.AppendLine();

            }

        }
        
        public static bool IsNotEmpty(SQLMathExpression expression)
        {
            return IsEmpty(expression) == false;
        }

        /// <summary>
        /// A null expression, null items or an empty item list all count as empty. Because this is
        /// an extension method, it can be called on a null reference.
        /// </summary>
        public static bool IsEmpty(this SQLMathExpression expression)
        {
            return expression == null || expression.Items == null || expression.Items.Any() == false;
        }
        #endregion Code
    }
}
