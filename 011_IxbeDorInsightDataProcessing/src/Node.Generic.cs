using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing {
	/// <summary>
	///   Provides methods to create, build and traverse graphs of <see cref="Node{TKey,TValue}" />.
	/// </summary>
	public static class Node {
		public static Node<TKey, TValue> Create<TKey, TValue>( TKey key, TValue value,
			ReadOnlyNodeCollection<TKey, TValue> previous,
			ReadOnlyNodeCollection<TKey, TValue> next,
			ReadOnlyNodeCollection<TKey, TValue>? nodes = null ) {
			return new Node<TKey, TValue>( key, value, previous, next, nodes );
		}

		/// <summary>
		///   Converts an existing collection of <see cref="Node{TKey,TValue}" /> to a
		///   <see cref="NodeCollection{TKey, TValue}" />.
		/// </summary>
		/// <param name="source">The existing collection to convert.</param>
		/// <returns><see cref="NodeCollection{TKey, TValue}" /></returns>
		[Pure]
		public static NodeCollection<TKey, TValue> ToNodeCollection<TKey, TValue>( this IEnumerable<Node<TKey, TValue>> source ) {
			return new NodeCollection<TKey, TValue>( source );
		}

		/// <summary>
		///   Converts the existing instance to <see cref="ReadOnlyNodeCollection{TKey, TValue}" />.
		/// </summary>
		[Pure]
		public static ReadOnlyNodeCollection<TKey, TValue> AsReadOnly<TKey, TValue>( this NodeCollection<TKey, TValue> source ) {
			return new ReadOnlyNodeCollection<TKey, TValue>( source );
		}

		private static BuildNode<TKey, TValue> Create<TKey, TValue>( TKey key, TValue value, ReadOnlyNodeCollection<TKey, TValue> nodes ) {
			return new BuildNode<TKey, TValue>( key, value, nodes );
		}

		/// <summary>
		///   Builds a graph from a collection of items using a delegate.
		/// </summary>
		/// <param name="source">The collection items.</param>
		/// <param name="nextSelector">A function to select the next items in the graph.</param>
		/// <param name="keySelector">A function that return the unique key of a node.</param>
		/// <returns>A collection of the root nodes.</returns>
		/// <typeparam name="TKey">The type used to identify a <see cref="Node{TKey,TValue}" />.</typeparam>.
		/// <typeparam name="TValue">The type of data in the graph.</typeparam>
		public static ReadOnlyNodeCollection<TKey, TValue> Build<TKey, TValue>( IEnumerable<TValue> source, Func<TValue, IEnumerable<TValue>> nextSelector, Func<TValue, TKey> keySelector ) {
			if( source is null ) {
				throw new ArgumentNullException( nameof( source ) );
			}
			if( nextSelector is null ) {
				throw new ArgumentNullException( nameof( nextSelector ) );
			}
			if( keySelector is null ) {
				throw new ArgumentNullException( nameof( keySelector ) );
			}

			//Data structures for loop detection
			Dictionary<TKey, BuildNode<TKey, TValue>> visited = new( );
			NodeCollection<TKey, TValue> nodes = new( );
			ReadOnlyNodeCollection<TKey, TValue> nodesReadOnly = new( nodes );

			void DeepFirstSearch( IEnumerable<TValue> items, BuildNode<TKey, TValue> parent ) {
				if( visited is null ) {
					throw new ArgumentNullException( nameof( visited ) );
				}

				foreach( TValue item in items ) {
					//Compute a unique key for this item
					TKey key = keySelector( item );
					// A key already in visited means the item was reached before, either through a
					// loop or by a second path; its existing node is reused so each key has
					// exactly one node.
					bool loop = visited.TryGetValue( key, out BuildNode<TKey, TValue>? node );
					//Check if we've seen this item before
					//If's not created a node for it.
					if( !loop ) {
						node = Create( key, item, nodesReadOnly );
						visited.Add( key, node );
						// Nodes are appended in first-visit pre-order, and nodesReadOnly wraps
						// this same collection, so every node built shares one view of the whole
						// graph.
						nodes.Add( node.Node );
					}

					//Does it have a parent?
					if( parent is not null ) {
						//Add this nodes parent to the previous collection, and the vise versa
						node!.Previous.Add( parent.Node );
						// Edges are added even for a node seen before, so a revisited item still
						// gains the extra parent; only the recursion below is skipped.
						parent.Next.Add( node.Node );
					}

					//Check if we've seen this item before, if so don't do a recursive call.
					//This is because we're in a loop.
					if( loop ) {
						// Skipping recursion for seen nodes stops a cycle from recursing forever
						// and expands each item's children once.
						continue;
					}

					//Recurse through the next items
					DeepFirstSearch( nextSelector( node!.Value ), node );
				}
			}

			// The top-level items get no parent, so they have no Previous entries and no edges are
			// added between them.
			DeepFirstSearch( source, null! );
			// Despite the summary, this holds every node reached, not only the roots; roots are
			// the ones with an empty Previous.
			return nodesReadOnly;
		}

		/// <summary>
		///   Searches a single item in a collection by performing a pre-ordered, deep first search.
		/// </summary>
		/// <param name="node">The founds node and all of its descendants.</param>
		/// <typeparam name="TKey">The unique identifier for a node.</typeparam>
		/// <typeparam name="TValue">The type associated with the node.</typeparam>
		/// <remarks>
		///   Uses <see cref="HashSet{T}" /> to track visited nodes during searching to prevent
		///   infinite loops.
		/// </remarks>
		[Pure]
		public static IEnumerable<Node<TKey, TValue>> DeepFirst<TKey, TValue>( this Node<TKey, TValue> node ) {
			//Check for value nulls
			if( node is null ) {
				throw new ArgumentNullException( nameof( node ) );
			}

			//Arg checks done, return iterator
			return DeepFirstIterator( node, new HashSet<TKey>( ) );
		}

		/// <summary>
		///   Searches a single node and its decedents by performing a breadth first search
		///   using a <see cref="Queue{T}" />.
		/// </summary>
		/// <param name="node">The root node to search from.</param>
		/// <typeparam name="TKey">The unique identifier for a node.</typeparam>
		/// <typeparam name="TValue">The type associated with the node.</typeparam>
		[Pure]
		public static IEnumerable<Node<TKey, TValue>> BreadthFirst<TKey, TValue>( this Node<TKey, TValue> node ) {
			//Check for value nulls
			if( node is null ) {
				throw new ArgumentNullException( nameof( node ) );
			}

			return BreadthFirstIterator( node );
		}

		/// <summary>
		///   Builds a graph and returns the result as a string.
		/// </summary>
		/// <param name="item">The root item.</param>
		/// <param name="children">A function to select the the child values of a node.</param>
		/// <param name="text">An optional function to convert the value to a string.</param>
		/// <returns><see cref="string" /></returns>
		[Pure]
		public static string BuildString<T>( T item, Func<T, IEnumerable<T>> children, Func<T, string>? text = null ) {
			StringBuilder builder = new( );
			BuildString( builder, item, children, text );
			return builder.ToString( );
		}

		/// <summary>
		///   Builds a graph and returns the result as a <see cref="StringBuilder" />.
		/// </summary>
		/// <param name="builder">The place to write the results to.</param>
		/// <param name="item">The root item.</param>
		/// <param name="children">A function to select the the child values of a node.</param>
		/// <param name="text">An optional function to convert the value to a string.</param>
		public static void BuildString<T>( StringBuilder builder, T item, Func<T, IEnumerable<T>> children, Func<T, string>? text = null ) {
			using StringWriter writer = new( builder );
			BuildString( writer, item, children, text );
			// Every line, including the last, ends with NewLine, so the trailing one is trimmed;
			// with "\r\n" that removes 2 chars.
			int len = writer.NewLine.Length;
			// Uses strict greater-than, so output no longer than one NewLine is left untouched.
			if( builder.Length > len ) {
				builder.Remove( builder.Length - len, len );
			}
		}

		/// <summary>
		///   Builds a graph and writes the results in a human readable format as a tree.
		/// </summary>
		/// <param name="writer">The place to write the results to.</param>
		/// <param name="item">The root item.</param>
		/// <param name="children">A function to select the the child values of a node.</param>
		/// <param name="text">An optional function to convert the value to a string.</param>
		/// <remarks>
		///   Sample Output:
		///   <code>
		/// A
		///     ├──B
		///     │   ├──C
		///     │   └──D
		///     └──E
		///         ├──F
		///         │   └──G
		///         └──H
		/// </code>
		/// </remarks>
		public static void BuildString<T>( TextWriter writer, T item, Func<T, IEnumerable<T>> children, Func<T, string>? text = null ) {
			if( writer is null ) {
				throw new ArgumentNullException( nameof( writer ) );
			}
			if( children is null ) {
				throw new ArgumentNullException( nameof( children ) );
			}

			// Without a text function, ToString is used, which throws for a null item.
			BuildStringCore( writer, item, children, text ?? ( value => value!.ToString( ) ), string.Empty );
		}

		private static void BuildStringCore<T>( TextWriter writer, T item, Func<T, IEnumerable<T>> children, Func<T, string> text, string indent ) {
			writer.WriteLine( text( item ) );
			IEnumerable<T> next = children( item );
			// Children are buffered into a list because the count is needed to tell the last
			// child, which gets the closing corner.
			IReadOnlyList<T> childList = next as IReadOnlyList<T> ?? new ReadOnlyCollection<T>( next as IList<T> ?? next.ToList( ) );
			for( int i = 0; i < childList.Count; i++ ) {
				bool last = i == childList.Count - 1;
				T child = childList[i];
				writer.Write( indent );
				writer.Write( last ? '└' : '├' );
				writer.Write( '─' );
				// Children of the last item get blank padding and others get a vertical bar, so
				// the bar only runs while siblings follow; each level adds 2 chars of indent.
				BuildStringCore( writer, child, children, text, indent + ( last ? ' ' : '│' ) + " " );
			}
		}

		/// <summary>
		/// The start node is yielded without being added to visited, so a cycle back to it yields
		/// it a second time; all other nodes are yielded once.
		/// </summary>
		internal static IEnumerable<Node<TKey, TValue>> DeepFirstIterator<TKey, TValue>( Node<TKey, TValue> inner, HashSet<TKey> visited ) {
			yield return inner;
			foreach( Node<TKey, TValue> next in inner.Next ) {
				// HashSet.Add returns false for a key already present, so one call both tests and
				// marks the node.
				if( !visited.Add( next.Key ) ) {
					continue;
				}

				// Recursion nests one iterator per level, so deep chains cost time per element in
				// proportion to depth.
				foreach( Node<TKey, TValue> descendant in DeepFirstIterator( next, visited ) ) {
					yield return descendant;
				}
			}
		}

		internal static IEnumerable<Node<TKey, TValue>> BreadthFirstIterator<TKey, TValue>( Node<TKey, TValue> inner ) {
			Queue<Node<TKey, TValue>> queue = new( );
			HashSet<TKey> visited = new( );
			queue.Enqueue( inner );
			// Marking on enqueue rather than on dequeue keeps a node reached by two parents from
			// being queued twice.
			visited.Add( inner.Key );
			while( Sequence.Any( queue ) ) {
				Node<TKey, TValue> current = queue.Dequeue( );
				yield return current;
				foreach( Node<TKey, TValue> next in current.Next ) {
					if( visited.Add( next.Key ) ) {
						queue.Enqueue( next );
					}
				}
			}
		}

		[DebuggerDisplay( @"Node.Key = {Node.Key}, Next = {Next.Count}, Previous = {Previous.Count}" )]
		private sealed class BuildNode<TKey, TValue> {
			public BuildNode( TKey key, TValue value, ReadOnlyNodeCollection<TKey, TValue> nodes ) {
				Previous = new NodeCollection<TKey, TValue>( );
				Next = new NodeCollection<TKey, TValue>( );
				// Node gets read-only views over these live collections, so edges added to
				// Previous and Next during the build show through Node after construction.
				Node = Create( key, value, AsReadOnly( Previous ), AsReadOnly( Next ), nodes );
				Value = Node.Value;
			}

			public NodeCollection<TKey, TValue> Previous { get; }

			public NodeCollection<TKey, TValue> Next { get; }

			public Node<TKey, TValue> Node { get; }

			public TValue Value { get; }

			/// <inheritdoc />
			public override string ToString( ) {
				return Node.ToString( );
			}
		}
	}
}
