/*
 * Describes a KPI query as a set of drill-downs and a set of string filters, and gives it value
 * semantics. Both collections derive from SetCollection, which mirrors its list in a HashSet so
 * that a repeated item is skipped rather than stored twice. Their equality and hash go through
 * that HashSet alone. DrillDownCollection further limits drill-downs to strings and ETimeInterval
 * values. XML serialization writes DrillDowns directly, while data-contract serialization goes
 * through DrillDownIds, which turns each item into its name and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.TypeUtils;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalKPI
{
    [XmlInclude(typeof (ETimeInterval))]
    [Serializable]
    [KnownType(typeof (ETimeInterval))]
    [DataContract]
    public sealed class QueryDefinition
    {
        private DrillDownCollection _drillDowns = new DrillDownCollection();
        private SetCollection<string> _filters = new SetCollection<string>();

        /// <summary>
        /// The collection holds both kinds of item as object, so each runtime type gets its own
        /// element name and XML can tell a time drill-down from a dimension name.
        /// </summary>
        [XmlArrayItem("DrillDown_Time", typeof (ETimeInterval))]
        [XmlArrayItem("DrillDown_Dimension", typeof (string))]
        [XmlArray]
        public DrillDownCollection DrillDowns
        {
            get { return _drillDowns; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _drillDowns = value;
            }
        }

        /// <summary>
        /// Data contracts carry drill-downs through this list of names under the member name
        /// drillDowns, while XML ignores it and uses DrillDowns.
        /// </summary>
        [XmlIgnore]
        [DataMember(Name = "drillDowns")]
        public List<string> DrillDownIds
        {
            // An ETimeInterval item yields its member name and a string yields itself, so the
            // setter below can read the list back.
            get { return _drillDowns.Select(item => item.ToString()).ToList(); }
            set
            {
                // A data-contract deserializer creates the object without running field
                // initializers, so the collection may not exist yet when this setter runs.
                if (_drillDowns == null)
                    _drillDowns = new DrillDownCollection();
                _drillDowns.Clear();
                ((ICollection<object>)_drillDowns).AddRange(from drillDownId in value
                                                            let timeintervals = (from object item in Enum.GetValues(typeof(ETimeInterval))
                                                                                 select item).ToList()
                                                            let timeInterval = timeintervals.FirstOrDefault(item => item.ToString() == drillDownId)
                                                            select timeInterval ?? drillDownId);
            }
        }

        [XmlArray]
        [DataMember]
        public SetCollection<string> Filters
        {
            get { return _filters; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                _filters = value;
            }
        }

        /// <summary>
        /// Null arguments count as empty, and the caller's sequences are only read, never stored.
        /// </summary>
        public static QueryDefinition Create(IEnumerable<object> drilldowns = null, IEnumerable<string> filters = null)
        {
            var query = new QueryDefinition();
            query.DrillDowns.AddRange(drilldowns ?? Enumerable.Empty<object>());
            query.Filters.AddRange(filters ?? Enumerable.Empty<string>());
            return query;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        public QueryDefinition Clone()
        {
            // The clone gets new collections holding the same items, so changing them leaves this
            // instance alone.
            return Create(DrillDowns, Filters);
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        public bool Equals(QueryDefinition other)
        {
            // Only the two collections' HashSets reach the comparer, so list order plays no part.
            return other != null
                   && DrillDowns.Equals(other.DrillDowns)
                   && Filters.Equals(other.Filters);
        }

        /// <summary>
        /// Gets the hash code.
        /// </summary>
        public override int GetHashCode()
        {
            // Built from the same two set hashes that Equals compares, so equal queries hash
            // alike.
            return DrillDowns.GetHashCode() ^
                   Comparers.RotateRight(Filters.GetHashCode(), 1);
        }

        /// <summary>
        /// Equalses the specified obj.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as QueryDefinition);
        }

        #region Nested classes

        /// <summary>
        /// Every override below keeps ItemsSet holding exactly the list's items, so lookups and
        /// equality use the set instead of scanning the list.
        /// </summary>
        [Serializable]
        public class SetCollection<TItem> : System.Collections.ObjectModel.Collection<TItem>
        {
            private static readonly IEqualityComparer<HashSet<TItem>> SetComparer = Comparers.CreateSetComparer<TItem>();

            private HashSet<TItem> ItemsSet { get; set; }

            public SetCollection()
            {
                ItemsSet = new HashSet<TItem>();
            }

            /// <summary>
            /// Containses the specified value.
            /// </summary>
            /// <param name="value">The value.</param>
            public bool Contains(TItem value)
            {
                if (value == null)
                    return false;
                return ItemsSet.Contains(value);
            }

            /// <summary>
            /// Inserts the item.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="item">The item.</param>
            protected override void InsertItem(int index, TItem item)
            {
                // A value already present is dropped without error and the index is ignored, so
                // the list never holds duplicates.
                if (ItemsSet.Add(item))
                    base.InsertItem(index, item);
            }

            /// <summary>
            /// Sets the item.
            /// </summary>
            /// <param name="index">The index.</param>
            /// <param name="item">The item.</param>
            protected override void SetItem(int index, TItem item)
            {
                // The old value leaves the set first, so writing a value back at its own index
                // succeeds. If the new value sits at another index, the old value is restored and
                // the list is unchanged: for [a, b], setting index 0 to b leaves [a, b].
                ItemsSet.Remove(Items[index]);
                if (ItemsSet.Add(item))
                    base.SetItem(index, item);
                else
                    ItemsSet.Add(Items[index]);
            }

            /// <summary>
            /// Removes the item.
            /// </summary>
            /// <param name="index">The index.</param>
            protected override void RemoveItem(int index)
            {
                // Done before the base call, while Items[index] still names the item being
                // removed.
                ItemsSet.Remove(Items[index]);
                base.RemoveItem(index);
            }

            /// <summary>
            /// Clears the items.
            /// </summary>
            protected override void ClearItems()
            {
                base.ClearItems();
                ItemsSet.Clear();
            }

            /// <summary>
            /// Gets the hash code.
            /// </summary>
            public override int GetHashCode()
            {
                return SetComparer.GetHashCode(ItemsSet);
            }

            /// <summary>
            /// Equalses the specified obj.
            /// </summary>
            /// <param name="obj">The obj.</param>
            public override bool Equals(object obj)
            {
                // The runtime types must match exactly, so a SetCollection<object> never equals a
                // DrillDownCollection, even with the same items.
                if (obj == null
                    || obj.GetType() != GetType()
                   )
                    return false;
                var other = (SetCollection<TItem>)obj;
                return SetComparer.Equals(ItemsSet, other.ItemsSet);
            }
        }


        /// <summary>
        /// Both insert and replace check null and type before the base class runs, so a rejected
        /// item leaves the list and the set unchanged.
        /// </summary>
        [Serializable]
        [KnownType(typeof (ETimeInterval))]
        [XmlInclude(typeof (ETimeInterval))]
        public sealed class DrillDownCollection : SetCollection<object>
        {
            private bool IsValidItemType(object item)
            {
                return item is string || item is ETimeInterval;
            }

            protected override void InsertItem(int index, object item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (!IsValidItemType(item))
                    throw new ArgumentException("Invalid item type: " + item, "item");
                base.InsertItem(index, item);
            }

            protected override void SetItem(int index, object item)
            {
                if (item == null)
                    throw new ArgumentNullException("item");
                if (!IsValidItemType(item))
                    throw new ArgumentException("Invalid item type: " + item, "item");
                base.SetItem(index, item);
            }
        }

        #endregion
    }
}
