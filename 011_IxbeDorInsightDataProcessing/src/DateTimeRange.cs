/*
 * Represents a span of time whose ends are optional: a null end means unbounded on that side, so a
 * range can be infinite, half-open or closed. The constructor rejects a left end later than the
 * right one. Create, Normalized, ChangeLeft and ChangeRight all build their result through that
 * constructor. Equality compares both ends including their nullness, and the intersection and
 * period-arithmetic operators hand off to DateTimeExtensions.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing
{
	[Serializable]
	[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
	[DebuggerDisplay("{ToString(), nq}")]
	public readonly struct DateTimeRange : IEquatable<DateTimeRange>, IFormattable
	{
		public DateTimeRange(DateTime? left, DateTime? right)
		{
			this = default(DateTimeRange);
			DateTime? leftValue = left;
			DateTime? rightValue = right;
			// Equal ends are allowed and give an empty range; when either end is null no order
			// check applies.
			if (leftValue.HasValue & rightValue.HasValue && leftValue.GetValueOrDefault() > rightValue.GetValueOrDefault())
			{
				throw new ArgumentException(string.Format("{0} > {1}", "left", "right"), "left");
			}
			this.left = left;
			this.right = right;
		}

		/// <summary>
		/// Each end becomes null when its flag is false, whatever DateTime was passed for it.
		/// </summary>
		public static DateTimeRange Create(DateTime left, bool leftSpecified, DateTime right, bool rightSpecified)
		{
			DateTime? nullable = null;
			DateTime? leftEnd;
			if (!leftSpecified)
			{
				DateTime? dateTime = nullable;
				leftEnd = dateTime;
			}
			else
			{
				leftEnd = new DateTime?(left);
			}
			DateTime? rightEnd;
			if (!rightSpecified)
			{
				DateTime? dateTime = nullable;
				rightEnd = dateTime;
			}
			else
			{
				rightEnd = new DateTime?(right);
			}
			nullable = rightEnd;
			return new DateTimeRange(leftEnd, nullable);
		}

		/// <summary>
		/// Has no initializer, so it holds the default value with both ends null, which IsInfinity
		/// reports as true.
		/// </summary>
		public static DateTimeRange Infinity { get; }

		public DateTime? Left
		{
			get
			{
				return this.left;
			}
		}

		public DateTime? Right
		{
			get
			{
				return this.right;
			}
		}

		public bool IsInfinity
		{
			get
			{
				return this.Left == null && this.Right == null;
			}
		}

		public bool IsLeftInfinity
		{
			get
			{
				return !this.Left.HasValue;
			}
		}

		public bool IsRightInfinity
		{
			get
			{
				return !this.Right.HasValue;
			}
		}

		public bool IsClosed
		{
			get
			{
				return this.Left != null && this.Right != null;
			}
		}

		public bool IsEmpty
		{
			get
			{
				// Requires a non-null left end, so a fully unbounded range is infinite, not empty.
				return this.Left != null && this.Left == this.Right;
			}
		}

		public DateTimeRange.ValueCode GetValueCode()
		{
			// Left adds 1 and right adds 2, matching ValueCode; for example, only a right end
			// gives 2, HasOnlyRight.
			return (DateTimeRange.ValueCode)((this.Left != null ? 1 : 0) + (this.Right != null ? 2 : 0));
		}

		/// <summary>
		/// Swaps the arguments when left is later, so unlike the constructor it never throws on
		/// order.
		/// </summary>
		public static DateTimeRange Normalized(DateTime left, DateTime right)
		{
			var lValue = left;
			var rValue = right;
			if (!(lValue <= rValue))
			{
				return new DateTimeRange(new DateTime?(rValue), new DateTime?(lValue));
			}
			return new DateTimeRange(new DateTime?(lValue), new DateTime?(rValue));
		}

		public DateTimeRange ChangeLeft(DateTime? value)
		{
			DateTime? left = this.Left;
			DateTime? dateTime = value;
			// Returns the same value when the end is unchanged (same time or both null); otherwise
			// the constructor re-checks order and throws if the new left passes the right end.
			if ((!(left.GetValueOrDefault() == dateTime.GetValueOrDefault())) || (left == null ^ dateTime == null))
			{
				return new DateTimeRange(value, this.Right);
			}
			return this;
		}

		public DateTimeRange ChangeRight(DateTime? value)
		{
			DateTime? right = this.Right;
			DateTime? dateTime = value;
			if ((!(right.GetValueOrDefault() == dateTime.GetValueOrDefault())) || (right == null ^ dateTime == null))
			{
				return new DateTimeRange(this.Left, value);
			}
			return this;
		}

		public override bool Equals(object obj)
		{
			return obj is DateTimeRange && this.Equals((DateTimeRange)obj);
		}

		public override int GetHashCode()
		{
			return this.Left.GetHashCode() ^ this.Right.GetHashCode();
		}

		public override string ToString()
		{
			return this.ToString(null, null);
		}

		public bool Equals(DateTimeRange other)
		{
			DateTime? left = other.Left;
			DateTime? left2 = this.Left;
			// Values must match and both must be null or both set, first for Left and then for
			// Right.
			if (left.GetValueOrDefault() == left2.GetValueOrDefault() && (left == null == (left2 == null)))
			{
				left2 = other.Right;
				left = this.Right;
				if (left2 == null || !left.HasValue)
				{
					return left2 == null && left == null;
				}
				return left2.GetValueOrDefault() == left.GetValueOrDefault();
			}
			return false;
		}

		public string ToString(string format, IFormatProvider formatProvider = null)
		{
			// Defaults to invariant culture and a second-precision pattern; an unbounded end
			// prints as the word Infinity, so a range with only a left end prints its left time
			// followed by " - Infinity".
			string config = format ?? "yyyy-MM-dd HH:mm:ss";
			IFormatProvider provider = formatProvider ?? CultureInfo.InvariantCulture;
			if (this.GetValueCode() == DateTimeRange.ValueCode.NoValue)
			{
				return "Infinity";
			}
			if (this.GetValueCode() == DateTimeRange.ValueCode.HasOnlyLeft)
			{
				return string.Format("{0} - {1}", this.Left.Value.ToString(config, provider), "Infinity");
			}
			if (this.GetValueCode() == DateTimeRange.ValueCode.HasOnlyRight)
			{
				return string.Format("{0} - {1}", "Infinity", this.Right.Value.ToString(config, provider));
			}
			return string.Format("{0} - {1}", this.Left.Value.ToString(config, provider), this.Right.Value.ToString(config, provider));
		}

		public static bool operator ==(DateTimeRange left, DateTimeRange right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(DateTimeRange left, DateTimeRange right)
		{
			return !(left == right);
		}

		public static DateTimeRange operator *(DateTimeRange left, DateTimeRange right)
		{
			return DateTimeExtensions.Intersect(left, right);
		}

		public static bool operator ^(DateTimeRange left, DateTimeRange right)
		{
			return DateTimeExtensions.Intersects(left, right, false);
		}

		public static DateTimeRange operator +(DateTimeRange value, DateTimePeriod period)
		{
			return DateTimeExtensions.Add(value, period);
		}

		public static DateTimeRange operator +(DateTimePeriod period, DateTimeRange value)
		{
			return value + period;
		}

		public static DateTimeRange operator -(DateTimeRange value, DateTimePeriod period)
		{
			// Subtraction adds the negated period, and putting the period first gives the same
			// result as putting the range first.
			return value + -period;
		}

		public static DateTimeRange operator -(DateTimePeriod period, DateTimeRange value)
		{
			return value - period;
		}

		/// <summary>
		/// With EmitDefaultValue false the data-contract serializer omits a null end, while
		/// Json.NET writes it out as null because of NullValueHandling.Include.
		/// </summary>
		[DataMember(Name = "Left", EmitDefaultValue = false)]
		[JsonProperty(PropertyName = "Left", NullValueHandling = NullValueHandling.Include)]
		private readonly DateTime? left;

		[DataMember(Name = "Right", EmitDefaultValue = false)]
		[JsonProperty(PropertyName = "Right", NullValueHandling = NullValueHandling.Include)]
		private readonly DateTime? right;

		/// <summary>
		/// Values are bit sums, 1 for a left end and 2 for a right end, so GetValueCode can cast
		/// its sum directly.
		/// </summary>
		public enum ValueCode
		{
			NoValue = 0,
			HasOnlyLeft = 1,
			HasOnlyRight = 2,
			HasLeftAndRight = 3
		}
	}
}
