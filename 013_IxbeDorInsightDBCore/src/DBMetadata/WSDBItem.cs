/*
 * Describes one web-service parameter or field as a metadata item: its direction, position, CLR
 * type and the chain of structure steps leading to it. Only the type's full-name string survives
 * serialization, and the Type itself is rebuilt on demand through the GetTypeById resolver.
 */
namespace IxbeDor.Insight.DBCore.DBMetadata
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class WSDBItem : DBItem, IWSItem
    {
        /// <summary>
        /// Excluded from both binary and XML serialization; the Type getter rebuilds it from
        /// _typeString.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private Type _type;

        private EWSParameterType _parameterType;

        private int _parameterIndex;

        private string _typeString;

        private Func<string, Type> _getTypeById;

        /// <summary>
        /// Starts empty; AddtoTypePath appends steps in the order it is called.
        /// </summary>
        private List<StructureType> _typePath = new List<StructureType>();

        public WSDBItem()
        {
        }

        public WSDBItem(EWSParameterType parameterType, int parameterIndex)
        {
            _parameterType = parameterType;
            _parameterIndex = parameterIndex;
        }

        [XmlIgnore]
        public Func<string, Type> GetTypeById
        {
            get { return _getTypeById; }
            set { _getTypeById = value; }
        }

        public void AddtoTypePath(string name, EStructureType type)
        {
            _typePath.Add(new StructureType(name, type));
        }

        public List<StructureType> TypePath
        {
            get { return _typePath; }
            set { _typePath = value; }
        }

        [XmlIgnore]
        public Type Type
        {
            // Returns the cached Type first; otherwise resolves _typeString through the resolver
            // and caches the result; with no resolver it returns null.
            get
            {
                if (_type != null)
                    return _type;
                if (_getTypeById != null)
                    _type = _getTypeById.Invoke(_typeString);
                return _type;
            }
            // Assigning null clears the cached Type but leaves _typeString as it was.
            set
            {
                _type = value;
                if (value != null)
                    _typeString = value.FullName;
            }
        }

        public EWSParameterType ParameterType
        {
            get{ return _parameterType; }
            set{ _parameterType = value; }
        }

        public int ParameterIndex
        {
            get{ return _parameterIndex; }
            set{_parameterIndex = value;}
        }

        /// <summary>
        /// The resolver is not copied to the clone. TypeString is assigned after Type, so the clone
        /// ends with the source's string even when the source's Type was null.
        /// </summary>
        public IWSItem Clone()
        {
            return new WSDBItem(ParameterType, ParameterIndex)
            {
                ParameterType = ParameterType, 
                ParameterIndex = ParameterIndex, 
                Type = Type, 
                TypeString = TypeString, 
                TypePath = new List<StructureType>(_typePath)
            };
        }

        public string TypeString
        {
            get { return _typeString; }
            set { _typeString = value; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
