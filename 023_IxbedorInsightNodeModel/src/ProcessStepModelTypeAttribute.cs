/*
 * Binds a business class to a model type given as a Type. The constructor throws on null, so
 * equality, hashing and ToString can use Value without checks.
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Specifies Insight object type for a business type element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProcessStepModelTypeAttribute : Attribute
    {
        public ProcessStepModelTypeAttribute(Type value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            this.Value = value;
        }

        public Type Value { get; private set; }

        public override bool Equals(object obj)
        {
            ProcessStepModelTypeAttribute other = obj as ProcessStepModelTypeAttribute;
            // Compares Type objects with ==, so only the very same runtime type matches, not a
            // base or derived type.
            return other != null && other.Value == this.Value;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }
}
