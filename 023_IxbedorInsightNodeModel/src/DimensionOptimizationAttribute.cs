using System;

namespace Ixbedor.Insight.Node.Model
{
    /// <summary>
    /// Instructs optimization engine to store dimension in particular format.
    /// Optimization engine is allowed to choose storage format not from this
    /// list if engine has a good reason. This attribute is ignored for
    /// purely metric fields (indicators).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DimensionOptimizationAttribute : Attribute
    {
        /// <summary>
        /// Each constructor sets a single hint and leaves the others at their defaults: TypeCode
        /// null, DictionarySize 0 and IsAsciiString false. A consumer should treat those defaults
        /// as "no hint given".
        /// </summary>
        public DimensionOptimizationAttribute(TypeCode typeCode)
        {
            this.TypeCode = typeCode;
        }

        public DimensionOptimizationAttribute(int dictionarySize)
        {
            this.DictionarySize = dictionarySize;
        }

        public DimensionOptimizationAttribute(bool asciiString)
        {
            this.IsAsciiString = asciiString;
        }

        /// <summary>
        /// String data can still be stored as a dictionary. If <see cref="IsAsciiString"/> is set
        /// to <see langword="true"/> engine can choose direct string representation for this field.
        /// Accuracy is left to optimization algorithm. Can be only applied to dimensions.
        /// </summary>
        public bool IsAsciiString { get; private set; }

        /// <summary>
        /// Desired coded type. Can be only applied to dimensions.
        /// </summary>
        public TypeCode? TypeCode { get; private set; }

        /// <summary>
        /// Desired maximal dimension type code. Can be only applied to dimensions.
        /// </summary>
        public int DictionarySize { get; private set; }
    }
}
