/*
 * Wraps one int so that reads, writes, increments and decrements through Value, Increment and
 * Decrement each run under a private lock object, while RawValue reads and writes the same field
 * without taking that lock.
 */
namespace IxbeDor.Insight.Scheduler
{
    /// <summary>
    /// Counter is a simple thread-safe integer wrapper.
    /// </summary>
    public class Counter
    {
        private readonly object _lock = new object();
        private int _rawValue;

        public int RawValue
        {
            get => _rawValue;
            set => _rawValue = value;
        }

        public int Value
        {
            get
            {
                lock (_lock)
                {
                    return _rawValue;
                }
            }
            set
            {
                lock (_lock)
                {
                    _rawValue = value;
                }
            }
        }

        /// <summary>
        /// Returns the value after the increment inside the lock, so a stored 4 becomes 5 and the
        /// caller gets 5 even if another thread changes it right after.
        /// </summary>
        public int Increment()
        {
            var value = 0;
            lock (_lock)
            {
                value = ++_rawValue;
            }
            return value;
        }

        /// <summary>
        /// Mirrors Increment: a stored 5 becomes 4 and 4 is returned.
        /// </summary>
        public int Decrement()
        {
            var value = 0;
            lock (_lock)
            {
                value = --_rawValue;
            }
            return value;
        }
    }
}
