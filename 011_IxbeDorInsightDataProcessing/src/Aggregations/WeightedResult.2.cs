/*
 * Pairs an aggregation value with a weight, and offers a shared Empty instance whose HasValue is
 * false.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
	[DebuggerDisplay("{DebuggerDisplay, nq}")]
	internal sealed class WeightedResult<TValue, TWeight> : IAggregationResult<TValue>, IAggregationResult
	{
		/// <summary>
		/// This constructor is private and only Empty uses it, so Weight and Value keep their
		/// defaults there.
		/// </summary>
		private WeightedResult()
		{
			HasValue = false;
		}

		public WeightedResult(TValue value, TWeight weight)
		{
			HasValue = true;
			Value = value;
			Weight = weight;
		}

		public static WeightedResult<TValue, TWeight> Empty { get; } = new WeightedResult<TValue, TWeight>();

		private string DebuggerDisplay => !HasValue ? "<Has Not Value>" : $"Value = {Value}, Weight = {Weight}";

		public TWeight Weight { get; }

		public bool HasValue { get; }

		public TValue Value { get; }

		/// <summary>
		/// Only Value goes through the untyped view, and an empty result gives null; Weight can be
		/// read only on this concrete type.
		/// </summary>
		object IAggregationResult.Value => !HasValue ? null : (object)Value;
	}
}
