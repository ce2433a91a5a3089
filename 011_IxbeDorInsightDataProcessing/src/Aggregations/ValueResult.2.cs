/*
 * Wraps a single aggregation value and records whether one exists, exposing it both typed and as
 * an object.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	[DebuggerDisplay("{DebuggerDisplay, nq}")]
	internal sealed class ValueResult<TValue> : IAggregationResult<TValue>, IAggregationResult
	{
		/// <summary>
		/// This constructor is private and only Empty calls it, so all empty results of one TValue
		/// share a single instance.
		/// </summary>
		private ValueResult()
		{
			HasValue = false;
		}

		public ValueResult(TValue value)
		{
			HasValue = true;
			Value = value;
		}

		public static ValueResult<TValue> Empty { get; } = new ValueResult<TValue>();

		private string DebuggerDisplay => !HasValue ? "<Has Not Value>" : Value is null ? "<Null>" : Value.ToString();

		public bool HasValue { get; }

		public TValue Value { get; }

		/// <summary>
		/// An empty result and a stored null both read as null through this view.
		/// </summary>
		object IAggregationResult.Value => !HasValue ? null : (object)Value;
	}
}
