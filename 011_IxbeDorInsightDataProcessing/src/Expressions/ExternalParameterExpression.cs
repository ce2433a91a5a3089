using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    ///   Identification of external parameter in queries
    /// </summary>
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ExternalParameterExpression : ObjectExpression, IEquatable<ExternalParameterExpression>
    {
        /// <summary>
        ///   Name of expression parameter
        /// </summary>
        [DataMember(Name = "Name", IsRequired = true)]
        private readonly string name;

        /// <summary>
        /// The type is supplied by the caller and not inferred, so two parameters with the same
        /// name but different types are not equal.
        /// </summary>
        internal ExternalParameterExpression(string name, MetadataType type)
            : base(type)
        {
            // A null or empty name is rejected with the same exception, so a constructed parameter
            // always has a non-empty name.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            // Deserialization bypasses this constructor, which is why the Name property still
            // guards against null.
            this.name = name;
        }

        /// <summary>
        ///   Name of expression parameter
        /// </summary>
        public string Name => name ?? string.Empty;

        /// <summary>
        ///   Make deep copy of the expression
        /// </summary>
        /// <returns>deep copy of the expression</returns>
        public ExternalParameterExpression Clone() => new(Name, Type);

        #region Equality

        /// <summary>
        ///   Gets the hash code to verify equality
        /// </summary>
        /// <returns>hash code to test for equality</returns>
        public override int GetHashCode() => base.GetHashCode() ^ Name.GetHashCode();

        /// <summary>
        ///   Checks whether another <see cref="ExternalParameterExpression" /> instance is equal to this instance.
        /// </summary>
        /// <param name="other">another <see cref="ExternalParameterExpression" /></param>
        /// <returns>
        ///   true if another <see cref="ExternalParameterExpression" /> instance is equal to this instance, false
        ///   otherwise
        /// </returns>
        public bool Equals(ExternalParameterExpression other) => other != null && base.Equals(other) && other.Name == Name;

        #endregion
        
        /// <summary>
        ///   Expression kind
        /// </summary>
        public override ObjectExpressionKind Kind => ObjectExpressionKind.ExternalParameter;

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
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor) => visitor?.DoVisitExternalParameter(this);

        /// <summary>
        ///   Accepts contextual visitor
        /// </summary>
        /// <param name="visitor">contextual visitor</param>
        /// <param name="context">context</param>
        /// <typeparam name="TContext">type of context</typeparam>
        /// <returns>context after invoking visitor methods on this instance and all inner expressions</returns>
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
            => visitor == null ? default : visitor.DoVisitExternalParameter(this, context);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="obj">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public override bool Equals(object obj) => Equals(obj as ExternalParameterExpression);

        /// <summary>
        ///   Checks whether another object is equal to this instance.
        /// </summary>
        /// <param name="other">another object</param>
        /// <returns>true if another object instance is equal to this instance, false otherwise</returns>
        public sealed override bool Equals(ObjectExpression other) => Equals(other as ExternalParameterExpression);
    }
}
