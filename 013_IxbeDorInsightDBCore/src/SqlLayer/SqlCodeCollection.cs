/*
 * List-backed collection of SQL code items that rejects nulls and gathers parameters from items
 * that are ISqlExpression. Single inserts and replacements go through ValidateItem. The bulk Add
 * overloads make their own null checks and then append straight to the underlying list, so an
 * overridden ValidateItem does not see those items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace IxbeDor.Insight.DBCore.SqlLayer
{
	public class SqlCodeCollection<T> : Collection<T> where T : ISqlCode
	{
		public SqlCodeCollection()
			: base((IList<T>)new List<T>())
		{
		}

		/// <summary>
		/// The cast holds only because the constructor passes a List&lt;T&gt;; any other
		/// IList&lt;T&gt; there would make this throw InvalidCastException.
		/// </summary>
		protected List<T> Items => (List<T>)(object)base.Items;

		private static Exception CreateHasNullItemException(string paramName)
		{
			return new ArgumentException("One of the item is null.", paramName);
		}

		public void Add(T item)
		{
			base.Add(item);
		}

		public void Add(params T[] items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			if (Array.IndexOf(items, null) >= 0)
			{
				throw CreateHasNullItemException("items");
			}
			Items.AddRange(items);
		}

		internal void Add(IEnumerable<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}
			IReadOnlyCollection<T> itemCollection = items as IReadOnlyCollection<T> ?? items.ToList();
			// For a reference-type T, default is null, so a null item throws. For a value-type T,
			// the default value is not null and the items are added without that check.
			T val = default(T);
			if (itemCollection.Contains(val))
			{
				val = default(T);
				if ((object)val == null)
				{
					throw CreateHasNullItemException("items");
				}
			}
			Items.AddRange(itemCollection);
		}

		/// <summary>
		/// Parameters are appended in item order. Items that are not ISqlExpression add nothing,
		/// and OLAP expressions add an empty list.
		/// </summary>
		public List<SqlParam> GetParameters()
		{
			List<SqlParam> result = new List<SqlParam>();
			foreach (ISqlExpression item in Items.OfType<ISqlExpression>())
			{
				List<SqlParam> itemParameters = item.GetParameters();
				result.AddRange(itemParameters);
			}
			return result;
		}

		protected virtual void ValidateItem(ISqlCode item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
		}

		protected override void InsertItem(int index, T item)
		{
			ValidateItem(item);
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, T item)
		{
			ValidateItem(item);
			base.SetItem(index, item);
		}
	}
}
