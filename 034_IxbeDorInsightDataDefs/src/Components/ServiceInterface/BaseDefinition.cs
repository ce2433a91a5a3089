/*
 * Defines a serializable base record for definitions keyed by a string id, with a name, parent id
 * and category, plus a typed subclass that adds a type kind, a Guid and an ordering string.
 * Equality and hashing go by id alone, and equality also accepts a bare Guid or string matched
 * against the id text. Sorting goes by name, falling back to id. The KnownType list lets the data
 * contract serializer accept each listed derived type wherever a BaseDefinition is declared.
 */
#region Usings directives

using System;
using System.Runtime.Serialization;

#endregion

namespace IxbeDor.Insight.DataDefs.Components.ServiceInterface
{
    [DataContract]
    [KnownType(typeof(ProcessDefinition))]
    [KnownType(typeof(ProcessAttributeDefinition))]
    [KnownType(typeof(BaseTypedDefinition))]
    [KnownType(typeof(TTDefinition))]
    [KnownType(typeof(DataDefs.Components.ServiceInterface.KPIScopeDefinition))]
    [KnownType(typeof(RecordDefinition))]
    [KnownType(typeof(DataDefs.Components.ServiceInterface.RecordFieldDefinition))]
    [KnownType(typeof(KPISettingDefinition))]
    [KnownType(typeof(ParameterDefinition))]
    [KnownType(typeof(TTItemDefinition))]
    [KnownType(typeof(ProcessStepDefinition))]
    public class BaseDefinition : IComparable<BaseDefinition>, IComparable
    {
        #region Variable Declaration

        /// <summary>
        /// Fields start empty rather than null, though the setters still allow null.
        /// </summary>
        private string _id = string.Empty;
        private string _parentId = string.Empty;
        private string _name = string.Empty;
        private string _category = string.Empty;

        #endregion

        #region Public Properties

        [DataMember]
        public string Id { get { return _id; } set { _id = value; } }
        [DataMember]
        public string Name { get { return _name; } set { _name = value; } }
        [DataMember]
        public string ParentId { get { return _parentId; } set { _parentId = value; } }
        [DataMember]
        public string Category { get { return _category; } set { _category = value; } }

        #endregion

        #region Constructors

        public BaseDefinition()
        {
        }

        /// <summary>
        /// The parentId default matches the field's empty-string default.
        /// </summary>
        public BaseDefinition(string id, string name, string parentId = "")
        {
            _id = id;
            _name = name;
            _parentId = parentId;
        }

        #endregion

        #region Methods

        public bool Equals(BaseDefinition obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // object.Equals also treats two null ids as equal.
            return object.Equals(obj._id, _id);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) { return false; }
            if (ReferenceEquals(this, obj)) { return true; }
            // A Guid matches only through its ToString text, which is lowercase and hyphenated, so
            // an id stored in uppercase or without hyphens never equals that Guid.
            if (obj is Guid || obj is string) { return _id == obj.ToString(); }
            if (!(obj is BaseDefinition)) { return false; }
            return Equals((BaseDefinition)obj);
        }

        public override int GetHashCode()
        {
            // Hashes by id alone, in step with Equals.
            return _id != null ? _id.GetHashCode() : 0;
        }

        public override string ToString()
        {
            return string.Format("Id = {0}; Name = {1}", this._id, this._name);
        }

        #endregion 

        #region IComparable<BaseDefinition> Members

        public int CompareTo(object obj)
        {
            // Any argument that is not a BaseDefinition arrives at the typed overload as null.
            return CompareTo(obj as BaseDefinition);
        }

        public int CompareTo(BaseDefinition other)
        {
            // Names order by culture-sensitive string comparison; if either name is null, ids are
            // compared instead, and if an id is null too, the two count as equal (0).
            if (Name != null && other.Name != null)
            {
                return Name.CompareTo(other.Name);
            }

            if (Id != null && other.Id != null)
            {
                return Id.CompareTo(other.Id);
            }

            return 0;
        }

        #endregion
    }

    [DataContract]
    public class BaseTypedDefinition : BaseDefinition
    {
        #region Variable Declaration

        /// <summary>
        /// Starts at the enum's zero value; TTId starts as Guid.Empty and OrderBy as null, unlike
        /// the base fields.
        /// </summary>
        private Common.ETypeKind _type = 0;
        private Guid _ttId;
        private string _orderBy;

        #endregion

        #region Public Properties

        [DataMember]
        public Common.ETypeKind Type { get { return _type; } set { _type = value; } }
        [DataMember]
        public Guid TTId { get { return _ttId; } set { _ttId = value; } }
        [DataMember]
        public string OrderBy { get { return _orderBy; } set { _orderBy = value; } }

        #endregion
        #region Constructors

        public BaseTypedDefinition()
        {
        }

        #endregion
    }
}
