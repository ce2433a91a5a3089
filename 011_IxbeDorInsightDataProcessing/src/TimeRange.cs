using System.Diagnostics;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// Time-of-day range.
    /// </summary>
    [System.Serializable]
    [DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    [DebuggerDisplay("{ToString(), nq}")]
    public readonly struct TimeRange : System.IEquatable<TimeRange>
    {
        /// <summary>
        /// Left
        /// </summary>
        [DataMember(Name = nameof(Left))]
        [JsonProperty(PropertyName = nameof(Left))]
        private readonly TimeOfDay left;

        /// <summary>
        /// Right
        /// </summary>
        [DataMember(Name = nameof(Right))]
        [JsonProperty(PropertyName = nameof(Right))]
        private readonly TimeOfDay right;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRange"/> structure with the specified left, and right times-of-day.
        /// </summary>
        /// <param name="left">The left time-of-day.</param>
        /// <param name="right">The right time-of-day.</param>
        public TimeRange(TimeOfDay left, TimeOfDay right)
        {
            // Left may equal Right, which gives an empty range, but it may never exceed Right. A
            // range therefore cannot wrap past midnight: 22:00 to 02:00 throws here, while
            // Normalized swaps it to 02:00 - 22:00. Ordering is by hour, then minute, so 09:59
            // precedes 10:00. default(TimeRange) is 00:00 - 00:00, which is empty and valid.
            if (left > right)
            {
                // ChangeLeft and ChangeRight build through this constructor, so moving one end
                // past the other throws this exception rather than producing an inverted range.
                throw new System.ArgumentException(nameof(left) + " > " + nameof(right), nameof(left));
            }

            // Data contract deserialization sets these fields without calling this constructor, so
            // the ordering check does not run for deserialized values.
            this.left = left;
            this.right = right;
        }

        /// <summary>
        /// Gets a left time-of-day.
        /// </summary>
        public TimeOfDay Left => left;

        /// <summary>
        /// Gets a right time-of-day.
        /// </summary>
        public TimeOfDay Right => right;

        /// <summary>
        /// Gets a value indicating whether the range is empty.
        /// </summary>
        /// <value>
        ///   <see langword="true" /> if the range is empty; otherwise, <see langword="false" />.
        /// </value>
        public bool IsEmpty => Left == Right;

        /// <summary>
        /// Normalizes left and right to avoid empty range.
        /// </summary>
        /// <param name="left">The left time-of-day.</param>
        /// <param name="right">The right time-of-day.</param>
        /// <returns>The range.</returns>
        public static TimeRange Normalized(TimeOfDay left, TimeOfDay right) => left <= right ? new TimeRange(left, right) : new TimeRange(right, left);

        /// <summary>
        /// Creates the new instance of <see cref="TimeRange"/> with changed <see cref="Left"/> property. If value is not changed the same instance returned.
        /// </summary>
        /// <param name="value">The new value.</param>
        /// <returns>New instance if value is changed; otherwise, same instance.</returns>
        public TimeRange ChangeLeft(TimeOfDay value) => !Left.Equals(value) ? new TimeRange(value, Right) : this;

        /// <summary>
        /// Creates the new instance of <see cref="TimeRange"/> with changed <see cref="Right"/> property. If value is not changed the same instance returned.
        /// </summary>
        /// <param name="value">The new value.</param>
        /// <returns>New instance if value is changed; otherwise, same instance.</returns>
        public TimeRange ChangeRight(TimeOfDay value) => !Right.Equals(value) ? new TimeRange(Left, value) : this;

        /// <summary>
        /// Determines whether the specified <see cref="object" />, is equal to the current <see cref="TimeRange" />.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> to compare with the current <see cref="TimeRange" />.</param>
        /// <returns>
        ///   <see langword="true" /> if the specified <see cref="object" /> is equal to the current <see cref="TimeRange" />; otherwise, <see langword="false"/>.
        /// </returns>
        public override bool Equals(object obj) => obj is TimeRange other && Equals(other);

        /// <summary>
        /// Returns a hash code value for this instance.
        /// </summary>
        /// <returns>
        /// A hash code value for this instance.
        /// </returns>
        public override int GetHashCode() => HashCode.Combine(Left, Right);

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string" /> that represents this instance.
        /// </returns>
        public override string ToString() => string.Format("{0} - {1}", Left, Right);

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        ///   <see langword="true" /> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <see langword="false"/>.
        /// </returns>
        public bool Equals(TimeRange other) => other.Left.Equals(Left) && other.Right.Equals(Right);

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The identical indicator.</returns>
        public static bool operator ==(TimeRange left, TimeRange right) => left.Equals(right);

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The different indicator.</returns>
        public static bool operator !=(TimeRange left, TimeRange right) => !(left == right);
    }
}
