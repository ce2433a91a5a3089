/*
 * Metadata for a translation table object whose dimensions must include one keyed "Item Id" and
 * one keyed "Name", resolved once at construction into Id and Name.
 */
using System.Collections.Generic;
using IxbeDor.Insight.DataDefs;

namespace IxbeDor.Insight.DataProcessing;

public sealed class TranslationTableObjectMetadata : ObjectMetadata
{
    public const string ItemIdKey = "Item Id";
    public const string NameKey   = "Name";

    public TranslationTableObjectMetadata(ObjectId objectId, string dbname, IEnumerable<DimensionMetadata> fields)
        : base(objectId, dbname, false, fields, null)
    {
        Id   = Dimensions[ItemIdKey];
        Name = Dimensions[NameKey];
    }

    public DimensionMetadata Id { get; }

    public DimensionMetadata Name { get; }
}
