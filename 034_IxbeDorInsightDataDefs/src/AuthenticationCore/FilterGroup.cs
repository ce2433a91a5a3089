using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A driver (filter) group a component is affected by: the group's name, and the value its
    /// filters are keyed by — the name itself, or for a local group the name joined with the id
    /// of the view it belongs to. Two groups are equal when their values are.
    /// </summary>
    [DataContract]
    [Serializable]
    public class FilterGroup : IEquatable<FilterGroup>
    {
        public FilterGroup()
        {
        }

        /// <summary>
        /// A global group: its value is its name.
        /// </summary>
        public FilterGroup(string name)
            : this(name, name, false)
        {
        }

        public FilterGroup(string name, string groupValue, bool isLocal)
        {
            Name = name;
            GroupValue = groupValue;
            IsLocal = isLocal;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string GroupValue { get; set; }

        [DataMember]
        public bool IsLocal { get; set; }

        /// <summary>
        /// The groups of both lists, each value once; on equal values the first list's group is
        /// kept, and the order is first list then the rest of the second.
        /// </summary>
        public static List<FilterGroup> MergeGroups(IEnumerable<FilterGroup> first, IEnumerable<FilterGroup> second)
        {
            var result = new List<FilterGroup>();
            foreach (FilterGroup group in (first ?? Enumerable.Empty<FilterGroup>()).Concat(second ?? Enumerable.Empty<FilterGroup>()))
            {
                if (group != null && !result.Contains(group))
                {
                    result.Add(group);
                }
            }
            return result;
        }

        public bool Equals(FilterGroup other)
        {
            return other != null && string.Equals(GroupValue, other.GroupValue);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FilterGroup);
        }

        public override int GetHashCode()
        {
            return GroupValue != null ? GroupValue.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return GroupValue;
        }
    }
}
