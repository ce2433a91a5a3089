/*
 * Models an IN or NOT IN test of one operand against a list of value expressions, and its result
 * type is always Bool. The constructor rejects a null operand and turns a null values sequence
 * into an empty collection. Clone rebuilds the whole tree by cloning the operand and every value,
 * and CloneCore sends the base class's cloning through it. Equals and GetHashCode both run Values
 * through UnoredredEqualityComparer, so equal instances get equal hashes. The two AcceptVisitor
 * overloads dispatch to DoVisitIn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Metadata;
using static IxbeDor.Insight.DataProcessing.Expressions.ObjectExpression;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an IN operator expression.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class InExpression : ObjectExpression, IEquatable<InExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.In; } }

        /// <summary>
        /// Gets the operand of the expression.
        /// </summary>
        public ObjectExpression Expression { get { return expression; } }

        /// <summary>
        /// Gets a value indicating whether NOT operator presents.
        /// </summary>
        public bool IsNot { get { return isNot; } }

        /// <summary>
        /// Gets the collection of values to be checked by IN operator.
        /// </summary>
        public IReadOnlyList<ObjectExpression> Values { get { return values; } }
        #endregion Properties

        #region Constructors
        internal InExpression(ObjectExpression expression, bool isNot, IEnumerable<ObjectExpression> values)
            : base(MetadataType.Bool)
        {
            // The operand is checked here because Clone, Equals and GetHashCode all dereference
            // Expression without a null check.
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            this.expression = expression;
            this.isNot = isNot;
            // A null values argument becomes an empty collection, so a constructed instance never
            // has a null Values.
            this.values = values != null ? values.ToItemCollection() : new ItemCollection<ObjectExpression>();
        }
        #endregion Constructors

        #region Fields
        /// <summary>
        /// IsRequired makes deserialization fail when the Expression element is absent, instead of
        /// producing an instance with no operand.
        /// </summary>
        [DataMember(Name = nameof(Expression), IsRequired = true)]
        private readonly ObjectExpression expression;

        /// <summary>
        /// With EmitDefaultValue false, a false flag is not written, and a missing element leaves
        /// the field false on read.
        /// </summary>
        [DataMember(Name = nameof(IsNot), EmitDefaultValue = false)]
        private readonly bool isNot;

        /// <summary>
        /// With EmitDefaultValue false, a null collection is left out of the output.
        /// </summary>
        [DataMember(Name = nameof(Values), EmitDefaultValue = false)]
        private readonly ItemCollection<ObjectExpression> values;
        #endregion Fields

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public InExpression Clone()
        {
            // The null-conditional covers instances built by DataContract deserialization, which
            // does not run the constructor; a null sequence then becomes an empty list again.
            return new InExpression(Expression.Clone(), IsNot, Values?.Select(item => item.Clone()));
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitIn(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext), which is null for reference
            // contexts.
            return visitor != null ? visitor.DoVisitIn(this, context) : default;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Any object that is not an InExpression becomes null here, and the typed Equals
            // returns false for it.
            return Equals(obj as InExpression);
        }

        /// <inheritdoc />
        public sealed override bool Equals(ObjectExpression other)
        {
            return Equals(other as InExpression);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR combines the base hash, the operand hash, the flag hash and the values hash. It
            // uses the same comparer as Equals, so equal instances hash the same.
            return base.GetHashCode() ^ Expression.GetHashCode() ^ IsNot.GetHashCode() ^ UnoredredEqualityComparer.GetHashCode(Values);
        }

        /// <inheritdoc />
        public bool Equals(InExpression other)
        {
            // The base state is compared first, then the operand, then the NOT flag, and last the
            // value lists.
            return other != null
                && base.Equals(other)
                && other.Expression == Expression
                && other.IsNot == IsNot
                && UnoredredEqualityComparer.Equals(other.Values, Values);
        }
        #endregion Methods
    }
}
