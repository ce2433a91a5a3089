using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    ///   Represents the collection of the <see cref="IQueryProcessItem.ObjectId"/>-keyed <see cref="QuerySwimlaneGroup"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class QuerySwimlaneGroupCollection : KeyedItemCollection<ObjectId, QuerySwimlaneGroup>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="QuerySwimlaneGroupCollection"/> class.
        /// </summary>
        public QuerySwimlaneGroupCollection()
            : base()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="QuerySwimlaneGroupCollection"/> class.
        /// </summary>
        /// <param name="items">The sequence of items.</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is <see langword="null"/>.</exception>
        public QuerySwimlaneGroupCollection(IEnumerable<QuerySwimlaneGroup> items)
            : base(items, null)
        {
        }

        /// <summary>
        ///   Creates the shadow copy of the collection.
        /// </summary>
        /// <returns>
        ///   The shadow copy of the collection.
        /// </returns>
        public QuerySwimlaneGroupCollection Clone() =>
            new QuerySwimlaneGroupCollection(this);

        /// <summary>
        ///   Gets the item by the specified key; or returns the default value, if a matching value <see cref="KeyedImmutableCollectionBase{TKey, TItem}.Contains(TKey)"/> not exists.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="default">The default swimlane group.</param>
        /// <returns>
        ///   A matching value, if it exists; otherwise, the default value.
        /// </returns>
        public QuerySwimlaneGroup GetItemOrDefault(Guid key, QuerySwimlaneGroup @default = null)
        {
            // Only swimlane-group ids are built from the Guid, so a Guid that belongs to another
            // kind of object never matches and the default comes back.
            var objectId = ObjectId.SwimlaneGroup(key);
            // A missing key returns the given default, which is null when none is passed, instead
            // of throwing.
            return base.GetItemOrDefault(objectId, @default);
        }

        /// <summary>
        ///   Gets the key for the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   The key for the specified item.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        protected override ObjectId GetKeyForItem(QuerySwimlaneGroup item)
        {
            // Items are keyed by object id, so two groups from the same swimlane group cannot both
            // be held; the shared base collection decides what happens on a duplicate.
            if (item == null) throw new ArgumentNullException(nameof(item));
            return item.ObjectId;
        }
    }
}
