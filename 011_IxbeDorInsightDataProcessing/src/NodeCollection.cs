using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing {
	/// <summary>
	///   Provides a collection of <see cref="Node{TKey,TValue}" />.
	/// </summary>
	[Serializable]
	public sealed class NodeCollection<TKey, TValue> : IxbeDor.Insight.Common.KeyedItemCollection<TKey, Node<TKey, TValue>> {
		/// <summary>
		///   Initializes a new instance of the <see cref="NodeCollection{TKey, TValue}" /> class.
		/// </summary>
		public NodeCollection( ) { }

		/// <summary>
		///   Initializes a new instance of the <see cref="NodeCollection{TKey, TValue}" /> class.
		/// </summary>
		public NodeCollection( IEnumerable<Node<TKey, TValue>> items )
			: base( items, null ) { }

		/// <inheritdoc />
		[DebuggerStepThrough]
		protected override TKey GetKeyForItem( Node<TKey, TValue> item ) {
			// Items are keyed by Node.Key, so two nodes with equal keys cannot both be stored.
			if( item is null ) {
				throw new ArgumentNullException( nameof( item ) );
			}

			return item.Key;
		}
	}
}
