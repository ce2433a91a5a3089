/*
 * Adapters for XmlSerializer, which does not serialize types that implement IDictionary. A
 * list-shaped view exposes a Dictionary's entries as key/value wrapper items: serializing
 * enumerates them, and deserializing calls Add for each item. A second wrapper writes a single
 * value as an "id" attribute, with implicit conversions to and from the raw value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace IxbeDor.Insight.DataDefs.XmlSerializable
{
    /// <summary>
    /// Only Add, Clear, Count and enumeration work; index-based and search members throw
    /// NotSupportedException. Add throws on a duplicate key, as Dictionary.Add does.
    /// </summary>
    public class XmlSerializableDictionaryWrap<TKey, TValue, TItemWrap> : IList<TItemWrap>
        where TItemWrap : IXmlSerializableKeyValuePair<TKey, TValue>, new()
    {
        /// <summary>
        /// The same dictionary passed to the constructor; Add and Clear change it directly.
        /// </summary>
        public Dictionary<TKey, TValue> Dictionary { get; private set; }

        public XmlSerializableDictionaryWrap(Dictionary<TKey, TValue> dictionary)
        {
            Dictionary = dictionary;
        }

        public int IndexOf(TItemWrap item)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, TItemWrap item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public TItemWrap this[int index]
        {
            get { throw new NotSupportedException(); }

            set { throw new NotSupportedException(); }
        }

        public void Add(TItemWrap item)
        {
            Dictionary.Add(item.Key, item.Value);
        }

        public void Clear()
        {
            Dictionary.Clear();
        }

        public bool Contains(TItemWrap item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(TItemWrap[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        public int Count
        {
            get { return Dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(TItemWrap item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A fresh TItemWrap is built for each key in key-enumeration order, so editing an
        /// enumerated item does not change the dictionary.
        /// </summary>
        public IEnumerator<TItemWrap> GetEnumerator()
        {
            return Dictionary.Keys.Select(key =>
            {
                return new TItemWrap() {Key = key, Value = Dictionary[key]};
            }).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Writes its value as an "id" attribute; the parameterless constructor is what XmlSerializer
    /// uses when reading.
    /// </summary>
    [Serializable]
    public class XmlSerializableIdWrap<T>
    {
        private T _value;

        public XmlSerializableIdWrap(T value)
        {
            Value = value;
        }

        public XmlSerializableIdWrap() { }

        [XmlAttribute("id")]
        public T Value
        {
            get => _value;
            set => _value = value;
        }

        public static implicit operator XmlSerializableIdWrap<T>(T value)
        {
            return new XmlSerializableIdWrap<T>(value);
        }

        /// <summary>
        /// Converting a null wrapper throws NullReferenceException.
        /// </summary>
        public static implicit operator T(XmlSerializableIdWrap<T> xmlSerializableValue)
        {
            return xmlSerializableValue.Value;
        }
    }
}
