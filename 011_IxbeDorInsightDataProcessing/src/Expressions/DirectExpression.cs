using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    ///   Represents the explicit type
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class DirectExpression : ObjectExpression, IEquatable<DirectExpression>
    {
        /// <summary>
        /// Only these fields and the base members are serialized. Because EmitDefaultValue is
        /// false, a null dictionary is left out of the payload rather than written as an explicit
        /// null.
        /// </summary>
        [DataMember(Name = "Values", EmitDefaultValue = false)]
        private readonly ItemDictionary<EDatabaseType, object> values;

        /// <summary>
        /// A null default value is left out of the payload. After deserialization that reads back
        /// as null, the same as an expression built with no default.
        /// </summary>
        [DataMember(Name = "DefaultValue", EmitDefaultValue = false)]
        private readonly object defaultValue;

        /// <summary>
        /// Passing null as the type hands the base no metadata type, because the value depends on
        /// which database runs the query. The values sequence is enumerated with no null check, so
        /// it must not be null.
        /// </summary>
        internal DirectExpression(IEnumerable<KeyValuePair<EDatabaseType, object>> values, object defaultValue)
            : base(null)
        {
            // The input is copied into a private dictionary, so later changes to the caller's
            // sequence do not affect this expression. Duplicate keys are handled by
            // ToItemDictionary.
            this.values = values.ToItemDictionary();
            // The default value is stored by reference, so a mutable object passed here is shared
            // with every clone.
            this.defaultValue = defaultValue;
        }

        /// <summary>
        ///   Make deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public DirectExpression Clone() => new(Values, DefaultValue);

        /// <summary>
        ///   Database specific expressions.  There is no need to specify clone for this dictionary since the model is read-only.
        /// </summary>
        public IReadOnlyDictionary<EDatabaseType, object> Values => values;

        /// <summary>
        ///   Default value
        /// </summary>
        public object DefaultValue => defaultValue;

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() =>
            (base.GetHashCode() ^ ValuesEqualityComparer.GetHashCode(Values)) ^ DefaultValue?.GetHashCode() ?? 0;

        // values are checked as Read-only collection

        /// <summary>
        ///   Checks whether another <see cref="DirectExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="DirectExpression" /></param>
        /// <returns>true if another <see cref="DirectExpression" /> instance is equal to this instance, false otherwise</returns>
        public bool Equals(DirectExpression other) =>
            other != null && base.Equals(other) &&
            Equals(other.DefaultValue, DefaultValue) && ValuesEqualityComparer.Equals(other.Values, Values);

        #endregion

        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.Direct;

        /// <summary>
        ///   Makes deep copy of the expression (non-public version to support CloneCore)
        /// </summary>
        /// <returns>deep copy of the expression (non-public version to support CloneCore)</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        ///   Accepts non-contextual visitor
        /// </summary>
        /// <param name="visitor">non-contextual visitor</param>
        /// <typeparam name="TResult">return type of visitor</typeparam>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitDirect(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitDirect(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as DirectExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ObjectExpression other) => Equals(other as DirectExpression);

        /// <summary>
        /// A single static comparer is shared by Equals and GetHashCode. Using the same comparer
        /// keeps two dictionaries that compare equal on the same hash code.
        /// </summary>
        private static IEqualityComparer<IReadOnlyDictionary<EDatabaseType, object>> ValuesEqualityComparer { get; } =
            Comparers.DictionaryReadOnly<EDatabaseType, object>();
    }
}
