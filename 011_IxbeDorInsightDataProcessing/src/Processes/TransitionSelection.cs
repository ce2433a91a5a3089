/*
 * Describes a transition filter with an optional source step and an optional target step. Each end
 * is in one of three states: absent, present but null, or present with a step number. GetCode
 * packs these states into the bit flags declared at the top. FromValue and ToValue unwrap both
 * layers, so they suit only an end in the "some" state.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing.Processes
{
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public readonly struct TransitionSelection : IEquatable<TransitionSelection>
    {
        // ReSharper disable InconsistentNaming
        public const int FromNull = 1,
                         FromSome = 1 << 1,
                         ToNull   = 1 << 2,
                         ToSome   = 1 << 3;
        // ReSharper restore InconsistentNaming

        [DataMember(Name = "From")] private readonly Optional<int?> from;

        [DataMember(Name = "To")] private readonly Optional<int?> to;

        public TransitionSelection(Optional<int?> from, Optional<int?> to)
        {
            this.from = from;
            this.to   = to;
        }

        public Optional<int?> From => from;

        public Optional<int?> To => to;

        public bool IsEmpty => !From.HasValue && !To.HasValue;

        /// <summary>
        /// From fills bits 0 and 1, and To fills bits 2 and 3. An absent end gives 0, null sets the
        /// lower bit and a number sets the upper bit. A null From with To 5 gives 1 ^ 8 = 9, which
        /// is FromNull | ToSome; the bit ranges do not overlap, so XOR acts as OR.
        /// </summary>
        public int GetCode()
        {
            int Code(Optional<int?> value, int shift)
            {
                if (!value.HasValue)
                    return 0;

                if (!value.Value.HasValue)
                    return 1 << shift;

                return 1 << (shift + 1);
            }

            return Code(From, 0) ^ Code(To, 2);
        }

        /// <summary>
        /// Unwraps both layers. When From holds null, Nullable.Value throws
        /// InvalidOperationException.
        /// </summary>
        public int FromValue() => From.Value.Value;

        public int ToValue() => To.Value.Value;

        public override bool Equals(object obj) => obj is TransitionSelection && Equals((TransitionSelection) obj);

        public override int GetHashCode() => Comparers.RotateRight(From.GetHashCode(), 0)
                                           ^ Comparers.RotateRight(To.GetHashCode(), 1);

        public override string ToString()
        {
            string FormatValue(int? v)
            {
                return string.Format("[{0}]", v?.ToString() ?? "<Null>");
            }

            if (IsEmpty)
                return "<Empty>";

            StringBuilder result;

            result = new StringBuilder();
            // An absent end adds nothing, so an absent From with To 5 prints " -> [5]", and a null
            // From with an absent To prints "[<Null>] -> ".
            if (From.HasValue)
            {
                var value = FormatValue(From.Value);

                result.Append(value);
            }
            result.Append(" -> ");
            if (To.HasValue)
            {
                var value = FormatValue(To.Value);

                result.Append(value);
            }

            return result.ToString();
        }

        public bool Equals(TransitionSelection other) => other.From == From && other.To == To;

        #region Operators

        public static bool operator ==(TransitionSelection left, TransitionSelection right) => left.Equals(right);

        public static bool operator !=(TransitionSelection left, TransitionSelection right) => !(left == right);

        #endregion
    }
}
