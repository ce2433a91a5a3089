/*
 * Gives a typed reference to an InsightObject, carrying the id and name that DocumentReferenceBase
 * holds and a typed view of the loaded document. Equality and hashing use only Id and Name and
 * ignore any attached Document. The == and != operators route through the same rules and accept
 * null on either side. Clone builds a new reference from Id and Name and does not copy the
 * Document.
 */
using System;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
   /// <summary>
   /// Represents reference to shared <see cref="InsightObject"/>
   /// </summary>
   /// <seealso cref="InsightObject"/>
   [Serializable]
   [System.Runtime.Serialization.KnownType(typeof(InsightObject))]
   [System.Runtime.Serialization.DataContract]
   public class InsightObjectReference<T> : DocumentReferenceBase, IDocumentReference<T>
      where T : InsightObject
   {
      public InsightObjectReference()
      {
      }

      public InsightObjectReference(Guid id, string name)
         : base(id, name)
      {
      }

      /// <summary>
      /// The object must not be null; only its Id and Name are copied, and Document is not set
      /// here.
      /// </summary>
      public InsightObjectReference([NotNull] T insightObject)
         : base(insightObject.Id, insightObject.Name)
      {
      }

      [XmlIgnore]
      public override Type DocumentType
      {
         // Reports the generic argument, so callers can learn the referenced type without a loaded
         // Document.
         get { return typeof(T); }
      }

      /// <summary>
      /// Gets or sets <see cref="InsightObject"/>
      /// </summary>
      [System.Runtime.Serialization.DataMember]
      [XmlIgnore]
      [JsonIgnore]
      public new T Document
      {
         // The cast passes null through, but it throws InvalidCastException if the base holds a
         // document that is not a T.
         get { return (T)base.Document; }
         set { base.Document = value; }
      }

      public InsightObjectReference<T> Clone()
      {
         // The cast holds because InternalClone in this class builds an InsightObjectReference<T>;
         // an override in a subclass must return a compatible type.
         return (InsightObjectReference<T>)InternalClone();
      }

      protected override DocumentReferenceBase InternalClone()
      {
         return new InsightObjectReference<T>(Id, Name);
      }

      public bool Equals(InsightObjectReference<T> other)
      {
         if (ReferenceEquals(null, other))
         {
            return false;
         }
         if (ReferenceEquals(this, other))
         {
            return true;
         }
         // The static string comparison is ordinal and treats two null names as equal.
         return other.Id.Equals(Id) && Equals(other.Name, Name);
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj))
         {
            return false;
         }
         if (ReferenceEquals(this, obj))
         {
            return true;
         }
         // An exact type check, so an instance of a subclass never equals an instance of this
         // class.
         if (obj.GetType() != typeof(InsightObjectReference<T>))
         {
            return false;
         }
         return Equals((InsightObjectReference<T>)obj);
      }

      public static bool operator ==(InsightObjectReference<T> left, InsightObjectReference<T> right)
      {
         // The static object.Equals returns true for two nulls and false for one null, and
         // otherwise calls the virtual Equals above.
         return Equals(left, right);
      }

      public static bool operator !=(InsightObjectReference<T> left, InsightObjectReference<T> right)
      {
         return !Equals(left, right);
      }

      public override int GetHashCode()
      {
         // Multiplying by 397 before the XOR mixes the id hash with the name hash; a null Name
         // contributes 0.
         return (Id.GetHashCode() * 397) ^ (Name != null ? Name.GetHashCode() : 0);
      }
   }
}
