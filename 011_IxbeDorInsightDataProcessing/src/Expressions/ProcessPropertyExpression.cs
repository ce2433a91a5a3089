/*
 * Reads a process property named by key for the object given by objectId. Unlike the attribute
 * variant, the caller supplies both the translation flag and the type. Clone copies all four
 * values, visitors dispatch to DoVisitProcessProperty, and equality comes from
 * MetadataItemExpression.
 */
using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Metadata;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that retrieves process property value.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class ProcessPropertyExpression : MetadataItemExpression, IEquatable<ProcessPropertyExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.ProcessProperty; } }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// All four arguments go straight to MetadataItemExpression. Nothing here checks the type
        /// against metadata.
        /// </summary>
        internal ProcessPropertyExpression(ObjectId objectId, string key, bool applyTranslation, MetadataType type)
            : base(objectId, key, applyTranslation, type)
        {
        }
        #endregion Constructors

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public ProcessPropertyExpression Clone()
        {
            // The type is copied, not looked up again, so a clone keeps whatever type the original
            // was built with.
            return new ProcessPropertyExpression(ObjectId, Key, ApplyTranslation, Type);
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitProcessProperty(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext).
            return visitor != null ? visitor.DoVisitProcessProperty(this, context) : default;
        }

        /// <inheritdoc/>
        public bool Equals(ProcessPropertyExpression other)
        {
            // This type adds no state, so the typed Equals is the base comparison.
            return base.Equals(other);
        }
        #endregion Methods
    }
}
