/*
 * Records the identity of the class or property it decorates as id text, name and object type,
 * with null strings stored as empty. GetObjectId turns these values into an ObjectId and parses
 * the id as a GUID only at that point. Equality and hashing use all three values, and ToString
 * returns the name.
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
   /// <summary>
   /// Specifies <see cref="ObjectId"/> of current oject
   /// </summary>
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
   public sealed class ObjectIdAttribute : Attribute
   {
      public ObjectIdAttribute(string id, string name, ObjectType objectType)
      {
         this.Id = id ?? String.Empty;
         this.Name = name ?? String.Empty;
         this.ObjectType = objectType;
      }

      public string Id { get; private set; }

      public string Name { get; private set; }

      public ObjectType ObjectType { get; private set; }

      public static ObjectId GetObjectId(ObjectIdAttribute attribute)
      {
         if (attribute == null)
         {
            throw new ArgumentNullException(nameof(attribute));
         }
         // Guid.Parse throws FormatException for an id that is not a GUID, so a bad id shows up
         // when this method is called, not when the attribute is read.
         return new ObjectId(Guid.Parse(attribute.Id), attribute.Name, attribute.ObjectType);
      }

      public override bool Equals(object obj)
      {
         ObjectIdAttribute other = obj as ObjectIdAttribute;
         return other != null && other.Id == this.Id && other.Name == this.Name && other.ObjectType == this.ObjectType;
      }

      public override int GetHashCode()
      {
         return this.Id.GetHashCode() ^ this.Name.GetHashCode() ^ this.ObjectType.GetHashCode();
      }

      public override string ToString()
      {
         return this.Name;
      }
   }
}
