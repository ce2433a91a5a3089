/*
 * Holds one dimension's storage statistics for a source in an immutable object: its key,
 * nullability, optional type code, dictionary size in entries and in bytes, distinct value count
 * and average field length. The constructor checks only the source id and the key.
 */
using System;
using System.Diagnostics;
using IxbeDor.Insight.DataProcessing;
namespace Ixbedor.Insight.Node.Analyzer
{
    [DebuggerDisplay("Key = {Key}, SourceId = {SourceId}")]
    public sealed class DimensionStoreInfo
    {
        public DimensionStoreInfo(SourceId sourceId, string key, bool notNullable, TypeCode? typeCode, 
            int dictionarySize, int distinctValuesCount, int dictionarySizeInBytes, int averageFieldLength)
        {
            if (sourceId == null)
            {
                throw new ArgumentNullException("sourceId");
            }
            // An empty key is rejected too, and like a null key it raises ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }
            SourceId = sourceId;
            Key = key;
            IsNotNullable = notNullable;
            TypeCode = typeCode;
            // The four counts are stored as given, so zero or negative values are kept.
            DictionarySize = dictionarySize;
            DistinctValuesCount = distinctValuesCount;
            DictionarySizeInBytes = dictionarySizeInBytes;
            AverageFieldLength = averageFieldLength;
        }
        public SourceId SourceId { get; }
        public string Key { get; }
        public bool IsNotNullable { get; }
        public TypeCode? TypeCode { get; }
        public int DictionarySize { get; }
        public int DistinctValuesCount { get; }
        public int DictionarySizeInBytes { get; }
        public int AverageFieldLength { get; }
    }
}
