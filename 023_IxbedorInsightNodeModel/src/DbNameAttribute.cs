/*
 * Attaches a database name to a class or property; a null name is stored as an empty string, so
 * the equality, hash and text members, which all use that one value, never see null.
 */
using System;
namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Specifies name of a type element or property in database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class DbNameAttribute : Attribute
    {
        public DbNameAttribute(string value)
        {
            this.Value = value ?? String.Empty;
        }

        public string Value { get; private set; }

        public override bool Equals(object obj)
        {
            DbNameAttribute other = obj as DbNameAttribute;
            return other != null && other.Value == this.Value;
        }

        public override int GetHashCode()
        {
            return this.Value.GetHashCode();
        }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
