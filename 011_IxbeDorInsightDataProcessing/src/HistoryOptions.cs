using System;
using System.Runtime.Serialization;
using System.Text;
namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// HistoryOptions
    /// </summary>
    /// <seealso cref="IEquatable{HistoryOptions}" />
    [Serializable, DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class HistoryOptions : IEquatable<HistoryOptions>
    {
        /// <summary>
        /// Period and the options byte are the whole state, and both are serialized under fixed
        /// member names. Renaming these members or changing the mask bits breaks data already
        /// stored.
        /// </summary>
        [DataMember(Name = "Period")] private readonly DateTimePeriod period;
        /// <summary>
        /// The bits are Delta 1, DeltaFromOriginal 2, Percent 4 and PercentFromOriginal 8, so the
        /// mask always lies in 0..15.
        /// </summary>
        private const int DeltaMask = 1;
        private const int DeltaFromOriginalMask = 2;
        private const int PercentMask = 4;
        private const int PercentFromOriginalMask = 8;
        /// <summary>
        /// With EmitDefaultValue false, a mask of 0 (no options) is not written. On read it comes
        /// back as 0.
        /// </summary>
        [DataMember(Name = "OptionsMask", EmitDefaultValue = false)] private readonly byte optionsMask;

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryOptions" /> class.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <param name="delta">if set to <c>true</c> [delta].</param>
        /// <param name="deltaFromOriginal">if set to <c>true</c> [delta from original].</param>
        /// <param name="percent">if set to <c>true</c> [percent].</param>
        /// <param name="percentFromOriginal">if set to <c>true</c> [percent from original].</param>
        public HistoryOptions(DateTimePeriod period, bool delta = false, bool deltaFromOriginal = false, bool percent = false, bool percentFromOriginal = false)
        {
            this.period = period;
            // A "from original" bit is set only together with its base option. For example,
            // deltaFromOriginal with delta false gives 0, while delta plus percent plus
            // percentFromOriginal gives 1|4|8 = 13. Because of this, equal inputs with meaning
            // always give equal masks.
            this.optionsMask = (byte)((delta ? DeltaMask : 0)
                                    | (delta && deltaFromOriginal ? DeltaFromOriginalMask : 0)
                                    | (percent ? PercentMask : 0)
                                    | (percent && percentFromOriginal ? PercentFromOriginalMask : 0));
        }

        /// <summary>
        /// Gets the period.
        /// </summary>
        /// <value>The period.</value>
        public DateTimePeriod Period => this.period;

        /// <summary>
        /// Gets the options mask.
        /// </summary>
        /// <value>The options mask.</value>
        private byte OptionsMask => this.optionsMask;

        /// <summary>
        /// Gets a value indicating whether this <see cref="HistoryOptions" /> is delta.
        /// </summary>
        /// <value><c>true</c> if delta; otherwise, <c>false</c>.</value>
        public bool Delta => (this.OptionsMask & DeltaMask) == DeltaMask;

        /// <summary>
        /// Gets a value indicating whether [delta from original].
        /// </summary>
        /// <value><c>true</c> if [delta from original]; otherwise, <c>false</c>.</value>
        public bool DeltaFromOriginal => (this.OptionsMask & DeltaFromOriginalMask) == DeltaFromOriginalMask;

        /// <summary>
        /// Gets a value indicating whether this <see cref="HistoryOptions" /> is percent.
        /// </summary>
        /// <value><c>true</c> if percent; otherwise, <c>false</c>.</value>
        public bool Percent => (this.OptionsMask & PercentMask) == PercentMask;

        /// <summary>
        /// Gets a value indicating whether [percent from original].
        /// </summary>
        /// <value><c>true</c> if [percent from original]; otherwise, <c>false</c>.</value>
        public bool PercentFromOriginal => (this.OptionsMask & PercentFromOriginalMask) == PercentFromOriginalMask;

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as HistoryOptions);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash combines the same two fields that Equals compares. The mask fits in the low
            // four bits.
            return (this.Period.GetHashCode() ^ this.OptionsMask);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.Period.ToString());
            // An option is printed only when its flag is set, and a "-" marks the from-original
            // variant. For example, delta from original plus a plain percent prints "<period>, -D,
            // %".
            Action<bool, bool, string> addOption = (enabled, extended, value) => { if (enabled) { builder.Append(", "); if (extended) { builder.Append('-'); } builder.Append(value); } };
            addOption(this.Delta, this.DeltaFromOriginal, "D");
            addOption(this.Percent, this.PercentFromOriginal, "%");
            return builder.ToString();
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
        /// </returns>
        public bool Equals(HistoryOptions other)
        {
            // Two instances are equal when their period and mask match. A null other is never
            // equal.
            return other != null && other.Period == this.Period && other.OptionsMask == this.OptionsMask;
        }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(HistoryOptions left, HistoryOptions right)
        {
            // Object.Equals handles nulls: two nulls are equal, and a single null is not, so the
            // operator never throws.
            return Object.Equals(left, right);
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(HistoryOptions left, HistoryOptions right)
        {
            return !(left == right);
        }
    }
}
