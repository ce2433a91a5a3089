using System;
using System.Diagnostics;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    ///     Use this attribute to set the property value from RowTime column.
    /// </summary>
    [DebuggerDisplay("IsCustom = {IsCustom}")]
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RowTimeAttribute : Attribute
    {
        /// <summary>
        /// Leaves IsCustom false, which means the standard row timestamp.
        /// </summary>
        public RowTimeAttribute() { }
        /// <summary>
        /// Pass true to take the custom row timestamp instead.
        /// </summary>
        public RowTimeAttribute(bool custom)
        {
            IsCustom = custom;
        }
        public bool IsCustom { get; private set; }
        public override bool Equals(object obj) { return obj is RowTimeAttribute; }
    
        public override int GetHashCode() { return 1; }
    }
}
