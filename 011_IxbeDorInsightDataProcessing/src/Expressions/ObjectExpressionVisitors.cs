/*
 * Lists the direct child expressions of several expression kinds, passing each child to a callback
 * in a fixed order. Each public method checks its arguments and then routes the children through
 * three helpers. Required passes a child on as it is, Optional skips a null child, and All walks a
 * sequence that may itself be null. Nothing is returned or stored; the callback decides what a
 * visit does with each child.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    internal static class ObjectExpressionVisitors
    {
        /// <summary>
        /// Does no null check, so a null child still reaches the callback.
        /// </summary>
        private static void Required<T>(T expression, Action<T> accept)
            => accept(expression);

        /// <summary>
        /// A null child is skipped without calling the callback.
        /// </summary>
        private static void Optional<T>(T? expression, Action<T> accept)
        {
            if (expression != null)
            {
                Required(expression, accept);
            }
        }

        /// <summary>
        /// A null sequence is treated as empty, while null items inside it are still passed on
        /// through Required.
        /// </summary>
        private static void All<T>(IEnumerable<T>? values, Action<T> accept)
        {
            if (values != null)
            {
                foreach (T value in values)
                {
                    Required(value, accept);
                }
            }
        }

        /// <summary>
        /// Only the initial expression is a child; the variable name is not passed on.
        /// </summary>
        public static void VisitNewVariable(NewVariableExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(expression.Expression, accept);
        }

        /// <summary>
        /// Arguments go to the callback in their list order, and a null list leads to no calls.
        /// </summary>
        public static void VisitFunction(FunctionExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            All(expression.Arguments, accept);
        }

        /// <summary>
        /// Only the operand is passed on; the pattern is not.
        /// </summary>
        public static void VisitLike(LikeExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(expression.Expression, accept);
        }

        public static void VisitBetween(BetweenExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            // The order is tested expression, Left, then Right, which is the same order the
            // formatter writes them.
            Required(expression.Expression, accept);
            Required(expression.Left, accept);
            Required(expression.Right, accept);
        }

        /// <summary>
        /// Calls go selector first when there is one, then condition and result for each section,
        /// then the default section when there is one. So two sections and a default give selector,
        /// c1, r1, c2, r2, default.
        /// </summary>
        public static void VisitCase(CaseExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Optional(expression.Expression, accept);

            foreach (CaseSection section in expression.CaseSections)
            {
                Required(section.Condition, accept);
                Required(section.Expression, accept);
            }

            Optional(expression.DefaultSection, accept);
        }

        public static void VisitIn(InExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            // The tested expression comes first, then each listed value in order.
            Required(expression.Expression, accept);
            All(expression.Values, accept);
        }

        public static void VisitUnary(UnaryExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            Required(expression.Expression, accept);
        }

        public static void VisitBinary(BinaryExpression expression, Action<ObjectExpression> accept)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (accept == null)
            {
                throw new ArgumentNullException(nameof(accept));
            }

            // Left is always passed before Right.
            Required(expression.Left, accept);
            Required(expression.Right, accept);
        }
    }
}
