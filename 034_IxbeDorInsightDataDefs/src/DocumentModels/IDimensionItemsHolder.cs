/*
 * A named, identifiable holder of dimension items with a time dimension id; Items is NotNull, and
 * StoreDataToDatabase is skipped by XML serialization.
 */
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.Interfaces;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    public interface IDimensionItemsHolder : IDBName, IIdentifiable
    {
        string TimeDimensionId { get; }
        [NotNull]
        DimensionItemCollection Items { get; set; }

        [XmlIgnore]
        bool StoreDataToDatabase { get; }
    }
}
