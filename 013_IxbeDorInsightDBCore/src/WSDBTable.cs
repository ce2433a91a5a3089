/*
 * Table metadata for a web-service parameter that keeps its CLR type both as a Type and as a
 * type-name string. XML serialization carries only the string. After deserialization the Type is
 * rebuilt on first read by passing TypeString to the GetTypeById callback.
 */
using System;
    using System.Collections.Generic;
	using System.Xml.Serialization;
using IxbeDor.Insight.DBCore.DBMetadata;
namespace IxbeDor.Insight.DBCore
{
    [Serializable()]
    public class WSDBTable : DBTable, IxbeDor.Insight.DBCore.DBMetadata.IWSItem
    {
        private EWSParameterType _parameterType;
        private List<StructureType> _typePath = new List<StructureType>();
        private  Type _type;
        private string _typeString;
        private Func<string, Type> _getTypeById;
        public WSDBTable (string name) : base(name)
        {    
        }

        public EWSParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public  Type Type
        {
            // Returns the cached type if there is one. Otherwise it asks GetTypeById, if assigned,
            // and caches the answer; a null answer means the lookup repeats on the next read.
            get
            {
                if (_type != null)
                {
                    return _type;
                }

                if (_getTypeById != null)
                {
                    _type = _getTypeById.Invoke(_typeString);
                }

                return _type;
            }
            // Setting a type also records its FullName in TypeString. Setting null clears the
            // cache but keeps the old string, so the next read resolves it again.
            set { 
                _type = value;
                if (value != null)
                {
                    _typeString = value.FullName;
                }

            }
        }
        
        public List<StructureType> TypePath
        {
            get { return _typePath; }
            set { _typePath = value; }
        }
        public string TypeString
        {
            get { return _typeString; }
            set { _typeString = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public Func<string, Type> GetTypeById
        {
            get { return _getTypeById; }
            set { _getTypeById = value; }
        }
        public void AddtoTypePath(string name,IxbeDor.Insight.DBCore.DBMetadata.EStructureType type)
        {
            _typePath.Add(new StructureType(name, type));
        }

        /// <summary>
        /// Reading Type here can call GetTypeById. TypeString is assigned after Type, so the copy
        /// keeps the stored string rather than FullName. TypePath gets a new list with the same
        /// elements, and GetTypeById is not copied.
        /// </summary>
        public IWSItem Clone()
        {
            return new WSDBTable ( Name)
            {
                ParameterType = ParameterType,
                Type = Type,
                TypeString = TypeString,
                TypePath = new List<StructureType>(_typePath)
            };
        }
    

        public override string ToString()
        {
            return Name;
        }

    }
    }
