/*
 * Describes one dimension of a model property through its constructor arguments: position, key,
 * display name, purpose, value type, nullability, an optional length, translation table, filter,
 * and key and editable flags. The two constructors differ only in whether a length is given. Both
 * store null strings as empty strings, so the read-only values never hold null. Equality compares
 * the settings one field at a time, and the hash uses only Index and Key.
 */
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;

namespace Ixbedor.Insight.Node.Model
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DimensionAttribute : Attribute
    {
        /// <summary>
        /// Leaves Length as null; only the overload below sets it.
        /// </summary>
        public DimensionAttribute(int index, string key, string name, DimensionPurpose kind, ETypeKind typeKind, bool isNullable, string translationTableId = null, string translationTableName = null, string filterId = null, string filterName = null, bool isKey = false, bool isEditable = false)
        {
            this.Index = index;
            this.Key = key ?? String.Empty;
            this.Name = name ?? String.Empty;
            this.Kind = kind;
            this.TypeKind = typeKind;
            this.IsNullable = isNullable;
            this.TranslationTableId = translationTableId ?? String.Empty;
            this.TranslationTableName = translationTableName ?? String.Empty;
            this.FilterId = filterId ?? String.Empty;
            this.FilterName = filterName ?? String.Empty;
            this.IsKey = isKey;
            this.IsEditable = isEditable;
        }

        /// <summary>
        /// Makes the same assignments as the constructor above, plus Length. An explicit length of
        /// 0 still gives a non-null Length, so this attribute is not equal to one built without a
        /// length.
        /// </summary>
        public DimensionAttribute(int index, string key, string name, DimensionPurpose kind, ETypeKind typeKind, bool isNullable, int length, string translationTableId = null, string translationTableName = null, string filterId = null, string filterName = null, bool isKey = false, bool isEditable = false) 
        {
            this.Index = index;
            this.Key = key ?? String.Empty;
            this.Name = name ?? String.Empty;
            this.Kind = kind;
            this.TypeKind = typeKind;
            this.IsNullable = isNullable;
            this.Length = length;
            this.TranslationTableId = translationTableId ?? String.Empty;
            this.TranslationTableName = translationTableName ?? String.Empty;
            this.FilterId = filterId ?? String.Empty;
            this.FilterName = filterName ?? String.Empty;
            this.IsKey = isKey;
            this.IsEditable = isEditable;
        }

        public int Index { get; private set; }

        public string Key { get; private set; }
        
        public string Name { get; private set; }

        public DimensionPurpose Kind { get; private set; }

        public ETypeKind TypeKind { get; private set; }
        
        public bool IsNullable { get; private set; }
        
        public int? Length { get; private set; }

        public string TranslationTableId { get; private set; }
        
        public string TranslationTableName { get; private set; }

        public string FilterId { get; private set; }

        public string FilterName { get; private set; }
        
        public bool IsKey { get; }

        public bool IsEditable { get; }

        public override bool Equals(object obj)
        {
            DimensionAttribute other = obj as DimensionAttribute;
            // Length is an int?, so two null lengths match, while a null length and any number do
            // not.
            return other != null && other.Index == this.Index && other.Key == this.Key && other.Name == this.Name && other.Kind == this.Kind 
                && other.TypeKind == this.TypeKind && other.IsNullable == this.IsNullable && other.Length == this.Length 
                && other.FilterId == this.FilterId && other.FilterName == this.FilterName && other.IsKey == this.IsKey && other.IsEditable == this.IsEditable;
        }

        public override int GetHashCode()
        {
            // Uses only Index and Key, which Equals also compares, so equal attributes always get
            // the same hash. For example, index 3 and a key hash of 5 give 3 ^ 5 = 6.
            return this.Index ^ Key.GetHashCode();
        }

        public override string ToString()
        {
            // Returns the key, which is an empty string rather than null when no key was given.
            return this.Key;
        }
    }
}
