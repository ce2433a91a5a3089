/*
 * Names a process linked to a class by its id text, name and object type, and can appear several
 * times on one class. The id stays a string until GetObjectId parses it into an ObjectId together
 * with the name and type. Equality and hashing use all three values, and ToString shows the name.
 */
using IxbeDor.Insight.DataProcessing;
using System;

namespace Ixbedor.Insight.Node.Model
{
   /// <summary>
   /// Specifies <see cref="ObjectId"/> of linked oject
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
   public sealed class LinkedProcessAttribute : Attribute
   {
      public LinkedProcessAttribute(string id, string name, ObjectType objectType)
      {
         this.Id = id ?? String.Empty;
         this.Name = name ?? String.Empty;
         this.ObjectType = objectType;
      }
      public String Id { get; }

      public String Name { get; }

      public ObjectType ObjectType { get; }

      public static ObjectId GetObjectId(LinkedProcessAttribute attribute)
      {
         if (attribute == null)
         {
            throw new ArgumentNullException(nameof(attribute));
         }
         // An Id that is not in GUID format makes Guid.Parse throw here, not when the attribute is
         // built.
         return new ObjectId(Guid.Parse(attribute.Id), attribute.Name, attribute.ObjectType);
      }

      public override bool Equals(object obj)
      {
         LinkedProcessAttribute other = obj as LinkedProcessAttribute;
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
