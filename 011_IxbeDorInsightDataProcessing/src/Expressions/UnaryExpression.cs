using IxbeDor.Insight.DataProcessing.Metadata;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that has a single operand.
    /// </summary>
    [KnownType(typeof(NotExpression))]
    [KnownType(typeof(IsNullExpression))]
    [KnownType(typeof(IsNotNullExpression))]
    [KnownType(typeof(BitwiseNotExpression))]
    [KnownType(typeof(PlusExpression))]
    [KnownType(typeof(MinusExpression))]
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public abstract class UnaryExpression : ObjectExpression, IEquatable<UnaryExpression>
    {
        #region Constructors
        /// <summary>
        /// Initializes an instance of the <see cref="UnaryExpression"/> class with the specified <paramref name="expression"/> and <paramref name="type"/>.
        /// </summary>
        /// <param name="expression">The single operand of the expression.</param>
        /// <param name="type">The scalar type of the expression.</param>
        /// <exception cref="ArgumentNullException"><paramref name="expression"/> is <see langword='null'/>.</exception>
        protected UnaryExpression(ObjectExpression expression, MetadataType type) : base(type)
        {
            // The operand is required: Equals and GetHashCode read Expression without a null
            // check, so a null operand would fail there.
            if (expression == null)
                throw new ArgumentNullException(nameof(expression));

            this.expression = expression;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the operand of the expression.
        /// </summary>
        public ObjectExpression Expression { get { return expression; } }
        #endregion Properties

        #region Fields
        /// <summary>
        /// Required on deserialization, so a payload without the operand is rejected instead of
        /// producing a null operand.
        /// </summary>
        [DataMember(Name = nameof(Expression), IsRequired = true)]
        private ObjectExpression expression;
        #endregion Fields

        #region Methods
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            return Equals(obj as UnaryExpression);
        }

        /// <inheritdoc />
        public sealed override bool Equals(ObjectExpression other)
        {
            return Equals(other as UnaryExpression);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Combines the base hash with the operand hash so that equal expressions, as defined
            // by Equals, hash alike.
            return base.GetHashCode() ^ Expression.GetHashCode();
        }

        /// <inheritdoc />
        public virtual bool Equals(UnaryExpression other)
        {
            // Operand comparison uses ==, which is reference equality unless ObjectExpression
            // overloads the operator; keep it consistent with how GetHashCode hashes the operand.
            return other != null
                && base.Equals(other)
                && other.Expression == Expression;
        }
        #endregion Methods
    }
}
