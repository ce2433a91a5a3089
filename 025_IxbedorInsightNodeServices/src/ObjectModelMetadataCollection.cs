using System;
using System.Collections.ObjectModel;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Describes a collection of dimensions or metrics metainformation.
    /// </summary>
    /// <typeparam name="TItem">Type of a metainformation item.</typeparam>
    sealed internal class ObjectModelMetadataCollection<TItem> : KeyedCollection<ObjectId, TItem> where TItem : ObjectModelMetadata
    {
        /// <inheritdoc/>
        protected override ObjectId GetKeyForItem(TItem item)
        {
            // KeyedCollection calls this on insert, so a null item is rejected with the argument
            // name.
            if (null == item)
            {
                throw new ArgumentNullException("item");
            }

            // Items are keyed by object identifier, so two items with the same identifier cannot
            // share a collection.
            return item.ObjectId;
        }
    }
}
