/*
 * Maps a property to a process attribute by name. A missing name is rejected when the attribute is
 * built, so equality, hashing and ToString, which all use that name, always have a non-empty
 * string.
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Instructs to map property as a process attribute. Dimension kind is <see cref="DimensionKind.ProcessAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ProcessAttributeAttribute : Attribute
    {
        public ProcessAttributeAttribute(string attributeName)
        {
            if (String.IsNullOrEmpty(attributeName))
            {
                // An empty name is rejected too, with the same ArgumentNullException as a null
                // name.
                throw new ArgumentNullException("value");
            }

            this.AttributeName = attributeName;
        }

        public string AttributeName { get; private set; }

        public override bool Equals(object obj)
        {
            ProcessAttributeAttribute other = obj as ProcessAttributeAttribute;
            return other != null && other.AttributeName == this.AttributeName;
        }

        public override int GetHashCode()
        {
            return this.AttributeName.GetHashCode();
        }

        public override string ToString()
        {
            return this.AttributeName;
        }
    }
}
