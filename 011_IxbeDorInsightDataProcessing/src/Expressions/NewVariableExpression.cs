using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents a new variable expression.
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class NewVariableExpression : ObjectExpression, IEquatable<NewVariableExpression>
    {
        /// <summary>
        /// Required contract member; the constructor guarantees a non-empty value.
        /// </summary>
        [DataMember(Name = "Name", IsRequired = true)]
        private readonly string name;

        /// <summary>
        /// The assigned expression is serialized in full as a nested contract member.
        /// </summary>
        [DataMember(Name = "Expression", IsRequired = true)]
        private readonly ObjectExpression expression;

        /// <summary>
        /// The node takes its type from the assigned expression; the null-conditional lets a null
        /// expression reach the explicit check below instead of failing in the base call.
        /// </summary>
        internal NewVariableExpression(string name, ObjectExpression expression) : base(expression?.Type)
        {
            // An empty name is rejected the same as null.
            if (string.IsNullOrEmpty(name))
            {
                // Thrown for both null and empty names.
                throw new ArgumentNullException(nameof(name));
            }

            // This check runs after the base constructor has already received a null type.
            if (expression == null)
            {
                // Reported as ArgumentNullException even though the base call has already run.
                throw new ArgumentNullException(nameof(expression));
            }

            // Both fields are readonly, so the binding is fixed once constructed.
            this.name = name;
            // Stored by reference, not copied.
            this.expression = expression;
        }

        /// <summary>
        /// Gets the name of the new variable.
        /// </summary>
        public string Name => name;

        /// <summary>
        /// Gets the expression whose value is assigned to the new variable.
        /// </summary>
        public ObjectExpression Expression => expression;

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public NewVariableExpression Clone() => new NewVariableExpression(Name, Expression);

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode() => base.GetHashCode() ^ Name.GetHashCode();

        /// <summary>
        /// Tests a <see cref="NewVariableExpression"/> instance for equality.
        /// </summary>
        /// <param name="other">The instance to compare with the current instance.</param>
        /// <returns>true if the specified object is non-null and equal to the current instance; otherwise, false.</returns>
        public bool Equals(NewVariableExpression other) => (object)other != null && base.Equals(other) && other.Name == Name && other.Expression == Expression;

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.NewVariable;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        /// A null visitor is ignored silently.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitNewVariable(this);

        /// <summary>
        /// With a null visitor the supplied context is discarded and default(TContext) is returned.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitNewVariable(this, context) : default;

        /// <summary>
        /// Tests this expression for equality with another object.
        /// </summary>
        /// <param name="obj">The object to compare with this expression.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        public override bool Equals(object obj) => this.Equals(obj as NewVariableExpression);

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ObjectExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public sealed override bool Equals(ObjectExpression other) => this.Equals(other as NewVariableExpression);
    }
}
