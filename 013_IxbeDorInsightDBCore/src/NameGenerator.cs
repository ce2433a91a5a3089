using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DBCore
{
    /// <summary>
    /// Hands out names that are unique within one generator: the escaped base name, and when it is
    /// taken (or an index is asked for the first one too) the base name, separator and an index.
    /// Names longer than MaxLength lose characters at the end of the base name, never below
    /// MinLength characters.
    /// </summary>
    [Serializable]
    public sealed class NameGenerator
    {
        private readonly Dictionary<string, long> _nextIndexes;
        private readonly HashSet<string> _names;

        public NameGenerator(string prefix = null, string suffix = null, string separator = null, int minLength = 0, int maxLength = 0,
            int startIndex = 1, bool applyIndexToFirst = false, Func<string, string> escape = null,
            Func<int, string> indexFormatter = null, IEqualityComparer<string> comparer = null)
        {
            if (minLength < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minLength), minLength, "minLength < 0");
            }
            if (maxLength < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxLength), maxLength, "maxLength < 0");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex), startIndex, "startIndex < 0");
            }

            Prefix = prefix ?? string.Empty;
            Suffix = suffix ?? string.Empty;
            Separator = separator ?? string.Empty;
            MinLength = minLength;
            MaxLength = maxLength;
            StartIndex = startIndex;
            ApplyIndexToFirst = applyIndexToFirst;
            Escape = escape;
            IndexFormatter = indexFormatter ?? (index => index.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Comparer = comparer ?? StringComparer.Ordinal;
            _nextIndexes = new Dictionary<string, long>(Comparer);
            _names = new HashSet<string>(Comparer);
        }

        public string Prefix { get; }
        public string Suffix { get; }
        public string Separator { get; }
        public int MinLength { get; }

        /// <summary>
        /// 0 means no limit.
        /// </summary>
        public int MaxLength { get; }

        public int StartIndex { get; }
        public bool ApplyIndexToFirst { get; }
        public Func<string, string> Escape { get; }
        public Func<int, string> IndexFormatter { get; }
        public IEqualityComparer<string> Comparer { get; }

        /// <summary>
        /// A new unique name made from the given one. With skipEscaper the name is used without
        /// escaping.
        /// </summary>
        public string GetName(string name, bool applyIndexToFirst = false, bool skipEscaper = false)
        {
            var baseName = name ?? string.Empty;
            if (!skipEscaper && Escape != null)
            {
                baseName = Escape(baseName) ?? string.Empty;
            }

            var maxLength = MaxLength > 0 ? MaxLength - Prefix.Length - Suffix.Length : 0;
            if (MaxLength > 0 && maxLength < 1)
            {
                throw new InvalidOperationException("Prefix and suffix leave no room for a name.");
            }

            long index;
            var first = !_nextIndexes.TryGetValue(baseName, out index);
            if (first)
            {
                index = StartIndex;
            }

            string value;
            if (first && !ApplyIndexToFirst && !applyIndexToFirst)
            {
                value = MakeName(baseName, null, Separator, MinLength, maxLength);
                if (!_names.Contains(value))
                {
                    return Register(baseName, index, value);
                }
            }

            do
            {
                if (index >= int.MaxValue)
                {
                    throw new InvalidOperationException("No free index is left for the name.");
                }
                value = MakeName(baseName, IndexFormatter((int)index), Separator, MinLength, maxLength);
                index++;
            }
            while (_names.Contains(value));

            return Register(baseName, index, value);
        }

        /// <summary>
        /// Marks the names as taken.
        /// </summary>
        public void AddNames(IEnumerable<string> names)
        {
            if (names == null)
            {
                return;
            }
            foreach (var name in names)
            {
                if (name != null)
                {
                    _names.Add(name);
                }
            }
        }

        /// <summary>
        /// Marks the listed names as taken (null names are skipped).
        /// </summary>
        public void AddNames(params string[] names)
        {
            AddNames((IEnumerable<string>)names);
        }

        /// <summary>
        /// A generator that gives every item one name, asked for the first time the item is seen.
        /// </summary>
        public NameGenerator<T> CreateTyped<T>(IEqualityComparer<T> comparer = null)
        {
            return new NameGenerator<T>(this, comparer);
        }

        /// <summary>
        /// name + separator + index, the name shortened at its end so the whole fits maxLength
        /// (0 = no limit); the name keeps at least minLength characters.
        /// </summary>
        public static string MakeName(string name, string index = null, string separator = null, int? minLength = null, int maxLength = 0)
        {
            name = name ?? string.Empty;
            var tail = string.IsNullOrEmpty(index) ? string.Empty : (separator ?? string.Empty) + index;
            if (maxLength > 0 && name.Length + tail.Length > maxLength)
            {
                var keep = Math.Max(maxLength - tail.Length, Math.Min(minLength ?? 0, name.Length));
                name = name.Substring(0, Math.Max(0, Math.Min(keep, name.Length)));
            }
            return name + tail;
        }

        private string Register(string baseName, long nextIndex, string value)
        {
            _nextIndexes[baseName] = nextIndex;
            _names.Add(value);
            return Prefix + value + Suffix;
        }
    }
}
