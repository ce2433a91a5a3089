using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    ///     Use this attribute to set the property value from Process Path column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ProcessPathAttribute : Attribute
    {
        /// <summary>
        /// Any two instances are equal, since this marker carries no state.
        /// </summary>
        public override bool Equals(object obj) { return obj is ProcessPathAttribute; }
    
        public override int GetHashCode() { return 19; }
    }
}
