using System;

namespace IxbeDor.Insight.DataProcessing
{
    /// <summary>
    /// A value that may be absent. Unlike Nullable it wraps any type, so "set to null" and "not
    /// set" stay apart: default(Optional&lt;T&gt;) holds no value, while new Optional&lt;T&gt;(null) holds
    /// null.
    /// </summary>
    [Serializable]
    public readonly struct Optional<T>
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

        public static implicit operator Optional<T>(T value)
        {
            return new Optional<T>(value);
        }

        public override string ToString()
        {
            return HasValue ? Convert.ToString(value) : string.Empty;
        }
    }
}
