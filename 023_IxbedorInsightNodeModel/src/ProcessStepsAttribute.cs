using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    ///     Use this attribute to set the property value from Process Steps column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ProcessStepsAttribute : Attribute
    {
        /// <summary>
        /// Any two instances are equal, since this marker carries no state.
        /// </summary>
        public override bool Equals(object obj) { return obj is ProcessStepsAttribute; }
    
        public override int GetHashCode() { return 21; }
    }
}
