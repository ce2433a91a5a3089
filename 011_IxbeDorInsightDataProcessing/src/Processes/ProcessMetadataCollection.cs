/*
 * Keeps an ordered collection in which each item is its own key and duplicates are skipped.
 * Per-item callbacks run when a matching value enters or leaves the collection. Callbacks live in
 * a static dictionary, so every instance of the same closed generic type shares them. Each
 * callback receives the Context supplied by the concrete subclass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
	[Serializable]
	public abstract class ProcessMetadataCollection<T, TContext> : KeyedItemCollection<T, T>
	{
		private static readonly IDictionary<T, Tuple<Action<TContext>, Action<TContext>>> actions =
			new Dictionary<T, Tuple<Action<TContext>, Action<TContext>>>();

		protected static IDictionary<T, Tuple<Action<TContext>, Action<TContext>>> Actions {
			[DebuggerStepThrough]
			get { return actions; }
		}

		/// <summary>
		/// Uses Dictionary.Add, so registering a second callback pair for the same item throws
		/// ArgumentException.
		/// </summary>
		protected static void AddAction(T item, Action<TContext> added, Action<TContext> removed)
		{
			if (added == null)
			{
				throw new ArgumentNullException(nameof(added));
			}

			if (removed == null)
			{
				throw new ArgumentNullException(nameof(removed));
			}

			var action = Tuple.Create(added, removed);
			Actions.Add(item, action);
		}

		protected abstract TContext Context { get; }

		private void OnAdded(T item)
		{
			Tuple<Action<TContext>, Action<TContext>> action;

			if (Actions.TryGetValue(item, out action))
			{
				action.Item1(Context);
			}
		}

		private void OnRemoved(T item)
		{
			Tuple<Action<TContext>, Action<TContext>> action;

			if (Actions.TryGetValue(item, out action))
			{
				action.Item2(Context);
			}
		}

		protected ProcessMetadataCollection()
		{ }

		protected ProcessMetadataCollection(IEnumerable<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			foreach (var item in items)
			{
				Append(item);
			}
		}

		/// <summary>
		/// Checking Contains first skips a value already present and returns false, so the added
		/// callback runs once per distinct item.
		/// </summary>
		public bool Append(T item)
		{
			if (Contains(item))
			{
				return false;
			}

			Add(item);

			return true;
		}

		/// <summary>
		/// A null array is ignored instead of throwing.
		/// </summary>
		public void Append(params T[] items)
		{
			if (items != null)
			{
                foreach (var item in items)
                {
                    Append(item);
                }
			}
		}

		protected override T GetKeyForItem(T item)
		{
			return item;
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);

			OnAdded(item);
		}

		/// <summary>
		/// The old item is read before base replaces it. Its removed callback then runs before the
		/// new item's added callback.
		/// </summary>
		protected override void SetItem(int index, T item)
		{
			var removed = this[index];

			base.SetItem(index, item);

			OnRemoved(removed);
			OnAdded(item);
		}

		protected override void RemoveItem(int index)
		{
			var removed = this[index];

			base.RemoveItem(index);

			OnRemoved(removed);
		}

		/// <summary>
		/// Runs the removed callback of every registered item, whether or not that item was in the
		/// collection.
		/// </summary>
		protected override void ClearItems()
		{
			base.ClearItems();

			foreach (var action in Actions.Values)
			{
				action.Item2(Context);
			}
		}
	}

	[Serializable]
	public abstract class ProcessMetadataCollection<TContext> : ProcessMetadataCollection<string, TContext>
	{
		protected ProcessMetadataCollection()
		{ }

		protected ProcessMetadataCollection(IEnumerable<string> items)
			: base(items)
		{ }
	}
}
