/*
 * Stores raw expression text per database type, where a pair with a null key serves as the
 * default. The operand picks the text matching a given database type or connection, and ToString
 * uses the default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;
using IxbeDor.Insight.DBCore;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    public class DirectExpressionOperand : BaseOperand
    {
        /// <summary>
        /// Each pair maps a database type, or null for the default, to expression text. Duplicate
        /// keys are allowed, and Find returns the first match.
        /// </summary>
        private List<Pair<EDatabaseType?, String>> _values = new List<Pair<EDatabaseType?, string>>();

        [DataMember]
        public List<Pair<EDatabaseType?, String>> Values
        {
            get { return _values; }
            set { _values = value; }
        }

        /// <summary>
        /// This property always reads "preserve" and discards writes. As a result, XML
        /// serialization emits xml:space="preserve" and whitespace inside the texts is kept.
        /// </summary>
        [XmlAttribute("xml:space")]
        public string __SpacePreserveForXmlSerializationOnly
        {
            get { return "preserve"; }
            set { }
        }

        public override EOperandType OperandType
        {
            get { return EOperandType.Constant; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string ToString()
        {
            return GetValue();
        }

        public String GetValue()
        {
            return GetValue((EDatabaseType?)null);
        }

        /// <summary>
        /// Looks for an exact key match first, then for the null-keyed default. With pairs
        /// (null,"A") and (T,"B"), GetValue(T) gives "B", a type with no pair gives "A", and
        /// GetValue(null) finds "A" in the first search.
        /// </summary>
        public String GetValue(EDatabaseType? type)
        {
            var pairResult = _values.Find(pair => pair.First == type);
            if (pairResult != null)
            {
                return pairResult.Second;
            }

            var defaultPair = _values.Find(pair => !pair.First.HasValue);
            if(defaultPair != null)
            {
                return defaultPair.Second;
            }

            // When neither search matches, this throws ArgumentException naming the type, or
            // "Default" when the type was null.
            throw new ArgumentException(string.Format("Can`t find direct expression for database type \"{0}\"", type?.ToString() ?? "Default"));
        }

        public String GetValue(ConnectionInformation information)
        {
            // The information argument must be non-null, because its DatabaseType is read
            // directly.
            return GetValue(information.DatabaseType);
        }

        public override object Clone()
        {
            DirectExpressionOperand result = new DirectExpressionOperand();
            // The list is copied, but the Pair objects are shared with the source.
            result.Values = new List<Pair<EDatabaseType?, string>>(Values);
            return result;
        }
    }
}
