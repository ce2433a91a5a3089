/*
 * Stores a function call as two parallel lists, argument names and argument statements, paired by
 * index. The name indexer, Defined and Representation all rely on that pairing. The name list only
 * labels slots and never appears in the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A call of a named function: the names of its arguments and one statement per argument,
    /// kept index-aligned.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class FunctionOperand : BaseOperand
    {
        private List<string> _arguments = new List<string>();
        private List<BaseStatement> _argumentsStatements = new List<BaseStatement>();

        protected FunctionOperand()
        {
        }

        protected FunctionOperand(string name, IEnumerable<string> arguments)
        {
            Name = name;
            if (arguments != null)
            {
                _arguments.AddRange(arguments);
                // One empty expression per name keeps both lists the same length, e.g. names ["a",
                // "b"] give two empty statements.
                foreach (var argument in _arguments)
                {
                    _argumentsStatements.Add(new MathExpression());
                }
            }
        }

        [DataMember]
        [XmlArray]
        public List<string> Arguments
        {
            get { return _arguments; }
            set { _arguments = value ?? new List<string>(); }
        }

        [DataMember]
        [XmlArray]
        public List<BaseStatement> ArgumentsStatements
        {
            get { return _argumentsStatements; }
            // Replacing either list leaves the other as it is, so callers must keep their lengths
            // equal for the indexer to pair them.
            set { _argumentsStatements = value ?? new List<BaseStatement>(); }
        }

        /// <summary>
        /// Statement given for the argument of that name.
        /// </summary>
        [XmlIgnore]
        public BaseStatement this[string argument]
        {
            // The first exact, case-sensitive match wins; an unknown name gives index -1, which
            // the list indexer rejects with ArgumentOutOfRangeException.
            get { return _argumentsStatements[_arguments.IndexOf(argument)]; }
            set { _argumentsStatements[_arguments.IndexOf(argument)] = value; }
        }

        [XmlIgnore]
        public override bool Defined
        {
            // A null statement is undefined; a call with no arguments is defined.
            get { return _argumentsStatements.All(statement => statement != null && statement.Defined); }
        }

        [XmlIgnore]
        public override string Representation
        {
            get
            {
                var builder = new StringBuilder(Name);
                builder.Append('(');
                // Statements are joined by ", " inside the name's parentheses, e.g. "F" with "a.x"
                // and "2" gives "F(a.x, 2)"; a null statement leaves an empty slot.
                builder.Append(string.Join(", ", _argumentsStatements.Select(statement => statement == null ? string.Empty : statement.Representation)));
                builder.Append(')');
                return builder.ToString();
            }
        }

        public override string ToString()
        {
            return Representation;
        }
    }
}
