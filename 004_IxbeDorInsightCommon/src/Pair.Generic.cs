/*
 * Mutable two-value holder that can be serialized by XmlSerializer, data contracts or
 * [Serializable] formatters. Equality and hashing are based on the current values of First and
 * Second.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.Common
{
    [Serializable]
    [DataContract]
    public class Pair<T, K>
    {
        #region Private members

        private T _first;
        private K _second;

        #endregion

        #region Public properties

        [XmlElement("First")]
        [DataMember]
        public T First
        {
            get { return _first; }
            set { _first = value; }
        }

        [XmlElement("Second")]
        [DataMember]
        public K Second
        {
            get { return _second; }
            set { _second = value; }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances.
        /// </summary>
        public Pair()
        {
        }

        public Pair(T first, K second)
        {
            _first = first;
            _second = second;
        }
        #endregion

        #region Public methods

        public bool Equals(Pair<T, K> pair)
        {
            // The two-argument Equals here is object.Equals, which treats two nulls as equal and
            // otherwise calls the instance Equals.
            return Equals(pair.First, First) && Equals(pair.Second, Second);
        }
        public override bool Equals(Object obj)
        {
            if (!(obj is Pair<T, K> pair))
            {
                return false;
            }
            return Equals(pair.First, First) && Equals(pair.Second, Second);
        }

        public override int GetHashCode()
        {
            // A null value counts as 0. XOR means equal hashes cancel out, so Pair(3,3) of ints
            // hashes to 0. Changing either property changes the hash.
            return ((First == null) ? 0 : First.GetHashCode()) ^ ((Second == null) ? 0 : Second.GetHashCode());
        }

        public override string ToString()
        {
            // The doubled braces are literal braces, so Pair(1,"a") prints "{1 : a}".
            return String.Format("{{{0} : {1}}}", First, Second);
        }
        #endregion

        #region Private methods
        #endregion
    }
}
