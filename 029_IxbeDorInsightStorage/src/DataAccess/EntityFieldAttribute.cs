namespace IxbeDor.Insight.Storage.DataAccess
{
    #region Using Directives

    using System;

    #endregion // Using Directives

    /// <summary>
    /// Marks property as entity field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class EntityFieldAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value that indicates whether this attribute is read only.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether this attribute is nullable.
        /// </summary>
        public bool IsNullable { get; set; }
        
        /// <summary>
        /// Gets or sets the size of attribute.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Represents the default value for an EntityFieldAttribute.
        /// This <b>static field</b> is read-only.
        /// </summary>
        public static readonly EntityFieldAttribute Default = new EntityFieldAttribute();

        /// <summary>
        /// Returns whether the value of this instance is the default value for the derived class.
        /// </summary>
        /// <returns><c>true</c> if this instance is the default attribute for the derived class; otherwise, <c>false</c></returns>
        public override bool IsDefaultAttribute()
        {
            // Only IsNullable decides whether this counts as the default, so an instance that sets
            // only IsReadOnly or Size is still reported as default.
            return (!IsNullable); 
        }
    }
}
