using IxbeDor.Insight.Common;
using System;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Provides a set of static (Shared in Visual Basic) methods to simplify working with of the specified expression.
    /// </summary>
    public static class ObjectExpressionExtensions
    {
        #region Methods
        /// <summary>
        /// Transforms expression into a single-line string.
        /// </summary>
        /// <param name="expression">The expression to be transformed. Cannot be <see langword="null"/>.</param>
        /// <param name="formatProvider">The provider to use to format the value.</param>
        /// <returns>The string representation of the specified expression.</returns>
        public static string ToExpressionString(this ObjectExpression expression, IFormatProvider formatProvider)
        {
            // Passes no parent object id, so the output is formatted without a parent.
            return expression.ToExpressionString(default, formatProvider);
        }

        /// <summary>
        /// Transforms expression into a single-line string.
        /// </summary>
        /// <param name="expression">The expression to be transformed. Cannot be <see langword="null"/>.</param>
        /// <param name="parentObjectId">Specifies the identifier of the parent object.</param>
        /// <param name="formatProvider">The provider to use to format the value.</param>
        /// <returns>The string representation of the specified expression.</returns>
        public static string ToExpressionString(this ObjectExpression expression, ObjectId? parentObjectId = default, IFormatProvider formatProvider = default)
        {
            return ObjectExpressionFormatter.FormatExpression(expression, parentObjectId, formatProvider);
        }

        /// <summary>
        /// Evaluates the expression to a constant where possible; an empty Optional means no
        /// constant value.
        /// </summary>
        public static Optional<object> GetConstantValue(this ObjectExpression expression, ObjectExpressionContextualVisitor<Optional<object>>.Parameters parameters = default)
        {
            return ObjectExpressionCalculator.GetConstantValue(expression, parameters);
        }

        public static bool? GetBooleanValue(this ObjectExpression expression, ObjectExpressionContextualVisitor<Optional<object>>.Parameters parameters = default)
        {
            var optional = expression.GetConstantValue(parameters);
            // Yields null when there is no constant or the constant is not a bool, so callers
            // cannot tell those two cases apart.
            return optional.HasValue && optional.Value is bool boolean ? boolean : default(bool?);
        }

        internal static string ToLogString(this ObjectExpression expression, LogBuilder<ProcessReaderParametersLogContext> builder)
        {
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));
            if (builder == null)
                throw new ArgumentNullException(nameof(builder));

            var constantValue = default(Optional<object>);
            // Without a context there are no calculator parameters, so only the plain text is
            // logged.
            if (builder.Context != null)
            {
                // Evaluation errors are swallowed so that logging never fails because of a value.
                try
                {
                    constantValue = expression.GetConstantValue(builder.Context.ExpressionCalculatorParameters);
                }
                catch (Exception)
                {
                    // The constant value is optional in the log output.
                }
            }

            var expressionText = expression.ToExpressionString(builder.Context?.Parameters?.ObjectId, builder.FormatProvider);
            // Prefixes the evaluated constant, e.g. "[=5] " followed by the expression text.
            return constantValue.HasValue ? string.Format("[={0}] ", constantValue.Value) + expressionText : expressionText;
        }
        #endregion Methods
    }
}
