using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Порівнювачі для вимірів.
  /// 
  /// Типовий порядок сортування:
  /// null < values
  /// false < true
  /// A00-11-22 < A00-11-23 < B00-11-22
  /// 
  /// В той же самий час: 
  /// object equality does not imply value equality
  /// - (string     .Empty != null)
  /// </summary>
  public static class DimensionComparers
  {
    #region Private

    /// <summary>
    /// Shared by all three lookup tables, so keys match on Kind and IsNullable together rather than
    /// by MetadataType reference.
    /// </summary>
    private static readonly MetadataTypeEqualityComparer MetadataTypeComparer = new MetadataTypeEqualityComparer();

    // При додаванні нових зверни увагу на MetadataTypeEqualityComparer.GetHashCode()
    // не робити їх public - використовуйте методи GetEqualityComparer(), GetComparer() або Equals(), CompareTo()
    private static readonly ReadOnlyDictionary<MetadataType, Type> Types = new Dictionary<MetadataType, Type>(MetadataTypeComparer)
    {
        {MetadataType.String, typeof(string)},
        {MetadataType.Int, typeof(int)},
        {MetadataType.Float, typeof(double)},
        {MetadataType.Bool, typeof(bool)},
        {MetadataType.DateTime, typeof(DateTime)},
        {MetadataType.Guid, typeof(Guid)},
        {MetadataType.Text, typeof(string)},
        {MetadataType.Binary, typeof(byte[])},

        {MetadataType.NullableString, typeof(string)},
        {MetadataType.NullableInt, typeof(int?)},
        {MetadataType.NullableFloat, typeof(double?)},
        {MetadataType.NullableBool, typeof(bool?)},
        {MetadataType.NullableDateTime, typeof(DateTime?)},
        {MetadataType.NullableGuid, typeof(Guid?)},
        {MetadataType.NullableText, typeof(string)},
        {MetadataType.NullableBinary, typeof(byte[])},
    }.AsReadOnly();

    // Порівнюємо string-и без урахування регістру - "aaa" == "Aaa"
    private static readonly ReadOnlyDictionary<MetadataType, IEqualityComparer> EqualityComparers =
        new Dictionary<MetadataType, IEqualityComparer>(MetadataTypeComparer)
    {
        {MetadataType.String, StringComparer},
        {MetadataType.NullableString, StringComparer},
        {MetadataType.Int, EqualityComparer<int>.Default},
        {MetadataType.NullableInt, EqualityComparer<int?>.Default},
        {MetadataType.Float, EqualityComparer<double>.Default},
        {MetadataType.NullableFloat, EqualityComparer<double?>.Default},
        {MetadataType.Bool, EqualityComparer<bool>.Default},
        {MetadataType.NullableBool, EqualityComparer<bool?>.Default},
        {MetadataType.DateTime, EqualityComparer<DateTime>.Default},
        {MetadataType.NullableDateTime, EqualityComparer<DateTime?>.Default},
        {MetadataType.Guid, EqualityComparer<Guid>.Default},
        {MetadataType.NullableGuid, EqualityComparer<Guid?>.Default},
        {MetadataType.Text, StringComparer},
        {MetadataType.NullableText, StringComparer},
        {MetadataType.Binary, EqualityComparer<byte[]>.Default},
        {MetadataType.NullableBinary, EqualityComparer<byte[]>.Default},
    }.AsReadOnly();

    // Порівнюємо string-и без урахування регістру - "aaa" == "Aaa"
    private static readonly ReadOnlyDictionary<MetadataType, IComparer> Comparers = new Dictionary<MetadataType, IComparer>(MetadataTypeComparer)
    {
        {MetadataType.String, StringComparer},
        {MetadataType.NullableString, StringComparer},
        {MetadataType.Int, Comparer<int>.Default},
        {MetadataType.NullableInt, Comparer<int?>.Default},
        {MetadataType.Float, Comparer<double>.Default},
        {MetadataType.NullableFloat, Comparer<double?>.Default},
        {MetadataType.Bool, Comparer<bool>.Default},
        {MetadataType.NullableBool, Comparer<bool?>.Default},
        {MetadataType.DateTime, Comparer<DateTime>.Default},
        {MetadataType.NullableDateTime, Comparer<DateTime?>.Default},
        {MetadataType.Guid, Comparer<Guid>.Default},
        {MetadataType.NullableGuid, Comparer<Guid?>.Default},
        {MetadataType.Text, StringComparer},
        {MetadataType.NullableText, StringComparer},
        {MetadataType.Binary, new ByteArrayComparer()},
        {MetadataType.NullableBinary, new ByteArrayComparer()},
    }.AsReadOnly();

    #endregion

    #region StringComparer

    /// <summary>
    /// Порівняння string-ів без урахування регістру.
    /// </summary>
    public static StringComparer StringComparer => StringComparer.OrdinalIgnoreCase;

    #endregion

    #region Public static methods
    /// <summary>
    /// Maps a metadata type to the CLR type of its dereferenced values; string, text and binary map
    /// to the same type whether or not nullable.
    /// </summary>
    public static Type GetDimensionType(MetadataType type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      // A MetadataType with no entry in the table reaches GetValue unhandled.
      return Types.GetValue(type);
    }
    /// <summary>
    /// Подходит для метадаты, т.е. есть отдельные типы Nullable и non-Nullable.
    /// </summary>
    public static IEqualityComparer GetEqualityComparer(MetadataType type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      return EqualityComparers.GetValue(type);
    }
    /// <summary>
    /// Подходит для метадаты, т.е. есть отдельные типы Nullable и non-Nullable.
    /// </summary>
    public static IComparer GetComparer(MetadataType type)
    {
      if (type == null)
        throw new ArgumentNullException(nameof(type));

      return Comparers.GetValue(type);
    }

    /// <summary>
    /// Для разыменованных значений, не подходит для метадаты - тут разные типы Nullable и non-Nullable.
    /// Для строк - игнорирует регистр.
    /// </summary>
    public static IEqualityComparer<T> GetEqualityComparer<T>()
    {
      // The type test is fixed per T, so only string gets OrdinalIgnoreCase; the cast is valid
      // because StringComparer implements IEqualityComparer<string>.
      return (typeof(T) == typeof(string)
          // "aaa" == "Aaa"
          ? (IEqualityComparer<T>)StringComparer
          : EqualityComparer<T>.Default);
    }
    /// <summary>
    /// <para>Для разыменованных значений, не подходит для метадаты - тут разные типы Nullable и non-Nullable.</para>
    /// <para>Для строк - игнорирует регистр.</para>
    /// </summary>
    public static IComparer<T> GetComparer<T>()
    {
      return (typeof(T) == typeof(string)
          // "aaa" == "Aaa"
          ? (IComparer<T>)StringComparer
          : Comparer<T>.Default);
    }

    /// <summary>
    /// Для разыменованных значений, не подходит для метадаты - тут разные типы Nullable и non-Nullable.
    /// Для строк - игнорирует регистр.
    /// </summary>
    public static IEqualityComparer GetEqualityComparer(object value)
    {
      // The choice follows the runtime type of the sample value, so a null sample gives the
      // default object comparer even when the column holds strings.
      return value is string
          // "aaa" == "Aaa"
          ? (IEqualityComparer)StringComparer
          : EqualityComparer<object>.Default;
    }
    /// <summary>
    /// Для разыменованных значений, не подходит для метадаты - тут разные типы Nullable и non-Nullable.
    /// Для строк - игнорирует регистр.
    /// </summary>
    public static IComparer GetComparer(object value)
    {
      return value is string
          // "aaa" == "Aaa"
          ? (IComparer)StringComparer
          : Comparer<object>.Default;
    }

    #endregion

    #region EqualityComparer, Comparer

    /// <summary>
    /// <para>
    /// Порівнює тільки об'єкти, причому string (ігнорує регістр) та 
    /// non-null GUID-и можна порівнювати з нуллабельними GUID-ми і навпаки.
    /// </para>
    /// <para>object equality does not imply value equality:
    /// - (string.Empty != null).</para>
    /// </summary>
    /// <seealso cref="StringComparer"/>
    /// <seealso cref="DimensionComparers.GetEqualityComparer"/>
    public static EqualityComparer<object> EqualityComparer { get; } = new UniversalEqualityComparer();

    /// <summary>
    /// <para>
    /// Порівнює тільки об'єкти, причому string (ігнорує регістр) та 
    /// non-null GUID-и можна порівнювати з нуллабельними GUID-ми і навпаки.
    /// </para>
    /// <para>object equality does not imply value equality:
    /// - (string.Empty != null).</para>
    /// </summary>
    /// <seealso cref="StringComparer"/>
    /// <seealso cref="DimensionComparers.GetComparer"/>
    public static IComparer Comparer { get; } = new UniversalComparer();
    #endregion

    #region Private classes

    private sealed class MetadataTypeEqualityComparer : EqualityComparer<MetadataType>
    {
      /// <summary>
      /// Fixed hash because every instance of this stateless comparer is equal to every other,
      /// which keeps Equals and GetHashCode consistent.
      /// </summary>
      private const int ThisHashCode = 103;
      private const int NullHashCode = -103;

      public override bool Equals(MetadataType x, MetadataType y)
      {
        if (x == null)
          return (y == null);
        if (y == null)
          return false;

        // Two metadata types are the same key only when both Kind and nullability agree, so String
        // and NullableString are separate entries.
        return ((x.Kind == y.Kind) && (x.IsNullable == y.IsNullable));
      }
      public override int GetHashCode(MetadataType obj)
      {
        // Negating the kind hash for nullable types keeps a type and its nullable twin apart in
        // hash buckets; a kind hashing to 0 still gives 0 for both, which Equals then separates.
        return (obj != null
            ? obj.Kind.GetHashCode() * (obj.IsNullable ? -1 : 1)
            : NullHashCode);
      }

      public override bool Equals(object obj)
      {
        return (obj is MetadataTypeEqualityComparer);
      }
      public override int GetHashCode()
      {
        return ThisHashCode;
      }
    }
    /// <summary>
    /// Works on boxed values whose type is known only at run time; strings go through the
    /// case-insensitive comparer, everything else through default equality.
    /// </summary>
    private sealed class UniversalEqualityComparer : EqualityComparer<object>
    {
      private const int ThisHashCode = 107;
      private const int NullHashCode = -107;

      public override bool Equals(object x, object y)
      {
        if (x == null)
          return (y == null);
        // Values of different runtime types are never equal, so a boxed int 1 and a boxed double
        // 1.0 differ, and string.Empty differs from null.
        if ((y == null) || (x.GetType() != y.GetType()))
          return false;

        // Picking the comparer from x alone is sound because the check above has already made both
        // arguments the same type.
        return GetEqualityComparer(x).Equals(x, y);
      }
      public override int GetHashCode(object obj)
      {
        // Null hashes to 0, and strings hash case-insensitively, so "aaa" and "Aaa" share a hash,
        // as Equals requires.
        return (obj != null
            ? GetEqualityComparer(obj).GetHashCode(obj)
            : 0);
      }

      public override bool Equals(object obj)
      {
        return (obj is UniversalEqualityComparer);
      }
      public override int GetHashCode()
      {
        return ThisHashCode;
      }
    }
    /// <summary>
    /// Orders boxed values: null before any value, strings case-insensitively, other types by their
    /// default comparer.
    /// </summary>
    private sealed class UniversalComparer : System.Collections.Generic.Comparer<object>
    {
      private const int ThisHashCode = 113;
      private const int NullHashCode = -113;

      public override int Compare(object x, object y)
      {
        // Null sorts first, so with equal types ordering is null < false < true, and two nulls
        // compare as equal.
        if (x == null)
          return (y == null ? 0 : -1);
        if (y == null)
          return 1;
        // Mixed types have no defined order, so this throws rather than returning an arbitrary
        // sign that would break sorting.
        if (x.GetType() != y.GetType())
          throw new InvalidOperationException(string.Format("Comparer arguments has an non-equal types: {0} and {1}.", x.GetType(), y.GetType()));

        // Comparer<object>.Default for a non-string relies on the value implementing IComparable
        // and fails at run time when it does not.
        return GetComparer(x).Compare(x, y);
      }

      public override bool Equals(object obj)
      {
        return (obj is UniversalComparer);
      }
      public override int GetHashCode()
      {
        return ThisHashCode;
      }
    }
    /// <summary>
    /// Orders byte arrays: null first, then byte by byte, then the shorter array first.
    /// </summary>
    private sealed class ByteArrayComparer : System.Collections.Generic.Comparer<byte[]>
    {
      public override int Compare(byte[] x, byte[] y)
      {
        if (x == null)
          return (y == null ? 0 : -1);
        if (y == null)
          return 1;

        int length = Math.Min(x.Length, y.Length);
        for (int i = 0; i < length; i++)
        {
          int result = x[i].CompareTo(y[i]);
          if (result != 0)
            return result;
        }
        return x.Length.CompareTo(y.Length);
      }
    }
    #endregion
  }
}
