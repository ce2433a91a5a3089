/*
 * Holds the running column counter shared by index builders. Derived classes create an
 * ExpressionIndex at NextIndex and then call AddCore, which advances the counter and notifies
 * Added subscribers. Enumeration goes to the derived class's GetEnumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;


namespace IxbeDor.Insight.DataProcessing
{
	[DebuggerDisplay(nameof(NextIndex) + " = {" + nameof(NextIndex) + "}")]
	public abstract class ExpressionIndexCoreBuilder<T> : IEnumerable<T>
	{
		protected ExpressionIndexCoreBuilder(int startIndex = 0)
		{
			if (startIndex < 0)
				throw new ArgumentOutOfRangeException(nameof(startIndex), startIndex, $"{startIndex} < 0");

			this.NextIndex = startIndex;
		}

		public int NextIndex
		{
			get;
			private set;
		}

		public event Action<object, ExpressionIndex> Added;

		protected void AddCore(ExpressionIndex value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			// The counter is incremented before Added fires, so a handler already sees the next
			// free index.
			++this.NextIndex;
			this.Added?.Invoke(this, value);
		}

		protected abstract IEnumerator<T> GetEnumerator();

		IEnumerator<T> IEnumerable<T>.GetEnumerator() => this.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
	}
}
