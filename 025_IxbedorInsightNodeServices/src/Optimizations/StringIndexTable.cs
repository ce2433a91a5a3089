/*
 * Interns strings into two index spaces. Each distinct key in Values gets its own sequential
 * index, and strings that the Unicode comparer treats as equal share one search index. Items maps
 * an index back to its string, Values maps a string to both indexes, and SearchValues hands out
 * search indexes. Null is stored and looked up as the empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixbedor.Insight.Node.Services.Properties;

namespace Ixbedor.Insight.Node.Services.Optimizations
{
    internal sealed class StringIndexTable : IndexTable<string>
    {
        public StringIndexTable()
        {
            Items = new List<string>();
            // Values is a Trie or a Dictionary with the default comparer, depending on a setting.
            // The rest of the class reaches it only through IDictionary.
            Values = (Settings.Default.UseTrie
                ? (IDictionary<string, ItemIndex>)new Trie<ItemIndex>()
                : new Dictionary<string, ItemIndex>()) ?? null;
            // Search indexes use the Unicode comparer, not the comparer of Values, so several
            // Items entries can share one search index.
            SearchValues = new Dictionary<string, int>(ValueComparers.Unicode);
        }

        private List<string> Items
        {
            get;
            set;
        }

        private IDictionary<string, ItemIndex> Values
        {
            get;
            set;
        }

        private IDictionary<string, int> SearchValues
        {
            get;
            set;
        }

        public bool HasValue(string value)
        {
            return Values.ContainsKey(value ?? string.Empty);
        }

        /// <summary>
        /// Maps a value index to the search index of the string stored at that position. Indexes
        /// outside Items throw.
        /// </summary>
        public int GetIndexValue(int index)
        {
            if(index < 0 || index >= Items.Count)
            {
                throw new ArgumentOutOfRangeException("index", index, string.Empty);
            }

            var value = Items[index];
            return Values[value].Search;
        }

        public int? GetIndexValue(string value)
        {
            ItemIndex item;
            return Values.TryGetValue(value ?? string.Empty, out item)
                ? item.Search
                : default(int?);
        }

        public string ToLogString()
        {
            return string.Format(
                "Total records: {0}; SearchIndex records: {1}; Total Strings Length: {2}",
                Items.Count,
                SearchValues.Count,
                Items.Sum(item => item == null ? 0 : item.Length));
        }

        protected override int AddCore(string value)
        {
            if(value == null)
            {
                // Null is stored as the empty string, so Add(null) and Add("") return the same
                // index.
                return AddCore(string.Empty);
            }

            ItemIndex item;
            // A string already interned returns its first index, and no indexes are added.
            if(Values.TryGetValue(value, out item))
            {
                return item.Value;
            }

            var index = Items.Count;
            Items.Add(value);

            int search;
            // Search indexes count up on their own. For example, if "x" got value 0 and search 0,
            // a later string that the comparer treats as equal to "x" gets value 1 but reuses
            // search 0.
            if(!SearchValues.TryGetValue(value, out search))
            {
                search = SearchValues.Count;
                SearchValues.Add(value, search);
            }

            // The Values entry is added along with the Items entry, so Items[index] always finds
            // its own entry when GetIndexValue(int) looks it up.
            Values.Add(value, new ItemIndex(index, search));

            return index;
        }

        protected override int? FindCore(string value)
        {
            ItemIndex item;
            return Values.TryGetValue(value ?? string.Empty, out item) ? item.Value : default(int?);
        }

        protected override string GetValueCore(int index)
        {
            if(index < 0 || index >= Items.Count)
            {
                throw new ArgumentOutOfRangeException("index", index, string.Empty);
            }
            return Items[index];
        }

        /// <summary>
        /// Pairs a string's own index with its search index, and rejects negative values for
        /// either.
        /// </summary>
        private struct ItemIndex
        {
            public ItemIndex(int value, int search)
                : this()
            {
                if(value < 0)
                {
                    throw new ArgumentOutOfRangeException("value", value, @"value < 0");
                }
                if(search < 0)
                {
                    throw new ArgumentOutOfRangeException("search", search, @"search < 0");
                }
                Value = value;
                Search = search;
            }

            public int Value
            {
                get;
                private set;
            }

            public int Search
            {
                get;
                private set;
            }
        }
    }
}
