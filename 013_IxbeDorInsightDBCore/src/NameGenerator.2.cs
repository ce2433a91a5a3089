using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Gives every item one unique name from the underlying generator; asking again for the same
    /// item returns the name it already has.
    /// </summary>
    public sealed class NameGenerator<T>
    {
        private readonly Dictionary<T, string> _names;

        public NameGenerator(NameGenerator generator, IEqualityComparer<T> comparer = null)
        {
            Generator = generator ?? throw new ArgumentNullException(nameof(generator));
            _names = new Dictionary<T, string>(comparer ?? EqualityComparer<T>.Default);
        }

        public NameGenerator Generator { get; }

        /// <summary>
        /// The item's name; the first call makes it from name. A null item gets a new name every
        /// time.
        /// </summary>
        public string GetName(T item, string name, bool applyIndexToFirst = false, bool skipEscaper = false)
        {
            if (item == null)
            {
                return Generator.GetName(name, applyIndexToFirst, skipEscaper);
            }

            string result;
            if (!_names.TryGetValue(item, out result))
            {
                result = Generator.GetName(name, applyIndexToFirst, skipEscaper);
                _names.Add(item, result);
            }
            return result;
        }
    }
}
