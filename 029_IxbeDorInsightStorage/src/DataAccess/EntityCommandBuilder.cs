namespace IxbeDor.Insight.Storage.DataAccess
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using DBCore;
    using DBCore.SQLLayer;
    using DataDefs.Interfaces;

    #endregion // Using Directives

    /// <summary>
    /// Provides helper methods for command builder.
    /// </summary>
    /// <typeparam name="T">Type of entity</typeparam>
    internal sealed class EntityCommandBuilder<T> where T : IEntity, new()
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityCommandBuilder{T}"/> class.
        /// </summary>
        public EntityCommandBuilder()
        {
            #region Initializes Entity Attributes

            // Every entity type must carry EntityTableAttribute; without it this cast yields null
            // and the validation below throws a NullReferenceException.
            EntityTableAttribute entityAttributes = (EntityTableAttribute)TypeDescriptor.GetAttributes(typeof(T))[typeof(EntityTableAttribute)];

            Fields = new FieldDescriptionCollection();
            // Every public property of the type becomes a field, keyed by property name, so a
            // duplicate name throws from the keyed collection.
            foreach (FieldDescription field in
                TypeDescriptor.GetProperties(typeof(T)).Cast<PropertyDescriptor>().Select(property => new FieldDescription(property)))
            {
                Fields.Add(field);
            }

            #endregion // Initializes Entity Attributes

            #region Entity Validation

            // The primary key named in the table attribute must match a property name; otherwise
            // construction fails and no commands can be built for the type.
            if (!Fields.Contains(entityAttributes.PrimaryKeyName))
            {
                throw new InvalidOperationException();
            }

            // A foreign key is optional, but when one is named it must also match a property.
            if (entityAttributes.ForeignKeyName != null && !Fields.Contains(entityAttributes.ForeignKeyName))
            {
                throw new InvalidOperationException();
            }

            #endregion // Entity Validation

            #region Initializes Internal Fields

            string name = entityAttributes.TableName;
            TableName = name;
            PrimaryKey = Fields[entityAttributes.PrimaryKeyName];
            // An empty foreign key name is treated the same as none, so select-all and delete-all
            // reject any master ID.
            ForeignKey = !string.IsNullOrEmpty(entityAttributes.ForeignKeyName) ? Fields[entityAttributes.ForeignKeyName] : null;

            #endregion // Initializes Internal Fields
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Gets the name of entity table.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// Gets the name of entity's primary key.
        /// </summary>
        public string PrimaryKeyName { [DebuggerStepThrough] get { return PrimaryKey.Name; } }

        private FieldDescription PrimaryKey { get; set; }

        private FieldDescription ForeignKey { get; set; }

        private FieldDescriptionCollection Fields { get; set; }

        #endregion // Properties

        #region Enumerations

        /// <summary>
        /// Returns the enumerable collection of the table fields that are available for inserting.
        /// </summary>
        /// <returns>The enumerable collection of the table fields that are available for inserting</returns>
        private IEnumerable<FieldDescription> InsertableFields()
        {
            // The primary key is left out because the insert command supplies it through the
            // auto-increment column instead.
            return Fields.Where(item => item != PrimaryKey);
        }

        /// <summary>
        /// Returns the enumerable collection of the table fields that are available for updating.
        /// </summary>
        /// <returns>The enumerable collection of the table fields that are available for updating</returns>
        private IEnumerable<FieldDescription> UpdatableFields()
        {
            // Fields marked read-only are still inserted but never updated, and the primary key is
            // only used in the WHERE clause.
            return Fields.Where(item => item != PrimaryKey).Where(item => !item.Attributes.IsReadOnly);
        }

        #endregion // Enumerations

        #region Creation Method

        /// <summary>
        /// Creates SELECT command to select all items from entity table.
        /// </summary>
        /// <param name="id">The optional ID of master entity</param>
        /// <returns>An instance of <see cref="Select"/> for selecting all items from entity table</returns>
        public Select CreateSelectAllCommand(object id)
        {
            // Filtering by a master ID is only meaningful when the entity declares a foreign key,
            // so passing an ID without one is rejected instead of being ignored.
            if (ForeignKey == null && id != null)
            {
                throw new NotSupportedException(@"ForeignKey == null && id != null");
            }

            var select = new Select(TableName, SQLConstant.STAR);
            // A null ID selects every row in the table, even when a foreign key exists.
            if (ForeignKey != null && id != null)
            {
                select.Where.AddOperands(new SQLColumn(select.From, ForeignKey.Name), SQLOperator.Equal, new SQLConstant(id));
            }

            return select;
        }

        /// <summary>
        /// Creates SELECT command to select item from entity table.
        /// </summary>
        /// <param name="id">The ID of item to be selected</param>
        /// <returns>An instance of <see cref="Select"/> for selecting item from entity table</returns>
        public Select CreateSelectCommand(long id)
        {
            var select = new Select(TableName, SQLConstant.STAR);
            select.Where.AddOperands(new SQLColumn(select.From, PrimaryKey.Name), SQLOperator.Equal, new SQLConstant(id));

            return select;
        }

        /// <summary>
        /// Creates a command to insert new item.
        /// </summary>
        /// <param name="item">The item to be inserted</param>
        /// <returns>An instance of command to insert new item</returns>
        public Insert CreateInsertCommand(T item)
        {
            var command = new Insert(TableName);
            // PrimaryKey is always set by the constructor, so the auto-increment column is always
            // added first.
            if (PrimaryKey != null)
            {
                command.Columns.Add(new AutoIncrementSQLColumn(command.Table, PrimaryKey.Name));
                command.Values.Add(new AutoIncrementValue(command.Table));
            }

            // Property values are read from the item here, so a null item fails inside the
            // property getter instead of with an argument check.
            FillParameters(command, InsertableFields(), item);

            return command;
        }

        /// <summary>
        /// Creates a command to update existing item.
        /// </summary>
        /// <param name="item">The item to be updated</param>
        /// <returns>An instance of command to update existing item</returns>
        public Update CreateUpdateCommand(T item)
        {
            var command = new Update(TableName);
            FillParameters(command, UpdatableFields(), item);
            // The row is matched on the key value currently held by the item, so the key must
            // already be populated from an earlier read or insert.
            command.Where.AddOperands(
                new SQLColumn(command.Table, PrimaryKey.Name), 
                SQLOperator.Equal, 
                new SQLConstant(PrimaryKey.Property.GetValue(item)));

            return command;
        }

        /// <summary>
        /// Creates a command to delete existing item.
        /// </summary>
        /// <param name="id">The ID of item to be deleted</param>
        /// <returns>An instance of command to delete existing item</returns>
        public Delete CreateDeleteCommand(long id)
        {
            var command = new Delete(TableName);
            command.Where.AddOperands(new SQLColumn(command.From, PrimaryKey.Name), SQLOperator.Equal, new SQLConstant(id));

            return command;
        }

        /// <summary>
        /// Creates a command to delete all existing items.
        /// </summary>
        /// <param name="id">The optional ID of master entity</param>
        /// <returns>An instance of command to delete existing items</returns>
        public Delete CreateDeleteAllCommand(object id)
        {
            // As in select-all, a master ID without a foreign key is rejected, not dropped.
            if (ForeignKey == null && id != null)
            {
                throw new NotSupportedException(@"ForeignKey == null && id != null");
            }

            var command = new Delete(TableName);
            // A null ID deletes every row in the table.
            if (ForeignKey != null && id != null)
            {
                command.Where.AddOperands(new SQLColumn(command.From, ForeignKey.Name), SQLOperator.Equal, new SQLConstant(id));
            }

            return command;
        }

        /// <summary>
        /// Creates SQL command to select auto-increment value for a specific entity.
        /// </summary>
        /// <param name="connectionInformation">Connection Information</param>
        /// <returns>SQL command to select auto-increment</returns>
        internal Select CreateAutoIncrementSelectCommand(ConnectionInformation connectionInformation)
        {
            var command = new Select { UseAlias = false };
            // Oracle requires a FROM clause for a scalar select, so the query reads from DUAL
            // there; other databases use no FROM.
            if (EDatabaseType.Oracle == connectionInformation.DatabaseType)
            {
                command.From = new SQLTable("DUAL");
            }

            command.AddColumn(new AutoIncrementSQLColumn(new SQLTable(TableName), PrimaryKey.Name));

            return command;
        }

        #endregion // Creation Method

        #region Reading Method

        /// <summary>
        /// Reads entity object from data record.
        /// </summary>
        /// <param name="record">Data record to be read</param>
        /// <returns>An instance of entity object</returns>
        public T Read(IDataRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException("record");
            }

            T item = new T();
            foreach (FieldDescription field in Fields)
            {
                // The record must have a column for every mapped property; a missing column makes
                // the indexer throw.
                object value = record[field.Name];
                if (Convert.IsDBNull(value))
                {
                    // Database NULL becomes an empty string for string properties and is otherwise
                    // left at the property's default value.
                    value = field.Property.PropertyType == typeof(string) ? string.Empty : null;
                }

                object convertedValue;
                if (value == null)
                {
                    convertedValue = null;
                }
                else if (value is DateTime || value is string)
                {
                    // Dates and strings are assigned without ChangeType; a string is parsed only
                    // when the property is a Guid, because Convert.ChangeType cannot produce a
                    // Guid.
                    convertedValue = field.Property.PropertyType == typeof(Guid) ? Guid.Parse(value.ToString()) : value;
                }
                else
                {
                    // Nullable properties are converted to their underlying type, so a decimal
                    // column value of 5 becomes int 5 for an int? property.
                    Type propertyType = Nullable.GetUnderlyingType(field.Property.PropertyType) ?? field.Property.PropertyType;
                    convertedValue = Convert.ChangeType(value, propertyType);
                }

                if (convertedValue != null)
                {
                    field.Property.SetValue(item, convertedValue);
                }
            }

            return item;
        }

        #endregion // Reading Method

        #region Private Methods

        private static void AddParameter(SQLBaseQuery command, FieldDescription field, object value)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (field == null)
            {
                throw new ArgumentNullException("field");
            }

            // A null value is sent as DBNull so the column is written as SQL NULL.
            SQLConstant constant = new SQLConstant(value ?? DBNull.Value);
            if (command is Insert)
            {
                (command as Insert).AddColumnAndValue(field.Name, constant);
            }
            else if (command is Update)
            {
                (command as Update).AddColumn(field.Name, constant);
            }
        }

        private static void FillParameters(SQLBaseQuery command, IEnumerable<FieldDescription> fields, T item)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            if (fields == null)
            {
                throw new ArgumentNullException("fields");
            }

            foreach (FieldDescription field in fields)
            {
                object value = field.Property.GetValue(item);
                // Null and empty strings are normalised by the field's nullability: a nullable
                // field stores NULL, any other stores an empty string.
                if (field.Property.PropertyType == typeof(string) && string.IsNullOrEmpty((string)value))
                {
                    value = field.Attributes.IsNullable ? null : string.Empty;
                }

                AddParameter(command, field, value);
            }
        }

        #endregion // Private Methods

        #region Helper Classes

        private sealed class FieldDescription
        {
            public FieldDescription(PropertyDescriptor property)
            {
                if (property == null)
                {
                    throw new ArgumentNullException("property");
                }

                Property = property;
                // This is null when the property has no EntityFieldAttribute, and UpdatableFields
                // and FillParameters then throw when they read IsReadOnly or IsNullable.
                Attributes = (EntityFieldAttribute)Property.Attributes[typeof(EntityFieldAttribute)];
                Name = Property.Name;
            }

            /// <summary>
            /// Gets properties of field description.
            /// </summary>
            public PropertyDescriptor Property { get; private set; }

            /// <summary>
            /// Gets attributes of field description.
            /// </summary>
            public EntityFieldAttribute Attributes { get; private set; }

            /// <summary>
            /// Gets the name of field.
            /// </summary>
            public string Name { get; private set; }
        }

        /// <summary>
        /// Fields are looked up by property name, so table attributes must use the exact,
        /// case-sensitive property names.
        /// </summary>
        private sealed class FieldDescriptionCollection : KeyedCollection<string, FieldDescription>
        {
            protected override string GetKeyForItem(FieldDescription item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }

                return item.Name;
            }
        }
        #endregion // Helper Classes
    }
}
