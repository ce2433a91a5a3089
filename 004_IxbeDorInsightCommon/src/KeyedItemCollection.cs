using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.Common
{
  /// <summary>
  ///   Provides base class for collection of keyed items. 
  /// </summary>
  /// <remarks>
  ///   This class is a wrapper for <see cref="KeyedCollection{TKey,TItem}"/> providing minor improvements:
  ///   <list type="bullet">
  ///     <item>safe new-item addition</item>
  ///     <item>explicit item probing</item>
  ///     <item>key collection conversion</item>
  ///   </list>
  /// </remarks>
  /// <typeparam name="TKey">The key type.</typeparam>
  /// <typeparam name="TItem">The item (and collection element) type.</typeparam>
  [Serializable]
  public abstract class KeyedItemCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="KeyedItemCollection{TKey,TItem}"/> class.
    /// </summary>
    protected KeyedItemCollection() { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="KeyedItemCollection{TKey,TItem}"/> class
    ///   that uses the specified equality comparer.
    /// </summary>
    /// <param name="comparer">The equality comparer to use when comparing keys.</param>
    protected KeyedItemCollection(IEqualityComparer<TKey> comparer) : base(comparer) { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="KeyedItemCollection{TKey,TItem}"/> class
    ///   that uses the specified equality comparer and creates a lookup dictionary when the specified
    ///   threshold is exceeded.
    /// </summary>
    /// <param name="comparer">The equality comparer to use when comparing keys.</param>
    /// <param name="dictionaryCreationThreshold">The number of elements the collection can hold without creating a lookup dictionary (0 creates the dictionary when the first item is added), or –1 to specify that a lookup dictionary is never created.</param>
    protected KeyedItemCollection(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
      : base(comparer, dictionaryCreationThreshold) { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="KeyedItemCollection{TKey, TItem}"/> class that contains elements copied from the specified sequence and implements the default <see cref="T:System.Collections.Generic.EqualityComparer`1" />.
    /// </summary>
    /// <param name="items">The sequence whose elements are copied to the new collection.</param>
    /// <param name="comparer">The equality comparer to use when comparing keys.</param>
    /// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
    protected KeyedItemCollection(IEnumerable<TItem> items, IEqualityComparer<TKey> comparer = null) : this(comparer)
    {
      // Checked after the chained constructor has run, so a null sequence still fails before any
      // item is added.
      if (items is null)
        throw new ArgumentNullException(nameof(items));
      foreach (TItem item in items)
        Add(item);
    }

    /// <summary>
    ///   Gets the item by <paramref name="key"/> value.
    /// </summary>
    /// <value>
    /// Item matching value of specified <paramref name="key"/>.
    /// </value>
    /// <param name="key">Value of item key.</param>
    /// <returns>Item matching value of specified <paramref name="key"/>.</returns>
    /// <exception cref="KeyNotFoundException">Item with specified key is not found in collection.</exception>
    public new TItem this[TKey key]
    {
      // The hidden base indexer is bypassed so a missing key yields a message that includes the
      // key value.
      [DebuggerStepThrough]
      get
      {
        if (!TryGetItem(key, out TItem item))
        {
          var message = string.Format("Item with key value \"{0}\" is not found in a collection.", key);
          throw new KeyNotFoundException(message);
        }

        return item;
      }
    }


    /// <summary>
    ///  Adds range of items to collection.
    /// </summary>
    /// <param name="items">Items to add to collection.</param>
    /// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
    public void Add(IEnumerable<TItem> items)
    {
      if (items is null)
        throw new ArgumentNullException(nameof(items));
      foreach (TItem item in items)
        Add(item);
    }

    /// <summary>
    ///   Gets the item by <paramref name="key"/> value if its present in collection.
    /// </summary>
    /// <param name="key">Value of item key.</param>
    /// <param name="item">When the method returns, contains the found key, 
    /// if the key is found; otherwise, the default value.</param>
    /// <returns><c>True</c> if item with specified <paramref name="key"/> is present in collection;
    /// <c>false</c> otherwise.</returns>
    public bool TryGetItem(TKey key, out TItem item)
    {
      // Rejects a null key even on the linear search path, matching what the lookup dictionary
      // would do.
      if (key is null)
        throw new ArgumentNullException(nameof(key));

      // The base class creates the dictionary only once its threshold is exceeded, so below it the
      // items are scanned in order.
      if (Dictionary is not null)
        return Dictionary.TryGetValue(key, out item);

      // searching collection

      foreach (TItem it in Items)
      {
        TKey itemKey = GetKeyForItem(it);
        // Compares with the collection's own comparer so results agree with dictionary lookups
        // made after the threshold is passed.
        if (Comparer.Equals(key, itemKey))
        {
          item = it;
          return true;
        }
      }

      item = default;
      return false;
    }

    /// <summary>
    ///   Gets the item with <paramref name="key"/> value or <paramref name="default"/> item.
    /// </summary>
    /// <param name="key">Value of item key.</param>
    /// <param name="default">Default value to return if no item with <paramref name="key"/> 
    /// value is found.</param>
    /// <returns>Item with <paramref name="key"/> value or <paramref name="default"/> item.</returns>
    public TItem GetItemOrDefault(TKey key, TItem @default = default)
    {
      return TryGetItem(key, out var item) ? item : @default;
    }

    /// <summary>
    ///   Gets collection of item keys.
    /// </summary>
    /// <value>Collection of item keys.</value>
    public ReadOnlyCollection2<TKey> Keys()
    {
      if (Dictionary is not null)
      {
        // The keys are copied, so the returned list does not follow later changes to the
        // collection.
        ReadOnlyCollection<TKey> keys = new List<TKey>(Dictionary.Keys)
                                            .AsReadOnly();
        return new ReadOnlyCollection2<TKey>(keys);
      }
      else
      {
        var keys = new List<TKey>(Count);
        foreach (TItem item in Items)
        {
          TKey key = GetKeyForItem(item);
          // Items with a null key never enter the lookup dictionary, so they are skipped here to
          // give the same result either way.
          if (key is null)
            continue;

          keys.Add(key);
        }

        return new ReadOnlyCollection2<TKey>(keys);
      }
    }


    /// <summary>
    /// Returns a read-only snapshot that uses the collection's comparer; items with null keys are
    /// left out.
    /// </summary>
    public ReadOnlyDictionary<TKey, TItem> AsDictionary()
    {
      if (Dictionary is not null)
      {
        var dict = new Dictionary<TKey, TItem>(Dictionary, Comparer);
        return dict.AsReadOnly();
      }

      var result = new Dictionary<TKey, TItem>(Count, Comparer);
      foreach (TItem item in Items)
      {
        var key = GetKeyForItem(item);
        // Dictionary.Add rejects null keys, so such items are skipped instead of failing the whole
        // copy.
        if (key is not null)
          result.Add(key, item);
      }

      return result.AsReadOnly();
    }
  }
}
