/*
 * Gives each object written a numeric string id for Json.NET's reference handling, and maps ids
 * back to objects while reading. Two dictionaries, one per direction, are filled together by
 * GetReference and AddReference. The state lasts until ClearReferenceDictionary empties both and
 * resets the counter, so ids restart at "1".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;

namespace IxbeDor.Insight.Common.JsonConverters
{
    /// <summary>
    /// A Json.NET reference resolver that one settings object keeps across calls (unlike the
    /// default one, made per serialization); its owner clears it with ClearReferenceDictionary
    /// before each use. Ids are numbers written as strings, counted from 1.
    /// </summary>
    public class CustomReferenceResolver : IReferenceResolver
    {
        private readonly Dictionary<string, object> _objectsById = new Dictionary<string, object>();
        /// <summary>
        /// Compares keys by identity, so two distinct objects that are Equal still get separate
        /// ids.
        /// </summary>
        private readonly Dictionary<object, string> _idsByObject = new Dictionary<object, string>(new ReferenceComparer());
        private int _referenceCount;

        public void ClearReferenceDictionary()
        {
            _objectsById.Clear();
            _idsByObject.Clear();
            _referenceCount = 0;
        }

        public object ResolveReference(object context, string reference)
        {
            object value;
            // An unknown id leaves value at null, and null is returned.
            _objectsById.TryGetValue(reference, out value);
            return value;
        }

        public string GetReference(object context, object value)
        {
            string reference;
            // The first time an object is seen it takes the next count: the first object gets "1"
            // and the second "2". A repeat returns its existing id.
            if (!_idsByObject.TryGetValue(value, out reference))
            {
                _referenceCount++;
                reference = _referenceCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                _idsByObject[value] = reference;
                _objectsById[reference] = value;
            }
            return reference;
        }

        public bool IsReferenced(object context, object value)
        {
            return _idsByObject.ContainsKey(value);
        }

        public void AddReference(object context, string reference, object value)
        {
            // Overwrites instead of throwing when the id or the object is already present.
            _objectsById[reference] = value;
            _idsByObject[value] = reference;
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                // Ignores any GetHashCode override, which matches the identity test above.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
