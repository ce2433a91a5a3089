/*
 * Keyed collection of object references that indexes each reference by its ObjectId and can return
 * a typed read-only view.
 */
using IxbeDor.Insight.Common;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class ObjectReferenceKeyedCollection : KeyedItemCollection<ObjectId, ObjectReference>
    {
        public ObjectReferenceKeyedCollection() 
            : base()
        {
        }

        public ObjectReferenceKeyedCollection(
            IEnumerable<ObjectReference> items)
            : base(items, null)
        {
        }

        /// <summary>
        /// The key is the whole ObjectId, so two references to one object with different names
        /// share a key.
        /// </summary>
        protected override ObjectId GetKeyForItem(ObjectReference item)
        {
            return item.ObjectId;
        }

        public new ObjectReferenceKeyedReadOnlyCollection AsReadOnly()
        {
            return new ObjectReferenceKeyedReadOnlyCollection(this);
        }
    }
}
