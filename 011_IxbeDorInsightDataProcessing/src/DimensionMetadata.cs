/*
 * Describes one column of metadata on top of MetadataItem's id, name, database name and type,
 * adding its purpose, optional translation and filter references, process properties, key and
 * editable flags and a weight key. The constructor accepts any combination of these values. The
 * four factory methods fix the purpose and pass null or false for the values that purpose does not
 * use.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System.Collections.Generic;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    [System.Serializable]
    public sealed class DimensionMetadata : MetadataItem<string>
    {
        public DimensionMetadata(string id, string name, string dbname, MetadataType type,
                                 DimensionPurpose kind = DimensionPurpose.Dimension,
                                 MetadataReference translation = null, MetadataReference filter = null,
                                 IEnumerable<ObjectReference> processProperties = null, bool isKey = false,
                                 bool isEditable = false, string weightKey = null)
            : base(id, name, dbname, type)
        {
            Kind = kind;
            Translation = translation;
            Filter = filter;
            // The process-property sequence may be null when the caller has none; it is handed
            // unchanged to ObjectReferenceKeyedReadOnlyCollection.Create, which builds the keyed
            // collection.
            ProcessProperties = ObjectReferenceKeyedReadOnlyCollection.Create(processProperties);
            IsKey = isKey;
            IsEditable = isEditable;
            // A missing weight key is stored as an empty string, so WeightKey never returns null.
            WeightKey = weightKey ?? string.Empty;
        }

        public DimensionPurpose Kind { get; private set; }

        public string WeightKey { get; }

        public MetadataReference Translation { get; private set; }

        public MetadataReference Filter { get; private set; }

        public ObjectReferenceKeyedReadOnlyCollection ProcessProperties { get; private set; }

        public bool IsKey { get; }

        public bool IsEditable { get; }

        public static DimensionMetadata Dimension(string id, string name, string dbname, MetadataType type,
                                                  MetadataReference translation = null,
                                                  MetadataReference filter = null,
                                                  IEnumerable<ObjectReference> processProperties = null,
                                                  bool isKey = false, bool isEditable = false)
        {
            return new DimensionMetadata(id, name, dbname, type, DimensionPurpose.Dimension, translation, filter,
                                         processProperties, isKey, isEditable);
        }

        /// <summary>
        /// Time falls back to MetadataType.DateTime when no type is given, and it never carries
        /// translation, filter or process properties.
        /// </summary>
        public static DimensionMetadata Time(string id, string name, string dbname, MetadataType type = null,
                                             bool isKey = false, bool isEditable = false)
        {
            return new DimensionMetadata(id, name, dbname, type ?? MetadataType.DateTime, DimensionPurpose.Time, null,
                                         null, null, isKey, isEditable);
        }

        /// <summary>
        /// Value is the only factory that forwards a weight key; it always forces IsKey and
        /// IsEditable to false.
        /// </summary>
        public static DimensionMetadata Value(string id, string name, string dbname, MetadataType type, string weightKey = null)
        {
            return new DimensionMetadata(id, name, dbname, type, DimensionPurpose.Value, null, null, null, false, false,
                                         weightKey);
        }

        /// <summary>
        /// Weight leaves the key and editable flags at their false defaults, and its weight key
        /// ends up as an empty string.
        /// </summary>
        public static DimensionMetadata Weight(string id, string name, string dbname, MetadataType type)
        {
            return new DimensionMetadata(id, name, dbname, type, DimensionPurpose.Weight, null, null, null);
        }
    }
}
