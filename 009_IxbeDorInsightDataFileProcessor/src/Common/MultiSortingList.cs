/*
 * A BindingList that sorts by several properties at once. Each sort request adds its property to
 * an ordered key list, or replaces the direction of an existing key with the same name. Items are
 * then re-sorted by every key in that order, and the first key that does not tie decides. Property
 * values are read into a dictionary before sorting, and a Reset notification afterwards tells
 * bound views to reload.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeDor.Insight.DataFileProcessor.Common
{
  public class MultiSortingList<T> : BindingList<T>
  {
    /// <summary>
    /// Sort keys in priority order: earlier keys outrank later ones, and a key keeps its position
    /// when its direction is replaced.
    /// </summary>
    private readonly IList<KeyValuePair<PropertyDescriptor, ListSortDirection>> _sortList =
      new List<KeyValuePair<PropertyDescriptor, ListSortDirection>>();

    public MultiSortingList() { }

    public MultiSortingList(IList<T> list) : base(list) { }

    protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
    {
      AddItemToSortList(prop, direction);

      // Reads every sort property once per item up front so the comparison does no reflection;
      // a backing list that is not a List<T> is sorted through a copy.
      var itemList = Items as List<T> ?? new List<T>(Items);
      var itemPropertyList = 
        from item in Items
        from sort in _sortList
        let property = sort.Key
        select new {itemPropertyIdentifier = Pair.Create(item, property), sortPropertyValue = property.GetValue(item)};
      // Keyed by (item, property), so the list must not hold two items that are equal under T's
      // equality, or ToDictionary throws on the repeated key.
      var itemPropertyValueDictionary = itemPropertyList.ToDictionary(item => item.itemPropertyIdentifier, item => item.sortPropertyValue);
      // Comparison results are stored per ordered (left, right) pair, so a pair that List.Sort
      // compares again is not recomputed.
      var cache = new Dictionary<Pair<T, T>, int>();

      itemList.Sort((left, right) =>
      {
        var identifier = Pair.Create(left, right);
        int value;
        if (!cache.TryGetValue(identifier, out value))
        {
          value =
            (from sort in _sortList
             let property = sort.Key
             select new
             {
               sort,
               itemsPropertyIdentifier = Pair.Create(Pair.Create(left, property), Pair.Create(right, property))
             }
             into pair
             select new
             {
               pair,
               compare = pair.sort.Value == ListSortDirection.Ascending ? 1 : -1
             }
             into pair
             select new
             {
               pair,
               mult = pair.compare *
               Comparer<object>.Default.Compare(itemPropertyValueDictionary[pair.pair.itemsPropertyIdentifier.First],
                 itemPropertyValueDictionary[pair.pair.itemsPropertyIdentifier.Second])
             }
             into pair
             where pair.mult != 0
             select pair.mult)
            .FirstOrDefault();
          cache[identifier] = value;
        }
        return value;
      });
      if (!ReferenceEquals(itemList, Items))
      {
        for (var i = 0; i < itemList.Count; i++)
        {
          Items[i] = itemList[i];
        }
      }
      OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    private void AddItemToSortList(PropertyDescriptor prop, ListSortDirection direction)
    {
      if (prop == null)
      {
        throw new System.ArgumentNullException("prop");
      }

      var sortItem = new KeyValuePair<PropertyDescriptor, ListSortDirection>(prop, direction);
      for (var i = 0; i < _sortList.Count; i++)
      {
        // Names match case-insensitively, so sorting again by the same column only changes its
        // direction.
        if (string.Equals(_sortList[i].Key.Name, prop.Name, System.StringComparison.OrdinalIgnoreCase))
        {
          _sortList[i] = sortItem;
          return;
        }
      }

      _sortList.Add(sortItem);
    }

    protected override void RemoveSortCore()
    {
      // Clearing the keys means the next sort starts again from a single key.
      _sortList.Clear();
    }

    /// <summary>
    /// Both report the oldest key, not the most recent one; with no keys they give Ascending and
    /// null.
    /// </summary>
    protected override ListSortDirection SortDirectionCore => _sortList.FirstOrDefault().Value;

    protected override PropertyDescriptor SortPropertyCore => _sortList.FirstOrDefault().Key;
    
    protected override bool SupportsSortingCore => true;
  }
}
