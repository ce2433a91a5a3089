/*
 * Wraps one EOperatorType as an expression element and turns it into text in three forms: a
 * display form, a C#-style code form and a SQL form, each chosen by a switch on the type. Only
 * OperatorType is persisted, as an XML attribute and a data-contract member; the three text
 * properties are computed on each read and marked XmlIgnore. The static shortcuts and Clone each
 * build a fresh instance, so no Operator object is shared through them.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
    /// <summary>
    /// Only OperatorType is a data member, so a data-contract round trip keeps the operator kind
    /// and nothing else declared here.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Operator : BaseExpressionElement
    {
        /// <summary>
        /// The static shortcuts below and Clone all build their operators through this constructor.
        /// </summary>
        public Operator(EOperatorType operatorType)
        {
            OperatorType = operatorType;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor: it creates the object first and then
        /// sets OperatorType from the XML attribute, so until then the kind is the enum's default
        /// value.
        /// </summary>
        public Operator() { }

        /// <summary>
        /// New operators of each kind, for building statements in code.
        /// </summary>
        public static Operator Add => new Operator(EOperatorType.Addition);
        /// <summary>
        /// Every shortcut is a getter, so evaluating Operator.Sub twice gives two distinct objects,
        /// and setting OperatorType on one leaves the other unchanged.
        /// </summary>
        public static Operator Sub => new Operator(EOperatorType.Subtraction);
        public static Operator Multiply => new Operator(EOperatorType.Multiplication);
        public static Operator Divide => new Operator(EOperatorType.Division);
        public static Operator Modulo => new Operator(EOperatorType.Modulo);
        public static Operator And => new Operator(EOperatorType.And);
        public static Operator Or => new Operator(EOperatorType.Or);
        public static Operator Not => new Operator(EOperatorType.Not);
        public static Operator Equal => new Operator(EOperatorType.Equal);
        public static Operator NotEqual => new Operator(EOperatorType.NotEqual);
        public static Operator GreaterThan => new Operator(EOperatorType.GreaterThan);
        public static Operator LessThan => new Operator(EOperatorType.LessThan);
        public static Operator GreaterOrEqual => new Operator(EOperatorType.GreaterOrEqual);
        public static Operator LessOrEqual => new Operator(EOperatorType.LessOrEqual);
        public static Operator IsNull => new Operator(EOperatorType.IsNull);
        public static Operator IsNotNull => new Operator(EOperatorType.IsNotNull);
        public static Operator BitwiseAnd => new Operator(EOperatorType.BitwiseAnd);
        public static Operator BitwiseOr => new Operator(EOperatorType.BitwiseOr);
        private EOperatorType _operatorType;

        /// <summary>
        /// Stored as an XML attribute rather than a child element; the public setter is what the
        /// XML and data-contract serializers use to restore it.
        /// </summary>
        [XmlAttribute]
        [DataMember]
        public EOperatorType OperatorType
        {
            get { return _operatorType; }
            set { _operatorType = value; }
        }

        /// <summary>
        /// Display text for people reading a statement: logic uses words (AND, OR, NOT), the null
        /// tests read IS NULL and IS NOT NULL, and comparisons use symbols such as == and !=.
        /// </summary>
        [XmlIgnore]
        public override string Representation
        {
            get
            {
                switch (OperatorType)
                {
                    case EOperatorType.Addition:
                        return "+";
                    case EOperatorType.Subtraction:
                        return "-";
                    case EOperatorType.Multiplication:
                        return "*";
                    case EOperatorType.Division:
                        return "/";
                    case EOperatorType.LeftBracket:
                        return "(";
                    case EOperatorType.RightBracket:
                        return ")";
                    case EOperatorType.And:
                        return "AND";
                    case EOperatorType.Or:
                        return "OR";
                    case EOperatorType.Not:
                        return "NOT";
                    case EOperatorType.Equal:
                        return "==";
                    case EOperatorType.NotEqual:
                        return "!=";
                    case EOperatorType.GreaterThan:
                        return ">";
                    case EOperatorType.LessThan:
                        return "<";
                    case EOperatorType.IsNull:
                        return "IS NULL";
                    case EOperatorType.IsNotNull:
                        return "IS NOT NULL";
                    case EOperatorType.GreaterOrEqual:
                        return ">=";
                    case EOperatorType.LessOrEqual:
                        return "=<";
                }
                // Any kind without a case above yields an empty string rather than an exception,
                // so concatenating tokens silently drops it.
                return String.Empty;
            }
        }

        /// <summary>
        /// Tokens for generated C#-style expressions: logic becomes &amp;&amp;, || and !, and the
        /// null tests expand into a comparison with an Operand wrapping DBNull.Value, so a
        /// statement x IS NULL is emitted as x == new Operand(DBNull.Value).
        /// </summary>
        [XmlIgnore]
        public string CodeRepresentation
        {
            get
            {
                switch (OperatorType)
                {
                    case EOperatorType.Addition:
                        return "+";
                    case EOperatorType.Subtraction:
                        return "-";
                    case EOperatorType.Multiplication:
                        return "*";
                    case EOperatorType.Division:
                        return "/";
                    case EOperatorType.LeftBracket:
                        return "(";
                    case EOperatorType.RightBracket:
                        return ")";
                    case EOperatorType.And:
                        return "&&";
                    case EOperatorType.Or:
                        return "||";
                    case EOperatorType.Not:
                        return "!";
                    case EOperatorType.Equal:
                        return "==";
                    case EOperatorType.NotEqual:
                        return "!=";
                    case EOperatorType.GreaterThan:
                        return ">";
                    case EOperatorType.LessThan:
                        return "<";
                    case EOperatorType.GreaterOrEqual:
                        return ">=";
                    case EOperatorType.LessOrEqual:
                        return "<=";
                    case EOperatorType.IsNull:
                        return "== new Operand(DBNull.Value)";
                    case EOperatorType.IsNotNull:
                        return "!= new Operand(DBNull.Value)";
                }
                // Same empty-string fallback as Representation.
                return String.Empty;
            }
        }

        /// <summary>
        /// SQL tokens: unlike the code form, equality is = and inequality is &lt;&gt;, and the null
        /// tests keep the SQL keywords, e.g. Equal gives a = b here but a == b from
        /// CodeRepresentation.
        /// </summary>
        [XmlIgnore]
        public string SqlRepresentation
        {
            get
            {
                switch (OperatorType)
                {
                    case EOperatorType.LeftBracket:
                        return "(";
                    case EOperatorType.RightBracket:
                        return ")";
                    case EOperatorType.And:
                        return "AND";
                    case EOperatorType.Or:
                        return "OR";
                    case EOperatorType.Not:
                        return "NOT";
                    case EOperatorType.Equal:
                        return "=";
                    case EOperatorType.NotEqual:
                        return "<>";
                    case EOperatorType.GreaterThan:
                        return ">";
                    case EOperatorType.LessThan:
                        return "<";
                    case EOperatorType.IsNull:
                        return "IS NULL";
                    case EOperatorType.IsNotNull:
                        return "IS NOT NULL";
                    case EOperatorType.GreaterOrEqual:
                        return ">=";
                    case EOperatorType.LessOrEqual:
                        return "<=";
                    case EOperatorType.Addition:
                        return "+";
                    case EOperatorType.Subtraction:
                        return "-";
                    case EOperatorType.Multiplication:
                        return "*";
                    case EOperatorType.Division:
                        return "/";
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Copies by building a new Operator from the kind alone, so the clone and the original can
        /// be edited independently.
        /// </summary>
        public override object Clone()
        {
            return new Operator(this.OperatorType);
        }
    }
}
