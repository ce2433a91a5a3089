/*
 * Serializable subclass of the Common OrderedDictionary whose Clone goes through the overridable
 * CloneCore, so subclasses can return their own type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;



namespace IxbeDor.Insight.DataProcessing {
	[Serializable, CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
	public class ItemOrderedDictionary<TKey, TValue> : OrderedDictionary<TKey, TValue> {
		public ItemOrderedDictionary( ) { }
		public ItemOrderedDictionary( IEqualityComparer<TKey> comparer ) : base(comparer) { }
		public ItemOrderedDictionary( int capacity, IEqualityComparer<TKey> comparer = null ) : base(capacity, comparer) { }



		protected virtual ItemOrderedDictionary<TKey, TValue> CloneCore( Func<TKey, TKey> cloneKey = null, Func<TValue, TValue> cloneValue = null ) {
			// The clone is sized to the current Count and keeps this comparer; CopyFrom then fills
			// it using the optional key and value clone functions.
			var clone = new ItemOrderedDictionary<TKey, TValue>( this.Count, this.Comparer );
			clone.CopyFrom( this, cloneKey, cloneValue );

			return clone;
		}

		public ItemOrderedDictionary<TKey, TValue> Clone( Func<TKey, TKey> cloneKey = null, Func<TValue, TValue> cloneValue = null ) {
			return CloneCore( cloneKey, cloneValue );
		}
	}
}
