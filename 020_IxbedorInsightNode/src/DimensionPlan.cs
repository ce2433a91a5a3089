/*
 * Describes one dimension of a data-processing plan as an immutable value: a key, an optional list
 * of values that are either kept or, when ExcludeValues is set, excluded, an optimization plan and
 * two dictionary capacity hints. Changes go through the With methods, which build new instances
 * instead of mutating. Serialization callbacks hide empty values and an empty optimization from
 * the output and put the defaults back after writing and reading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;

namespace Ixbedor.Insight.Node
{
    [Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [KnownType(typeof(ReadOnlyCollection<object>))]
    public sealed class DimensionPlan : IEquatable<DimensionPlan>
    {
        public DimensionPlan(string key, IEnumerable<object> values = null, DimensionOptimizationPlan optimization = null,
            ulong timeIndexDictionaryCapacity = 0, ulong valueIndexDictionaryCapacity = 0)
            : this(key, false, values, optimization, timeIndexDictionaryCapacity, valueIndexDictionaryCapacity) { }

        /// <summary>
        /// A null key becomes an empty string, null values become the shared empty list and a null
        /// optimization becomes DimensionOptimizationPlan.Empty, so these properties are non-null
        /// after construction.
        /// </summary>
        [JsonConstructor]
        public DimensionPlan(string key, bool excludeValues, IEnumerable<object> values, DimensionOptimizationPlan optimization = null,
            ulong timeIndexDictionaryCapacity = 0, ulong valueIndexDictionaryCapacity = 0)
        {
            Key = key ?? string.Empty;
            // Copies the values into a new list, so later changes to the caller's sequence do not
            // reach this plan.
            Values = values?.ToList().AsReadOnly() ?? EmptyValues;
            ExcludeValues = excludeValues;
            // Excluding an empty set of values is rejected; for example, excludeValues true with
            // values null throws ArgumentException.
            if (!Values.Any() && ExcludeValues) throw new ArgumentException($"!{nameof(Values)}.Any() && {nameof(ExcludeValues)}", nameof(values));
            Optimization = optimization ?? DimensionOptimizationPlan.Empty;
            TimeIndexDictionaryCapacity = timeIndexDictionaryCapacity;
            ValueIndexDictionaryCapacity = valueIndexDictionaryCapacity;
        }

        [DataMember, JsonProperty]
        public string Key { get; private set; }

        [DataMember(EmitDefaultValue = false), JsonProperty]
        public IReadOnlyList<object> Values { get; private set; }
        private static readonly IReadOnlyList<object> EmptyValues = new ReadOnlyCollection<object>(new object[0]);
        /// <summary>
        /// Holds the empty Values list while Values is set to null during serialization.
        /// </summary>
        private IReadOnlyList<object> SavedValues { get; set; }

        [DataMember(EmitDefaultValue = false), JsonProperty]
        public bool ExcludeValues { get; private set; }

        [DataMember(EmitDefaultValue = false), JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public DimensionOptimizationPlan Optimization { get; private set; }
        private DimensionOptimizationPlan SavedOptimization { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ulong TimeIndexDictionaryCapacity { get; private set; }
        [DataMember(EmitDefaultValue = false)]
        public ulong ValueIndexDictionaryCapacity { get; private set; }

        /// <summary>
        /// The With methods pass only the key, exclusion flag, values and optimization, so the new
        /// plan gets both capacities at zero.
        /// </summary>
        public DimensionPlan WithExcludeValues(bool excludeValues)
        {
            // Returns the same instance when the flag is unchanged.
            if (excludeValues == ExcludeValues) return this;
            return new DimensionPlan(Key, excludeValues, Values, Optimization);
        }
        public DimensionPlan WithValues(IEnumerable<object> values)
        {
            return new DimensionPlan(Key, ExcludeValues, values, Optimization);
        }
        public DimensionPlan WithOptimization(DimensionOptimizationPlan optimization)
        {
            // A null argument counts as Empty, so it matches a plan whose optimization is Empty
            // and the same instance is returned.
            if ((optimization ?? DimensionOptimizationPlan.Empty) == Optimization) return this;
            return new DimensionPlan(Key, ExcludeValues, Values, optimization);
        }

        /// <summary>
        /// Setting empty members to null lets EmitDefaultValue leave them out of the data contract
        /// output.
        /// </summary>
        [OnSerializing]
        private void OnSerializing(StreamingContext context)
        {
            if (!Values.Any())
            {
                SavedValues = Values;
                Values = null;
            }
            if (Optimization == DimensionOptimizationPlan.Empty)
            {
                SavedOptimization = Optimization;
                Optimization = null;
            }
        }
        /// <summary>
        /// Restores the members nulled by OnSerializing, so the object looks unchanged after it has
        /// been written.
        /// </summary>
        [OnSerialized]
        private void OnSerialized(StreamingContext context)
        {
            if (Values == null)
            {
                Values = SavedValues ?? EmptyValues;
                SavedValues = null;
            }
            if (Optimization == null)
            {
                Optimization = SavedOptimization ?? DimensionOptimizationPlan.Empty;
                SavedOptimization = null;
            }
        }
        /// <summary>
        /// Omitted members arrive as null; this puts back the same defaults that the constructor
        /// uses.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (Values == null) Values = EmptyValues;
            if (Optimization == null) Optimization = DimensionOptimizationPlan.Empty;
        }

        public override string ToString()
        {
            // Example: key "region" with values 1 and 2 excluded prints region, ![1, 2], followed
            // by the optimization.
            if (!Values.Any()) return $"{Key}, {Optimization}";
            return $"{Key}, {(ExcludeValues ? "!" : string.Empty)}[{string.Join(", ", Values)}], {Optimization}";
        }
        public override bool Equals(object obj) => Equals(obj as DimensionPlan);
        /// <summary>
        /// Only Key is hashed, which stays consistent with Equals because equal plans must share a
        /// key.
        /// </summary>
        public override int GetHashCode() => Key.GetHashCode();
        public bool Equals(DimensionPlan other)
        {
            if (other == null || other.Key != Key || other.ExcludeValues != ExcludeValues || other.Optimization != Optimization
                || other.TimeIndexDictionaryCapacity != TimeIndexDictionaryCapacity || other.ValueIndexDictionaryCapacity != ValueIndexDictionaryCapacity) return false;
            // Once the other plan has two or more values they are compared as sets, so [1, 2]
            // equals [2, 1].
            switch (other.Values.Count)
            {
                case 0:
                    return Values.Count == 0;
                case 1:
                    return Values.Count == 1 && Equals(other.Values[0], Values[0]);
                default:
                    var otherValuesSet = new HashSet<object>(other.Values);
                    return otherValuesSet.SetEquals(Values);
            }
        }
        /// <summary>
        /// The static object.Equals handles null on either side before it calls the typed Equals.
        /// </summary>
        public static bool operator ==(DimensionPlan left, DimensionPlan right) => Equals(left, right);
        public static bool operator !=(DimensionPlan left, DimensionPlan right) => !(left == right);
    }
}
