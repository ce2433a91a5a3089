using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.Common.TypeUtils
{
    /// <summary>
    /// Helpers over <see cref="DateTimeInterval"/>. A null interval is treated like an invalid
    /// (empty) one.
    /// </summary>
    public static class TypeUtilsExtensions
    {
        public static bool IsNullOrInvalid(this DateTimeInterval value)
        {
            return value == (DateTimeInterval)null || value.IsInvalid;
        }

        public static bool IsInfinity(this DateTimeInterval value)
        {
            return value != (DateTimeInterval)null && value.IsInfinity;
        }

        /// <summary>
        /// Moves both ends by offset; an open end stays open. A null interval gives null.
        /// </summary>
        public static DateTimeInterval AddTo(this DateTimeInterval value, TimeSpan offset)
        {
            if (value == (DateTimeInterval)null)
            {
                return null;
            }

            var from = value.IsFromInfinity ? value.From : value.From.Add(offset);
            var to = value.IsToInfinity ? value.To : value.To.Add(offset);
            return new DateTimeInterval(from, to);
        }

        /// <summary>
        /// A new interval with the given start and the same end.
        /// </summary>
        public static DateTimeInterval ChangeFrom(this DateTimeInterval value, DateTime from)
        {
            if (value == (DateTimeInterval)null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new DateTimeInterval(from, value.To);
        }

        /// <summary>
        /// The common part of both intervals (From is the later start, To the earlier end); it is
        /// invalid when they do not overlap, or when either is null.
        /// </summary>
        public static DateTimeInterval Intersect(this DateTimeInterval first, DateTimeInterval second)
        {
            if (first == (DateTimeInterval)null || second == (DateTimeInterval)null)
            {
                return DateTimeInterval.Invalid();
            }

            var from = first.From > second.From ? first.From : second.From;
            var to = first.To < second.To ? first.To : second.To;
            return new DateTimeInterval(from, to);
        }

        /// <summary>
        /// True when the intervals share some time; intervals that only touch at an end do not.
        /// </summary>
        public static bool Intersects(this DateTimeInterval first, DateTimeInterval second)
        {
            if (first.IsNullOrInvalid() || second.IsNullOrInvalid())
            {
                return false;
            }

            return first.From < second.To && second.From < first.To;
        }

        /// <summary>
        /// The smallest interval covering all given ones (earliest From, latest To); null and
        /// invalid intervals are skipped; invalid when none is left.
        /// </summary>
        public static DateTimeInterval Envelop(this IEnumerable<DateTimeInterval> intervals)
        {
            DateTimeInterval result = null;
            foreach (var interval in intervals)
            {
                if (interval.IsNullOrInvalid())
                {
                    continue;
                }
                if (result == (DateTimeInterval)null)
                {
                    result = interval.Clone();
                    continue;
                }
                result = new DateTimeInterval(interval.From < result.From ? interval.From : result.From, interval.To > result.To ? interval.To : result.To);
            }
            return result ?? DateTimeInterval.Invalid();
        }
    }
}
