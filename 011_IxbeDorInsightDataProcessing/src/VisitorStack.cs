/*
 * Collects the results of a tree walk on a stack split into blocks. BeginBlock pushes a marker,
 * Add pushes values, and EndBlock pops back to the nearest marker, returning those values in the
 * order they were pushed. Blocks nest, so each EndBlock must match one BeginBlock. Visit wraps a
 * single visit call in such a pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IxbeDor.Insight.DataProcessing
{
	public sealed class VisitorStack<TResult>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		private Stack<Entry> Stack { get; } = new Stack<Entry>();

		public void Add(TResult value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			Stack.Push(new Entry(value));
		}

		public void BeginBlock()
		{
			Stack.Push(Entry.Empty);
		}

		/// <summary>
		/// Pops entries until the first marker and consumes that marker too. With entries marker,
		/// a, marker, b, c, the call yields [b, c] and leaves marker, a on the stack. If there is
		/// no marker, Pop on the emptied stack throws.
		/// </summary>
		public TResult[] EndBlock()
		{
			var results = new List<TResult>(Stack.Count);

			while (Stack.Pop() is var entry && entry.IsInitialized)
				results.Add(entry.Value);

			results.Reverse();
			return results.ToArray();
		}

		public T[] EndBlock<T>()
			where T : TResult
		{
			var results = new List<T>(Stack.Count);

			while (Stack.Pop() is var entry && entry.IsInitialized)
			{
				var value = (T)entry.Value;
				results.Add(value);
			}

			results.Reverse();
			return results.ToArray();
		}

		[Conditional("DEBUG")]
		public void VerifyStackEmpty()
		{
		}

		/// <summary>
		/// Returns the first value the visit pushed, or default when it pushed none; any later
		/// values in the block are dropped.
		/// </summary>
		public TValue Visit<TInput, TValue>(TInput expression, Action<TInput> visit)
			where TValue : TResult
		{
			if (expression == null)
				throw new ArgumentNullException(nameof(expression));

			if (visit == null)
				throw new ArgumentNullException(nameof(visit));

			BeginBlock();
			visit(expression);
			return EndBlock<TValue>().FirstOrDefault();
		}

		private readonly struct Entry
		{
			/// <summary>
			/// Left at its default, so IsInitialized is false and this entry serves as the block
			/// marker.
			/// </summary>
			public static Entry Empty { get; }

			public Entry(TResult value)
			{
				Value = value;
				IsInitialized = true;
			}

			public TResult Value { get; }

			public bool IsInitialized { get; }

			public override string ToString()
			{
				if (!IsInitialized)
					return $"<Marker>";

				return Convert.ToString(Value);
			}
		}
	}
}
