/*
 * Base for serializable keyed collections that can copy themselves. Clone asks the derived class
 * for an empty instance through CreateClone, then fills it with CopyFrom, passing along the
 * optional per-item cloning function.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;


namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
	public abstract class ItemKeyedCollection<TKey, TItem> : KeyedItemCollection<TKey, TItem>
	{
		protected abstract ItemKeyedCollection<TKey, TItem> CreateClone();

		protected ItemKeyedCollection()
		{
		}

		protected ItemKeyedCollection(IEqualityComparer<TKey> comparer)
			: base(comparer)
		{
		}

		protected ItemKeyedCollection(IEqualityComparer<TKey> comparer, int dictionaryCreationThreshold)
			: base(comparer, dictionaryCreationThreshold)
		{
		}

		/// <summary>
		/// This method is virtual so derived types can extend cloning. A null cloneItem is passed
		/// unchanged to CopyFrom.
		/// </summary>
		protected virtual ItemKeyedCollection<TKey, TItem> CloneCore(Func<TItem, TItem> cloneItem = null)
		{
			var clone = this.CreateClone();
			clone.CopyFrom(this, cloneItem);
			return clone;
		}

		public ItemKeyedCollection<TKey, TItem> Clone(Func<TItem, TItem> cloneItem = null) => this.CloneCore(cloneItem);
	}
}
