/*
 * Read-only collection of DimensionMetadata keyed by string; outside this assembly, instances come
 * only from the shared Empty instance or from ToCollection.
 */
namespace IxbeDor.Insight.DataProcessing
{
    [System.Serializable]
    public sealed class DimensionMetadataCollection : MetadataItemReadOnlyCollection<string, DimensionMetadata>
    {
        private DimensionMetadataCollection()
        {
        }

        internal DimensionMetadataCollection(MetadataItemCollection<string, DimensionMetadata> items)
            : base(items)
        {
        }

        public static DimensionMetadataCollection Empty { get; } = new DimensionMetadataCollection();
    }
}
