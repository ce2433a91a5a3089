/*
 * Base for all object metadata: it holds the id, database name, virtual flag and fields, and
 * derives the time field and plain dimensions from those fields. Each subclass passes a selector
 * that picks its own time field from the collected fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace IxbeDor.Insight.DataProcessing
{
    [System.Diagnostics.DebuggerDisplay("Id = {ObjectId, nq}")]
    public abstract class ObjectMetadata
    {
        /// <summary>
        /// BatchId is created once per process. Its first argument carries a fresh Guid, so that
        /// argument differs between runs.
        /// </summary>
        static ObjectMetadata()
        {
            BatchId = CreateSpecialField("BatchId", "__BatchId", MetadataType.NullableGuid);
        }

        protected ObjectMetadata(ObjectId objectId, string dbname, bool @virtual, IEnumerable<DimensionMetadata> fields,
            Func<DimensionMetadataCollection, DimensionMetadata> time = null)
        {
            if (fields == null)
                throw new ArgumentNullException(nameof(fields));

            this.ObjectId = objectId;
            // A null database name becomes an empty string.
            this.DbName = dbname ?? string.Empty;
            this.IsVirtual = @virtual;
            // Materialized first, because Time and Dimensions are computed from it and subclass
            // constructors read it after this constructor runs.
            this.Fields = fields.ToCollection();
            // Without a selector, Time is null.
            this.Time = time?.Invoke(this.Fields);
            this.Dimensions = this.Fields.Where(item => item.Kind == DimensionPurpose.Dimension).ToCollection();
        }

        public static MetadataItem<string> BatchId { get; }

        public ObjectId ObjectId { get; }
        public DimensionMetadataCollection Fields { get; }
        public DimensionMetadata Time { get; }
        public DimensionMetadataCollection Dimensions { get; }
        public string DbName { get; }
        public bool IsVirtual { get; }
        
        /// <summary>
        /// The name is required but dbname may be null. The Guid in the first argument makes every
        /// call produce a distinct value.
        /// </summary>
        protected static MetadataItem<string> CreateSpecialField(string name, string dbname, MetadataType type)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));
            return new MetadataItem<string>(name + ": " + Guid.NewGuid(), name, dbname, type);
        }
    }
}
