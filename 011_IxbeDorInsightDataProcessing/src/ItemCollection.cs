/*
 * Serializable Collection<T> that adds a bulk Add reporting how many items went in, and a Clone
 * that calls the overridable CloneCore, which fills a new collection through CopyFrom with an
 * optional per-item clone function.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;



namespace IxbeDor.Insight.DataProcessing {
	[Serializable, CollectionDataContract(Namespace = "urn:ixbedor:insight:data-processing", ItemName = "Item")]
	public class ItemCollection<T> : Collection<T> {
		public ItemCollection( ) { }
		public ItemCollection( int capacity ) : base(new List<T>( capacity )) { }
		/// <summary>
		/// Collection&lt;T&gt; wraps the given list rather than copying it, so later changes to
		/// that list show through; null gets an empty list.
		/// </summary>
		public ItemCollection( IList<T> items ) : base(items ?? new List<T>( )) { }



		public int Add( IEnumerable<T> items ) {
			if (items == null) return 0;

			var oldCount = this.Count;
			foreach (var i in items)
				Add( i );

			return (this.Count - oldCount);
		}

		protected virtual ItemCollection<T> CloneCore( Func<T, T> cloneItem = null ) {
			var clone = new ItemCollection<T>( this.Count );
			clone.CopyFrom( this, cloneItem );

			return clone;
		}

		public ItemCollection<T> Clone( Func<T, T> cloneItem = null ) {
			return CloneCore( cloneItem );
		}
	}
}
