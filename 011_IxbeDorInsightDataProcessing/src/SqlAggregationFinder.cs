/*
 * Walks a SQL expression tree and collects calls to aggregate functions, with three modes chosen
 * by the static entry points. FindAll gathers every aggregate, including ones nested inside other
 * aggregates. Find stops at the first one. FindWithoutTransformations accepts an aggregate only
 * when it is wrapped in nothing but unary or binary operators, math expressions or TO_FLOAT.
 * Otherwise it returns null. Nested SELECTs are never entered. A function counts as an aggregate
 * by its looked-up definition, not by its shape.
 */
using System;
using System.Collections.Generic;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DBCore.SqlLayer;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class SqlAggregationFinder : SqlLayerVisitor<IList<SqlFunction>>
    {
        private enum FindOptions
        {
            All,
            First,
            WithoutTransformations
        }

        private SqlAggregationFinder(FindOptions options, ConnectionInformation information = null)
        {
            Options = options;
            ConnectionInformation = information;
        }

        private FindOptions Options { get; }

        public ConnectionInformation ConnectionInformation { get; }

        protected override IList<SqlFunction> OnOperatorVisiting(SqlOperator value, IList<SqlFunction> context,
            out Boolean continueVisiting)
        {
            // Only WithoutTransformations mode restricts descent; there, In, Between, brackets and
            // Escape end the walk below the operator.
            continueVisiting = (Options != FindOptions.WithoutTransformations || IsUnaryOrBinary(value.Type));
            return context;
        }

        // Operators of one or two operands; In, Between, brackets and Escape are the other kinds.
        private static Boolean IsUnaryOrBinary(SqlOperatorType type)
        {
            switch (type)
            {
                case SqlOperatorType.In:
                case SqlOperatorType.Between:
                case SqlOperatorType.LeftBracket:
                case SqlOperatorType.RightBracket:
                case SqlOperatorType.Escape:
                    return false;
                default:
                    return true;
            }
        }

        protected override IList<SqlFunction> OnSelectVisiting(SqlSelect value, IList<SqlFunction> context,
            out Boolean continueVisiting)
        {
            // Aggregates inside subqueries are never collected in any mode.
            continueVisiting = false;
            return context;
        }

        protected override IList<SqlFunction> OnFunctionVisiting(SqlFunction function, IList<SqlFunction> context,
            out Boolean continueVisiting)
        {
            // The found functions are added to the context list, so it must exist.
            if (context == null) throw new ArgumentNullException("context");
            if (IsAggregation(function))
            {
                // The outer call is added before its arguments are visited. In All mode,
                // SUM(MAX(x)) therefore yields SUM then MAX. The other modes stop at the outer
                // call.
                continueVisiting = Options == FindOptions.All;
                context.Add(function);
                return context;
            }

            // Here, ROUND(SUM(x)) yields nothing, while TO_FLOAT(SUM(x)) still reaches the SUM.
            if (Options == FindOptions.WithoutTransformations && function.Name != "TO_FLOAT")
            {
                continueVisiting = false;
                return context;
            }

            return base.OnFunctionVisiting(function, context, out continueVisiting);
        }

        protected override IList<SqlFunction> OnMathExpressionVisiting(SqlMathExpression value, IList<SqlFunction> context, out bool continueVisiting)
        {
            // Math expressions are always entered, so SUM(x) * 2 still finds SUM in every mode.
            continueVisiting = true;
            return context;
        }

        protected override IList<SqlFunction> OnCodeVisiting(ISqlCode value, IList<SqlFunction> context, out Boolean continueVisiting)
        {
            switch (Options)
            {
                case FindOptions.First:
                    // In First mode, once one aggregate is held, no further node is entered.
                    if (context.Any())
                    {
                        continueVisiting = false;
                        return context;
                    }
                    break;
                case FindOptions.WithoutTransformations:
                    // In WithoutTransformations mode, a node reaching this handler ends descent
                    // and yields a fresh empty list instead of the collected one.
                    continueVisiting = false;
                    return new List<SqlFunction>();
            }
            return base.OnCodeVisiting(value, context, out continueVisiting);
        }

        private Boolean IsAggregation(SqlFunction function)
        {
            if (function == null) throw new ArgumentNullException("function");
            ISQLFunctionDefinition definition;
            // Names unknown to the template loader for this connection information count as
            // non-aggregates.
            return QueryTemplateLoader.Instance.TryGetSQLFunction(function.Name, ConnectionInformation, out definition) && definition.FunctionType == EFunctionType.Aggregative;
        }

        public static IList<SqlFunction> FindAll(ISqlCode sql, ConnectionInformation information = null)
        {
            if (sql == null) throw new ArgumentNullException("sql");
            var visitor = new SqlAggregationFinder(FindOptions.All, information);
            return visitor.Visit(sql, new List<SqlFunction>());
        }


        public static SqlFunction Find(ISqlCode sql, ConnectionInformation information = null)
        {
            if (sql == null) throw new ArgumentNullException("sql");
            var visitor = new SqlAggregationFinder(FindOptions.First, information);
            return visitor.Visit(sql, new List<SqlFunction>()).FirstOrDefault();
        }

        public static SqlFunction FindWithoutTransformations(ISqlCode sql, ConnectionInformation information = null)
        {
            if (sql == null) throw new ArgumentNullException("sql");
            var visitor = new SqlAggregationFinder(FindOptions.WithoutTransformations, information);
            var outcome = visitor.Visit(sql, new List<SqlFunction>());
            // An expression such as SUM(x) + SUM(y) holds two aggregates, so the result is null.
            // An expression with none also gives null.
            if (outcome.Count > 1)
                return null;
            return outcome.FirstOrDefault();
        }
    }
}
