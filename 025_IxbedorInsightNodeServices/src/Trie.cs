/*
 * Maps strings to values through a character trie: each key is a path of per-character edges from
 * Root, and the node at its end stores the value with a HasValue flag. Lookups, adds and removes
 * all walk that path, uppercasing each character first when the trie is case-insensitive.
 * Enumeration, Keys and Values rebuild keys by a depth-first walk of the nodes, and ItemsCount
 * tracks how many nodes hold a value.
 */
namespace Ixbedor.Insight.Node.Services {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using IxbeDor.Insight.Common;

	internal sealed class Trie<T> : IDictionary<String, T>, IReadOnlyDictionary<String, T> {
		public Trie()
			: this(true) {
		}
		public Trie(Boolean isCaseSensitive) {
			this.Root = new Node();
			this.ItemsCount = 0;
			this.IsCaseSensitive = isCaseSensitive;
		}
		private Node Root { get; set; } 
		private Int32 ItemsCount { get; set; }
		private Boolean IsCaseSensitive { get; set; }
		private Node GetNode(String key) {
			var currentNode = this.Root;
			// An empty key walks no edges and resolves to Root itself; a null key fails on
			// key.Length.
			for (Int32 i = 1; i <= key.Length; i++) {
				var c = key[i - 1];
				if (!this.IsCaseSensitive) {
					c = Char.ToUpper(c);
				}

				if (!currentNode.Edges.TryGetValue(c, out Node nextNode)) {
					return null;
				}

				currentNode = nextNode;
			}

			return currentNode;
		}

		IEnumerable<String> IReadOnlyDictionary<String, T>.Keys {
			[DebuggerStepThrough]
			get { return this.Root.GetPairs().Select(item => item.Key); }
		}
		IEnumerable<T> IReadOnlyDictionary<String, T>.Values {
			[DebuggerStepThrough]
			get { return this.Root.GetPairs().Select(item => item.Value); }
		}

		public T this[String key] {
			[DebuggerStepThrough]
			get {
				var node = this.GetNode(key);
				if (node == null || !node.HasValue) {
					throw new KeyNotFoundException($"Key \"{key}\" is not found in a dictionary.");
				}

				return node.Value;
			}
			// Setting goes through Add, which overwrites an existing value instead of throwing.
			set { this.Add(key, value); }
		}

		public ICollection<String> Keys {
			[DebuggerStepThrough]
			get { return this.Root.GetPairs().Select(item => item.Key).ToList().AsReadOnly(); }
		}
		public ICollection<T> Values {
			[DebuggerStepThrough]
			get { return this.Root.GetPairs().Select(item => item.Value).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// Missing nodes along the path are created. Example: Add("ab", 1) creates Root→a→b and
		/// Count becomes 1; Add("ab", 2) replaces the value and Count stays 1. In a
		/// case-insensitive trie "Ab" and "aB" reach the same node.
		/// </summary>
		public void Add(String key, T value) {
			var currentNode = this.Root;
			for (Int32 i = 1; i <= key.Length; i++) {
				var c = key[i - 1];
				if (!this.IsCaseSensitive) {
					c = Char.ToUpper(c);
				}

				if (!currentNode.Edges.TryGetValue(c, out Node nextNode)) {
					nextNode = new Node();
					currentNode.Edges.Add(c, nextNode);
				}

				currentNode = nextNode;
			}

			currentNode.Value = value;
			// Count grows only when a node first gains a value, not when an existing value is
			// replaced.
			if (!currentNode.HasValue) {
				this.ItemsCount++;
				currentNode.HasValue = true;
			}
		}
		public Boolean ContainsKey(String key) {
			var node = this.GetNode(key);
			return node != null && node.HasValue;
		}
		public Boolean Remove(String key) {
			var node = this.GetNode(key);
			if (node == null || !node.HasValue) {
				return false;
			}

			// Only the value is cleared; the path's nodes stay in place, and GetPairs skips them
			// because HasValue is false.
			this.ItemsCount--;
			node.HasValue = false;
			node.Value = default(T);

			return true;
		}
		public Boolean TryGetValue(String key, out T value) {
			var node = this.GetNode(key);
			if (node == null || !node.HasValue) {
				value = default(T);
				return false;
			}

			value = node.Value;
			return true;
		}

		public Int32 Count {
			[DebuggerStepThrough]
			get { return this.ItemsCount; }
		}
		Boolean ICollection<KeyValuePair<String, T>>.IsReadOnly {
			[DebuggerStepThrough]
			get { return false; }
		}

		public void Add(KeyValuePair<String, T> item) {
			this.Add(item.Key, item.Value);
		}
		public void Clear() {
			// Replacing Root drops every node at once.
			this.Root = new Node();
			this.ItemsCount = 0;
		}
		public Boolean Contains(KeyValuePair<String, T> item) {
			var node = this.GetNode(item.Key);
			// Compares values with Object.Equals, the same equality that Remove(pair) uses, so the
			// two agree.
			return node != null && node.HasValue && Object.Equals(node.Value, item.Value);
		}
		public void CopyTo(KeyValuePair<String, T>[] array, Int32 arrayIndex) {
			foreach (var item in this) {
				array[arrayIndex++] = item;
			}
		}
		public Boolean Remove(KeyValuePair<String, T> item) {
			return this.TryGetValue(item.Key, out T value) && Object.Equals(value, item.Value)
				&& this.Remove(item.Key);
		}

		/// <summary>
		/// Each node's own pair comes before its children's, with children in Edges dictionary
		/// order; in a case-insensitive trie keys come back uppercased, since they are rebuilt from
		/// the stored edge characters.
		/// </summary>
		public IEnumerator<KeyValuePair<String, T>> GetEnumerator() {
			return this.Root.GetPairs().GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		private sealed class Node {
			public Node() {
				this.Edges = new Dictionary<Char, Node>();
			}

			public IDictionary<Char, Node> Edges { get; private set; }

			public Boolean HasValue { get; set; }
			public T Value { get; set; }
			
			internal IEnumerable<KeyValuePair<String, T>> GetPairs() {
				return this.GetPairs(String.Empty);
			}
			private IEnumerable<KeyValuePair<String, T>> GetPairs(String prefix) {
				if (this.HasValue) {
					yield return Pair.Create(prefix ?? String.Empty, this.Value);
				}

				foreach (var edge in this.Edges) {
					// Each edge character is appended to the prefix, so a child's pairs carry the
					// full key from Root.
					var subPairs = edge.Value.GetPairs(prefix + edge.Key.ToString());
					foreach (var subPair in subPairs) {
						yield return subPair;
					}
				}
			}
		}
	}
}
