using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Extensions for <see cref="ITypedExpression{T}"/>.
    /// </summary>
    public static class TypedExpression
    {
        /// <summary>
        /// Creates the specified expression.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="type">The type.</param>
        /// <returns>New instance.</returns>
        public static ITypedExpression<T> Create<T>(T expression, ETypeKind type)
            where T : ISqlExpression
            => Create(expression, MetadataType.Nullable(type));

        /// <summary>
        /// Every public creation path ends here. TypedExpr rejects a null expression or type, so
        /// Typed throws for a null expression, while TypedOrNull returns null instead. The public
        /// overload that takes ETypeKind first turns the kind into a MetadataType through
        /// MetadataType.Nullable.
        /// </summary>
        private static ITypedExpression<T> Create<T>(T expression, MetadataType type)
            where T : ISqlExpression => new TypedExpr<T>(expression, type);

        /// <summary>
        /// Attaches the type to expression.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="type">The type.</param>
        /// <returns>The result.</returns>
        public static ITypedExpression<T> Typed<T>(this T expression, MetadataType type)
            where T : ISqlExpression => Create(expression, type);

        /// <summary>
        /// Attaches the type to expression.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="type">The type.</param>
        /// <returns>The result.</returns>
        public static ITypedExpression<T> TypedOrNull<T>(this T expression, MetadataType type)
            where T : ISqlExpression
            => expression is not null ? Typed(expression, type) : null;

        /// <summary>
        /// Gets equality comparer which compares the instances by <see cref="ITypedExpression{T}.Expression"/> property.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <returns>The comparer.</returns>
        public static IEqualityComparer<ITypedExpression<T>> ByExpressionComparer<T>()
            where T : ISqlExpression => TypedExpr<T>.ExpressionComparer;

        /// <summary>
        /// Gets equality comparer which compares the instances by <see cref="ITypedExpression{T}.Type"/> property.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <returns>The comparer.</returns>
        public static IEqualityComparer<ITypedExpression<T>> ByTypeComparer<T>()
            where T : ISqlExpression => TypedExpr<T>.TypeComparer;

        /// <summary>
        /// Extracts untyped expressions from <paramref name="expressions"/> sequence.
        /// </summary>
        /// <typeparam name="T">Expression type parameter.</typeparam>
        /// <param name="expressions">The sequence.</param>
        /// <returns>Untyped expressions.</returns>
        public static IEnumerable<T> Expressions<T>(this IEnumerable<ITypedExpression<T>> expressions)
            where T : ISqlExpression => expressions is null ? throw new ArgumentNullException(nameof(expressions)) : expressions.Select(item => item.Expression);

        /// <summary>
        /// Extracts untyped expressions from <paramref name="expressions"/> sequence.
        /// </summary>
        /// <typeparam name="T">Expression type parameter.</typeparam>
        /// <param name="expressions">The sequence.</param>
        /// <returns>Untyped expressions.</returns>
        public static T[] Expressions<T>(this ITypedExpression<T>[] expressions)
            where T : ISqlExpression => Array.ConvertAll(expressions, item => item.Expression);

        /// <summary>
        /// Extracts untyped expressions from the listed typed expressions, in their order.
        /// </summary>
        public static T[] Expressions<T>(ITypedExpression<T> expression, params ITypedExpression<T>[] expressions)
            where T : ISqlExpression => Expressions(new[] { expression }.Concat(expressions).ToArray());

        /// <summary>
        /// Extracts types from <paramref name="expressions"/> sequence.
        /// </summary>
        /// <param name="expressions">The sequence.</param>
        /// <returns>Types.</returns>
        public static IEnumerable<MetadataType> Types(this IEnumerable<ITypedExpression<ISqlExpression>> expressions) => expressions is null ? throw new ArgumentNullException(nameof(expressions)) : expressions.Select(item => item.Type);

        /// <summary>
        /// Gets the expression or default value if expression is null.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="default">The value returned if expression is null.</param>
        /// <returns>Expression of type parameter or default value.</returns>
        public static T GetExpressionOrDefault<T>(this ITypedExpression<T> expression, T @default = default)
            where T : ISqlExpression => expression is null ? @default : expression.Expression;

        /// <summary>
        /// Gets the type or default value if expression is null.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="default">The value returned if expression is null.</param>
        /// <returns>The type or  default value.</returns>
        public static MetadataType GetTypeOrDefault(this ITypedExpression<ISqlExpression> expression, MetadataType @default = null) => expression is null ? @default : expression.Type;

        /// <summary>
        /// Creates the <see cref="SqlReference"/> with <see cref="ITypedExpression{T}.Expression"/>.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>New instance.</returns>
        public static ITypedExpression<ISqlExpression> Alias(this ITypedExpression<ISqlExpression> expression, ISqlCode parent = null) => expression.AliasTyped(parent);

        /// <summary>
        /// Creates the <see cref="SqlReference"/> with <see cref="ITypedExpression{T}.Expression"/>.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>New instance.</returns>
        public static ITypedExpression<SqlReference> AliasTyped(this ITypedExpression<ISqlExpression> expression, ISqlCode parent = null) => expression is null ? throw new ArgumentNullException(nameof(expression)) : expression.Expression.Reference(parent).Typed(expression.Type);

        /// <summary>
        /// Creates the <see cref="SqlReference"/> with <see cref="ITypedExpression{T}.Expression"/>.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>New instance.</returns>
        public static IEnumerable<ITypedExpression<ISqlExpression>> Alias(this IEnumerable<ITypedExpression<ISqlExpression>> source, ISqlCode parent = null) => source.AliasTyped(parent);

        /// <summary>
        /// Creates the <see cref="SqlReference"/> with <see cref="ITypedExpression{T}.Expression"/>.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>New instance.</returns>
        public static IEnumerable<ITypedExpression<SqlReference>> AliasTyped(this IEnumerable<ITypedExpression<ISqlExpression>> source, ISqlCode parent = null) => source is null ? throw new ArgumentNullException(nameof(source)) : source.Select(item => item.AliasTyped(parent));

        /// <summary>
        /// Creates the <see cref="SqlReference"/> with <see cref="ITypedExpression{T}.Expression"/>.
        /// </summary>
        /// <typeparam name="TKey">Key type parameter.</typeparam>
        /// <typeparam name="TValue">Value type parameter.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>New instance.</returns>
        public static IEnumerable<KeyValuePair<TKey, ITypedExpression<ISqlExpression>>> Alias<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, ISqlCode parent = null)
            where TValue : ITypedExpression<ISqlExpression> => source is null ? throw new ArgumentNullException(nameof(source)) : source.ChangeValueType(item => item.Alias(parent));

        /// <summary>
        /// Creates the <see cref="SqlReference"/> with <see cref="ITypedExpression{T}.Expression"/>.
        /// </summary>
        /// <typeparam name="TKey">Key type parameter.</typeparam>
        /// <typeparam name="TValue">Value type parameter.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="parent">The parent.</param>
        /// <returns>New instance.</returns>
        public static IEnumerable<KeyValuePair<TKey, ITypedExpression<SqlReference>>> AliasTyped<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, ISqlCode parent = null)
            where TValue : ITypedExpression<ISqlExpression> => source is null ? throw new ArgumentNullException(nameof(source)) : source.ChangeValueType(item => item.AliasTyped(parent));

        /// <summary>
        /// Returns the expression as <see cref="ITypedExpression{T}"/> of <see cref="ISqlExpression"/>.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The same instance.</returns>
        public static ITypedExpression<ISqlExpression> AsSimple(this ITypedExpression<ISqlExpression> expression) => expression;

        /// <summary>
        /// Returns the expressions as <see cref="ITypedExpression{T}"/> of <see cref="ISqlExpression"/>.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The sequence of expressions.</returns>
        public static IEnumerable<ITypedExpression<ISqlExpression>> AsSimple(this IEnumerable<ITypedExpression<ISqlExpression>> source) => source is null ? throw new ArgumentNullException(nameof(source)) : source.Select(item => item.AsSimple());

        /// <summary>
        /// Returns the values as <see cref="ITypedExpression{T}"/> of <see cref="ISqlExpression"/>.
        /// </summary>
        /// <typeparam name="TKey">Key type parameter.</typeparam>
        /// <typeparam name="T">Expression type parameter.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>The sequence of pairs.</returns>
        public static IEnumerable<KeyValuePair<TKey, ITypedExpression<ISqlExpression>>> AsSimple<TKey, T>(this IEnumerable<KeyValuePair<TKey, ITypedExpression<T>>> source)
            where T : class, ISqlExpression => source is null ? throw new ArgumentNullException(nameof(source)) : source.ChangeValueType(AsSimple);

        /// <summary>
        /// Creates shadow copy of expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>Shadow copy.</returns>
        public static ITypedExpression<ISqlExpression> ShadowCopy(this ITypedExpression<ISqlExpression> expression) => expression is null ? throw new ArgumentNullException(nameof(expression)) : expression.Expression.ShadowCopy().Typed(expression.Type);

        /// <summary>
        /// Attaches <see cref="SqlToDataTypeExpression"/> to expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <param name="type">The type.</param>
        /// <returns>Converted expression.</returns>
        public static ISqlExpression AsType(this ITypedExpression<ISqlExpression> expression, MetadataType type)
        {
            // Both arguments are required.
            if (expression is null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Only Kind is compared, not IsNullable, so types that differ only in nullability add
            // no conversion and the original expression instance is returned. Otherwise the
            // expression goes through ToType with the new kind. Either way the result carries no
            // type, so the caller must keep track of it.
            return expression.Type.Kind == type.Kind ? expression.Expression : expression.Expression.ToType(type.Kind);
        }

        /// <summary>
        /// Attaches <see cref="SqlToDataTypeExpression"/> to expression.
        /// </summary>
        /// <param name="expressions">The expressions.</param>
        /// <param name="type">The type.</param>
        /// <returns>Converted expressions.</returns>
        public static IEnumerable<ISqlExpression> AsType(this IEnumerable<ITypedExpression<ISqlExpression>> expressions, MetadataType type)
        {
            // This method is not an iterator, so null arguments throw at the call. Each element is
            // converted only when the result is enumerated, and a null element then throws
            // ArgumentNullException from the single-expression AsType.
            if (expressions is null)
            {
                throw new ArgumentNullException(nameof(expressions));
            }

            if (type is null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            return expressions.Select(item => item.AsType(type));
        }

        /// <summary>
        /// Creates new instance of <see cref="ITypedExpression{T}"/> with <see cref="IsNullable"/> set to provided value and unchanged <see cref="ITypedExpression{T}.Expression"/> or returns the same instance if value is not changed.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="nullable">The nullable.</param>
        /// <returns>New or original instance.</returns>
        public static ITypedExpression<T> WithNullable<T>(this ITypedExpression<T> expression, bool nullable)
            where T : ISqlExpression => expression is null ? throw new ArgumentNullException(nameof(expression)) : expression.Type.IsNullable != nullable ? expression.Expression.Typed(expression.Type.WithIsNullable(nullable)) : expression;

        /// <summary>
        /// Creates the new sequence of <paramref name="expressions"/> with <see cref="IsNullable"/> set to provided value and unchanged <see cref="ITypedExpression{T}.Expression"/> or returns the same instance if all values are not changed.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expressions">The expression.</param>
        /// <param name="nullable">The nullable.</param>
        /// <returns>New or original instance.</returns>
        public static IEnumerable<ITypedExpression<T>> WithNullable<T>(this IEnumerable<ITypedExpression<T>> expressions, bool nullable)
            where T : ISqlExpression => expressions is null ? throw new ArgumentNullException(nameof(expressions)) : expressions.Select(item => item.WithNullable(nullable));

        /// <summary>
        /// Converts the type of expression to database-specific.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The database type.</returns>
        public static DbType GetDbType(this ITypedExpression<ISqlExpression> expression)
        {
            // Only Kind decides the DbType. Nullability is not carried over.
            if (expression is null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            return expression.Type.Kind.ToDbType();
        }

        /// <summary>
        /// Converts the expressions to <see cref="SqlOrderBy"/> object with specified <paramref name="direction"/>.
        /// </summary>
        /// <param name="expression">The typed expression.</param>
        /// <param name="direction">The direction.</param>
        /// <returns>Object with expression and order by direction.</returns>
        public static SqlOrderBy ToOrderBy(this ITypedExpression<ISqlExpression> expression, SqlOrderByDirection direction)
        {
            // This check cannot be dropped. expression.Expression is evaluated before GetDbType
            // runs its own check, so without it a null argument would throw NullReferenceException
            // instead of ArgumentNullException.
            if (expression is null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            return new SqlOrderBy(expression.Expression, direction, expression.GetDbType());
        }

        /// <summary>
        /// Transforms expression into another type using <paramref name="transform"/> function.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="transform">The transform function.</param>
        /// <param name="type">The type.</param>
        /// <returns>Expression with new metadata type. If <paramref name="type"/> is null the <paramref name="expression"/> <see cref="ITypedExpression{T}.Type"/> is preserved.</returns>
        public static ITypedExpression<ISqlExpression> Transform<T>(this ITypedExpression<T> expression, Func<T, ISqlExpression> transform, MetadataType type = null)
            where T : ISqlExpression => expression is null ? throw new ArgumentNullException(nameof(expression)) : transform is null ? throw new ArgumentNullException(nameof(transform)) : transform(expression.Expression).Typed(type ?? expression.Type);

        /// <summary>
        /// Transforms expression into another type using <paramref name="transform"/> function.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="transform">The transform function.</param>
        /// <param name="type">The type.</param>
        /// <returns>Expression with new metadata type. If <paramref name="type"/> is null the <paramref name="expression"/> <see cref="ITypedExpression{T}.Type"/> is preserved.</returns>
        public static ITypedExpression<ISqlExpression> Transform<T>(this ITypedExpression<T> expression, Func<ITypedExpression<T>, ISqlExpression> transform, MetadataType type = null)
            where T : ISqlExpression => expression is null ? throw new ArgumentNullException(nameof(expression)) : transform is null ? throw new ArgumentNullException(nameof(transform)) : transform(expression).Typed(type ?? expression.Type);

        /// <summary>
        /// Possibly transforms expression into another type using <paramref name="transform"/> function.
        /// </summary>
        /// <typeparam name="T">Type parameter.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <param name="transform">The transform function.</param>
        /// <param name="type">The type.</param>
        /// <returns>Expression or <see langword="null"/> with new metadata type. If <paramref name="type"/> is null the <paramref name="expression"/> <see cref="ITypedExpression{T}.Type"/> is preserved.</returns>
        public static ITypedExpression<ISqlExpression> TransformOrNull<T>(this ITypedExpression<T> expression, Func<T, ISqlExpression> transform, MetadataType type = null)
            where T : ISqlExpression => transform is null ? throw new ArgumentNullException(nameof(transform)) : expression is null ? null : transform(expression.Expression) is { } result ? result.Typed(type ?? expression.Type) : null;

        /// <summary>
        /// Immutable pair of a non-null expression and its metadata type. Because the class is
        /// Serializable, binary serialization of an instance also requires the expression's runtime
        /// type and MetadataType to be serializable.
        /// </summary>
        [Serializable]
        [DebuggerDisplay("{Expression.GetType().Name} : {Type}")]
        private sealed class TypedExpr<T> : ITypedExpression<T>
            where T : ISqlExpression
        {
            public TypedExpr(T expression, MetadataType type)
            {
                // For a value-type T this check is always false, because a struct is never null.
                if (expression is null)
                {
                    throw new ArgumentNullException(nameof(expression));
                }

                if (type is null)
                {
                    throw new ArgumentNullException(nameof(type));
                }

                Expression = expression;
                Type = type;
            }

            public T Expression { get; }

            public MetadataType Type { get; }

            /// <summary>
            /// Static properties are initialized once per closed generic type, so each T gets its
            /// own comparer. A null item maps to default(T) instead of being dereferenced. Two
            /// instances with the same expression but different types are equal under this
            /// comparer.
            /// </summary>
            public static EqualityComparer<ITypedExpression<T>> ExpressionComparer { get; } = Comparers.Create<ITypedExpression<T>, T>(item => item is null ? default : item.Expression);

            /// <summary>
            /// Keys on Type alone, so different expressions with equal types are equal here. A null
            /// item maps to a null type.
            /// </summary>
            public static EqualityComparer<ITypedExpression<T>> TypeComparer { get; } = Comparers.Create<ITypedExpression<T>, MetadataType>(item => item?.Type);
        }
    }
}
