/*
 * Describes an immutable, serializable plan for storing one dimension: whether it is non-nullable,
 * an optional type, a dictionary size and an ASCII-string flag. Two shared instances cover the
 * common cases. Equality, hashing and text output all compare or print the same four values.
 */
using System;
using System.Text;
using IxbeDor.Insight.Common;
using Newtonsoft.Json;

namespace Ixbedor.Insight.Node
{
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "urn:ixbedor:insight:data-processing")]
    public sealed class DimensionOptimizationPlan : IEquatable<DimensionOptimizationPlan>
    {
        /// <summary>
        /// Empty has all defaults, and AsciiString differs from it only by the ASCII flag.
        /// </summary>
        static DimensionOptimizationPlan()
        {
            Empty = new DimensionOptimizationPlan();
            AsciiString = new DimensionOptimizationPlan(asciiString: true);
        }

        /// <summary>
        /// A null typeCode means no type is chosen, and ToString then prints no type.
        /// </summary>
        public DimensionOptimizationPlan(bool notNullable = false, TypeCode? typeCode = null,
                                         int dictionarySize = 0, bool asciiString = false)
        {
            IsNotNullable = notNullable;
            DimensionType = typeCode;
            DictionarySize = dictionarySize;
            IsAsciiString = asciiString;
        }

        public static DimensionOptimizationPlan Empty { get; private set; }
        public static DimensionOptimizationPlan AsciiString { get; private set; }

        /// <summary>
        /// EmitDefaultValue = false leaves false, zero and null members out of data-contract
        /// output.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        [JsonProperty]
        public bool IsNotNullable { get; private set; }

        /// <summary>
        /// JSON keeps an explicit null here, although data-contract output omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        [JsonProperty(NullValueHandling = NullValueHandling.Include)]
        public TypeCode? DimensionType { get; private set; }

        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        [JsonProperty]
        public int DictionarySize { get; private set; }

        [System.Runtime.Serialization.DataMember(EmitDefaultValue = false)]
        [JsonProperty]
        public bool IsAsciiString { get; private set; }

        public override bool Equals(object obj) => Equals(obj as DimensionOptimizationPlan);

        /// <summary>
        /// A null DimensionType hashes to 0. Each field's hash goes through Comparers.RotateRight
        /// with a different amount before XOR, so two true flags are not combined in the same bit
        /// position.
        /// </summary>
        public override int GetHashCode()
        {
            return IsNotNullable.GetHashCode()
                   ^ Comparers.RotateRight(DimensionType.GetHashCode(), 1)
                   ^ Comparers.RotateRight(DictionarySize.GetHashCode(), 2)
                   ^ Comparers.RotateRight(IsAsciiString.GetHashCode(), 3);
        }

        /// <summary>
        /// Parts are joined through AppendSeparator(", "). For example, a plan with notNullable
        /// true and dictionarySize 5 yields "Not Nullable" followed by "DictionarySize = 5".
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            if (IsNotNullable)
            {
                builder.Append("Not Nullable");
            }
            if (DimensionType != null)
            {
                builder.AppendSeparator(", ").Append("Type = " + DimensionType);
            }
            // A dictionary size of zero or less is not printed.
            if (DictionarySize > 0)
            {
                builder.AppendSeparator(", ").Append("DictionarySize = " + DictionarySize);
            }
            if (IsAsciiString)
            {
                builder.AppendSeparator(", ").Append("IsAsciiString");
            }
            return builder.ToString();
        }

        #region IEquatable<DimensionOptimizationPlan> members

        /// <summary>
        /// other != null goes through operator != to static object.Equals, which checks references
        /// and null first, so it does not recurse back here.
        /// </summary>
        public bool Equals(DimensionOptimizationPlan other) => other != null &&
                                                               other.IsNotNullable == IsNotNullable &&
                                                               other.DimensionType == DimensionType &&
                                                               other.DictionarySize == DictionarySize &&
                                                               other.IsAsciiString == IsAsciiString;

        public static bool operator ==(DimensionOptimizationPlan left, DimensionOptimizationPlan right) =>
            Equals(left, right);

        public static bool operator !=(DimensionOptimizationPlan left, DimensionOptimizationPlan right) =>
            !(left == right);

        #endregion
    }
}
