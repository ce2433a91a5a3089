/*
 * Builds a read-only map from dotted property paths to table, alias and column names by reflecting
 * over a type's DataMember members that carry DbMappingAttribute, then resolves those paths to
 * column expressions of a table schema. Attributes on the containing type, on a property's type
 * and on the property itself are merged, with inner non-empty values overriding outer ones. A
 * property whose merged attribute has no column name is treated as a nested container and walked
 * recursively with its path as prefix. GetForJson builds the same map with path segments renamed
 * through the JSON contract resolver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DBCore.SqlLayer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Empty and null values read back as empty strings, so null and empty compare and hash alike in
  /// Equals and GetHashCode.
  /// </summary>
  [AttributeUsage (AttributeTargets.Class | AttributeTargets.Property)]
  internal sealed class DbMappingAttribute : Attribute
  {
    private string? tableName;
    private string? tableAlias;
    private string? columnName;

    public string TableName
    {
      get => tableName ?? string.Empty;
      set => tableName = value;
    }

    public string TableAlias
    {
      get => tableAlias ?? string.Empty;
      set => tableAlias = value;
    }

    public string ColumnName
    {
      get => columnName ?? string.Empty;
      set => columnName = value;
    }

    /// <summary>
    /// An attribute with all three parts empty counts as default, and Merge skips such a level
    /// entirely.
    /// </summary>
    public override bool IsDefaultAttribute() => string.IsNullOrEmpty (TableName)
                                              && string.IsNullOrEmpty (TableAlias)
                                              && string.IsNullOrEmpty (ColumnName);

    public override int GetHashCode() => HashCode.Combine (TableName, TableAlias, ColumnName);

    public override bool Equals (object obj) => obj is DbMappingAttribute attribute
                                             && attribute.TableName == TableName
                                             && attribute.TableAlias == TableAlias
                                             && attribute.ColumnName == ColumnName;

    public override string ToString() => DbMappings.ToString (TableName, TableAlias, ColumnName);
  }

  internal static class DbMappings
  {
    private const string PropertyNameSeparator = ".";

    public static ReadOnlyDictionary<string, DbMapping> GetForJson (Type type)
    {
      var settings = Common.JsonConverters.SerializerSettings.JsonDeserializerSettings();

      // With a DefaultContractResolver, each segment becomes the JsonProperty name where one is
      // set, passed through the resolver's naming policy; otherwise the raw data member names are
      // used.
      if (settings?.ContractResolver is DefaultContractResolver resolver)
        return Get (type, (member, name) =>
        {
          var jsonProperty = member.GetCustomAttribute<JsonPropertyAttribute>();
          string jsonName  = jsonProperty?.PropertyName.Or (name) ?? name;

          return resolver.GetResolvedPropertyName (jsonName);
        });
      else
        return Get (type);
    }

    public static ReadOnlyDictionary<string, DbMapping> Get (Type type, Func<MemberInfo, string, string>? nameProvider = null)
    {
      if (type == null)
        throw new ArgumentNullException (nameof (type));

      var values = new Dictionary<string, DbMapping>();

      // The type-level attribute seeds the table and alias that every member below inherits unless
      // it overrides them.
      var containerMapping = ReadMappingAttribute (type);

      Walk (type, containerMapping, null);

      return values.AsReadOnly();

      void Walk (Type containerType, DbMappingAttribute? containerMapping, string? containerPrefix)
      {
        var dataMembers = Properties (containerType);

        foreach (var item in dataMembers)
        {
          var name   = item.name;
          var type   = item.type;
          var attr   = item.mapping;

          var propertyPath = JoinPath (name, containerPrefix);

          // Members that produce an empty name are dropped, along with everything beneath them.
          if (string.IsNullOrEmpty (propertyPath))
            continue;

          // A missing column name marks a container, so the attributes are merged in this order:
          // the property type's attribute over the container's, then the property's attribute over
          // that result. Example: container table A, type table B, property alias X gives table B
          // with alias X.
          if (string.IsNullOrEmpty (attr.ColumnName))
          {
            var typeMapping    = ReadMappingAttribute (type);
            var resultMapping1 = Merge (containerMapping, typeMapping);

            var resultMapping2 = Merge (attr, resultMapping1);

            Walk (type, resultMapping2, propertyPath);
          }
          else
          {
            var resultMapping1 = Merge (attr, containerMapping);

            var dbMapping = new DbMapping (resultMapping1.TableName, resultMapping1.TableAlias, resultMapping1.ColumnName);

            // Add throws on a repeated path, such as a field and a property that resolve to the
            // same name.
            values.Add (propertyPath, dbMapping);
          }
        }
      }

      IEnumerable<(string name, Type type, DbMappingAttribute mapping)> Properties (Type containerType)
      {
        // A field counts only when its explicit DataMember name differs from its own name and
        // matches a property declared on this type; the entry takes its name from the field and
        // its attribute and type from that property.
        var dataMemberFields = from field in containerType.GetFields (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)

                               let dataMember = field.GetCustomAttribute<DataMemberAttribute>()

                               where dataMember != null
                                  && dataMember.IsNameSetExplicitly
                                  && !string.IsNullOrEmpty (dataMember.Name)
                                  && dataMember.Name != field.Name

                               let property = containerType.GetProperty (dataMember.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)

                               where property != null

                               let name = GetPropertyName (field, dataMember.Name)

                               where !string.IsNullOrEmpty (name)

                               select (name, property);

        // Property names fall back to the CLR name when the DataMember name is empty.
        var dataMemberProperties = from property in containerType.GetProperties (BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)

                                   let dataMember = property.GetCustomAttribute<DataMemberAttribute>()

                                   where dataMember != null

                                   let name = GetPropertyName (property, dataMember.Name.Or (property.Name))

                                   where !string.IsNullOrEmpty (name)

                                   select (name, property);

        // Only members whose property carries DbMappingAttribute produce entries.
        var result = from item in dataMemberFields.Concat (dataMemberProperties)

                     let mapping = item.property.GetCustomAttribute<DbMappingAttribute>()

                     where mapping != null

                     select (item.name, item.property.PropertyType, mapping);

        return result;
      }

      string GetPropertyName (MemberInfo member, string name) => nameProvider == null ? name : nameProvider (member, name);
    }

    /// <summary>
    /// Values from current win wherever they are non-empty. The result is never null: with both
    /// arguments null it is a fresh empty attribute, and with a null or default parent it is
    /// current. Example: current (alias X) over parent (table T, alias Y) gives table T, alias X.
    /// </summary>
    private static DbMappingAttribute? Merge (this DbMappingAttribute? current, DbMappingAttribute? parent)
    {
      if (current == null || parent == null || parent.IsDefaultAttribute())
        return current ?? parent ?? new DbMappingAttribute();

      if (current.IsDefaultAttribute())
        return parent;

      return new DbMappingAttribute
      {
        TableName  = current.TableName.Or (parent.TableName),
        TableAlias = current.TableAlias.Or (parent.TableAlias),
        ColumnName = current.ColumnName.Or (parent.ColumnName),
      };
    }

    public static string ToString (string tableName, string tableAlias, string columnName)
    {
      var sb = new StringBuilder();

      // Bit 2 marks a table name and bit 1 an alias. Example: "Orders", "o", "Id" gives sum 3 and
      // "[Orders] AS [o].[Id]"; an alias alone gives "[] AS [o]".
      int sum = (string.IsNullOrEmpty (tableName) ? 0 : 2) + (string.IsNullOrEmpty (tableAlias) ? 0 : 1);

      switch (sum)
      {
        case 0b11:
        case 0b01:
          sb.Append ('[')
            .Append (tableName)
            .Append ("] AS [")
            .Append (tableAlias)
            .Append (']');
          break;

        case 0b10:
          sb.Append ('[')
            .Append (tableName)
            .Append (']');
          break;

        default:
          break;
      }

      // Without a table the result starts with the column part, such as ".[Id]".
      if (!string.IsNullOrEmpty (columnName))
      {
        sb.Append (".[")
          .Append (columnName)
          .Append (']');
      }

      return sb.ToString();
    }

    /// <summary>
    /// Example: ("Id", "Order") gives "Order.Id"; an empty name gives an empty path, which Walk
    /// skips.
    /// </summary>
    internal static string JoinPath (string name, string? prefix)
    {
      if (string.IsNullOrEmpty (name))
        return string.Empty;

      if (string.IsNullOrEmpty (prefix))
        return name;

      return prefix + PropertyNameSeparator + name;
    }

    internal static DbMappingAttribute? ReadMappingAttribute (Type containerType)
    {
      return containerType.GetCustomAttribute<DbMappingAttribute>();
    }

    public static ITypedExpression<ISqlExpression>? FindMapping (
      this IReadOnlyDictionary<string, DbMapping> mappings,
      string key,
      IDbTableSchema schema)
    {
      if (mappings == null)
        throw new ArgumentNullException (nameof (mappings));

      if (schema == null)
        throw new ArgumentNullException (nameof (schema));

      // A match needs a non-empty, equal table name, an alias that is either unset in the mapping
      // or equal to the schema's alias prefix, and the column present in the schema.
      if (mappings.TryGetValue (key, out var mapping)
       && !string.IsNullOrEmpty (mapping.TableName)
       && mapping.TableName == schema.Table.Name
       && (string.IsNullOrEmpty (mapping.TableAlias) || mapping.TableAlias == schema.Table.AliasPrefix)
       && schema.Columns.TryGetValue (mapping.ColumnName, out var column))
      {
        return column;
      }

      return null;
    }

    public static ITypedExpression<ISqlExpression>? FindMapping (
      this IReadOnlyDictionary<string, DbMapping> mappings,
      string key,
      params IDbTableSchema[] schemas)
    {
      if (mappings == null)
        throw new ArgumentNullException (nameof (mappings));

      // Null or empty schema lists and unknown keys return null rather than throwing.
      if (schemas == null || !Sequence.Any (schemas))
        return null;

      if (!mappings.TryGetValue (key, out var mapping))
        return null;

      if (string.IsNullOrEmpty (mapping.TableName))
        return null;

      // The first matching schema is taken and null entries are skipped. If that schema lacks the
      // column, null is returned without trying later schemas that share the table name.
      var schema = Array.Find (schemas, item => item != null
                                             && item.Table.Name == mapping.TableName
                                             && (string.IsNullOrEmpty (mapping.TableAlias)
                                              || item.Table.AliasPrefix == mapping.TableAlias));

      if (schema == null)
        return null;

      if (schema.Columns.TryGetValue (mapping.ColumnName, out var column))
        return column;

      return null;
    }
  }
}
