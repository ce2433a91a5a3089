/*
 * Describes one keyed metadata entry with a name, a database name and a MetadataType, but gives it
 * identity by key alone. Equals, the == and != operators and GetHashCode all look only at Key, so
 * two items with the same key count as equal even when their names or types differ.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing;

[Serializable]
[DebuggerDisplay("Key={" + nameof(Key) + "}, DbName={" + nameof(DbName) + "}, Type={" + @"Type.ToString()" + "}")]
public class MetadataItem<TKey> : IEquatable<MetadataItem<TKey>>
{
    /// <summary>
    /// Rejects a null key and a null or empty name, while a null dbname is stored as an empty
    /// string.
    /// </summary>
    public MetadataItem(TKey key, string name, string dbname, MetadataType type)
    {
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException(nameof(name));
        if (type == null)
            throw new ArgumentNullException(nameof(type));

        this.Key = key;
        this.Name = name;
        this.DbName = dbname ?? string.Empty;
        this.Type = type;
    }

    public MetadataItem(TKey key, string name, string dbname, ETypeKind kind, int? length = null,
        bool nullable = false)
        : this(key, name, dbname, new MetadataType(kind, length, nullable))
    {
    }

    public MetadataItem(TKey key, string name, string dbname, ETypeKind kind, bool nullable)
        : this(key, name, dbname, new MetadataType(kind, nullable))
    {
    }

    public TKey Key { get; }

    public string Name { get; }

    public string DbName { get; }

    public MetadataType Type { get; }

    /// <summary>
    /// Compares keys with the default comparer for TKey. Equals(MetadataItem) filters out null
    /// before calling this. An override in a derived class must stay consistent with GetHashCode,
    /// which hashes only Key.
    /// </summary>
    protected virtual bool EqualsCore(MetadataItem<TKey> other)
    {
        if (other == null)
            throw new ArgumentNullException(nameof(other));

        return EqualityComparer<TKey>.Default.Equals(other.Key, this.Key);
    }

    public sealed override bool Equals(object obj) => Equals(obj as MetadataItem<TKey>);

    public override int GetHashCode() => EqualityComparer<TKey>.Default.GetHashCode(this.Key);

    public override string ToString() => $"[{this.Name}: {this.Key}]";

    public bool Equals(MetadataItem<TKey> other) => other != null && this.EqualsCore(other);

    /// <summary>
    /// Goes through object.Equals, which treats two nulls as equal and a single null as unequal
    /// before calling the instance Equals.
    /// </summary>
    public static bool operator ==(MetadataItem<TKey> left, MetadataItem<TKey> right) => Equals(left, right);

    public static bool operator !=(MetadataItem<TKey> left, MetadataItem<TKey> right) => !(left == right);
}
