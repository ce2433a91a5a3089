/*
 * Wraps SQL-layer nodes in thin proxies that forward visits, SQL generation, alias prefix and
 * parameters to one underlying node. It also provides type tests and casts that look through a
 * proxy. ShadowCopy unwraps first, so copying a copy yields a new proxy over the original node
 * rather than a chain. The base constructor rejects nesting outright. A proxy is a separate object
 * but shares its node's state, so setting AliasPrefix through it changes the original.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore.SqlLayer
{
    public static class SqlShadowCopy
    {
        /// <summary>
        /// The proxy class follows the extension picked by the argument's static type. An ISqlQuery
        /// gets a SqlQuery proxy, so the copy still implements ISqlQuery.
        /// </summary>
        public static ISqlCode ShadowCopy(this ISqlCode item)
        {
            return new SqlCode(item.Unwrapped());
        }

        public static ISqlOperand ShadowCopy(this ISqlOperand item)
        {
            return new SqlOperand(item.Unwrapped());
        }

        public static ISqlExpression ShadowCopy(this ISqlExpression item)
        {
            return new SqlExpression(item.Unwrapped());
        }

        public static ISqlQuery ShadowCopy(this ISqlQuery item)
        {
            return new SqlQuery(item.Unwrapped());
        }

        public static bool IsShadowCopy(this ISqlLayerVisitable item)
        {
            return item is IShadowCopy;
        }

        /// <summary>
        /// True only for a proxy whose wrapped node is a T. A plain node of type T gives false.
        /// </summary>
        public static bool IsShadowCopy<T>(this ISqlLayerVisitable item)
        {
            return item is IShadowCopy && ((IShadowCopy)item).Value is T;
        }

        /// <summary>
        /// Tests the wrapped node when given a proxy, and the expression itself otherwise.
        /// </summary>
        public static bool Is<T>(this ISqlLayerVisitable expression)
        {
            var underlying = expression as IShadowCopy;
            return (underlying?.Value ?? expression) is T;
        }

        /// <summary>
        /// The cast binds before ??. For a non-proxy, ?. yields null and the expression itself is
        /// returned.
        /// </summary>
        private static T Unwrapped<T>(this T expression)
            where T : class
        {
            return (T)(expression as IShadowCopy)?.Value ?? expression;
        }

        /// <summary>
        /// When the unwrapped value is not a T, the result is default(T) (null for reference types)
        /// instead of an exception.
        /// </summary>
        public static T As<T>(this ISqlLayerVisitable expression)
        {
            var underlying = expression as IShadowCopy;
            var value = underlying?.Value ?? expression;

            return value is T
                ? (T)value
                : default(T);
        }

        public static TResult Match<TExpression, TResult>(
            ISqlLayerVisitable expression,
            Func<TExpression, TResult> matched, TResult @default = default(TResult))
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (matched == null)
            {
                throw new ArgumentNullException(nameof(matched));
            }

            var underlying = expression as IShadowCopy;
            var value = underlying?.Value;

            return value is TExpression
                ? matched((TExpression)value)
                : @default;
        }

        /// <summary>
        /// The cast to ISqlLayerVisitable makes this call bind to the overload above rather than to
        /// itself.
        /// </summary>
        public static TResult Match<TExpression, TResult>(
            TExpression expression,
            Func<TExpression, TResult> matched, TResult @default = default(TResult))
            where TExpression : ISqlLayerVisitable
        {
            return Match<TExpression, TResult>((ISqlLayerVisitable)expression, matched, @default);
        }

        /// <summary>
        /// Base proxy that keeps one non-proxy node and forwards both visitor entry points to it. A
        /// visitor therefore runs the underlying node's visit, not a visit for the proxy.
        /// </summary>
        private abstract class SqlLayerVisitable : ISqlLayerVisitable, IShadowCopy
        {
            protected SqlLayerVisitable(ISqlLayerVisitable value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value is IShadowCopy)
                {
                    throw new InvalidOperationException($"Shadow copy of shadow copy is not allowed. Argument type is {value.GetType()}.");
                }

                Value = value;
            }

            protected ISqlLayerVisitable Value
            {
                get;
            }

            public void AcceptVisitor(SqlLayerVisitor visitor)
            {
                Value.AcceptVisitor(visitor);
            }

            public TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context)
            {
                return Value.AcceptVisitor(visitor, context);
            }

            /// <summary>
            /// Explicit implementation that exposes the protected Value to the static helpers
            /// through IShadowCopy only.
            /// </summary>
            object IShadowCopy.Value => Value;
        }

        private class SqlCode : SqlLayerVisitable, ISqlCode
        {
            public SqlCode(ISqlCode value)
                : base(value)
            {
            }

            /// <summary>
            /// Re-typed view of the base Value, so GetSql and AliasPrefix can be forwarded without
            /// casting at each use.
            /// </summary>
            private new ISqlCode Value => (ISqlCode)base.Value;

            public string GetSql(SqlQueryEnvironment environment) => Value.GetSql(environment);

            public string AliasPrefix
            {
                [DebuggerStepThrough]
                get => Value.AliasPrefix;
                // Writes to the wrapped node, so the original sees the new prefix.
                set => Value.AliasPrefix = value;
            }
        }

        private class SqlOperand : SqlCode, ISqlOperand
        {
            public SqlOperand(ISqlOperand value)
                : base(value)
            {
            }
        }

        private class SqlExpression : SqlOperand, ISqlExpression
        {
            public SqlExpression(ISqlExpression value)
                : base(value)
            {
            }

            /// <summary>
            /// The SqlExpression proxy additionally forwards GetParameters, so parameters come from
            /// the underlying node.
            /// </summary>
            private new ISqlExpression Value => (ISqlExpression)base.Value;

            public List<SqlParam> GetParameters() => Value.GetParameters();
        }

        private class SqlQuery : SqlExpression, ISqlQuery
        {
            public SqlQuery(ISqlQuery value)
                : base(value)
            {
            }
        }

        /// <summary>
        /// Private interface, so only proxies made in this class count as shadow copies.
        /// </summary>
        private interface IShadowCopy
        {
            object Value
            {
                get;
            }
        }
    }
}
