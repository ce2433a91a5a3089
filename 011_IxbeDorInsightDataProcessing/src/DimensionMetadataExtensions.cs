/*
 * Turns document-model dimension items into DimensionMetadata and gathers the results into keyed
 * collections. FieldsCore takes the items of a holder and can filter them by purpose. It flags the
 * holder's time dimension and maps each item through ToMetadata, which derives the metadata type,
 * the translation and filter references, the process properties and the weight key. Fields and
 * Dimensions pass that lazy sequence to ToCollection, which materializes it. The MetaType
 * overloads combine a type kind, a nullability flag and an optional string length into a
 * MetadataType. ToDimensionMetadata upgrades a plain MetadataItem.
 */
namespace IxbeDor.Insight.DataProcessing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using IxbeDor.Insight.Common;
    using IxbeDor.Insight.Common.RepositoryInterfaces;
    using IxbeDor.Insight.Common.TypeUtils;
    using IxbeDor.Insight.DataDefs.DocumentModels;

    public static class DimensionMetadataExtensions
    {
        /// <summary>
        /// A null source yields the shared Empty collection instead of an exception; the generic
        /// ToCollection overloads below throw instead. For an IEnumerable&lt;DimensionMetadata&gt;
        /// this non-generic overload wins resolution, so Fields and Dimensions get a
        /// DimensionMetadataCollection back.
        /// </summary>
        public static DimensionMetadataCollection ToCollection(this IEnumerable<DimensionMetadata> source)
        {
            if (source == null)
            {
                return DimensionMetadataCollection.Empty;
            }

            var items = new MetadataItemCollection<string, DimensionMetadata>(source);

            return new DimensionMetadataCollection(items);
        }

        /// <summary>
        /// Copies only Id and Name into a MetadataReference; a null reference stays null, so an
        /// absent translation table or filter passes through unchanged.
        /// </summary>
        private static MetadataReference MetaRef(this DocumentReferenceBase reference)
        {
            return reference == null ? null : new MetadataReference(reference.Id, reference.Name);
        }

        /// <summary>
        /// Type is nullable on IDBField, so a field without a type is rejected here before
        /// MetadataType.Get is reached.
        /// </summary>
        public static MetadataType MetaType(this IDBField item, bool nullable = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (item.Type == null)
            {
                throw new ArgumentException($"Type for field {item.Id} is not specified.", nameof(item));
            }

            // A length is kept only for strings with a positive length. For example, a String of
            // length 50 gives 50, a String of length 0 gives null, and an integer of length 8
            // gives null.
            int? length = item.Type == ETypeKind.String && item.Length > 0 ? item.Length : default(int?);

            return MetadataType.Get(item.Type.Value, nullable, length);
        }

        /// <summary>
        /// Unlike the IDBField overload, this one has no missing-type check and passes item.Type
        /// straight to MetadataType.Get.
        /// </summary>
        public static MetadataType MetaType(this DimensionItem item, bool nullable = false)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            int? length = item.Type == ETypeKind.String && item.Length > 0 ? item.Length : default(int?);

            return MetadataType.Get(item.Type, nullable, length);
        }

        private static DimensionMetadata ToMetadata(this DimensionItem item, bool isTime)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Only these four purposes are accepted; any other value skips the switch and reaches
            // the ArgumentException at its end.
            switch (item.Purpose)
            {
                case DimensionPurpose.Time:
                case DimensionPurpose.Dimension:
                case DimensionPurpose.Value:
                case DimensionPurpose.Weight:
                    // This flag is passed to MetaType as its nullable argument, while IsKey itself
                    // comes from item.KeyField. For example, a Time-purpose item gives false, an
                    // item whose Id matches the holder's time dimension gives false, and any other
                    // item gives true.
                    bool isKey = !isTime && item.Purpose != DimensionPurpose.Time;
                    MetadataType type = item.MetaType(isKey);
                    MetadataReference translation = item.TranslationTable.MetaRef();
                    MetadataReference filter = item.Filter.MetaRef();
                    // The projection stays null when the item has no process properties. Otherwise
                    // it is deferred, and each entry becomes an ObjectReference built from
                    // ObjectId.Create(x) and x.FieldId.
                    IEnumerable<ObjectReference> processProperties = item.ProcessProperties?
                                                                         .Select(x => new ObjectReference(ObjectId.Create(x), x.FieldId));
                    var metricDimItem = item as MetricDimensionItem;
                    // Only Value items that are MetricDimensionItem instances carry a weight
                    // dimension id; every other item passes null.
                    string weightKey = item.Purpose != DimensionPurpose.Value ? null : metricDimItem?.WeightDimensionId;
                    return new DimensionMetadata(item.Id, item.DisplayName, item.DBName, type, item.Purpose, translation,
                                                 filter, processProperties, item.KeyField, item.IsEditable, weightKey);
            }

            throw new ArgumentException($"Invalid dimension kind: {item.Purpose}.", nameof(item));
        }

        /// <summary>
        /// The null check runs at call time, but the filtering and the ToMetadata calls are
        /// deferred. An invalid purpose therefore throws only when the result is enumerated, for
        /// example inside ToCollection.
        /// </summary>
        public static IEnumerable<DimensionMetadata> FieldsCore(this IDimensionItemsHolder source, DimensionPurpose? kind = null)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // An item is treated as the time dimension only when the holder names a non-empty
            // TimeDimensionId and the item's Id equals it.
            return source.Items.Where(item =>
                                      {
                                          // With no kind given, every item passes; otherwise only
                                          // items whose Purpose equals kind are kept.
                                          if (kind.HasValue)
                                          {
                                              DimensionPurpose? actual = kind;
                                              if (actual != item.Purpose)
                                              {
                                                  return false;
                                              }
                                          }

                                          return true;
                                      })
                         .Select(item => new
                                         {
                                             item,
                                             isTime = !string.IsNullOrEmpty(source.TimeDimensionId) &&
                                                      item.Id == source.TimeDimensionId
                                         })
                         .Select(entry => ToMetadata(entry.item, entry.isTime));
        }

        /// <summary>
        /// Fields keeps items of every valid purpose, while Dimensions keeps only Dimension-purpose
        /// items; both enumerate immediately through ToCollection.
        /// </summary>
        public static DimensionMetadataCollection Fields(this IDimensionItemsHolder source)
        {
            return source.FieldsCore().ToCollection();
        }

        public static DimensionMetadataCollection Dimensions(this IDimensionItemsHolder source)
        {
            return source.FieldsCore(DimensionPurpose.Dimension).ToCollection();
        }

        /// <summary>
        /// This generic overload throws on a null source instead of returning an empty collection.
        /// </summary>
        public static MetadataItemCollection<TKey, TItem> ToCollection<TKey, TItem>(this IEnumerable<TItem> source)
            where TItem : MetadataItem<TKey>
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new MetadataItemCollection<TKey, TItem>(source);
        }

        /// <summary>
        /// This overload fixes the key type to string, so callers name only the item type.
        /// </summary>
        public static MetadataItemCollection<string, TItem> ToCollection<TItem>(this IEnumerable<TItem> source)
            where TItem : MetadataItem<string>
        {
            return source.ToCollection<string, TItem>();
        }

        /// <summary>
        /// An item that is already a DimensionMetadata is returned as is, and every other argument
        /// is ignored. Other items are rebuilt from their Key, Name, DbName and Type together with
        /// the supplied values.
        /// </summary>
        public static DimensionMetadata ToDimensionMetadata(this MetadataItem<string> item,
                                                            DimensionPurpose kind = DimensionPurpose.Dimension,
                                                            MetadataReference translation = null,
                                                            MetadataReference filter = null,
                                                            IEnumerable<ObjectReference> processProperties = null,
                                                            bool isKey = false, bool isEditable = false, string weightKey = null)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return item as DimensionMetadata ?? new DimensionMetadata(item.Key, item.Name, item.DbName, item.Type, kind,
                                                                      translation, filter, processProperties, isKey,
                                                                      isEditable, weightKey);
        }
    }
}
