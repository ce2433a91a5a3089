/*
 * Record metadata, whose time field is chosen by key and which exposes a shared CountAll special
 * field.
 */
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
    public sealed class RecordObjectMetadata : ObjectMetadata
    {
        /// <summary>
        /// A null or empty timeKey leaves Time null; otherwise the field is looked up by that key.
        /// </summary>
        public RecordObjectMetadata(ObjectId objectId, string dbname, bool @virtual, IEnumerable<DimensionMetadata> fields,
            string timeKey)
            : base(objectId, dbname, @virtual, fields, items => string.IsNullOrEmpty(timeKey) ? null :  items[timeKey])
        {
        }

        /// <summary>
        /// Has no database name and is created once, when the class is initialized.
        /// </summary>
        public static MetadataItem<string> CountAll { get; } = CreateSpecialField("CountAll", null, MetadataType.NullableInt);
    }
}
