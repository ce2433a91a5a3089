namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData.ExternalFields
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using IxbeDor.Insight.DataDefs.DocumentModels;
    using IxbeDor.Insight.DataDefs.DocumentModels.DBMappings;
    using IxbeDor.Insight.DataDefs.EventMapper;
    using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

    /// <summary>
    /// Field that helps to show display external fields which can be selected.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SelectListField
    {
        /// <summary>
        /// Field type
        /// </summary>
        private ESelectListFieldType _fieldType;

        /// <summary>
        /// Database field.
        /// </summary>
        private IDBField _field;

        /// <summary>
        /// Ideal field.
        /// </summary>
        private IDBField _idealItem;

        /// <summary>
        /// Comment
        /// </summary>
        private string _comment;

        /// <summary>
        /// Derrived field
        /// </summary>
        private BaseStatement _derrivedField;

        /// <summary>
        /// Table.
        /// </summary>
        private IDBTable _table;

        /// <summary>
        /// Field key
        /// </summary>
        private FieldKey _key;

        /// <summary>
        /// Base document.
        /// </summary>
        private DBMappingSourceBase _sourceBase;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectListField"/> class.
        /// </summary>
        /// <param name="field">External db field.</param>
        /// <param name="idealItem">Ideal item with which the corresponding table field editor control will be filled.</param>
        /// <param name="fieldType">Field type.</param>
        /// <param name="comment">Comment</param>
        /// <param name="derrivedField">Derrived field.</param>
        /// <param name="table">Table.</param>
        /// <param name="key">Key.</param>
        /// <param name="sourceBase">Base document.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Reviewed. Suppression is OK here.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "Reviewed. Suppression is OK here.")]
        private SelectListField(IDBField field, IDBField idealItem, ESelectListFieldType fieldType, string comment, BaseStatement derrivedField, IDBTable table, FieldKey key, DBMappingSourceBase sourceBase)
        {
            // The constructor is private so that every instance comes from a factory, and each
            // factory fixes the field type and the comment that go with it.
            this._table = table;
            this._sourceBase = sourceBase;
            this._key = key;
            this._fieldType = fieldType;
            this._derrivedField = derrivedField;
            this._field = field;
            this._idealItem = idealItem;
            this._comment = comment;
        }

        /// <summary>
        /// Gets or sets the field type.
        /// </summary>
        [DataMember]
        public ESelectListFieldType FieldType
        {
            get
            {
                return this._fieldType;
            }

            set
            {
                this._fieldType = value;
            }
        }

        /// <summary>
        /// Gets or sets the field that this class holds. This could either be the native field , or a derrived field.
        /// Depends on which factory method is invoked to construct the object.
        /// </summary>
        public IDBField Field
        {
            // Not a DataMember, so after a data-contract round trip this is null. The same holds
            // for IdealItem and Table.
            get
            {
                return this._field;
            }

            set
            {
                this._field = value;
            }
        }

        /// <summary>
        /// Ideal field.
        /// </summary>
        public IDBField IdealItem
        {
            get
            {
                return this._idealItem;
            }

            set
            {
                this._idealItem = value;
            }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        [DataMember]
        public string Comment
        {
            get
            {
                return this._comment;
            }

            set
            {
                this._comment = value;
            }
        }

        /// <summary>
        /// Gets or sets the derived(Expressions) field.
        /// </summary>
        [DataMember]
        public BaseStatement DerrivedField
        {
            get
            {
                return this._derrivedField;
            }

            set
            {
                this._derrivedField = value;
            }
        }

        /// <summary>
        /// Table
        /// </summary>
        public IDBTable Table
        {
            get
            {
                return this._table;
            }

            set
            {
                this._table = value;
            }
        }

        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        [DataMember]
        public FieldKey Key
        {
            get
            {
                return this._key;
            }

            set
            {
                this._key = value;
            }
        }

        /// <summary>
        /// Base document.
        /// </summary>
        [DataMember]
        public DBMappingSourceBase SourceBase
        {
            get
            {
                return this._sourceBase;
            }

            set
            {
                this._sourceBase = value;
            }
        }

        /// <summary>
        /// Creates the key field.
        /// </summary>
        /// <param name="field">External db field.</param>
        /// <param name="table">Table.</param>
        /// <param name="key">Key.</param>
        /// <param name="baseDocument">Base document.</param>
        /// <returns>
        /// Select list field.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "Reviewed. Suppression is OK here.")]
        public static SelectListField CreateKeyField(IDBField field, IDBTable table, FieldKey key, DBMappingSourceBase baseDocument)
        {
            // A key entry has no ideal item and no expression, and its comment is always "Key".
            return new SelectListField(field, null, ESelectListFieldType.Key, "Key", null, table, key, baseDocument);
        }

        /// <summary>
        /// Creates the constraint field.
        /// </summary>
        /// <param name="field">External db field.</param>
        /// <param name="table">Table.</param>
        /// <param name="key">Key.</param>
        /// <param name="baseDocument">Base document.</param>
        /// <returns>
        /// Select list field.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "Reviewed. Suppression is OK here.")]
        public static SelectListField CreateExternalConstraintField(IDBField field, IDBTable table, FieldKey key, DBMappingSourceBase baseDocument)
        {
            DerivedField derived = field as DerivedField;
            if (derived != null)
            {
                // A derived field is used both as Field and as IdealItem, and its transformation
                // expression is kept as DerrivedField. A plain field gets neither.
                return new SelectListField(field, field, ESelectListFieldType.ExternalConstraint, "External constraint", derived.TransformationExpression, table, key, baseDocument);
            }

            return new SelectListField(field, null, ESelectListFieldType.ExternalConstraint, "External constraint", null, table, key, baseDocument);
        }

        /// <summary>
        /// Creates the mapped field.
        /// </summary>
        /// <param name="field">External db field.</param>
        /// <param name="idealItem">Ideal item.</param>
        /// <param name="table">Table.</param>
        /// <param name="key">Key.</param>
        /// <param name="baseDocument">Base document.</param>
        /// <returns>
        /// Select list field.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5", Justification = "Reviewed. Suppression is OK here.")]
        public static SelectListField CreateMappedField(IDBField field, IDBField idealItem, IDBTable table, FieldKey key, DBMappingSourceBase baseDocument)
        {
            // The comment is the ideal item's DBName. Without an ideal item it falls back to
            // key.FieldName, so key must not be null in that case.
            return new SelectListField(field, idealItem, ESelectListFieldType.Mapped, idealItem == null ? key.FieldName : idealItem.DBName, null, table, key, baseDocument);
        }

        /// <summary>
        /// Creates the expression field.
        /// </summary>
        /// <param name="idealItem">Ideal item.</param>
        /// <param name="derivedField">Derived field.</param>
        /// <param name="table">Table.</param>
        /// <param name="key">Key.</param>
        /// <param name="baseDocument">Base document.</param>
        /// <returns>
        /// Select list field.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "Reviewed. Suppression is OK here.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7", Justification = "Reviewed. Suppression is OK here.")]
        public static SelectListField CreateExpressionField(IDBField idealItem, DerivedField derivedField, IDBTable table, FieldKey key, DBMappingSourceBase baseDocument)
        {
            // Both idealItem and derivedField are dereferenced, so neither may be null. Field
            // holds the derived field itself, not a native column.
            return new SelectListField(derivedField, idealItem, ESelectListFieldType.Expression, idealItem.DBName, derivedField.TransformationExpression, table, key, baseDocument);
        }

        /// <summary>
        /// Performs a hash function.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow. Unchecked makes it wrap instead of throwing, even
            // in a checked build.
            unchecked
            {
                int result = this._field != null ? this._field.GetHashCode() : 0;
                // Only the field hash is used, as Equals compares only the field. For example, a
                // field hash of 5 gives 5 * 397 = 1985, with or without an expression.
                result = result * 397;
                return result;
            }
        }

        /// <summary>
        /// Equates the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if two are equal; otherwise <c>false</c>.</returns>
        public bool Equals(SelectListField other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality looks only at the wrapped field. Entries with the same field but a
            // different type, comment, key or table compare equal, so a set or Distinct keeps just
            // one of them.
            return Equals(other._field, this._field) ;
        }
        
        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current <see cref="object"/>.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="object"/>; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type must match, so an instance of any subclass never equals a
            // SelectListField, even when both wrap the same field.
            if (obj.GetType() != typeof(SelectListField))
            {
                return false;
            }

            return this.Equals((SelectListField)obj);
        }
    }
}
