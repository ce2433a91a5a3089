/*
 * Wraps a dictionary from UserFilterKey to string sets as a read-only view whose values are
 * exposed as IReadOnlyCollection<string>. Create copies any sequence of key and string-sequence
 * pairs into a new UserFilterValues before wrapping it. Empty is a single shared instance over an
 * empty UserFilterValues. EqualityComparer compares two such dictionaries key by key, using a set
 * comparer for the values.
 */
namespace IxbeDor.Insight.DataProcessing
{
  using System;
  using System.Collections.Generic;

  using IxbeDor.Insight.Common;

  /// <inheritdoc />
  public class ReadOnlyUserFilterValues : ReadOnlyDictionary<UserFilterKey, IReadOnlyCollection<string>, ItemHashSet<string>>
  {
    /// <inheritdoc/>
    public ReadOnlyUserFilterValues(IReadOnlyDictionary<UserFilterKey, ItemHashSet<string>> items)
      : base(items)
    {
    }

    /// <summary>Gets empty new instance of ReadOnlyUserFilterValues.</summary>
    public static ReadOnlyUserFilterValues Empty { get; } = new ReadOnlyUserFilterValues(new UserFilterValues());

    /// <summary>
    /// Gets instance of ReadOnlyUserFilterValues filled with items.
    /// </summary>
    /// <typeparam name="TValue">The type of the value.</typeparam>
    /// <param name="items">The items.</param>
    /// <returns>ReadOnlyUserFilterValues</returns>
    public static ReadOnlyUserFilterValues Create<TValue>(IEnumerable<KeyValuePair<UserFilterKey, TValue>> items)
      where TValue : IEnumerable<string>
    {
      // A null sequence is rejected before any dictionary is built.
      if (items == null)
      {
        throw new ArgumentNullException(nameof(items));
      }
      UserFilterValues userFilterValues = new UserFilterValues();
      userFilterValues.Add(items);

      // The dictionary filled here is referenced only by the returned wrapper, so no caller holds
      // a reference through which the wrapped dictionary could be changed.
      return new ReadOnlyUserFilterValues(userFilterValues);
    }

    /// <summary>Gets the Comparer<![CDATA[<]]>IReadOnlyUserFilterValues<![CDATA[>]]> instance.</summary>
    public static IEqualityComparer<IReadOnlyDictionary<UserFilterKey, IReadOnlyCollection<string>>> EqualityComparer { get; } =
      IxbeDor.Insight.Common.Comparers.DictionaryReadOnly<UserFilterKey, IReadOnlyCollection<string>>(
        null, IxbeDor.Insight.Common.Comparers.Set<string>(null));
  }
}
