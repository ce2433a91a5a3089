using System;
using System.Linq;

namespace IxbeDor.Insight.Common
{
    /// <summary>
    /// Identifies an item of a structure by the names on the way to it (e.g. table, then field);
    /// two identificators are equal when their parts are.
    /// </summary>
    [Serializable]
    public sealed class PathIdentificator : IEquatable<PathIdentificator>
    {
        private readonly string[] _parts;

        public PathIdentificator(params string[] parts)
        {
            _parts = parts ?? new string[0];
        }

        public string[] Parts
        {
            get { return (string[])_parts.Clone(); }
        }

        /// <summary>
        /// The identificator of a child item of this one.
        /// </summary>
        public PathIdentificator Append(string part)
        {
            return new PathIdentificator(_parts.Concat(new[] { part }).ToArray());
        }

        public bool Equals(PathIdentificator other)
        {
            return !ReferenceEquals(other, null) && _parts.SequenceEqual(other._parts, StringComparer.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PathIdentificator);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                foreach (var part in _parts)
                    hash = hash * 31 + (part == null ? 0 : StringComparer.Ordinal.GetHashCode(part));
                return hash;
            }
        }

        public override string ToString()
        {
            return string.Join(".", _parts);
        }
    }
}
