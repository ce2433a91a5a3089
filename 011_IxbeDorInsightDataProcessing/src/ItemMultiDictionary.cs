/*
 * Maps each key to an ItemCollection of values. The Add overloads that take one key build a new
 * collection and hand it to Dictionary.Add, so they throw for a key already present. AddValues and
 * the group and pair overloads go through the MultiDictionary.Add helper with a factory for new
 * collections instead. Every clone path returns an ItemMultiDictionary, and by default each value
 * collection is copied rather than shared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;



namespace IxbeDor.Insight.DataProcessing {
	[Serializable, CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
	public class ItemMultiDictionary<TKey, TValue> : ItemDictionary<TKey, ItemCollection<TValue>> {
		public ItemMultiDictionary( ) { }
		public ItemMultiDictionary( IDictionary<TKey, ItemCollection<TValue>> dictionary ) : base(dictionary) { }
		public ItemMultiDictionary( IEqualityComparer<TKey> comparer ) : base(comparer) { }
		public ItemMultiDictionary( int capacity ) : base(capacity) { }
		public ItemMultiDictionary( IDictionary<TKey, ItemCollection<TValue>> dictionary, IEqualityComparer<TKey> comparer ) : base(dictionary, comparer) { }
		public ItemMultiDictionary( int capacity, IEqualityComparer<TKey> comparer ) : base(capacity, comparer) { }
		protected ItemMultiDictionary( SerializationInfo info, StreamingContext context ) : base(info, context) { }



		public void Add( TKey key, params TValue[] values ) {
			this.Add( key, values.AsEnumerable( ) );
		}

		public void Add( TKey key, IEnumerable<TValue> values ) {
			// The collection initializer calls ItemCollection.Add(IEnumerable), so a null sequence
			// gives an empty collection.
			this.Add( key, new ItemCollection<TValue> { values } );
		}

		public void Add( TKey key, ItemCollection<TValue> value ) {
			base.Add( key, value );
		}

		public void AddValues( TKey key, params TValue[] values ) {
			this.AddValues( key, values.AsEnumerable( ) );
		}

		public void AddValues( TKey key, IEnumerable<TValue> values ) {
			MultiDictionary.Add<TKey, TValue, ItemCollection<TValue>>( this, key, values, ValueCollectionFactory );
		}

		/// <summary>
		/// Each group's items go through AddValues under the group key; null adds nothing.
		/// </summary>
		public void Add( IEnumerable<IGrouping<TKey, TValue>> groups ) {
			if (groups != null)
				foreach (var g in groups)
					this.AddValues( g.Key, g );
		}

		public void Add<TList>( IEnumerable<KeyValuePair<TKey, TList>> items ) where TList : IEnumerable<TValue> {
			if (items != null)
				foreach (var i in items)
					this.AddValues( i.Key, i.Value );
		}

		/// <summary>
		/// One shared delegate per closed generic type, passed to the helper as its way to make a
		/// new value collection.
		/// </summary>
		private static readonly Func<ItemCollection<TValue>> ValueCollectionFactory = ( ) => new ItemCollection<TValue>( );

		protected virtual ItemMultiDictionary<TKey, TValue> CloneCore( Func<TKey, TKey> cloneKey, Func<TValue, TValue> cloneValue ) {
			var clone = new ItemMultiDictionary<TKey, TValue>( this.Count, this.Comparer );
			// Each value collection is rebuilt by ItemCollection.Clone, so the copy shares no
			// collection object with this one; cloneValue applies to the items inside.
			clone.CopyFrom( this, cloneKey, (v) => v.Clone( cloneValue ) );

			return clone;
		}

		public ItemMultiDictionary<TKey, TValue> Clone( Func<TKey, TKey> cloneKey, Func<TValue, TValue> cloneValue ) {
			return CloneCore( cloneKey, cloneValue );
		}

		public ItemMultiDictionary<TKey, TValue> Clone( Func<TValue, TValue> cloneValue ) {
			return CloneCore( null, cloneValue );
		}

		public new ItemMultiDictionary<TKey, TValue> Clone( Func<TKey, TKey> cloneKey = null, Func<ItemCollection<TValue>, ItemCollection<TValue>> cloneValue = null ) {
			var clone = new ItemMultiDictionary<TKey, TValue>( this.Count, this.Comparer );
			clone.CopyFrom( this, cloneKey, cloneValue ?? ((v) => v.Clone( )) );

			return clone;
		}

		/// <summary>
		/// Sends base ItemDictionary.Clone calls to the hiding Clone, so they also return an
		/// ItemMultiDictionary that copies each collection by default.
		/// </summary>
		protected override ItemDictionary<TKey, ItemCollection<TValue>> CloneCore( Func<TKey, TKey> cloneKey = null, Func<ItemCollection<TValue>, ItemCollection<TValue>> cloneValue = null ) {
			return Clone( cloneKey, cloneValue );
		}
	}
}
