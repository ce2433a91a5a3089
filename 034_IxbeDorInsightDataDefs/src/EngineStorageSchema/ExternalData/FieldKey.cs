/*
 * Identifies one field by its table name and field name, and can be serialized either as a data
 * contract or as XML attributes. Two keys are equal when both names match, and the hash code is
 * built from the same two names, so keys can be used in dictionaries and sets.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using IxbeDor.Insight.Common.Annotations;

namespace IxbeDor.Insight.DataDefs.EngineStorageSchema.ExternalData
{
  [DataContract]
  public class FieldKey : IEquatable<FieldKey>
  {
    private string _tableName;
    private string _fieldName;

    public FieldKey ()
    {  }

    /// <summary>
    /// Assigns the fields directly, so null or blank names are accepted here, even though the
    /// property setters would throw on them.
    /// </summary>
    public FieldKey ([CanBeNull] string tableName, [CanBeNull] string fieldName)
    {
      _tableName = tableName;
      _fieldName = fieldName;
    }

    [XmlAttribute, DataMember]
    public string TableName
    {
      get
      {
        return _tableName;
      }
      set
      {
        if (string.IsNullOrWhiteSpace(value))
        {
          throw new ArgumentException("Table name can not be empty", "value");
        }
        _tableName = value;
      }
    }

    [XmlAttribute, DataMember]
    public string FieldName
    {
      get
      {
        return _fieldName;
      }
      set
      {
        if (string.IsNullOrWhiteSpace(value))
        {
          throw new ArgumentException("Field name can not be empty", "value");
        }
        _fieldName = value;
      }
    }

    public bool Equals(FieldKey other)
    {
      if (ReferenceEquals(null, other)) return false;
      if (ReferenceEquals(this, other)) return true;
      // String equality here is by value and case-sensitive, and two null names count as equal.
      return Equals(other._tableName, _tableName) && Equals(other._fieldName, _fieldName);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Requires the exact type, so an instance of a derived class is never equal to a plain
      // FieldKey.
      if (obj.GetType() != typeof(FieldKey)) return false;
      return Equals((FieldKey)obj);
    }

    public static bool operator ==(FieldKey left, FieldKey right)
    {
      return Equals(left, right);
    }

    public static bool operator !=(FieldKey left, FieldKey right)
    {
      return !Equals(left, right);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // A null name adds 0 to the hash.
        return ((_tableName != null ? _tableName.GetHashCode() : 0) * 397) ^ (_fieldName != null ? _fieldName.GetHashCode() : 0);
      }
    }

    public override string ToString()
    {
      return string.Format("Table: {0}, Field: {1}", _tableName, _fieldName);
    }
  }
}
