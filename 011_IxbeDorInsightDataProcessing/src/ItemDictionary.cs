/*
 * Serializable Dictionary that adds bulk adding from key-value pairs or Common.Pair values, and a
 * Clone that goes through the overridable CloneCore so subclasses can return their own type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;



namespace IxbeDor.Insight.DataProcessing {
	[Serializable, CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
	public class ItemDictionary<TKey, TValue> : Dictionary<TKey, TValue> {
		public ItemDictionary( ) { }
		public ItemDictionary( IDictionary<TKey, TValue> dictionary ) : base(dictionary) { }
		public ItemDictionary( IEqualityComparer<TKey> comparer ) : base(comparer) { }
		public ItemDictionary( int capacity ) : base(capacity) { }
		public ItemDictionary( IDictionary<TKey, TValue> dictionary, IEqualityComparer<TKey> comparer ) : base(dictionary, comparer) { }
		public ItemDictionary( int capacity, IEqualityComparer<TKey> comparer ) : base(capacity, comparer) { }
		/// <summary>
		/// Needed so binary deserialization can rebuild the dictionary through the base
		/// constructor.
		/// </summary>
		protected ItemDictionary( SerializationInfo info, StreamingContext context ) : base(info, context) { }



		/// <summary>
		/// Each pair goes to Dictionary.Add, so a key already present throws and stops the loop,
		/// leaving the earlier pairs added; the result is the rise in Count, and null input adds
		/// nothing.
		/// </summary>
		public int Add( IEnumerable<KeyValuePair<TKey, TValue>> items ) {
			if (items == null) return 0;

			var oldCount = this.Count;
			foreach (var i in items)
				Add( i.Key, i.Value );

			return (this.Count - oldCount);
		}

		/// <summary>
		/// First becomes the key and Second the value.
		/// </summary>
		public int Add( IEnumerable<Common.Pair<TKey, TValue>> items ) {
			if (items == null) return 0;

			var oldCount = this.Count;
			foreach (var i in items)
				Add( i.First, i.Second );

			return (this.Count - oldCount);
		}

		protected virtual ItemDictionary<TKey, TValue> CloneCore( Func<TKey, TKey> cloneKey = null, Func<TValue, TValue> cloneValue = null ) {
			// Keeping this comparer makes keys that matched here match in the clone too.
			var clone = new ItemDictionary<TKey, TValue>( this.Count, this.Comparer );
			clone.CopyFrom( this, cloneKey, cloneValue );

			return clone;
		}

		public ItemDictionary<TKey, TValue> Clone( Func<TKey, TKey> cloneKey = null, Func<TValue, TValue> cloneValue = null ) {
			return CloneCore( cloneKey, cloneValue );
		}
	}
}
