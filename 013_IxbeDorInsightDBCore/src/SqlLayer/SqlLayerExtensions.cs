/*
 * Extension methods that make SQL-layer objects easier to build. They format aliases for tables
 * and columns and copy columns and tables. They turn CLR values and sequences into SqlConstant
 * items, and add operands to a SqlMathExpression with AND or OR joiners or wrap them in brackets.
 * Alias formatting and GetSql go through a SqlQueryEnvironment, which supplies the alias manager
 * and the query template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public static class SqlLayerExtensions
    {
        /// <summary>
        /// Builds the formatted alias for a table, or for a column's table. The alias comes from
        /// the environment's alias manager, and the template value gets the table's name when one
        /// is found, otherwise the alias itself.
        /// </summary>
        public static string GetAlias(this ISqlCode item, SqlQueryEnvironment environment)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            SqlTable table = FindTable(item);
            var alias = environment.AliasManager.GetAlias(item);

            var tableName = table != null ? table.GetTableName(environment) : alias;
            var td = new ExternalQueryTemplateValue(environment.ConnectionInfo, tableName, alias, null, false);
            return environment.SQLQueryTemplate.GetFormattedAliasName(td);
        }

        /// <summary>
        /// Only tables and columns have a table; any other item returns null, which makes GetAlias
        /// fall back to the alias as the table name.
        /// </summary>
        private static SqlTable FindTable(ISqlCode item)
        {
            switch (item)
            {
                case SqlTable tbl:
                    return tbl;
                case SqlColumn col:
                    return col.Table;
            }

            return null;
        }

        /// <summary>
        /// Copies the table (or the given replacement table), name, type, nullability, default
        /// value and length. Other members, such as UdtType and SpecialType read by
        /// AddColumnsDefinition, are not set here.
        /// </summary>
        public static SqlColumn CreateCopy(this SqlColumn source, SqlTable table = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new SqlColumn(table ?? source.Table, source.Name, source.Type, source.IsNullable, source.DefaultValue)
            {
                Length = source.Length,
            };
        }

        /// <summary>
        /// Copies the name, database name, the Directly flag, the temporary-table flags and the
        /// alias prefix into a new table.
        /// </summary>
        public static SqlTable CreateCopy(this SqlTable source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new SqlTable(source.Name, source.DatabaseName)
            {
                Directly = source.Directly,
                IsLocalTemporaryTable = source.IsLocalTemporaryTable,
                IsGlobalTemporaryTable = source.IsGlobalTemporaryTable,
                AliasPrefix = source.AliasPrefix
            };
        }

        /// <summary>
        /// Each call builds a new environment, and with it a new alias manager, so aliases and
        /// indentation start from scratch. UseSchema is read from connectionInfo before the
        /// constructor runs, so a null connectionInfo fails here, before the constructor's null
        /// check.
        /// </summary>
        public static string GetSql(this ISqlCode code, ConnectionInformation connectionInfo)
        {
            if (code == null)
            {
                throw new ArgumentNullException(nameof(code));
            }

            var environment = new SqlQueryEnvironment(connectionInfo, connectionInfo.UseSchema);
            return code.GetSql(environment);
        }

        #region As

        /// <summary>
        /// The As methods return their argument unchanged, typed as the interface, which lets a
        /// caller pick an overload or extension by static type.
        /// </summary>
        public static ISqlCode AsSqlCode(this ISqlCode value)
        {
            return value;
        }

        public static ISqlOperand AsSqlOperand(this ISqlOperand value)
        {
            return value;
        }

        public static ISqlExpression AsSqlExpression(this ISqlExpression value)
        {
            return value;
        }

        public static ISqlQuery AsSqlQuery(this ISqlQuery value)
        {
            return value;
        }

        #endregion As

        #region To SqlConstants

        public static SqlConstant ToSqlConstant(this string value)
        {
            return new SqlConstant(value);
        }

        /// <summary>
        /// Only null or "" becomes a DBNull constant, and only when nullWhenEmpty is true.
        /// Whitespace such as " " stays a string, unlike SqlHelper.IsEmpty.
        /// </summary>
        public static SqlConstant ToSqlConstant(this string value, bool nullWhenEmpty)
        {
            if (string.IsNullOrEmpty(value) && nullWhenEmpty)
            {
                return new SqlConstant(DBNull.Value);
            }

            return new SqlConstant(value);
        }

        public static SqlConstant ToSqlConstant(this int value)
        {
            return new SqlConstant(value);
        }

        public static SqlConstant ToSqlConstant(this long value)
        {
            return new SqlConstant(value);
        }

        public static SqlConstant ToSqlConstant(this double value)
        {
            // Double and bool pass an explicit DbType; the other scalar overloads rely on the
            // SqlConstant constructor overload for their type.
            return new SqlConstant(DbType.Double, value);
        }

        public static SqlConstant ToSqlConstant(this bool value)
        {
            return new SqlConstant(DbType.Boolean, value);
        }

        public static SqlConstant ToSqlConstant(this DateTime value)
        {
            return new SqlConstant(value);
        }

        public static SqlConstant ToSqlConstant(this Guid value)
        {
            return new SqlConstant(value);
        }

        /// <summary>
        /// The null check runs at once, but Select is lazy, so constants are created only when the
        /// result is enumerated, and again on each enumeration.
        /// </summary>
        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<object> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => new SqlConstant(item));
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<string> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<string> values, bool nullWhenEmpty)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant(nullWhenEmpty));
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<int> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<long> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<double> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<bool> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<DateTime> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        public static IEnumerable<SqlConstant> ToSqlConstants(this IEnumerable<Guid> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            return values.Select(item => item.ToSqlConstant());
        }

        /// <summary>
        /// A missing value still gets a typed DbType, so the constant keeps its column type while
        /// holding null.
        /// </summary>
        public static SqlConstant ToSqlConstant(this int? value)
        {
            if (!value.HasValue)
            {
                return new SqlConstant(DbType.Int32, null);
            }

            return new SqlConstant(value.Value);
        }

        public static SqlConstant ToSqlConstant(this long? value)
        {
            if (!value.HasValue)
            {
                return new SqlConstant(DbType.Int64, null);
            }

            return new SqlConstant(value.Value);
        }

        public static SqlConstant ToSqlConstant(this double? value)
        {
            if (!value.HasValue)
            {
                return new SqlConstant(DbType.Double, null);
            }

            return new SqlConstant(value.Value);
        }

        public static SqlConstant ToSqlConstant(this bool? value)
        {
            if (!value.HasValue)
            {
                return new SqlConstant(DbType.Boolean, null);
            }

            return new SqlConstant(value.Value);
        }

        public static SqlConstant ToSqlConstant(this DateTime? value)
        {
            if (!value.HasValue)
            {
                return new SqlConstant(DbType.DateTime, null);
            }

            return new SqlConstant(value.Value);
        }

        public static SqlConstant ToSqlConstant(this Guid? value)
        {
            if (!value.HasValue)
            {
                return new SqlConstant(DbType.Guid, null);
            }

            return new SqlConstant(value.Value);
        }

        #endregion To SqlConstants

        #region SqlMath

        /// <summary>
        /// The collection initializer adds the operands to the expression's existing Items rather
        /// than replacing it.
        /// </summary>
        public static SqlMathExpression ToSqlMath(this IEnumerable<ISqlOperand> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            return new SqlMathExpression
            {
                Items = { items }
            };
        }

        /// <summary>
        /// Inserts AND only when items already exist, so the first operand has no leading operator.
        /// For example, starting empty, AndAdd(a) gives "a" and then AndAdd(b) gives "a AND b".
        /// </summary>
        private static void AppendAnd(this SqlMathExpression expression)
        {
            if (!expression.IsEmpty())
            {
                expression.Items.Add(SqlOperator.And);
            }
        }

        public static SqlMathExpression AndAdd(this SqlMathExpression expression, ISqlExpression operand)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            expression.AppendAnd();
            // The operand is added as given, without a null check.
            expression.Items.Add(operand);
            return expression;
        }

        public static SqlMathExpression AndAdd(this SqlMathExpression expression, IEnumerable<ISqlOperand> operands)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (operands == null)
            {
                throw new ArgumentNullException(nameof(operands));
            }

            // A sequence that isn't a collection is materialized once, so it can be counted and
            // then added without enumerating it twice. An empty sequence adds nothing, not even
            // AND.
            var operandList = operands as IReadOnlyCollection<ISqlOperand> ?? operands.ToList();
            if (operandList.Count > 0)
            {
                expression.AppendAnd();
                // All operands from one call are added in order with no operator between them, so
                // the caller supplies any joiners or brackets inside the group.
                expression.Items.Add(operandList);
            }

            return expression;
        }

        public static SqlMathExpression AndAdd(this SqlMathExpression expression, params ISqlOperand[] operands)
        {
            // A null array is treated as empty and leaves the expression unchanged; a null
            // expression still throws in the overload called here.
            return expression.AndAdd(operands?.AsEnumerable() ?? Array.Empty<ISqlOperand>());
        }

        /// <summary>
        /// Starting from an empty expression, OrAdd(a) then OrAdd(b) gives "a OR b"; an empty
        /// operand list adds nothing.
        /// </summary>
        public static SqlMathExpression OrAdd(this SqlMathExpression expression, params ISqlOperand[] operands)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // A null array is treated like an empty one. The operands of one call are added side
            // by side with no operator between them, and nothing brackets the OR, so use
            // WithBraces to group.
            if (operands != null && operands.Length > 0)
            {
                if (!expression.IsEmpty())
                {
                    expression.Items.Add(SqlOperator.Or);
                }

                expression.Items.Add(operands);
            }

            return expression;
        }

        /// <summary>
        /// Wraps the sequence in bracket operators, so [a, OR, b] becomes [(, a, OR, b, )];
        /// skipAddBraces returns the same sequence unchanged.
        /// </summary>
        public static IEnumerable<ISqlOperand> WithBraces(this IEnumerable<ISqlOperand> expressions, bool skipAddBraces = false)
        {
            if (expressions == null)
            {
                // The iterator is a local function, so this null check runs at call time instead
                // of being deferred until the first enumeration.
                throw new ArgumentNullException(nameof(expressions));
            }

            return !skipAddBraces ? GetSqlOperands() : expressions;

            IEnumerable<ISqlOperand> GetSqlOperands()
            {
                yield return SqlOperator.LeftBracket;
                foreach (var expr in expressions)
                {
                    yield return expr;
                }

                yield return SqlOperator.RightBracket;
            }
        }
        #endregion SqlMath
    }
}
