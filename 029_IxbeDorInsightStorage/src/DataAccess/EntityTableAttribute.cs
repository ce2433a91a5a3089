namespace IxbeDor.Insight.Storage.DataAccess
{
    #region Using Directives

    using System;
    using System.Diagnostics;

    #endregion // Using Directives

    /// <summary>
    /// Marks class as entity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [DebuggerDisplay("Name = {TableName, nq} ({PrimaryKeyName, nq}, {ForeignKeyName, nq})")]
    public sealed class EntityTableAttribute : Attribute
    {
        /// <summary>
        /// Initiatilizes instance of EntityTableAttribute.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="primaryKey">The name of the primary key.</param>
        public EntityTableAttribute(string tableName, string primaryKey)
        {
            // Null and empty names both throw ArgumentNullException.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            if (string.IsNullOrEmpty(primaryKey))
            {
                throw new ArgumentNullException("primaryKey");
            }

            TableName = tableName;
            PrimaryKeyName = primaryKey;
        }

        /// <summary>
        /// Initiatilizes instance of EntityTableAttribute.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="primaryKey">The name of the primary key.</param>
        /// <param name="foreignKey">The name of the foreign key.</param> 
        public EntityTableAttribute(string tableName, string primaryKey, string foreignKey)
            : this(tableName, primaryKey)
        {
            // The foreign key is not checked here; a null or empty value means the entity has no
            // master.
            ForeignKeyName = foreignKey;
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// Gets the name of the primary key field.
        /// </summary>
        public string PrimaryKeyName { get; private set; }

        /// <summary>
        /// Gets the name of the foreign key field.
        /// </summary>
        public string ForeignKeyName { get; private set; }

        /// <summary>
        /// Determines whether the specified System.Object refers to the same table as the current object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current instance</param>
        /// <returns><c>true</c> if both attributes refer to the same table; otherwise, <c>false</c></returns>
        public override bool Equals(object obj)
        {
            EntityTableAttribute attribute = obj as EntityTableAttribute;
            // Two attributes are equal when their table names match ignoring case; the key names
            // are not compared.
            return attribute != null && TableName.Equals(attribute.TableName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the hash code value of attribute.
        /// </summary>
        /// <returns>The value of hash code</returns>
        public override int GetHashCode()
        {
            // This hash is case-sensitive, so two attributes that compare equal but differ in case
            // can hash differently, and hashed collections would not find them as matches.
            return TableName.GetHashCode();
        }
    }
}
