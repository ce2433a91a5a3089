/*
 * Models a column type as an immutable triple of kind, optional length and nullability, serialised
 * through both data-contract and Json.NET attributes. Shared instances exist for every kind
 * without a length, in plain and nullable form. Get hands these out whenever no length is asked
 * for and builds a new instance otherwise, and the With methods build on Get. ResultOf computes a
 * common type able to hold values of several types, widening numerics and otherwise falling back
 * to Binary, Text or a sized String. FromValue infers a type from a runtime value, and equality is
 * by value over all three fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;

using Newtonsoft.Json;

namespace IxbeDor.Insight.DataProcessing;

[DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
[JsonIncludeType]
[DebuggerDisplay("{" + nameof(ToString) + "(), nq}")]
public sealed class MetadataType : IEquatable<MetadataType>
{
    // Runtime set.
    private static readonly int TypeKindsCount = Enum.GetValues(typeof(ETypeKind)).Length;

    /// <summary>
    /// Default string length used when a value of each kind is widened to String in ResultOf. It is
    /// 50 for the fixed-width kinds and null for String, Text and Binary, which makes any
    /// ResultLength they take part in null.
    /// </summary>
    private static readonly ReadOnlyDictionary<ETypeKind, int?> StringLengths =
        new Dictionary<ETypeKind, int?>(TypeKindsCount)
        {
            [ETypeKind.String] = null,
            [ETypeKind.Int] = 50,
            [ETypeKind.Float] = 50,
            [ETypeKind.Bool] = 50,
            [ETypeKind.DateTime] = 50,
            [ETypeKind.Guid] = 50,
            [ETypeKind.Text] = null,
            [ETypeKind.Binary] = null,
        }.AsReadOnly();

    /// <summary>
    /// Shared instances without a length, one plain and one nullable per kind; Get returns these
    /// instead of allocating.
    /// </summary>
    public static MetadataType String { get; } = new(ETypeKind.String);

    public static MetadataType Int { get; } = new(ETypeKind.Int);

    public static MetadataType Float { get; } = new(ETypeKind.Float);

    public static MetadataType Bool { get; } = new(ETypeKind.Bool);

    public static MetadataType DateTime { get; } = new(ETypeKind.DateTime);

    public static MetadataType Guid { get; } = new(ETypeKind.Guid);

    public static MetadataType Text { get; } = new(ETypeKind.Text);

    public static MetadataType Binary { get; } = new(ETypeKind.Binary);

    public static MetadataType NullableString { get; } = new(ETypeKind.String, true);

    public static MetadataType NullableInt { get; } = new(ETypeKind.Int, true);

    public static MetadataType NullableFloat { get; } = new(ETypeKind.Float, true);

    public static MetadataType NullableBool { get; } = new(ETypeKind.Bool, true);

    public static MetadataType NullableDateTime { get; } = new(ETypeKind.DateTime, true);

    public static MetadataType NullableGuid { get; } = new(ETypeKind.Guid, true);

    public static MetadataType NullableText { get; } = new(ETypeKind.Text, true);

    public static MetadataType NullableBinary { get; } = new(ETypeKind.Binary, true);

    /// <summary>
    /// Static initialisers run in textual order, so this table must stay below the shared instance
    /// properties it reads. Placed above them, every tuple would hold nulls.
    /// </summary>
    private static readonly ReadOnlyDictionary<ETypeKind, (MetadataType NotNullType, MetadataType NullableType)>
        MetadataTypes =
            new Dictionary<ETypeKind, (MetadataType NotNullType, MetadataType NullableType)>(TypeKindsCount)
            {
                [ETypeKind.String] = (String, NullableString),
                [ETypeKind.Int] = (Int, NullableInt),
                [ETypeKind.Float] = (Float, NullableFloat),
                [ETypeKind.Bool] = (Bool, NullableBool),
                [ETypeKind.DateTime] = (DateTime, NullableDateTime),
                [ETypeKind.Guid] = (Guid, NullableGuid),
                [ETypeKind.Text] = (Text, NullableText),
                [ETypeKind.Binary] = (Binary, NullableBinary),
            }.AsReadOnly();

    /// <summary>
    /// Kind must be present in JSON. Length and IsNullable are left out when null or false, and
    /// they take those defaults back when missing.
    /// </summary>
    [DataMember(Name = "Kind")]
    [JsonProperty(nameof(Kind), Required = Required.Always)]
    private readonly ETypeKind kind;

    [DataMember(Name = "Length", EmitDefaultValue = false)]
    [JsonProperty(nameof(Length), DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
    private readonly int? length;

    [DataMember(Name = "IsNullable", EmitDefaultValue = false)]
    [JsonProperty(nameof(IsNullable), DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
    private readonly bool nullable;

    public MetadataType(ETypeKind kind, bool nullable)
        : this(kind, null, nullable)
    {
    }

    /// <summary>
    /// Json.NET builds instances through this constructor. It stores the arguments unchecked, so a
    /// length on a non-String kind is kept as given.
    /// </summary>
    [JsonConstructor]
    public MetadataType(ETypeKind kind, int? length = null, bool nullable = false)
    {
        this.kind = kind;
        this.length = length;
        this.nullable = nullable;
    }

    public ETypeKind Kind => this.kind;

    public int? Length => this.length;

    public bool IsNullable => this.nullable;

    /// <summary>
    /// Only creates the exception; callers throw it themselves.
    /// </summary>
    public static Exception UnsupportedKind(ETypeKind kind) =>
        new InvalidOperationException($@"Unsupported type kind: {kind}.");

    public static MetadataType Nullable(ETypeKind typeKind, int? length = null) => Get(typeKind, true, length);

    public static MetadataType NotNullable(ETypeKind typeKind, int? length = null) => Get(typeKind, false, length);

    /// <summary>
    /// Throws KeyNotFoundException for a kind missing from MetadataTypes. With a length, a new
    /// instance is built on each call. Without one, the shared instance for the chosen nullability
    /// comes back, so Get(Int, true) and NullableInt are the same object.
    /// </summary>
    public static MetadataType Get(ETypeKind typeKind, bool nullable, int? length = null)
    {
        var (notNullType, nullType) = MetadataTypes[typeKind];

        return length != null
            ? new MetadataType(typeKind, length, nullable)
            : nullable
                ? nullType
                : notNullType;
    }

    /// <summary>
    /// Each With method returns this when the value is unchanged and otherwise defers to Get,
    /// keeping the other two fields.
    /// </summary>
    public MetadataType WithKind(ETypeKind kind)
    {
        return kind != this.Kind
            ? MetadataType.Get(kind, this.IsNullable, this.Length)
            : this;
    }

    public MetadataType WithLength(int? length)
    {
        return length != this.Length
            ? MetadataType.Get(this.Kind, this.IsNullable, length)
            : this;
    }

    public MetadataType WithIsNullable(bool nullable)
    {
        return nullable != this.IsNullable
            ? MetadataType.Get(this.Kind, nullable, this.Length)
            : this;
    }

    public MetadataType ResultOf(MetadataType type) => MetadataType.ResultOf(this, type);

    public static MetadataType ResultOf(params MetadataType[] types)
    {
        if (types == null)
            throw new ArgumentNullException(nameof(types));
        // An empty array is rejected here. The IEnumerable overload instead leaves an empty
        // sequence to Aggregate, which throws InvalidOperationException.
        if (types.Length == 0)
            throw new ArgumentException(@"types.Length == 0", nameof(types));

        // A single element is returned as is, since the null checks run only in the two-argument
        // overload.
        return types.Length switch
               {
                   1 => types[0],
                   2 => ResultOf(types[0], types[1]),
                   _ => ResultOf(types.AsEnumerable()),
               };
    }

    public static MetadataType ResultOf(IEnumerable<MetadataType> types)
    {
        if (types == null)
            throw new ArgumentNullException(nameof(types));

        // Folds left to right: {Bool, Int, String(5)} becomes Int, then String(max(5, 50)) =
        // String(50).
        return types.Aggregate(ResultOf);
    }

    public static MetadataType ResultOf(MetadataType left, MetadataType right)
    {
        if (left is null)
            throw new ArgumentNullException(nameof(left));
        if (right is null)
            throw new ArgumentNullException(nameof(right));

        // Equal types return early, keeping any length they carry.
        if (left == right)
            return left;

        bool isNullable = left.IsNullable || right.IsNullable;

        if (left.Kind == right.Kind)
        {
            // Within one kind only String keeps a length. String(10) with String(30) gives
            // String(30), String(10) with a lengthless String gives String without a length, and
            // Int(5) with Int(8) gives plain Int.
            var resultLength = left.Kind == ETypeKind.String
                ? MetadataType.ResultLength(left.Length, right.Length)
                : default(int?);

            return MetadataType.Get(left.Kind, isNullable, resultLength);
        }

        // Binary absorbs every other kind, then Text does, and both drop any length.
        if (left.Kind == ETypeKind.Binary || right.Kind == ETypeKind.Binary)
            return MetadataType.Get(ETypeKind.Binary, isNullable);

        if (left.Kind == ETypeKind.Text || right.Kind == ETypeKind.Text)
            return MetadataType.Get(ETypeKind.Text, isNullable);

        // A String on the left absorbs every remaining kind. String(20) with Int gives max(20, 50)
        // = String(50), while a String without a length stays without one.
        if (left.Kind == ETypeKind.String)
        {
            // For the cases with Rid[Int], Drill[Float] etc.
            var rightLength = right.Length ?? MetadataType.StringLengths.GetValueOrDefault(right.Kind, null);
            var resultLength = MetadataType.ResultLength(left.Length, rightLength);

            // Nullability is the OR of both sides, so String with Int? gives a nullable String.
            return left.WithLength(resultLength).WithIsNullable(isNullable);
        }

        if (right.Kind == ETypeKind.String)
        {
            // Mirror of the left-hand String branch, with the String side's length passed first.
            var leftLength = left.Length ?? MetadataType.StringLengths.GetValueOrDefault(left.Kind, null);
            var resultLength = MetadataType.ResultLength(right.Length, leftLength);

            // Same as the String branch above, and nullability is likewise the OR of both sides.
            return right.WithLength(resultLength).WithIsNullable(isNullable);
        }

        // Numeric widening: Bool rises to Int or Float, and Int rises to Float. The wider side is
        // kept with its own length, and nullability is still the OR of both sides.
        switch (left.Kind)
        {
            case ETypeKind.Bool:

                switch (right.Kind)
                {
                    case ETypeKind.Int:
                    case ETypeKind.Float:
                        return right.WithIsNullable(isNullable);
                }

                break;

            case ETypeKind.Int:

                switch (right.Kind)
                {
                    case ETypeKind.Float:
                        return right.WithIsNullable(isNullable);

                    case ETypeKind.Bool:
                        return left.WithIsNullable(isNullable);
                }

                break;

            case ETypeKind.Float:

                switch (right.Kind)
                {
                    case ETypeKind.Int:
                    case ETypeKind.Bool:
                        return left.WithIsNullable(isNullable);
                }

                break;
        }

        // Every other pairing, such as DateTime with Guid or Int with DateTime, falls back to
        // String sized by the larger default length, here String(50).
        var leftStringLength = left.Length ?? MetadataType.StringLengths.GetValueOrDefault(left.Kind, null);
        var rightStringLength = right.Length ?? MetadataType.StringLengths.GetValueOrDefault(right.Kind, null);
        var resultStringLength = MetadataType.ResultLength(leftStringLength, rightStringLength);

        return MetadataType.Get(ETypeKind.String, isNullable, resultStringLength);
    }

    /// <summary>
    /// A null on either side means the result has no length; otherwise the larger value wins.
    /// </summary>
    private static int? ResultLength(int? left, int? right)
    {
        if (left == null || right == null)
            return null;

        return Math.Max(left.Value, right.Value);
    }

    /// <summary>
    /// Maps the value's TypeCode to a kind. Every integral width, signed or not, becomes Int, and
    /// Single, Double and Decimal become Float. Only strings get a length, taken from the value, so
    /// "abc" gives String(3) while a char gives String without a length. Guid and byte[] are
    /// recognised under TypeCode.Object, and any other value throws ArgumentException.
    /// </summary>
    public static MetadataType FromValue(object value, bool nullable = false)
    {
        if (value == null)
            throw new ArgumentNullException(nameof(value));

        switch (Convert.GetTypeCode(value))
        {
            case TypeCode.Boolean:
                return MetadataType.Get(ETypeKind.Bool, nullable);

            case TypeCode.Char:
                return MetadataType.Get(ETypeKind.String, nullable);

            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
                return MetadataType.Get(ETypeKind.Int, nullable);

            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                return MetadataType.Get(ETypeKind.Float, nullable);

            case TypeCode.DateTime:
                return MetadataType.Get(ETypeKind.DateTime, nullable);

            case TypeCode.String:
                var lengthValue = (value as string)?.Length;
                return MetadataType.Get(ETypeKind.String, nullable, lengthValue);

            case TypeCode.Object:
                return value switch
                       {
                           System.Guid _ => MetadataType.Get(ETypeKind.Guid, nullable),
                           byte[] _ => MetadataType.Get(ETypeKind.Binary, nullable),
                           _ => throw new ArgumentException(
                               string.Format(@"Unsupported value: ""{0}"" of type {1}.", value, value.GetType()),
                               nameof(value)),
                       };

            default:
                throw new ArgumentException(
                    string.Format(@"Unsupported value: ""{0}"" of type {1}.", value, value.GetType()), nameof(value));
        }
    }

    /// <summary>
    /// Every declared kind except Binary is comparable; a value outside the declared kinds throws
    /// InvalidOperationException.
    /// </summary>
    public static bool IsComparable(ETypeKind kind)
    {
        return kind switch
               {
                   ETypeKind.String => true,
                   ETypeKind.Int => true,
                   ETypeKind.Float => true,
                   ETypeKind.Bool => true,
                   ETypeKind.DateTime => true,
                   ETypeKind.Guid => true,
                   ETypeKind.Text => true,
                   ETypeKind.Binary => false,
                   _ => throw new InvalidOperationException(
                       string.Format(@"Unsupported type kind: {0}", kind))
               };
    }

    public bool IsComparable() => MetadataType.IsComparable(this.Kind);

    /// <summary>
    /// Only Int and Float count as numeric; undeclared values throw as in IsComparable.
    /// </summary>
    public static bool IsNumeric(ETypeKind kind)
    {
        return kind switch
               {
                   ETypeKind.Int => true,
                   ETypeKind.Float => true,
                   ETypeKind.String => false,
                   ETypeKind.Bool => false,
                   ETypeKind.DateTime => false,
                   ETypeKind.Guid => false,
                   ETypeKind.Text => false,
                   ETypeKind.Binary => false,
                   _ => throw new InvalidOperationException(
                       string.Format(@"Unsupported type kind: {0}", kind))
               };
    }

    public bool IsNumeric() => MetadataType.IsNumeric(this.Kind);

    #region Equality

    public override bool Equals(object obj) => Equals(obj as MetadataType);

    /// <summary>
    /// Hashes the same three fields that Equals compares, so equal instances get equal hash codes.
    /// </summary>
    public override int GetHashCode()
    {
        return 0 ^
               Comparers.RotateRight(this.Kind.GetHashCode(), 0) ^
               Comparers.RotateRight(this.Length.GetHashCode(), 1) ^
               Comparers.RotateRight(this.IsNullable.GetHashCode(), 2);
    }

    /// <summary>
    /// Formats as the kind name, then (Length) if set, then ? if nullable, for example String(20)?
    /// or Int.
    /// </summary>
    public override string ToString()
    {
        var result = new StringBuilder();

        result.Append(this.Kind);
        if (this.Length != null)
        {
            result.Append(@"(").Append(this.Length).Append(@")");
        }

        if (this.IsNullable)
        {
            result.Append(@"?");
        }

        return result.ToString();
    }

    /// <summary>
    /// A shared instance and a freshly built one with the same three fields are equal.
    /// </summary>
    public bool Equals(MetadataType other)
    {
        return other != null &&
               other.Kind == this.Kind &&
               other.Length == this.Length &&
               other.IsNullable == this.IsNullable;
    }

    /// <summary>
    /// object.Equals handles null on either side before calling the instance Equals.
    /// </summary>
    public static bool operator ==(MetadataType left, MetadataType right) => Equals(left, right);

    public static bool operator !=(MetadataType left, MetadataType right) => !(left == right);

    #endregion
}
