/*
 * Represents a web-service method as a data-source table. A WSDBTable's columns become a tree of
 * complex fields and simple DataSourceWSField leaves. The method and its fields each keep a
 * runtime Type together with its full name, and the Type itself is not serialized. After
 * deserialization, OnDeserialization resolves each stored TypeString against the assembly compiled
 * from GeneratedCode, falling back to Type.GetType. GetTypeById is an optional resolver that the
 * lazy Type getters use only while the cached Type is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels.Builders;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    [DataContract]
    [DAL.DocumentSerialization(DAL.DocumentSerializationEngine.Xml, DocumentBuilder = typeof(DataSourceTableBuilder), Category = "DataSourceTable", TypeForSerialization = typeof(DataSourceTable))]
    public class DataSourceWSMethod : DataSourceTable, DBCore.DBMetadata.IWSItem, IDeserializationCallback
    {
        private DBCore.DBMetadata.EWSParameterType _parameterType;

        [NonSerialized]
        [XmlIgnore]
        private Type _type;

        private string _typeString;

        private Func<string, Type> _getTypeById;

        private List<DBCore.StructureType> _typePath = new List<DBCore.StructureType>();

        private string _generatedCode;
        private DocumentReference<DataSource> _connection;


        /// <summary>
        /// Gets a new Guid on every call. TypePath is copied entry by entry into new StructureType
        /// objects, and the columns are converted recursively into fields.
        /// </summary>
        public DataSourceWSMethod(DBCore.WSDBTable table)
        {
            Id = Guid.NewGuid();
            Name = table.Name;
            ParameterType = table.ParameterType;
            WSType = table.Type;
            TypeString = table.TypeString;
            TypePath = table.TypePath.ConvertAll(input => new DBCore.StructureType(input.Name, input.Type));
            AddFields(table.Columns, this);
        }

        public DataSourceWSMethod()
        {
        }

        #region IWSItem Members

        Type DBCore.DBMetadata.IWSItem.Type
        {
            get { return WSType; }

            set { WSType = value; }
        }

        [DataMember]
        public List<DBCore.StructureType> TypePath
        {
            get { return _typePath; }
            set { _typePath = value; }
        }
        /// <summary>
        /// Only data-contract serialization carries the generated source. XML output leaves it out,
        /// while Assembly compiles from it.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public string GeneratedCode
        {
            get { return _generatedCode; }
            set { _generatedCode = value; }
        }

        [DataMember]
        public DocumentReference<DataSource> Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        [XmlIgnore]
        public Func<string, Type> GetTypeById
        {
            get { return _getTypeById; }
            set { _getTypeById = value; }
        }
        Assembly _assembly;
        [XmlIgnore]
        public Assembly Assembly
        {
            // Compiles and loads on first access and then returns the cached assembly, so a later
            // change to GeneratedCode is not recompiled on this instance.
            get
            {
                if(_assembly!=null) return _assembly;
                byte[] assembly = DBCore.DBMetadata.WSUtils.CompileSource(new [] { _generatedCode });
                var assemply = Assembly.Load(assembly);
                _assembly = assemply;
                return assemply;
            }
        }
        [XmlIgnore]
        public Type WSType
        {
            get
            {
                // A null result from the resolver is not kept as a cache hit, so the resolver is
                // asked again on the next read.
                if (_type != null) return _type;

                if (_getTypeById != null)
                {
                    _type = _getTypeById(_typeString);
                }
                return _type;
            }
            set
            {
                // Keeps TypeString in step with the Type. Assigning null leaves the previous
                // TypeString in place.
                _type = value;
                if (value != null)
                {
                    _typeString = value.FullName;
                }
            }
        }

        [DataMember]
        [XmlAttribute]
        public DBCore.DBMetadata.EWSParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        [XmlAttribute]
        [DataMember]
        public string TypeString
        {
            get { return _typeString; }
            set { _typeString = value; }
        }

        #endregion

        /// <summary>
        /// Walks the column tree depth-first. Item lists become complex fields whose children are
        /// added under them, single items become simple fields, and any other DBItem kind is
        /// ignored. The list check comes first, so it wins for a column matching both casts.
        /// </summary>
        private void AddFields(List<DBCore.DBMetadata.DBItem> columns, IFieldList current)
        {
            foreach (DBCore.DBMetadata.DBItem column in columns)
            {
                var item = column as DBCore.DBMetadata.WSDBItemsList;
                var wsItem = column as DBCore.DBMetadata.WSDBItem;
                if (item != null)
                {
                    var complexField = new DataSourceWSComplexField();
                    complexField.Id = item.Name;
                    complexField.ParameterType = item.ParameterType;
                    complexField.TypeString = item.TypeString;
                    complexField.TypePath = item.TypePath;
                    current.AddField(complexField);
                    AddFields(item.Columns, complexField);
                }
                else if (wsItem != null)
                {
                    var simpleField = new DataSourceWSField();
                    simpleField.Id = wsItem.Name;
                    simpleField.ParameterType = wsItem.ParameterType;
                    simpleField.ParameterIndex = wsItem.ParameterIndex;
                    simpleField.SetWSType(wsItem.Type);
                    // Runs after SetWSType, so the item's own TypeString replaces the FullName
                    // that SetWSType stored.
                    simpleField.TypeString = wsItem.TypeString;
                    simpleField.TypePath = wsItem.TypePath;
                    // Enum types are mapped to string first, so an enum column gets the string
                    // field type.
                    simpleField.Type = Common.TypeUtils.TypeConversion.ConvertToEType(GetType(wsItem.Type));
                    current.AddField(simpleField);
                }
            }
        }

        /// <summary>
        /// Data-contract deserialization lands here and reuses the IDeserializationCallback path;
        /// the context argument is not used.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            OnDeserialization(c);
        }

        public void OnDeserialization(object wsMethod)
        {
            // Flattens the field tree, treating any IFieldList as having children, and keeps the
            // fields that carry a TypeString. Every field in the tree must implement IWSItem, or
            // the cast throws. The query is lazy and runs in the loop below.
            var noWSTypeFields = Fields.TreeAsEnumerable(@field =>
                                                               { if (@field is IFieldList) return ((IFieldList)@field).Fields; else return new List<DataSourceField>(); })
                                                                .Where(sourceField => !string.IsNullOrEmpty(((DBCore.DBMetadata.IWSItem)sourceField).TypeString));
            if (!string.IsNullOrEmpty(TypeString))
            {
                // Reading Assembly compiles GeneratedCode if nothing is cached yet. The compiled
                // assembly is searched before the loaded runtime types.
                WSType = Assembly.GetType(TypeString) ?? Type.GetType(TypeString);
            }
            foreach (DBCore.DBMetadata.IWSItem sourceField in noWSTypeFields)
            {
                sourceField.Type = Assembly.GetType(sourceField.TypeString) ?? Type.GetType(sourceField.TypeString);
            }
        }

        public void AddtoTypePath(string name, DBCore.DBMetadata.EStructureType type)
        {
            _typePath.Add(new DBCore.StructureType(name, type));
        }

        DBCore.DBMetadata.IWSItem DBCore.DBMetadata.IWSItem.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Sets only the parameter type, the type name and a new TypePath list holding the same
        /// StructureType objects. Name, fields, connection and generated code stay at the
        /// parameterless constructor's defaults.
        /// </summary>
        public DataSourceWSMethod Clone()
        {
            return new DataSourceWSMethod { ParameterType = ParameterType, TypeString = TypeString, TypePath = new List<DBCore.StructureType>(_typePath) };
        }

        /// <summary>
        /// Maps enums to string so the field-type conversion never sees an enum.
        /// </summary>
        private Type GetType(Type fieldType)
        {
            if (fieldType.IsEnum)
            return typeof(string);
            return fieldType;
        }
    }

    [DataContract]
    [Serializable]
    public class DataSourceWSField : DataSourceField, DBCore.DBMetadata.IWSItem
    {
        [NonSerialized]
        [XmlIgnore]
        private Type _type;

        private int _parameterIndex;
        private string _typeString;
        private Func<string, Type> _getTypeById;
        private List<DBCore.StructureType> _typePath = new List<DBCore.StructureType>();
        /// <summary>
        /// Fields count as input parameters unless told otherwise.
        /// </summary>
        private DBCore.DBMetadata.EWSParameterType _parameterType = DBCore.DBMetadata.EWSParameterType.In;
        

        public DataSourceWSField()
        {
        }

        /// <summary>
        /// Uses the item's TypePath list itself rather than a copy. ws.Type is converted directly,
        /// with no enum-to-string step.
        /// </summary>
        public DataSourceWSField(DBCore.DBMetadata.WSDBItem ws)
        {
            _typePath = ws.TypePath;
            _parameterType = ws.ParameterType;
            _type = ws.Type;
            _parameterIndex = ws.ParameterIndex;
            _typeString = ws.TypeString;
            Id = ws.Name;
            Type = Common.TypeUtils.TypeConversion.ConvertToEType(ws.Type);
        }


        [XmlIgnore]
        public Func<string, Type> GetTypeById
        {
            get { return _getTypeById; }
            set { _getTypeById = value; }
        }
        [XmlIgnore]
        public string Name
        {
            get { return Id; }
            set { Id = value; }
        }

        [DataMember]
        public List<DBCore.StructureType> TypePath
        {
            get { return _typePath; }
            set { _typePath = value; }
        }

        /// <summary>
        /// Same lazy resolution as WSType on the method: use the cached Type, else ask the resolver
        /// if one is set.
        /// </summary>
        public Type GetWSType()
        {
            if (_type != null) return _type;

            if (_getTypeById != null)
            {
                _type = _getTypeById(_typeString);
            }
            return _type;
        }

        public void SetWSType(Type value)
        {
            _type = value;
            if (value != null)
            {
                _typeString = value.FullName;
            }
        }

        [XmlIgnore]
        Type DBCore.DBMetadata.IWSItem.Type
        {
            get
            {
                return GetWSType();
            }
            set
            {
                SetWSType(value);
            }
        }

        [DataMember]
        [XmlAttribute]
        public DBCore.DBMetadata.EWSParameterType ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }
        [DataMember]
        [XmlAttribute]
        public int ParameterIndex
        {
            get { return _parameterIndex; }
            set { _parameterIndex = value; }
        }
        [DataMember]
        [XmlAttribute]
        public string TypeString
        {
            get { return _typeString; }
            set { _typeString = value; }
        }
        


        public void AddtoTypePath(string name, DBCore.DBMetadata.EStructureType type)
        {
            _typePath.Add(new DBCore.StructureType(name, type));
        }

        public virtual DBCore.DBMetadata.IWSItem Clone()
        {
            // Type here is the inherited field type, not the web-service Type, so the runtime Type
            // and the resolver are not carried over. The clone resolves only through its
            // TypeString once a resolver is assigned.
            return new DataSourceWSField { ParameterType = ParameterType, ParameterIndex = ParameterIndex, Type = Type, TypeString = TypeString, TypePath = new List<DBCore.StructureType>(_typePath) };
        }
    }
}
