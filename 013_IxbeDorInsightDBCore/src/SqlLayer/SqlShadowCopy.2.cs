/*
 * Wraps an SQL layer object in a private proxy that forwards SQL text, the alias prefix,
 * parameters and visitor calls to the wrapped object. The wrapper behaves like the object but is a
 * separate instance. IsShadowCopy, Match, Is and As look through the wrapper to the object inside.
 * Each ShadowCopy overload picks the wrapper class that matches its interface.
 */
using System;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    public static class SqlShadowCopy {
        public static ISQLCodeContainer ShadowCopy(this ISQLCodeContainer item) {
            // An item that is already a SqlCode, or any subclass of it, is returned unchanged. A
            // null item becomes new SqlCode(null), which throws ArgumentNullException in the base
            // constructor.
            return item as SqlCode ?? (ISQLCodeContainer) new SqlCode(item);
        }

        public static ISQLExpression ShadowCopy(this ISQLExpression item) {
            return item as SqlExpression ?? (ISQLExpression) new SqlExpression(item);
        }

        public static ISQLOperand ShadowCopy(this ISQLOperand item) {
            return item as SqlOperand ?? (ISQLOperand) new SqlOperand(item);
        }

        public static ISQLQuery ShadowCopy(this ISQLQuery item) {
            return item as SqlQuery ?? (ISQLQuery) new SqlQuery(item);
        }

        //
        // Implemetation
        //

        private interface IShadowCopy {
            // ReSharper disable once UnusedMemberInSuper.Local
            object Value {get;}
        }

        private abstract class SqlLayerVisitable : ISqlLayerVisitable, IShadowCopy {
            /// <summary>
            /// Rejects null, and rejects wrapping another wrapper, so a wrapper is always exactly
            /// one level deep.
            /// </summary>
            protected SqlLayerVisitable(ISqlLayerVisitable value) {
                if ( value == null )
                    throw new ArgumentNullException(nameof(value));
                if ( value is IShadowCopy )
                    throw new InvalidOperationException($"Shadow copy of shadow copy is not allowed. Argument type is {value.GetType()}.");
                Value = value;
            }

            protected ISqlLayerVisitable Value {get;}

            public void AcceptVisitor(SqlLayerVisitor visitor) {
                Value.AcceptVisitor(visitor);
            }

            public TContext AcceptVisitor<TContext>(SqlLayerVisitor<TContext> visitor, TContext context) {
                return Value.AcceptVisitor(visitor, context);
            }

            object IShadowCopy.Value => Value;
        }

        public static bool IsShadowCopy(this ISqlLayerVisitable item) {
            return item is IShadowCopy;
        }

        public static bool IsShadowCopy<T>(this ISqlLayerVisitable item) {
            // True only for a wrapper whose wrapped object is a T; an unwrapped T gives false.
            return ( item as IShadowCopy )?.Value is T;
        }

        public static TResult Match<TExpression, TResult>(ISqlLayerVisitable expression, Func<TExpression, TResult> matched, TResult @default = default(TResult)) {
            if ( expression == null )
                throw new ArgumentNullException(nameof(expression));
            if ( matched == null )
                throw new ArgumentNullException(nameof(matched));

            var shadowCopy = expression as IShadowCopy;
            return ( shadowCopy?.Value is TExpression ) ? matched((TExpression) shadowCopy.Value) : @default;
        }

        public static TResult Match<TExpression, TResult>(TExpression expression, Func<TExpression, TResult> matched,
            TResult @default = default(TResult))
            where TExpression : ISqlLayerVisitable {
            // ReSharper disable once IntroduceOptionalParameters.Global
            return Match((ISqlLayerVisitable) expression, matched, @default);
        }

        public static bool Is<T>(ISqlLayerVisitable expression) {
            // Tests the wrapped object if there is one, or else the argument itself; a null
            // argument gives false.
            var value = ( expression as IShadowCopy )?.Value ?? expression;
            return value is T;
        }

        /// <summary>
        /// Unwraps the same way as Is and returns default(T) when the type does not match or the
        /// argument is null.
        /// </summary>
        public static T As<T>(ISqlLayerVisitable expression) {
            var value = ( expression as IShadowCopy )?.Value ?? expression;
            if ( value is T )
                return (T) value;
            return default(T);
        }

        //
        // Specific types
        //

        private class SqlCode : SqlLayerVisitable, ISQLCodeContainer {
            public SqlCode(ISQLCodeContainer value) : base(value) { }

            private ISQLCodeContainer Value => (ISQLCodeContainer) base.Value;

            public string GetSQL(QueryEnvironment environment) {
                return Value.GetSQL(environment);
            }

            /// <summary>
            /// Setting the prefix writes through to the wrapped object, so the wrapper and the
            /// original share it.
            /// </summary>
            public string AliasNamePrefix {
                get {return Value.AliasNamePrefix;}
                set {Value.AliasNamePrefix = value;}
            }
        }

        private class SqlOperand : SqlCode, ISQLOperand {
            public SqlOperand(ISQLOperand value) : base(value) { }
        }

        private class SqlExpression : SqlOperand, ISQLExpression {
            public SqlExpression(ISQLExpression value) : base(value) { }

            // ReSharper disable once MemberHidesStaticFromOuterClass
            private ISQLExpression Value => (ISQLExpression) base.Value;

            public System.Collections.Generic.List<SQLParameter> GetParameters() {
                return Value.GetParameters();
            }
        }

        /// <summary>
        /// Adds no members; all behaviour comes from SqlExpression and the forwarding base.
        /// </summary>
        private class SqlQuery : SqlExpression, ISQLQuery {
            public SqlQuery(ISQLQuery value) : base(value) { }
        }
    }
}
