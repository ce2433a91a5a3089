/*
 * Reads a process attribute named by key for the object given by objectId. The type is not passed
 * in: it is looked up in ProcessMetadata.KnownAttributes by key, and translation is always off.
 * Clone passes only the id and key, so the type is looked up again. Visitors dispatch to
 * DoVisitProcessAttribute.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Metadata;
using IxbeDor.Insight.DataProcessing.Processes;
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represents an expression that retrieves process attribute value.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class ProcessAttributeExpression : MetadataItemExpression, IEquatable<ProcessAttributeExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.ProcessAttribute; } }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// KnownAttributes is indexed while the base constructor call is built, so the key must
        /// already be a known attribute when this runs.
        /// </summary>
        internal ProcessAttributeExpression(ObjectId objectId, string key)
            : base(objectId, key, false, ProcessMetadata.KnownAttributes[key].Type)
        {
        }
        #endregion Constructors

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public ProcessAttributeExpression Clone()
        {
            // The type is looked up again from the key instead of being copied, so a clone always
            // takes its type from KnownAttributes.
            return new ProcessAttributeExpression(ObjectId, Key);
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitProcessAttribute(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext).
            return visitor != null ? visitor.DoVisitProcessAttribute(this, context) : default;
        }

        /// <inheritdoc/>
        public bool Equals(ProcessAttributeExpression other)
        {
            // This type adds no fields, so the typed Equals is the MetadataItemExpression
            // comparison.
            return base.Equals(other);
        }
        #endregion Methods
    }
}
