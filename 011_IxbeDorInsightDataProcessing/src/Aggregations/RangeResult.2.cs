/*
 * Holds one range outcome: Minimum and Maximum bounds plus a derived Value, or no value at all for
 * the shared Empty instance.
 */
using System.Diagnostics;

namespace IxbeDor.Insight.DataProcessing.Aggregations
{
    [DebuggerDisplay("{" + nameof(DebuggerDisplay) + ", nq}")]
    internal sealed class RangeResult<TRange, TValue> : IAggregationResult<TValue>, IAggregationResult
    {
        /// <summary>
        /// Used only for Empty; Minimum, Maximum and Value stay at their defaults.
        /// </summary>
        private RangeResult()
        {
            HasValue = false;
        }

        public RangeResult(TRange min, TRange max, TValue value)
        {
            HasValue = true;
            Minimum = min;
            Maximum = max;
            Value = value;
        }


        private string DebuggerDisplay
        {
            get
            {
                if (!HasValue)
                {
                    return "<Has Not Value>";
                }

                return string.Format("Range: {0} - {1}, {2}", Minimum, Maximum, Value);
            }
        }


        /// <summary>
        /// One Empty instance per closed generic type, so every aggregator of that type shares it.
        /// </summary>
        public static RangeResult<TRange, TValue> Empty { get; } = new RangeResult<TRange, TValue>();


        public TRange Minimum { get; }

        public TRange Maximum { get; }


        public override string ToString()
        {
            // Gives the text of Value, or an empty string when there is no value or Value is null.
            if (HasValue && (Value != null))
            {
                return Value.ToString();
            }

            return string.Empty;
        }


        public bool HasValue { get; }

        public TValue Value { get; }

        /// <summary>
        /// Yields null instead of a default Value when HasValue is false.
        /// </summary>
        object IAggregationResult.Value => HasValue ? (object)Value : null;
    }
}
