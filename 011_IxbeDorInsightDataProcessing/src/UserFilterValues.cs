/*
 * Holds user filter selections as a map from UserFilterKey to a set of strings, and can be
 * serialized as a data-contract collection. The Add overloads store a whole set under a key
 * through the base dictionary. AppendValues and the bulk Add overloads instead merge values into
 * the set a key already has, through MultiDictionary.Add. Intersect combines two maps key by key,
 * and Clone builds a new map with each value set cloned into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing {
    /// <summary>
    /// With ItemName set, each entry serializes as an Item element in the given namespace.
    /// </summary>
    [CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
    public class UserFilterValues : ItemDictionary<UserFilterKey, ItemHashSet<string>>
    {
        /// <summary>
        /// Passes null as the key comparer and a string set comparer for the values, so the value
        /// of each key is compared as a set.
        /// </summary>
        public static IEqualityComparer<IReadOnlyDictionary<UserFilterKey, ItemHashSet<string>>> EqualityComparer { get; } = Comparers.DictionaryReadOnly<UserFilterKey, ItemHashSet<string>>(null, Comparers.CreateSetComparer<string>());

        public UserFilterValues()
        {
        }

        public UserFilterValues(IDictionary<UserFilterKey, ItemHashSet<string>> dictionary)
            : base(dictionary)
        {
        }

        public UserFilterValues(int capacity)
            : base(capacity)
        {
        }

        public void Add(UserFilterKey key, params string[] values)
        {
            Add(key, values.AsEnumerable());
        }

        public void Add(UserFilterKey key, IEnumerable<string> values)
        {
            // Builds a fresh set from values through the collection initializer and stores it with
            // base.Add, instead of merging it into an existing set the way AppendValues does.
            Add(key, new ItemHashSet<string> { values });
        }

        public void Add(UserFilterKey key, ItemHashSet<string> value)
        {
            base.Add(key, value);
        }

        /// <summary>
        /// A shared factory handed to MultiDictionary.Add so it can create an empty set for a key
        /// when it needs one.
        /// </summary>
        private static readonly Func<ItemHashSet<string>> ValueCollectionFactory = () => new ItemHashSet<string>();

        public void AppendValues(UserFilterKey key, params string[] values)
        {   
            AppendValues(key, values.AsEnumerable());
        }

        public void AppendValues(UserFilterKey key, IEnumerable<string> values)
        {
            MultiDictionary.Add(this, key, values, ValueCollectionFactory);
        }

        /// <summary>
        /// The values of each grouping are appended to its key, so two groups with the same key end
        /// up in one set; a null sequence adds nothing.
        /// </summary>
        public void Add(IEnumerable<IGrouping<UserFilterKey, string>> groups)
        {
            if (groups != null)
            {
                foreach (var group in groups)
                {
                    AppendValues(group.Key, group);
                }
            }
        }

        public void Add<TList>(IEnumerable<KeyValuePair<UserFilterKey, TList>> items)
            where TList : IEnumerable<string>
        {
            if (items != null)
            {
                foreach (var item in items)
                {
                    AppendValues(item.Key, item.Value);
                }
            }
        }

        public ReadOnlyUserFilterValues AsReadOnly()
        {
            return new ReadOnlyUserFilterValues(this);
        }

        public UserFilterValues Intersect(UserFilterValues other)
        {
            return Intersect(this, other);
        }

        /// <summary>
        /// A key found on only one side is kept as it is, and a shared key keeps the values both
        /// sides have. If left is null the result is a copy of right, and if both are null it is
        /// empty. Example: left {A:{x,y}} and right {A:{y,z}, B:{q}} give {A:{y}, B:{q}}. A shared
        /// key with no common values stays in the result, holding an empty set.
        /// </summary>
        public static UserFilterValues Intersect(UserFilterValues left, UserFilterValues right)
        {
            if (left == null)
            {
                return right?.Clone() ?? new UserFilterValues();
            }

            var retVal = left.Clone();

            if (right != null)
            {
                foreach (var rightItem in right)
                {
                    if (retVal.TryGetValue(rightItem.Key, out var leftValue))
                    {
                        retVal[rightItem.Key] = new ItemHashSet<string>(rightItem.Value.Intersect(leftValue));
                    }
                    else
                    {
                        retVal.Add(rightItem.Key, rightItem.Value.Clone(null));
                    }
                }
            }

            return retVal;
        }

        protected virtual UserFilterValues CloneCore(Func<UserFilterKey, UserFilterKey> cloneKey, Func<string, string> cloneValue)
        {
            var retVal = new UserFilterValues(Count);

            retVal.CopyFrom(this,
                cloneKey,
                v => v.Clone(cloneValue));

            return retVal;
        }

        public UserFilterValues Clone()
        {
            var retVal = new UserFilterValues(Count);

            retVal.CopyFrom(this,
                null,
                value => value.Clone(null));

            return retVal;
        }

        protected override ItemDictionary<UserFilterKey, ItemHashSet<string>> CloneCore(Func<UserFilterKey, UserFilterKey> cloneKey = null, Func<ItemHashSet<string>, ItemHashSet<string>> cloneValue = null)
        {
            return Clone(cloneKey, cloneValue);
        }
    }
}
