using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WcfDataService.Code
{
    /// <summary>
    /// An observable collection whose items can also be read by a key taken from each item.
    /// </summary>
    public abstract class KeyedObservableCollection<TKey, TItem> : ObservableCollection<TItem>
    {
        protected abstract TKey GetKeyForItem(TItem item);

        /// <summary>
        /// The first item with the key; KeyNotFoundException when there is none.
        /// </summary>
        public TItem this[TKey key]
        {
            get
            {
                TItem item;
                if (TryGetValue(key, out item))
                    return item;
                throw new KeyNotFoundException(string.Format("No item with key '{0}'.", key));
            }
        }

        public bool Contains(TKey key)
        {
            TItem item;
            return TryGetValue(key, out item);
        }

        public bool TryGetValue(TKey key, out TItem item)
        {
            var comparer = EqualityComparer<TKey>.Default;
            foreach (var current in Items)
            {
                if (comparer.Equals(GetKeyForItem(current), key))
                {
                    item = current;
                    return true;
                }
            }
            item = default(TItem);
            return false;
        }
    }
}
