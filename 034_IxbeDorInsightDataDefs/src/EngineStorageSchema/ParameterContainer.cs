/*
 * Holds one named parameter value together with its ETypeKind as a serializable IParameter. The
 * parameterless constructor and the setters let serializers rebuild it, and the three-argument
 * constructor sets all fields at once.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema
{
    [Serializable]
    [DataContract]
    public class ParameterContainer : IParameter
    {
        private string _name;
        private object _value;
        private ETypeKind _type;

        public ParameterContainer()
        {

        }

        public ParameterContainer(string name, object value, ETypeKind type)
        {
            _name = name;
            _value = value;
            _type = type;
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value;}
        }

        /// <summary>
        /// Not a DataMember; it returns Name, so it needs no storage of its own.
        /// </summary>
        public string Representation
        {
            get { return Name; }
        }

        [DataMember]
        public ETypeKind Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Typed as object, so only Type describes the value's kind.
        /// </summary>
        [DataMember]
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

    }
}
