/*
 * Read-only keyed view over object references, with a factory that reuses existing instances where
 * it can.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ObjectReferenceKeyedReadOnlyCollection : 
        IxbeDor.Insight.Common.ReadOnlyKeyedItemCollection<ObjectId, ObjectReference>
    {
        private ObjectReferenceKeyedReadOnlyCollection()
            : base()
        {
        }

        public ObjectReferenceKeyedReadOnlyCollection(
            IxbeDor.Insight.Common.KeyedItemCollection<ObjectId, ObjectReference> items)
            : base(items)
        {
        }

        /// <summary>
        /// Checks run in order: null gives Empty, an existing read-only view comes back unchanged,
        /// and an empty IReadOnlyCollection gives Empty. A keyed collection is wrapped by the
        /// public constructor, and any other sequence is first copied into a new
        /// ObjectReferenceKeyedCollection.
        /// </summary>
        public static ObjectReferenceKeyedReadOnlyCollection Create(
            IEnumerable<ObjectReference> items)
        {
            if (items == null) { return Empty; }

            ObjectReferenceKeyedReadOnlyCollection readOnly = 
                items as ObjectReferenceKeyedReadOnlyCollection;
            if (readOnly != null) { return readOnly; }

            IReadOnlyCollection<ObjectReference> readOnlyCollection = 
                items as IReadOnlyCollection<ObjectReference>;
            if (readOnlyCollection != null && readOnlyCollection.Count == 0)
            {
                return Empty;
            }

            IxbeDor.Insight.Common.KeyedItemCollection<ObjectId, ObjectReference> keyed = 
                items as IxbeDor.Insight.Common.KeyedItemCollection<ObjectId, ObjectReference>;
            if (keyed != null)
            {
                return new ObjectReferenceKeyedReadOnlyCollection(keyed);
            }

            ObjectReferenceKeyedCollection collection = 
                new ObjectReferenceKeyedCollection(items);
            return collection.AsReadOnly();
        }

        /// <summary>
        /// Built once through the private constructor, and returned by Create for null input and
        /// for empty read-only collections.
        /// </summary>
        public static ObjectReferenceKeyedReadOnlyCollection Empty { get; } =
            new ObjectReferenceKeyedReadOnlyCollection();
    }
}
