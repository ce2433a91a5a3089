/*
 * Web-service metadata item for a structured value whose members are held as Columns; it resolves
 * its CLR type lazily from a full-name string through a resolver, as WSDBItem does.
 */
namespace IxbeDor.Insight.DBCore.DBMetadata
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    [Serializable]
    public class WSDBItemsList : DBItemsList, IWSItem
    {
        [NonSerialized, XmlIgnore]
        private Type _type;

        private string _typeString;

        private Func<string, Type> _getTypeById;

        /// <summary>
        /// Defaults to Out; this type carries no parameter index.
        /// </summary>
        private EWSParameterType _parameterType = EWSParameterType.Out;

        private List<StructureType> _typePath = new List<StructureType>();
        /// <summary>
        /// Name and ID are passed to DBItemsList; Clone reuses them.
        /// </summary>
        public WSDBItemsList(string name, string id):base(name, id)
        {
        }

        [XmlIgnore]
        public Type Type
        {
            // A cached Type wins; otherwise the resolver maps _typeString to a Type, which is then
            // cached; with no resolver the result is null.
            get
            {
                if (_type != null)
                    return _type;
                if (_getTypeById != null)
                    _type = _getTypeById.Invoke(_typeString);
                return _type;
            }
            set
            {
                // A non-null Type also records its FullName; setting null keeps the old string, so
                // a later get with a resolver can bring the type back.
                _type = value;
                if (value != null)
                    _typeString = value.FullName;
            }
        }

        [XmlIgnore]
        public Func<string, Type> GetTypeById
        {
            get { return _getTypeById; }
            set { _getTypeById = value; }
        }

        public EWSParameterType ParameterType
        {
            get{ return _parameterType; }
            set{ _parameterType = value; }
        }

        public List<StructureType> TypePath
        {
            get { return _typePath; }
            set { _typePath = value; }
        }

        /// <summary>
        /// The columns list and the type path list are copied, so adding a column to the clone
        /// does not change the original.
        /// </summary>
        public IWSItem Clone()
        {
            // The resolver is not carried over; because TypeString is assigned after Type, the
            // source's string is what the clone ends with.
            return new WSDBItemsList(Name, ID)
            {
                Columns = CopyColumns(Columns),
                ParameterType = ParameterType,
                Type = Type,
                TypeString = TypeString,
                TypePath = new List<StructureType>(_typePath)
            };
        }

        /// <summary>
        /// Returns null for null input, otherwise a new list holding the same element references.
        /// </summary>
        private static List<T> CopyColumns<T>(List<T> source)
        {
            return source == null ? null : new List<T>(source);
        }

        public void AddtoTypePath(string name, EStructureType type)
        {
            _typePath.Add(new StructureType(name, type));
        }

        public string TypeString
        {
            get { return _typeString; }
            set { _typeString = value; }
        }
    }
}
