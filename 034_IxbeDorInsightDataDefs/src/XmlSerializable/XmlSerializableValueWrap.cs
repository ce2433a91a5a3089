/*
 * Wrappers that let XmlSerializer write a single value either as a "value" attribute or as a
 * "value" child element. Implicit conversions both ways let the wrapper and the raw value stand in
 * for each other in assignments.
 */
using System;
using System.Xml.Serialization;


namespace IxbeDor.Insight.DataDefs.XmlSerializable
{
    [Serializable]
    public class XmlSerializableValueWrap<T>
    {
        private T _value;

        public XmlSerializableValueWrap(T value)
        {
            Value = value;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it sets
        /// Value.
        /// </summary>
        public XmlSerializableValueWrap() { }

        [XmlAttribute("value")]
        public T Value
        {
            get => _value;
            set => _value = value;
        }

        public static implicit operator XmlSerializableValueWrap<T>(T value)
        {
            return new XmlSerializableValueWrap<T>(value);
        }

        /// <summary>
        /// Converting a null wrapper throws NullReferenceException.
        /// </summary>
        public static implicit operator T(XmlSerializableValueWrap<T> xmlSerializableValue)
        {
            return xmlSerializableValue.Value;
        }
    }

    /// <summary>
    /// The element form suits values that XmlSerializer cannot write as an attribute, since
    /// attributes accept only simple types.
    /// </summary>
    [Serializable]
    public class XmlSerializableValueElementWrap<T>
    {
        private T _value;

        public XmlSerializableValueElementWrap(T value)
        {
            Value = value;
        }

        public XmlSerializableValueElementWrap() { }

        [XmlElement("value")]
        public T Value
        {
            get => _value;
            set => _value = value;
        }

        public static implicit operator XmlSerializableValueElementWrap<T>(T value)
        {
            return new XmlSerializableValueElementWrap<T>(value);
        }

        /// <summary>
        /// As with the attribute form, converting a null wrapper throws NullReferenceException.
        /// </summary>
        public static implicit operator T(XmlSerializableValueElementWrap<T> xmlSerializableValue)
        {
            return xmlSerializableValue.Value;
        }
    }
}
