/*
 * Models a named SQL function call, optionally used as a window function, whose text comes from
 * environment.SQLQueryTemplate.FunctionDefinitions. GetSQL renders each argument, can put DISTINCT
 * before the first one, and lets the template format the call. When partitions or order items
 * exist, it then adds a PARTITION BY / ORDER BY clause. GetParameters gathers parameters from all
 * three lists, and Clone copies the lists shallowly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxbeDor.Insight.DataBaseManager.SQLLayer;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Expressions;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Query;
using IxbeDor.Insight.DataBaseManager.SQLLayer.QueryElements;
using IxbeDor.Insight.DataBaseManager.SQLLayer.Stuff;

namespace IxbeDor.Insight.DBCore.SQLLayer.Expressions
{
    using System.Diagnostics;

    [DebuggerDisplay("{_name}")]
    public class SQLFunction: SQLBaseQuery, ISQLQuery, ISQLExpression, ISQLOperand, ISQLCodeContainer, ICloneable
    {
        readonly string _name;
        /// <summary>
        /// The list references are fixed, but callers fill their contents directly.
        /// </summary>
        public readonly List<ISQLExpression> Arguments = new List<ISQLExpression>();
        public readonly List<ISQLExpression> PartitionBy = new List<ISQLExpression>();
        public readonly List<OrderByItem> OrderBy = new List<OrderByItem>();
        bool _distinctBeforeFirstParameter = false;
		/// <summary>
		/// Appears only in the error message raised when the function name has no template
		/// definition.
		/// </summary>
		const string NameOfQueryTemplateFile = "QueryTemplates.xml";

		public SQLFunction(string name, params ISQLExpression[] arguments)
        {
            _name = name;
            Arguments.AddRange(arguments);
        }

        public string GetSQL(QueryEnvironment environment)
        {
            SQLFunctionDefinition functionDefinition;
            if (environment.SQLQueryTemplate.FunctionDefinitions.TryGetValue(_name, out functionDefinition))
            {
                var arguments = new List<string>();
                for (var i = 0; i < Arguments.Count; i++)
                {
                    var argument = Arguments[i].GetSQL(environment);
                    // Only the first argument gets the prefix. For example, argument x becomes
                    // "DISTINCT x" before the template formats the call.
                    if (i == 0 && _distinctBeforeFirstParameter)
                    {
                        argument = "DISTINCT " + argument;
                    }
                    arguments.Add(argument);
                }
                var sql = environment.SQLQueryTemplate.GetFunctionRepresentation(_name, arguments);
                var hasPartitions = PartitionBy.Count > 0;
                var hasOrders = OrderBy.Count > 0;
                // With no window clause, the template output is returned unchanged.
                if (!hasPartitions
                    && !hasOrders)
                    return sql;
                var builder = new StringBuilder(sql);
                // MySql5 gets no OVER. Instead, a final ')' is replaced with a space so that the
                // clauses land inside the call, and the ')' appended at the end closes it. For
                // example, "F(x)" becomes "F(x ORDER BY y)", while other databases give "F(x) OVER
                // (ORDER BY y)".
                if (environment.ConnectionInfo.DatabaseType == EDatabaseType.MySql5)
                {
                    builder.Replace(')', ' ', builder.Length - 1, 1);
                }
                else
                {
                    builder.Append(" OVER (");
                }
                if (hasPartitions)
                {
                    builder.Append("PARTITION BY ");
                    SQLHelper.PrintList(builder, PartitionBy, environment, ", ", string.Empty);
                }
                if (OrderBy.Count > 0)
                {
                    // An order item is kept only if its DbType is Object or DBManager.CanOrderBy
                    // allows that type for this connection. If every item is dropped and there are
                    // no partitions, the result is "F(x) OVER ()".
                    var list = OrderBy.FindAll(item => (item.DbType == System.Data.DbType.Object) || DBManager.CanOrderBy(environment.ConnectionInfo, item.DbType));
                    if (list.Count > 0)
                    {
                        // The space is added only when both clauses are present.
                        if (hasPartitions)
                            builder.Append(" ");
                        builder.Append("ORDER BY ");
                        SQLHelper.PrintList(builder, list, environment, ", ", string.Empty);
                    }
                }
                builder.Append(")");
                return builder.ToString();
            }
            throw new InvalidQueryException(string.Format("Can't get function definition. SQL Function '{0}' is absent in {1}", _name, NameOfQueryTemplateFile));
        }

        public List<SQLParameter> GetParameters()
        {
            var list = new List<SQLParameter>();
            list.AddRange(SQLHelper.GetParameters(Arguments));
            list.AddRange(SQLHelper.GetParameters(PartitionBy));
            // Order items flagged IsIndex contribute no parameters. Every other item contributes
            // its expression's parameters.
            list.AddRange(OrderBy.Where(item => !item.IsIndex).SelectMany(item => item.Expression.GetParameters()));
            return list;
        }

        public object Clone()
        {
            // The copy is shallow: argument, partition and order-item objects are shared with the
            // original.
            var result = new SQLFunction(_name, Arguments.ToArray());
            result.PartitionBy.AddRange(PartitionBy);
            result.OrderBy.AddRange(OrderBy);
            result._distinctBeforeFirstParameter = _distinctBeforeFirstParameter;
            return result;
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The alias prefix is the function name rather than the type name.
        /// </summary>
        public override string AliasNamePrefix
        {
            get { return _name; }
        }

        public bool DistinctBeforeFirstParameter
        {
            get { return _distinctBeforeFirstParameter; }
            set { _distinctBeforeFirstParameter = value; }
        }
    }
}
