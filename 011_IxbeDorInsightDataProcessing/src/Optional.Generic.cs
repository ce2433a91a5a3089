using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// A value that may be absent. Unlike Nullable it wraps any type, so "set to null" and "not
    /// set" stay apart: default(Optional&lt;T&gt;) holds no value, while new Optional&lt;T&gt;(null) holds
    /// null.
    /// </summary>
    [Serializable]
    public readonly struct Optional<T> : IEquatable<Optional<T>>
    {
        private readonly T value;

        public Optional(T value)
        {
            this.value = value;
            HasValue = true;
        }

        /// <summary>
        /// The instance that holds no value; the same as default(Optional&lt;T&gt;).
        /// </summary>
        public static Optional<T> Empty => default(Optional<T>);

        public bool HasValue { get; }

        /// <summary>
        /// Throws InvalidOperationException when no value is held.
        /// </summary>
        public T Value
        {
            get
            {
                if (!HasValue)
                {
                    throw new InvalidOperationException("The optional value is not set.");
                }

                return value;
            }
        }

        /// <summary>
        /// The value when one is held, otherwise the given default.
        /// </summary>
        public T GetValueOrDefault(T defaultValue = default(T))
        {
            return HasValue ? value : defaultValue;
        }

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        /// <summary>
        /// Two values are equal when neither is set, or both are set to equal values.
        /// </summary>
        public bool Equals(Optional<T> other)
        {
            return HasValue == other.HasValue && (!HasValue || EqualityComparer<T>.Default.Equals(value, other.value));
        }

        public override bool Equals(object obj)
        {
            return obj is Optional<T> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HasValue && value != null ? EqualityComparer<T>.Default.GetHashCode(value) : 0;
        }

        public static bool operator ==(Optional<T> left, Optional<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Optional<T> left, Optional<T> right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return HasValue ? Convert.ToString(value) : string.Empty;
        }
    }
}
