/*
 * Turns an ObjectExpression tree into a System.Linq.Expressions tree by visiting it and collecting
 * the results on the base converter's stack. Each static entry point sets up a different private
 * constructor. One handles expressions without columns, one resolves derived-metric references,
 * one resolves database columns against a single model row, and one resolves them against a
 * sequence of rows. Database columns, metric references and the FromDate/ToDate parameters are
 * resolved here. Aggregate function arguments are rewritten here into per-row lists computed over
 * the row sequence.
 */
namespace Ixbedor.Insight.Node
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataProcessing;
    using IxbeDor.Insight.DataProcessing.Expressions;
    using JetBrains.Annotations;

    public sealed class LinqExpressionBuilder : ObjectExpressionToLinqConverter
    {
        /// <summary>
        /// Every constructor chains here, so Interval is always copied from the parameters; null
        /// parameters leave Interval empty.
        /// </summary>
        private LinqExpressionBuilder(BuilderParameters parameters)
            : base(parameters)
        {
            this.Interval = parameters?.Interval;
        }

        /// <summary>
        /// Creates the two lambda parameters that the column resolver and aggregate rewrites refer
        /// to. The returned lambdas must reuse these same ParameterExpression instances, or
        /// compiling them fails with unbound parameters.
        /// </summary>
        private LinqExpressionBuilder(
            Type modelType,
            Func<ExpressionParameters, DatabaseColumnExpression, Expression> columnResolver,
            BuilderParameters parameters = null)
            : this(parameters)
        {
            if (modelType == null)
            {
                throw new ArgumentNullException(nameof(modelType));
            }
            if (columnResolver == null)
            {
                throw new ArgumentNullException(nameof(columnResolver));
            }

            this.ValueParameter = Expression.Parameter(modelType, "model");
            this.ColumnResolver = columnResolver;
            // For example, a modelType of Order gives a values parameter of type
            // IEnumerable<Order>.
            this.AggregateValuesParameter = Expression.Parameter(typeof(IEnumerable<>).MakeGenericType(modelType), "values");
        }

        /// <summary>
        /// No model parameters are created here, so a database column in the tree reaches
        /// VisitDatabaseColumn with no ColumnResolver and throws.
        /// </summary>
        private LinqExpressionBuilder(Func<MetricInDerivedMetricExpression, Expression> metricResolver, BuilderParameters parameters = null) : this(parameters)
        {
            if (metricResolver == null) throw new ArgumentNullException(nameof(metricResolver));
            this.MetricResolver = metricResolver;
        }

        private ParameterExpression ValueParameter { get; }

        private Func<ExpressionParameters, DatabaseColumnExpression, Expression> ColumnResolver { get; }

        private ParameterExpression AggregateValuesParameter { get; }

        private Func<MetricInDerivedMetricExpression, Expression> MetricResolver { get; }

        private DateTimeRange? Interval { get; }

        /// <summary>
        /// No resolvers or interval are set here, so the tree may not contain database columns,
        /// metric references or external parameters; each of these throws during the visit. The
        /// result is a bare body, not a lambda.
        /// </summary>
        public static Expression Build(ObjectExpression expression, Project project = null, IEnumerable<KeyValuePair<Guid, object>> parameterValues = null, string locale = null)
        {
            var parameters = new BuilderParameters
                             {
                                 Project = project,
                                 Locale = locale,
                                 ParameterValues = { { parameterValues } }
                             };

            var converter = new LinqExpressionBuilder(parameters);
            return converter.BuildExpression(expression);
        }

        public static Expression BuildDerivedMetric(
            ObjectExpression expression,
            Func<MetricInDerivedMetricExpression, Expression> metricResolver,
            Project project = null,
            string locale = null,
            IEnumerable<KeyValuePair<Guid, object>> parameterValues = null)
        {
            if (expression == null) throw new ArgumentNullException(nameof(expression));
            var parameters = new BuilderParameters {Project = project, Locale = locale, ParameterValues = { {parameterValues} } };

            var converter = new LinqExpressionBuilder(metricResolver, parameters);
            return converter.BuildExpression(expression);
        }

        /// <summary>
        /// Adapts a resolver that only needs the per-row parameter by passing it
        /// ExpressionParameters.Model.
        /// </summary>
        public static LambdaExpression BuildDerived(
            ObjectExpression expression,
            Type modelType,
            Func<ParameterExpression, DatabaseColumnExpression, Expression> columnResolver,
            Project project = null,
            IEnumerable<KeyValuePair<Guid, object>> parameterValues = null,
            DateTimeRange? interval = null,
            string locale = null)
        {
            Func<ExpressionParameters, DatabaseColumnExpression, Expression> internalResolver = (p, column) => columnResolver(p.Model, column);
            return BuildDerived(expression, modelType, internalResolver, project, parameterValues, interval, locale);
        }

        public static LambdaExpression BuildDerived(
            [NotNull] ObjectExpression expression,
            [NotNull] Type modelType,
            Func<ExpressionParameters, DatabaseColumnExpression, Expression> columnResolver,
            Project project = null,
            IEnumerable<KeyValuePair<Guid, object>> parameterValues = null,
            DateTimeRange? interval = null,
            string locale = null)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (modelType == null)
            {
                throw new ArgumentNullException(nameof(modelType));
            }

            var parameters = new BuilderParameters
                             {
                                 Project = project,
                                 Locale = locale,
                                 ParameterValues = { {parameterValues} },
                                 Interval = interval
                             };
            var converter = new LinqExpressionBuilder(modelType, columnResolver, parameters);

            Expression body = converter.BuildExpression(expression);
            // The lambda's single parameter is the same ValueParameter instance that the resolver
            // received, so the column expressions it returned stay bound.
            return Expression.Lambda(body, converter.ValueParameter);
        }

        public static LambdaExpression BuildAggregatedDerived(
            ObjectExpression expression,
            Type modelType,
            Func<ExpressionParameters, DatabaseColumnExpression, Expression> columnResolver = null,
            Project project = null,
            IEnumerable<KeyValuePair<Guid, object>> parameterValues = null,
            DateTimeRange? interval = null,
            string locale = null)
        {
            var parameters = new BuilderParameters
                             {
                                 Project = project,
                                 Locale = locale,
                                 ParameterValues = {{parameterValues}},
                                 Interval = interval
                             };

            var converter = new LinqExpressionBuilder(modelType, columnResolver, parameters);

            Expression body = converter.BuildExpression(expression);

            // The lambda takes the row sequence. Aggregate arguments read rows through it via
            // ProcessArguments, and column resolvers can reach it as
            // ExpressionParameters.ModelRows.
            return Expression.Lambda(body, converter.AggregateValuesParameter);
        }

        private Expression BuildExpression([NotNull] ObjectExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // BeginBlock marks the stack so that EndBlock returns only what this visit pushed.
            // Single throws if the tree left zero results or more than one.
            this.Stack.BeginBlock();

            this.Visit(expression);

            return this.Stack.EndBlock().Single();
        }

        private Expression AggregationValues(Expression aggregationArgument)
        {
            if (aggregationArgument == null)
            {
                throw new ArgumentNullException(nameof(aggregationArgument));
            }

            // The argument expression was built against ValueParameter, so wrapping it as a lambda
            // over that parameter turns it into a per-row function.
            var aggregationLambda = Expression.Lambda(aggregationArgument, this.ValueParameter);

            const BindingFlags bindingFlags = BindingFlags.Static | BindingFlags.NonPublic;
            // The method is looked up by name, so renaming CalculateArgument breaks every
            // aggregate. GetType() is this sealed class, where the private static method lives.
            MethodInfo method = this.GetType().GetMethod("CalculateArgument", bindingFlags).MakeGenericMethod(this.ValueParameter.Type, aggregationArgument.Type);
            return Expression.Call(null, method, this.AggregateValuesParameter, aggregationLambda);
        }

        private static ICollection<TResult> CalculateArgument<TRow, TResult>(IEnumerable<TRow> rows, Func<TRow, TResult> calculator)
        {
            // ToList evaluates the per-row function once for every row. The aggregate then
            // receives a finished collection, not a lazy query.
            return rows.Select(calculator).ToList();
        }

        protected override void VisitExternalParameter(ExternalParameterExpression expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // This check runs only in the two date cases. Any other name fails as unsupported,
            // whether or not an interval was given.
            Action test = () =>
                          {
                              if (!this.Interval.HasValue)
                              {
                                  throw new ArgumentException($"Can't process external parameter {expression.Name}, because Interval was not specified");
                              }
                          };

            // Names must match exactly; the comparison is case-sensitive.
            switch (expression.Name)
            {
                case "FromDate":
                {
                    test();
                    var left = Expression.Constant(this.Interval?.Left ?? DateTimeInterval.InfinityFrom);
                    this.Stack.Add(left);
                    break;
                }

                case "ToDate":
                {
                    test();
                    var right = Expression.Constant(this.Interval?.Right ?? DateTimeInterval.InfinityTo);
                    this.Stack.Add(right);
                    break;
                }

                default:
                    throw new ArgumentException($"Unsupported external parameter {expression.Name}");
            }
        }

        protected override void VisitDatabaseColumn(DatabaseColumnExpression expression)
        {
            // ColumnResolver is set only by the model-type constructor, so columns are rejected in
            // Build and BuildDerivedMetric.
            if (this.ColumnResolver == null)
            {
                throw new ArgumentException($"{nameof(this.ColumnResolver)} is not specified", nameof(expression));
            }

            // The resolver gets both the row parameter and the row-sequence parameter, so it can
            // produce either a per-row value or a value over all rows.
            var parameters = new ExpressionParameters(this.ValueParameter, this.AggregateValuesParameter);
            Expression columnExpression = this.ColumnResolver(parameters, expression);
            this.Stack.Add(columnExpression);
        }

        protected override void VisitMetricInDerivedMetric(MetricInDerivedMetricExpression expression) {
            // MetricResolver is set only by BuildDerivedMetric. Whatever expression it returns is
            // pushed unchanged as the value of the metric reference.
            if (this.MetricResolver == null) throw new ArgumentException($"{nameof(this.MetricResolver)} is not specified", nameof(expression));
            var metricExpression = this.MetricResolver(expression);
            this.Stack.Add(metricExpression);
        }

        /// <summary>
        /// Carries the lambda parameters to column resolvers. Model is required, while ModelRows
        /// may be null.
        /// </summary>
        public sealed class ExpressionParameters
        {
            public ExpressionParameters(ParameterExpression model, ParameterExpression modelRows = null)
            {
                if (model == null)
                {
                    throw new ArgumentNullException(nameof(model));
                }

                this.Model = model;
                this.ModelRows = modelRows;
            }

            public ParameterExpression Model { get; }

            public ParameterExpression ModelRows { get; }
        }

        /// <summary>
        /// For an aggregate function, the last argument becomes a list computed over the rows. For
        /// example, with arguments (x, a * b), a * b becomes CalculateArgument(values, model =&gt;
        /// a * b), and x is left as it is.
        /// </summary>
        protected override Expression[] ProcessArguments(string functionName, Expression[] arguments)
        {
            Expression[] processedArguments = arguments;

            if (InMemoryFunctions.IsAggregate(functionName))
            {
                // LastOrDefault returns null only when there are no arguments.
                Expression aggregationArgument = arguments.LastOrDefault();
                if (aggregationArgument != null)
                {
                    Expression callArgument = this.AggregationValues(aggregationArgument);
                    // processedArguments is the caller's own array, so this overwrites the last
                    // element in place.
                    processedArguments[processedArguments.Length - 1] = callArgument;
                }
                else
                {
                    // With no arguments, the aggregate receives the whole row sequence itself as
                    // its single argument.
                    processedArguments = new[] {this.AggregateValuesParameter};
                }
            }

            return processedArguments;
        }

        /// <summary>
        /// Adds the date interval to the base visitor parameters. It is read only by the
        /// constructor and by the FromDate/ToDate handling.
        /// </summary>
        private class BuilderParameters : ObjectExpressionVisitor<Expression>.Parameters
        {
            public DateTimeRange? Interval { get; set; }
        }
    }
}
