/*
 * Indexes model field metadata by dimension key string, so adding a second field with an existing
 * key throws and indexing by key returns that field.
 */
using System;
using System.Collections.ObjectModel;
using IxbeDor.Insight.DataProcessing;

namespace Ixbedor.Insight.Node.Services
{
    /// <summary>
    /// Describes collection of a model class fields.
    /// </summary>
    sealed internal class FieldModelMetadataCollection : KeyedCollection<String, FieldModelMetadata>
    {
        /// <inheritdoc/>
        protected override string GetKeyForItem(FieldModelMetadata item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Metadata.Key comes from the required dimension attribute read in the
            // FieldModelMetadata constructor.
            return item.Metadata.Key;
        }
    }
}
