/*
 * Links a model property to a named property of another object, which is identified by a GUID, and
 * can be applied several times to one property. Null names and keys are stored as empty strings.
 * As a result, equality, the XOR hash of all three values and the "ObjectName.PropertyKey" text
 * never meet null.
 */
using System;

namespace Ixbedor.Insight.Node.Model
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DimensionProcessPropertyAttribute : Attribute
    {
        public DimensionProcessPropertyAttribute(Guid objectId, string objectName, string propertyKey)
        {
            this.ObjectId = objectId;
            this.ObjectName = objectName ?? String.Empty;
            this.PropertyKey = propertyKey ?? String.Empty;
        }

        /// <summary>
        /// Lets the id be written as a string in attribute syntax, where Guid is not an allowed
        /// argument type. Guid.Parse throws when the text is null or is not a GUID.
        /// </summary>
        public DimensionProcessPropertyAttribute(string objectId, string objectName, string propertyKey)
            : this(Guid.Parse(objectId), objectName, propertyKey)
        {
        }

        public Guid ObjectId { get; private set; }

        public string ObjectName { get; private set; }

        public string PropertyKey { get; private set; }

        public override bool Equals(object obj)
        {
            DimensionProcessPropertyAttribute other = obj as DimensionProcessPropertyAttribute;
            return other != null && other.ObjectId == this.ObjectId && other.ObjectName == this.ObjectName && other.PropertyKey == this.PropertyKey;
        }

        public override int GetHashCode()
        {
            return this.ObjectId.GetHashCode() ^ this.ObjectName.GetHashCode() ^ this.PropertyKey.GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("{0}.{1}", this.ObjectName, this.PropertyKey);
        }
    }
}
