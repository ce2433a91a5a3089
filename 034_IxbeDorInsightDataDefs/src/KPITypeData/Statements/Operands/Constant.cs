using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A literal value written in an expression, kept as invariant text with its type. A direct
    /// constant is put into generated code or SQL as it is written.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Constant : BaseOperand
    {
        public Constant()
        {
        }

        public Constant(string value, ETypeKind valueType)
            : this(value, valueType, false)
        {
        }

        public Constant(string value, ETypeKind valueType, bool directly)
        {
            Value = value;
            ValueType = valueType;
            Directly = directly;
        }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        [XmlAttribute]
        public bool Directly { get; set; }

        /// <summary>
        /// The value text of a constant written directly into the code, else null.
        /// </summary>
        [XmlIgnore]
        public string DirectValue
        {
            get { return Directly ? Value : null; }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.Constant; }
        }

        public override string Name
        {
            get { return Value; }
            set { Value = value; }
        }

        /// <summary>
        /// The value converted from its invariant text to the CLR type of ValueType.
        /// </summary>
        public object GetValue()
        {
            return ParseValue(Value, ValueType);
        }

        /// <summary>
        /// The value as C# source text of its type.
        /// </summary>
        public string GetValueRepresentation(bool convert)
        {
            return GetValueRepresentation(Value, ValueType, convert);
        }

        /// <summary>
        /// C# source text for a value of the given type: strings and guids quoted, dates parsed
        /// from invariant text, numbers and booleans as literals. With convert the text is read
        /// and written again in invariant form first.
        /// </summary>
        public static string GetValueRepresentation(string value, ETypeKind type, bool convert)
        {
            return GetValueRepresentation(value, type, convert, true, true);
        }

        /// <summary>
        /// As above; without quoteStrings a string value is written as it is (source text), and
        /// without invariantDates a date is parsed in the culture the generated code runs in.
        /// </summary>
        public static string GetValueRepresentation(string value, ETypeKind type, bool convert, bool quoteStrings, bool invariantDates)
        {
            if (value == null)
            {
                return "null";
            }
            if (convert)
            {
                object parsed = ParseValue(value, type);
                value = Convert.ToString(parsed, CultureInfo.InvariantCulture);
                if (parsed is DateTime)
                {
                    value = ((DateTime)parsed).ToString("o", CultureInfo.InvariantCulture);
                }
            }
            switch (type)
            {
                case ETypeKind.Int:
                case ETypeKind.Float:
                    return value;
                case ETypeKind.Bool:
                    return value.ToLowerInvariant();
                case ETypeKind.DateTime:
                    return invariantDates
                        ? string.Format("System.DateTime.Parse({0}, System.Globalization.CultureInfo.InvariantCulture)", Quote(value))
                        : string.Format("System.DateTime.Parse({0})", Quote(value));
                case ETypeKind.Guid:
                    return string.Format("new System.Guid({0})", Quote(value));
                default:
                    return quoteStrings ? Quote(value) : value;
            }
        }

        private static string Quote(string value)
        {
            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }

        private static object ParseValue(string value, ETypeKind type)
        {
            if (value == null)
            {
                return null;
            }
            switch (type)
            {
                case ETypeKind.Int:
                    return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
                case ETypeKind.Float:
                    return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
                case ETypeKind.Bool:
                    return bool.Parse(value);
                case ETypeKind.DateTime:
                    return DateTime.Parse(value, CultureInfo.InvariantCulture);
                case ETypeKind.Guid:
                    return new Guid(value);
                default:
                    return value;
            }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
