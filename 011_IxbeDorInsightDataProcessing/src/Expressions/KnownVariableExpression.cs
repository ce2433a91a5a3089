using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// <para>Represents a variable in an object expression.</para>
    /// <para>This expression type does not support annotations in any form.</para>
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class KnownVariableExpression : ObjectExpression, IEquatable<KnownVariableExpression>
    {
        /// <summary>
        /// Serialized under the contract name "Name" and required, so renaming the field is safe
        /// but changing the Name value breaks existing payloads.
        /// </summary>
        [DataMember(Name = "Name", IsRequired = true)]
        private readonly string name;

        /// <summary>
        /// Internal, so instances come only from this assembly; the type argument is passed
        /// straight to the base and is not checked here.
        /// </summary>
        internal KnownVariableExpression(string name, MetadataType type) : base(type)
        {
            // An empty name is rejected the same as null, so every instance has a non-empty Name
            // and GetHashCode can call Name.GetHashCode without a null check.
            if (string.IsNullOrEmpty(name))
            {
                // Thrown for both null and empty input, so callers cannot tell the two cases apart
                // by exception type.
                throw new ArgumentNullException(nameof(name));
            }

            this.name = name;
        }

        /// <summary>
        /// Gets the name of the variable.
        /// </summary>
        public string Name => name;

        /// <summary>
        /// Creates a new expression that has the same values as the current expression.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        public KnownVariableExpression Clone() => new KnownVariableExpression(Name, Type);

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode() => base.GetHashCode() ^ Name.GetHashCode();

        /// <summary>
        /// Tests a <see cref="KnownVariableExpression"/> instance for equality.
        /// </summary>
        /// <param name="other">The instance to compare with the current instance.</param>
        /// <returns>true if the specified object is non-null and equal to the current instance; otherwise, false.</returns>
        public bool Equals(KnownVariableExpression other) => (object)other != null && base.Equals(other) && other.Name == Name;

        /// <summary>
        /// Gets the expression kind.
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.KnownVariable;

        /// <summary>
        /// Creates a new non-abstract expression that has the same values as the current expression instance.
        /// </summary>
        /// <returns>A cloned expression.</returns>
        protected override ObjectExpression CloneCore() => Clone();

        /// <summary>
        /// A null visitor is ignored silently rather than throwing.
        /// </summary>
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitKnownVariable(this);

        /// <summary>
        /// With a null visitor the node returns default(TContext) instead of passing the given
        /// context through.
        /// </summary>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context) => visitor != null ? visitor.DoVisitKnownVariable(this, context) : default;

        /// <summary>
        /// Tests this expression for equality with another object.
        /// </summary>
        /// <param name="obj">The object to compare with this expression.</param>
        /// <returns>true if the objects are equal; otherwise, false.</returns>
        public override bool Equals(object obj) => this.Equals(obj as KnownVariableExpression);

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="ObjectExpression"/> to compare with this instance.</param>
        /// <returns>true if the specified object is equal to this instance; otherwise, false.</returns>
        public sealed override bool Equals(ObjectExpression other) => this.Equals(other as KnownVariableExpression);
    }
}
