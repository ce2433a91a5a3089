using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    ///   Represents the collection of the <see cref="IQueryProcessItem.ObjectId"/>-keyed <see cref="QueryProcessFilterDefinition"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [Serializable]
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class QueryProcessFilterDefinitionCollection : KeyedItemCollection<ObjectId, QueryProcessFilterDefinition>
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="QueryProcessFilterDefinitionCollection"/> class.
        /// </summary>
        public QueryProcessFilterDefinitionCollection()
            : base()
        {
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="QueryProcessFilterDefinitionCollection"/> class.
        /// </summary>
        /// <param name="items">The sequence of items.</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is <see langword="null"/>.</exception>
        public QueryProcessFilterDefinitionCollection(IEnumerable<QueryProcessFilterDefinition> items)
            : base(items, null)
        {
        }

        /// <summary>
        ///   Creates the shadow copy of the collection.
        /// </summary>
        /// <returns>
        ///   The shadow copy of the collection.
        /// </returns>
        public QueryProcessFilterDefinitionCollection Clone() =>
            new QueryProcessFilterDefinitionCollection(this);

        /// <summary>
        ///   Gets the key for the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        ///   The key for the specified item.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is <see langword="null"/>.</exception>
        protected override ObjectId GetKeyForItem(QueryProcessFilterDefinition item)
        {
            // The key is the item's object id, so adding two definitions built from the same
            // filter collides on one key, whatever their expressions are.
            if (item == null) throw new ArgumentNullException(nameof(item));
            return item.ObjectId;
        }
    }
}
