using System;

namespace IxbeDor.Insight.DataProcessing {
	/// <summary>
	///   Provides a read only collection of <see cref="Node{TKey,TValue}" />.
	/// </summary>
	[Serializable]
	public sealed class ReadOnlyNodeCollection<TKey, TValue> : IxbeDor.Insight.Common.ReadOnlyKeyedItemCollection<TKey, Node<TKey, TValue>> {
		/// <summary>
		/// Only used to build the single shared Empty instance.
		/// </summary>
		private ReadOnlyNodeCollection( ) { }

		public ReadOnlyNodeCollection( NodeCollection<TKey, TValue>? items )
			: base( items ) { }

		/// <summary>
		/// One instance shared by every node built without a nodes collection.
		/// </summary>
		public static ReadOnlyNodeCollection<TKey, TValue> Empty { get; } = new( );
	}
}
