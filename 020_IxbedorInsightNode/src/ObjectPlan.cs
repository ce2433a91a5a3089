/*
 * Describes one object's processing plan: its identity (key, source, object), time range,
 * collection frequency, indexing depth, dimensions, time fields and capacity hints. The identity
 * is fixed at construction, while the other settings are set afterwards or filled in place. A
 * static comparer built from the plan's members gives value equality, and the data-contract and
 * JSON attributes control how plans are serialized.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataProcessing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ixbedor.Insight.Node
{
    /// <summary>
    /// Represents general data processing plan for any object: analytics, records, items.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class ObjectPlan
    {
        #region Static Members

        /// <summary>
        /// Built once in the static constructor from ten members, from Key through
        /// IndexDictionaryCapacity; a member added to the class but not to the builder chain is
        /// ignored by this comparer.
        /// </summary>
        public static EqualityComparer<ObjectPlan> EqualityComparer { get; private set; }

        static ObjectPlan()
        {
            // Builder calls are chained in order, and ToEqualityComparer produces the final
            // comparer from every member added before it.
            EqualityComparer = new ComparerBuilder<ObjectPlan>()
                .AddEquality<string>(item => item.Key)
                .AddEquality<SourceId>(item => item.SourceId)
                .AddEquality<ObjectId>(item => item.ObjectId)
                .AddEquality<DateTimeRange>(item => item.DateRange)
                .AddEquality<Frequency>(item => item.Frequency)
                .AddEquality<int>(item => item.IndexingDepth)
                .AddEqualityOrdered(item => item.Dimensions)
                .AddEqualityUnordered(item => item.TimeFields)
                .AddEquality<ulong>(item => item.DataCollectionCapacity)
                .AddEquality<ulong>(item => item.IndexDictionaryCapacity)
                .ToEqualityComparer();
        }

        #endregion

        #region Construction

        /// <summary>
        /// objectId is stored without a null check, unlike sourceId.
        /// </summary>
        public ObjectPlan(string key, SourceId sourceId, ObjectId objectId)
        {
            if (sourceId == null)
            {
                throw new ArgumentNullException("sourceId");
            }

            // A null key is stored as an empty string, so Key is never null after construction.
            Key = key ?? string.Empty;
            SourceId = sourceId;
            ObjectId = objectId;
            // New plans default to daily collection until Frequency is set.
            Frequency = Frequency.Days;
            // Dimensions and TimeFields start empty and have private setters, so callers fill
            // these instances in place rather than replacing them.
            Dimensions = new DimensionPlanCollection();
            TimeFields = new ItemHashSet<string>();
        }

        #endregion

        #region Public Properties

        [DataMember]
        [JsonProperty(Required = Required.Always)]
        public string Key { get; private set; }

        [DataMember]
        [JsonProperty(Required = Required.Always)]
        public SourceId SourceId { get; private set; }

        [DataMember]
        [JsonProperty(Required = Required.Always)]
        public ObjectId ObjectId { get; private set; }

        /// <summary>
        /// Processing data range, which identifies a time range of the data to be processed.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTimeRange DateRange { get; set; }

        /// <summary>
        /// Specifies data collector frequency.
        /// </summary>
        [DataMember]
        public Frequency Frequency { get; set; }

        [DataMember]
        public int IndexingDepth { get; set; }

        [DataMember]
        public DimensionPlanCollection Dimensions { get; private set; }

        [DataMember]
        public ItemHashSet<string> TimeFields { get; private set; }

        /// <summary>
        /// With EmitDefaultValue off, a zero capacity is left out of data-contract output, like an
        /// unset DateRange.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ulong DataCollectionCapacity { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ulong IndexDictionaryCapacity { get; set; }

        #endregion

        public override string ToString()
        {
            // For key "sales" this gives "sales" in quotes, then ", Object: " and the ObjectId's
            // own string form.
            return string.Format("\"{0}\", Object: {1}", Key, ObjectId);
        }
    }
}
