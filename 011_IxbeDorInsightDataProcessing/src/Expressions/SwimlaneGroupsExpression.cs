/*
 * Marks that process groups are to be used as swimlanes for the process given by processId. It
 * holds a list of group ids and always has the Bool type. The constructor turns a null id sequence
 * into an empty collection. Equals and GetHashCode compare that list through one shared comparer
 * built by Comparers.CollectionReadOnly. Equality is entered through the sealed
 * ProcessFilterExpression override, and visitors dispatch to DoVisitSwimlaneGroups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing.Metadata;

namespace IxbeDor.Insight.DataProcessing.Expressions
{
    /// <summary>
    /// Represent an expression indicating that process groups must be used as swimlanes.
    /// </summary>
    [DataContract(Namespace = DataProcessingSerializationHelper.Namespace)]
    public sealed class SwimlaneGroupsExpression : ProcessFilterExpression, IEquatable<SwimlaneGroupsExpression>
    {
        #region Properties
        /// <inheritdoc />
        public override ObjectExpressionKind Kind { get { return ObjectExpressionKind.SwimlaneGroups; } }

        /// <summary>
        /// Gets the ids of process groups to be included.
        /// </summary>
        public IReadOnlyList<ObjectId> Items { get { return items; } }
        #endregion Properties

        #region Constructors
        internal SwimlaneGroupsExpression(ObjectId processId, IEnumerable<ObjectId> items)
            : base(processId, MetadataType.Bool)
        {
            // A null items argument becomes an empty collection, so a constructed instance never
            // has a null Items.
            this.items = items != null ? items.ToItemCollection() : new ItemCollection<ObjectId>();
        }
        #endregion Constructors

        #region Fields
        /// <summary>
        /// There is no IsRequired or EmitDefaultValue here, so the element is written even when the
        /// list is null. Deserialization does not run the constructor, so a missing element leaves
        /// the field null.
        /// </summary>
        [DataMember(Name = nameof(Items))]
        private readonly ItemCollection<ObjectId> items;

        /// <summary>
        /// A single static comparer is shared by Equals and GetHashCode, so equal instances produce
        /// equal hashes.
        /// </summary>
        private static IEqualityComparer<IReadOnlyCollection<ObjectId>> SwimlaneGroupsEqualityComparer { get; }
            = Comparers.CollectionReadOnly<ObjectId>();
        #endregion Fields

        #region Methods
        /// <inheritdoc />
        protected override ObjectExpression CloneCore()
        {
            return Clone();
        }

        public SwimlaneGroupsExpression Clone()
        {
            // The current Items are passed in and wrapped in a new collection by the constructor;
            // the ids are not cloned one by one, unlike the operands in InExpression.Clone.
            return new SwimlaneGroupsExpression(ProcessId, Items);
        }

        /// <inheritdoc />
        internal override void AcceptVisitor<TResult>(ObjectExpressionVisitor<TResult> visitor)
        {
            // With a null visitor this call does nothing.
            visitor?.DoVisitSwimlaneGroups(this);
        }

        /// <inheritdoc />
        internal override TContext AcceptVisitor<TContext>(ObjectExpressionContextualVisitor<TContext> visitor, TContext context)
        {
            // With a null visitor this returns default(TContext).
            return visitor != null ? visitor.DoVisitSwimlaneGroups(this, context) : default;
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Any object that is not a SwimlaneGroupsExpression becomes null here, and the typed
            // Equals returns false for it.
            return Equals(obj as SwimlaneGroupsExpression);
        }

        /// <inheritdoc />
        public sealed override bool Equals(ProcessFilterExpression other)
        {
            // Sealed, so comparisons made at the ProcessFilterExpression level always reach this
            // type's typed Equals.
            return Equals(other as SwimlaneGroupsExpression);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // XOR combines the base hash with the comparer's hash of the id list.
            return base.GetHashCode() ^ SwimlaneGroupsEqualityComparer.GetHashCode(Items);
        }

        /// <inheritdoc />
        public bool Equals(SwimlaneGroupsExpression other)
        {
            // The base state is compared first, then the id lists through the shared comparer.
            return other != null
                && base.Equals(other)
                && SwimlaneGroupsEqualityComparer.Equals(other.Items, this.Items);
        }
        #endregion Methods
    }
}
