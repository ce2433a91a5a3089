using System;
using System.Diagnostics;
using System.Globalization;

namespace IxbeDor.Insight.DataProcessing {
	/// <summary>
	///   Represents a an immutable node with a parent related to a <see cref="ReadOnlyNodeCollection{TKey,TValue}"/>.
	/// </summary>
	[Serializable]
    [DebuggerDisplay( @"Key = {Key}, Next = {System.String.Join("","", Next)}, Previous = {System.String.Join("","", Previous)}" )]
    public sealed class Node<TKey, TValue> {
		/// <summary>
		/// previous and next are required; nodes may be null and then falls back to the shared
		/// Empty collection.
		/// </summary>
		public Node( TKey key, TValue value, ReadOnlyNodeCollection<TKey, TValue> previous, ReadOnlyNodeCollection<TKey, TValue> next, ReadOnlyNodeCollection<TKey, TValue>? nodes = null ) {
			if( previous is null ) {
				throw new ArgumentNullException( nameof( previous ) );
			}

			if( next is null ) {
				throw new ArgumentNullException( nameof( next ) );
			}

			Key = key;
			Value = value;
			Previous = previous;
			Next = next;
			Nodes = nodes ?? ReadOnlyNodeCollection<TKey, TValue>.Empty;
		}

		/// <summary>
		///   Gets the key for this node.
		/// </summary>
		public TKey Key { get; }

		/// <summary>
		///   Gets the associated value with this node.
		/// </summary>
		public TValue Value { get; }

		/// <summary>
		///   Gets the previous nodes in this graph.
		/// </summary>
		public ReadOnlyNodeCollection<TKey, TValue> Previous { get; }

		/// <summary>
		///   Gets the next nodes in this graph.
		/// </summary>
		public ReadOnlyNodeCollection<TKey, TValue> Next { get; }

		/// <summary>
		///   Gets all the nodes in this graph.
		/// </summary>
		public ReadOnlyNodeCollection<TKey, TValue> Nodes { get; }

		/// <inheritdoc />
		public override string ToString( ) {
			// Invariant culture keeps the text stable across locales; for a null key,
			// Convert.ToString returns an empty string.
			return Convert.ToString( Key, CultureInfo.InvariantCulture )!;
		}
	}
}
