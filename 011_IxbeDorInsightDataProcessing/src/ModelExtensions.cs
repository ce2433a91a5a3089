/*
 * Extension helpers that turn document models and document references into typed ObjectId and
 * ObjectReference values, then validate, unwrap and resolve those references. Each document kind
 * gets four overloads: ObjectId pairs the document or reference with a fixed ObjectType, and
 * ObjectRef builds on that ObjectId plus an optional name. Check and Verify test whether a
 * reference has a name and what type it has, and the nullable helpers unwrap an optional reference
 * either strictly or with fallbacks. Resolution goes from a source id to a project, then to that
 * project's accessor for the object type, and rebuilds the id from the stored document. The
 * remaining helpers adapt sequences into the item collection types and copy entries, optionally
 * cloned, into existing collections.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.Components.Process;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.MetricGroup;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
    public static class ModelExtensions
    {
        /// <summary>
        /// The ObjectType passed to Create is what later Check calls test to learn which kind of
        /// object a reference points to. Each document kind in this class is paired with exactly
        /// one ObjectType across all four of its overloads, so adding a new kind means adding all
        /// four with its own value.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this RecordDocument document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.Record);
        }

        /// <summary>
        /// Lets an id be formed from an IDocumentReference as well as from a document. Both forms
        /// use the same ObjectType, so ids built either way agree on type.
        /// </summary>
        public static ObjectId ObjectId(this IDocumentReference<RecordDocument> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.Record);
        }

        /// <summary>
        /// The name is optional and stays null when omitted. Whether the result counts as named is
        /// decided by ObjectReference.HasName, which Check and NameOrDefault read.
        /// </summary>
        public static ObjectReference ObjectRef(this RecordDocument document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<RecordDocument> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this DataDefs.DocumentModels.Metric document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.Metric);
        }

        public static ObjectId ObjectId(this IDocumentReference<DataDefs.DocumentModels.Metric> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.Metric);
        }

        public static ObjectReference ObjectRef(this DataDefs.DocumentModels.Metric document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<DataDefs.DocumentModels.Metric> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this MetricPool document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.MetricPool);
        }

        public static ObjectId ObjectId(this IDocumentReference<MetricPool> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.MetricPool);
        }

        public static ObjectReference ObjectRef(this MetricPool document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<MetricPool> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this TranslationTable document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.TranslationTable);
        }

        public static ObjectId ObjectId(this IDocumentReference<TranslationTable> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.TranslationTable);
        }

        public static ObjectReference ObjectRef(this TranslationTable document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<TranslationTable> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this DataDefs.Process.Process document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.Process);
        }

        public static ObjectId ObjectId(this IDocumentReference<DataDefs.Process.Process> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.Process);
        }

        public static ObjectReference ObjectRef(this DataDefs.Process.Process document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<DataDefs.Process.Process> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this MetricGroupDocument document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.MetricGroup);
        }

        public static ObjectId ObjectId(this IDocumentReference<MetricGroupDocument> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.MetricGroup);
        }

        public static ObjectReference ObjectRef(this MetricGroupDocument document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<MetricGroupDocument> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        /// <summary>
        /// CalendarObject is tagged ObjectType.CustomCalendar rather than a type named after the
        /// class, so type filters for calendars must use CustomCalendar.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this CalendarObject document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.CustomCalendar);
        }

        public static ObjectId ObjectId(this IDocumentReference<CalendarObject> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.CustomCalendar);
        }

        public static ObjectReference ObjectRef(this CalendarObject document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<CalendarObject> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this SwimlaneGroup document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.SwimlaneGroup);
        }

        public static ObjectId ObjectId(this IDocumentReference<SwimlaneGroup> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.SwimlaneGroup);
        }

        public static ObjectReference ObjectRef(this SwimlaneGroup document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<SwimlaneGroup> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this ProcessFilterDefinition document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectId ObjectId(this IDocumentReference<ProcessFilterDefinition> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.ProcessFilterDefinition);
        }

        public static ObjectReference ObjectRef(this ProcessFilterDefinition document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<ProcessFilterDefinition> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this RModel document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.RModel);
        }

        public static ObjectId ObjectId(this IDocumentReference<RModel> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.RModel);
        }

        public static ObjectReference ObjectRef(this RModel document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<RModel> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this RFunction document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.RFunction);
        }

        public static ObjectId ObjectId(this IDocumentReference<RFunction> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.RFunction);
        }

        public static ObjectReference ObjectRef(this RFunction document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<RFunction> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object")]
        public static ObjectId ObjectId(this DataSourceTable document)
        {
            return DataProcessing.ObjectId.Create(document, ObjectType.DataSourceTable);
        }

        public static ObjectId ObjectId(this IDocumentReference<DataSourceTable> reference)
        {
            return DataProcessing.ObjectId.Create(reference, ObjectType.DataSourceTable);
        }

        public static ObjectReference ObjectRef(this DataSourceTable document, string name = null)
        {
            return new ObjectReference(document.ObjectId(), name);
        }

        public static ObjectReference ObjectRef(this IDocumentReference<DataSourceTable> reference, string name = null)
        {
            return new ObjectReference(reference.ObjectId(), name);
        }

        /// <summary>
        /// Returns true only when both tests pass. A null requireName skips the name test;
        /// otherwise HasName must equal it, so false demands an unnamed reference. A null or empty
        /// types array accepts any object type. Example: a named Metric reference passes Check(r,
        /// true, ObjectType.Metric) and Check(r, null), but fails Check(r, false) and Check(r,
        /// true, ObjectType.Record).
        /// </summary>
        public static bool Check(this ObjectReference value, bool? requireName, params ObjectType[] types)
        {
            if (!requireName.HasValue || value.HasName == requireName.Value)
            {
                if (types != null && types.Any()) { return types.Contains(value.ObjectId.ObjectType); }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes null for requireName, so only the type list is tested; with no types given this
        /// always returns true.
        /// </summary>
        public static bool Check(this ObjectReference value, params ObjectType[] types)
        {
            return Check(value, null, types);
        }

        /// <summary>
        /// Kept separate so both Verify overloads raise the same InvalidOperationException, whose
        /// message embeds the reference's string form.
        /// </summary>
        private static void VerifyFailed(ObjectReference value)
        {
            throw new InvalidOperationException($"Invalid object reference: {value}");
        }

        /// <summary>
        /// Throws instead of returning false, using the same rules as the matching Check overload;
        /// a null requireName with no types therefore never throws.
        /// </summary>
        public static void Verify(this ObjectReference value, bool? requireName, params ObjectType[] types)
        {
            if (!Check(value, requireName, types)) { VerifyFailed(value); }
        }

        public static void Verify(this ObjectReference value, params ObjectType[] types)
        {
            if (!Check(value, types)) { VerifyFailed(value); }
        }

        /// <summary>
        /// Unlike the document overloads, this reuses the id already held in the metadata, and it
        /// rejects a null metadata with ArgumentNullException.
        /// </summary>
        public static ObjectReference ObjectRef(this ObjectMetadata metadata, string name = null)
        {
            if (metadata == null) { throw new ArgumentNullException(nameof(metadata)); }

            return new ObjectReference(metadata.ObjectId, name);
        }

        /// <summary>
        /// Strict unwrap: a null reference throws ArgumentNullException instead of yielding a
        /// default id; ObjectIdOrDefault is the lenient form.
        /// </summary>
        public static ObjectId ObjectId(this ObjectReference? value)
        {
            if (!value.HasValue) { throw new ArgumentNullException(nameof(value)); }

            return value.Value.ObjectId;
        }

        /// <summary>
        /// Same strict rule as ObjectId: null throws, while a present but unnamed reference returns
        /// whatever its Name holds.
        /// </summary>
        public static string Name(this ObjectReference? value)
        {
            if (!value.HasValue) { throw new ArgumentNullException(nameof(value)); }

            return value.Value.Name;
        }

        /// <summary>
        /// Never throws; a null reference counts as unnamed.
        /// </summary>
        public static bool HasName(this ObjectReference? value)
        {
            return value.HasValue && value.Value.HasName;
        }

        /// <summary>
        /// The default argument is the default ObjectId struct value, the same value
        /// TryResolveObject puts in its out parameter on failure.
        /// </summary>
        public static ObjectId ObjectIdOrDefault(this ObjectReference? value, ObjectId defaultObjectId = new ObjectId())
        {
            if (!value.HasValue) { return defaultObjectId; }

            return value.Value.ObjectId;
        }

        /// <summary>
        /// Returns the name only when the reference exists and HasName is true. Otherwise it
        /// returns defaultName, and the empty string when that is null too, so the fallback path
        /// never yields null.
        /// </summary>
        public static string NameOrDefault(this ObjectReference? value, string defaultName = null)
        {
            return value.HasValue && value.Value.HasName ? value.Value.Name : (defaultName ?? string.Empty);
        }

        /// <summary>
        /// Non-nullable twin with the same fallback chain: an unnamed reference gives defaultName,
        /// then the empty string.
        /// </summary>
        public static string NameOrDefault(this ObjectReference value, string defaultName = null)
        {
            return value.HasName ? value.Name : (defaultName ?? string.Empty);
        }

        /// <summary>
        /// Top maps to Descending and Bottom to Ascending. Any other FilterType throws
        /// ArgumentOutOfRangeException carrying the filter and its FilterType in the message, so a
        /// new filter kind must be added to this switch.
        /// </summary>
        public static SortOptions GetSortOptions(this TopBottomFilter source)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            switch (source.FilterType)
            {
                case DrillDownFilterType.Top:
                    return SortOptions.Descending;
                case DrillDownFilterType.Bottom:
                    return SortOptions.Ascending;
                default:
                    string message = $"FilterType = {source.FilterType}";
                    throw new ArgumentOutOfRangeException(nameof(source), source, message);
            }
        }

        /// <summary>
        /// Reads the dimension from DrillDown.Key; only source itself is checked for null.
        /// </summary>
        public static string DimensionId(this TopBottomFilter source)
        {
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            return source.DrillDown.Key.DimensionId;
        }

        /// <summary>
        /// Unlike DimensionId, this tolerates a null source and returns an empty sequence, as it
        /// does for a filter without values. Otherwise the single pair maps the drill-down
        /// dimension to an In filter over Values. For example, values {a, b} on dimension d give
        /// one entry, d → In(a, b).
        /// </summary>
        public static IEnumerable<KeyValuePair<string, FilterValue>> MakeFilterValue(this TopBottomFilter source)
        {
            if (source != null && source.HasValues)
            {
                return Sequence.Single(Pair.Create(DimensionId(source), FilterValue.In(source.Values)));
            }

            return Enumerable.Empty<KeyValuePair<string, FilterValue>>();
        }

        /// <summary>
        /// True only when the parameters carry an ObjectId whose type equals the given one;
        /// parameters without an ObjectId never match. The query helpers below all go through this
        /// method, so null parameters throw here for each of them.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool IsTypedQuery(this ObjectQueryParameters parameters, ObjectType type)
        {
            if (parameters == null) { throw new ArgumentNullException(nameof(parameters)); }

            return parameters.ObjectId.HasValue && parameters.ObjectId.Value.ObjectType == type;
        }

        [ExcludeFromCodeCoverage]
        public static bool IsRecordQuery(this ObjectQueryParameters parameters)
        {
            return parameters.IsTypedQuery(ObjectType.Record);
        }

        /// <summary>
        /// Requires a Record query whose MetricIntervalOptions is not Default. A Record query left
        /// at Default counts as a plain record query, not an auto-metric one.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool IsAutoMetricQuery(this ObjectQueryParameters parameters)
        {
            return parameters.IsRecordQuery() && parameters.MetricIntervalOptions != MetricIntervalOptions.Default;
        }

        [ExcludeFromCodeCoverage]
        public static bool IsMetricPoolQuery(this ObjectQueryParameters parameters)
        {
            return parameters.IsTypedQuery(ObjectType.MetricPool);
        }

        [ExcludeFromCodeCoverage]
        public static bool IsTranslationTable(this ObjectQueryParameters parameters)
        {
            return parameters.IsTypedQuery(ObjectType.TranslationTable);
        }

        /// <summary>
        /// Both arguments are checked up front. An unknown sourceId gives a null project, which
        /// yields false with the default ObjectId in result; otherwise the Project overload
        /// decides.
        /// </summary>
        public static bool TryResolveObject(this IProjectResolver resolver, SourceId sourceId, ObjectId value, out ObjectId result)
        {
            if (resolver == null) { throw new ArgumentNullException(nameof(resolver)); }
            if (sourceId == null) { throw new ArgumentNullException(nameof(sourceId)); }

            var project = resolver.GetProject(sourceId);
            if (project != null) { return project.TryResolveObject(value, out result); }

            result = new ObjectId();
            return false;
        }

        /// <summary>
        /// Looks the value up through the project's accessor for value.ObjectType. On success the
        /// result is rebuilt from the stored document's Id and Name and keeps the requested
        /// ObjectType, so it carries the document's current name rather than whatever the input
        /// held. On a miss, result is the default ObjectId and false is returned.
        /// </summary>
        public static bool TryResolveObject(this Project project, ObjectId value, out ObjectId result)
        {
            if (project == null) { throw new ArgumentNullException(nameof(project)); }

            IIdentifiable target;
            if (DocumentAccessor.TryGet<IIdentifiable>(project.GetAccessor(value.ObjectType), value, out target))
            {
                result = new ObjectId(target.Id, target.Name, value.ObjectType);
                return true;
            }

            result = new ObjectId();
            return false;
        }

        /// <summary>
        /// Nullable form of TryResolveObject, where null means not found; the argument checks still
        /// throw.
        /// </summary>
        public static ObjectId? ResolveObject(this IProjectResolver resolver, SourceId sourceId, ObjectId value)
        {
            ObjectId target;
            return resolver.TryResolveObject(sourceId, value, out target) ? target : (ObjectId?)null;
        }

        public static ObjectId? ResolveObject(this Project project, ObjectId value)
        {
            ObjectId target;
            return project.TryResolveObject(value, out target) ? target : (ObjectId?)null;
        }

        /// <summary>
        /// The collection initializer passes the whole sequence to a single Add call, so
        /// ItemCollection needs an Add overload that accepts IEnumerable&lt;T&gt;.
        /// </summary>
        public static ItemCollection<T> ToItemCollection<T>(this IEnumerable<T> source)
        {
            return new ItemCollection<T> { source };
        }

        public static ItemHashSet<T> ToItemHashSet<T>(this IEnumerable<T> source)
        {
            return new ItemHashSet<T> { source };
        }

        /// <summary>
        /// capacity and comparer go straight to the ItemDictionary constructor; 0 and null are this
        /// method's defaults.
        /// </summary>
        public static ItemDictionary<TKey, TValue> ToItemDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, int capacity = 0, IEqualityComparer<TKey> comparer = null)
        {
            return new ItemDictionary<TKey, TValue>(capacity, comparer) { source };
        }

        /// <summary>
        /// Unlike ToItemCollection, a null source gives an empty collection. A source that already
        /// is an ItemCollection&lt;T&gt; is returned as the same instance, so changes made through
        /// the result reach the caller's collection.
        /// </summary>
        public static ItemCollection<T> AsItemCollection<T>(this IEnumerable<T> source)
        {
            if (source == null) { return new ItemCollection<T>(); }

            return source as ItemCollection<T> ?? new ItemCollection<T>(source.AsWritableList());
        }

        /// <summary>
        /// A writable IList&lt;T&gt; is returned as is, so the caller and the result share it.
        /// Read-only lists and other sequences are copied with ToList; an array reports IsReadOnly
        /// as true through IList&lt;T&gt;, so it is copied too.
        /// </summary>
        public static IList<T> AsWritableList<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T>;
            return list == null || list.IsReadOnly ? source.ToList() : list;
        }

        #region CopyFrom (Collections)

        /// <summary>
        /// Appends in source order without clearing destination, so any items already in it are
        /// kept.
        /// </summary>
        private static void CopyFromCore<TItem>(this ICollection<TItem> destination, IEnumerable<TItem> source)
        {
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            foreach (var item in source) { destination.Add(item); }
        }

        /// <summary>
        /// With no cloneItem the items are added unchanged; otherwise each item passes through
        /// cloneItem first. The destination is not cleared, and if Add or cloneItem throws, items
        /// added before that point stay.
        /// </summary>
        internal static void CopyFrom<TItem>(this ICollection<TItem> destination, IEnumerable<TItem> source, Func<TItem, TItem> cloneItem = null)
        {
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            if (cloneItem == null)
            {
                destination.CopyFromCore(source);
                return;
            }

            foreach (var item in source)
            {
                var cloned = cloneItem(item);
                destination.Add(cloned);
            }
        }

        /// <summary>
        /// IDictionary.Add throws on a key that is already present, whether it was in destination
        /// beforehand or repeated in source.
        /// </summary>
        private static void CopyFromCore<TKey, TValue>(this IDictionary<TKey, TValue> destination, IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            foreach (var item in source) { destination.Add(item); }
        }

        /// <summary>
        /// Clones only the keys and adds values unchanged; keys that become equal after cloning
        /// make Add throw.
        /// </summary>
        private static void CopyFromCore<TKey, TValue>(this IDictionary<TKey, TValue> destination, IEnumerable<KeyValuePair<TKey, TValue>> source, Func<TKey, TKey> cloneKey)
        {
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            if (cloneKey == null) { throw new ArgumentNullException(nameof(cloneKey)); }

            foreach (var item in source)
            {
                var key = cloneKey(item.Key);
                destination.Add(key, item.Value);
            }
        }

        /// <summary>
        /// Clones only the values; keys are added unchanged.
        /// </summary>
        private static void CopyFromCore<TKey, TValue>(this IDictionary<TKey, TValue> destination, IEnumerable<KeyValuePair<TKey, TValue>> source, Func<TValue, TValue> cloneValue)
        {
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            if (source == null) { throw new ArgumentNullException(nameof(source)); }
            if (cloneValue == null) { throw new ArgumentNullException(nameof(cloneValue)); }

            foreach (var item in source)
            {
                var value = cloneValue(item.Value);
                destination.Add(item.Key, value);
            }
        }

        /// <summary>
        /// Picks one of four paths based on which clone functions are given: neither, values only,
        /// keys only, or both in the loop below. On every path a duplicate key makes Add throw, and
        /// entries added before the failure remain.
        /// </summary>
        internal static void CopyFrom<TKey, TValue>(this IDictionary<TKey, TValue> destination, IEnumerable<KeyValuePair<TKey, TValue>> source, Func<TKey, TKey> cloneKey = null, Func<TValue, TValue> cloneValue = null)
        {
            if (destination == null) { throw new ArgumentNullException(nameof(destination)); }
            if (source == null) { throw new ArgumentNullException(nameof(source)); }

            if (cloneKey == null)
            {
                if (cloneValue == null)
                {
                    destination.CopyFromCore(source);
                    return;
                }

                destination.CopyFromCore(source, cloneValue);
                return;
            }

            if (cloneValue == null)
            {
                destination.CopyFromCore(source, cloneKey);
                return;
            }

            foreach (var item in source)
            {
                var key = cloneKey(item.Key);
                var value = cloneValue(item.Value);
                destination.Add(key, value);
            }
        }

        #endregion

        /// <summary>
        /// True when the series' Source has no name and its roll-up resolves to
        /// AggregationKind.Count. A missing RollUpMethod gives false instead of throwing.
        /// </summary>
        public static bool IsRecordCountAllSeries(this QuerySeries series)
        {
            if (series == null) { throw new ArgumentNullException(nameof(series)); }

            var rollUp = series.RollUpMethod;
            return !series.Source.HasName &&
                rollUp != null &&
                rollUp.RollUpType.AsAggregationKind() == AggregationKind.Count;
        }
    }
}
