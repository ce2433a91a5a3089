/*
 * Holds an ordered list of process step numbers, with -1 marking separators, plus a hash set of
 * the same numbers for fast Contains. Both stores stay null until the first Add or Insert, and
 * every member checks IsEmpty first, so a fresh sequence behaves as empty. The list only grows or
 * is cleared: Remove, RemoveAt and the interface indexer setter throw, which keeps the set
 * matching the list's distinct values. Parse and ToString delegate to ProcessExtensions for the
 * text form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using IxbeDor.Insight.Common;
using Enumerable = System.Linq.Enumerable;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    /// <summary>
    /// Represents a set of integers - step numbers, that build <see cref="Process"/> path, where <i>-1</i> is a step separator.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{ToString(), nq}")]
    public sealed class ProcessStepSequence : IList<int>, IReadOnlyList<int>
    {
        /// <summary>
        /// Marks the boundary between steps within a path. The set holds it once even when the list
        /// holds it many times.
        /// </summary>
        public const int StepSeparator = -1;

        public ProcessStepSequence() { }

        public ProcessStepSequence(IEnumerable<int> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            // Items keeps order and duplicates, while Set keeps distinct values only, so [1, -1,
            // 1] gives the set {1, -1}.
            Items = new List<int>(items);
            Set = new HashSet<int>(Items);
        }

        private IList<int> Items { get; set; }

        private ISet<int> Set { get; set; }

        /// <summary>
        /// True only while nothing has been added. After Clear the stores exist but are empty, so
        /// this is false while Count is 0.
        /// </summary>
        private bool IsEmpty => Items == null;

        public int this[int index]
        {
            [DebuggerStepThrough]
            get
            {
                // Without this check an unset Items would throw NullReferenceException; an
                // out-of-range index on a filled list still throws from List.
                if (IsEmpty)
                    throw new ArgumentOutOfRangeException("index", index, "Count == 0");

                return Items[index];
            }
        }

        private static Exception CreateInvalidOperationException() =>
            new InvalidOperationException("This operation does not supported for a sequence of steps.");

        /// <summary>
        /// A null or empty array gives the lazy empty form instead of allocating the list and set.
        /// </summary>
        public static ProcessStepSequence Create(params int[] items)
        {
            return items == null || !Enumerable.Any(items)
                       ? new ProcessStepSequence()
                       : new ProcessStepSequence(items);
        }

        public static ProcessStepSequence Parse(string value) => ProcessExtensions.ParseSequence(value);

        /// <summary>
        /// ReadOnlyCollection wraps this instance rather than copying it, so later Add or Insert
        /// calls show through the wrapper.
        /// </summary>
        public ReadOnlyCollection<int> AsReadOnly() => new ReadOnlyCollection<int>(this);

        public override string ToString()
        {
            return IsEmpty ? string.Empty : ProcessExtensions.ToSequenceString(Items);
        }

        #region IList<int>

        public int IndexOf(int item)
        {
            return IsEmpty ? -1 : Items.IndexOf(item);
        }

        public void Insert(int index, int item)
        {
            // On an empty sequence the index is ignored and the item becomes the only element:
            // Insert(5, 7) gives [7].
            if (IsEmpty)
            {
                Items = new List<int> {item};
                Set   = new HashSet<int> {item};
            }
            else
            {
                Items.Insert(index, item);
                Set.Add(item);
            }
        }

        void IList<int>.RemoveAt(int index)
        {
            throw CreateInvalidOperationException();
        }

        int IList<int>.this[int index]
        {
            [DebuggerStepThrough] get => this[index];
            [DebuggerStepThrough] set => throw CreateInvalidOperationException();
        }

        #endregion

        #region ICollection<int>

        public void Add(int item)
        {
            if (IsEmpty)
            {
                Items = new List<int> {item};
                Set   = new HashSet<int> {item};
            }
            else
            {
                Items.Add(item);
                Set.Add(item);
            }
        }

        public void Clear()
        {
            if (IsEmpty)
                return;

            Items.Clear();
            Set.Clear();
        }

        public bool Contains(int item)
        {
            // Uses the set, so the check does not scan the list.
            return IsEmpty ? false : Set.Contains(item);
        }

        public void CopyTo(int[] array, int arrayIndex)
        {
            if (!IsEmpty)
                Items.CopyTo(array, arrayIndex);
        }

        public int Count => IsEmpty ? 0 : Items.Count;

        bool ICollection<int>.IsReadOnly => true;

        bool ICollection<int>.Remove(int item)
        {
            throw CreateInvalidOperationException();
        }

        #endregion

        #region IEnumerable<int>

        public IEnumerator<int> GetEnumerator()
        {
            // One shared enumerator serves every empty sequence; it holds no state, since MoveNext
            // always returns false.
            return IsEmpty ? EmptyEnumerator.Value : Items.GetEnumerator();
        }

        #endregion

        #region IEnumerable

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        private sealed class EmptyEnumerator : IEnumerator<int>
        {
            public static IEnumerator<int> Value { get; } = new EmptyEnumerator();

            private EmptyEnumerator() { }

            public int Current => throw new InvalidOperationException();

            object IEnumerator.Current => throw new InvalidOperationException();

            public void Dispose() { }

            public bool MoveNext() => false;
            public void Reset() { }
        }
    }
}
