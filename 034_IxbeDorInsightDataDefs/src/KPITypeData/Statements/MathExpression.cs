/*
 * Holds an expression as a flat, ordered list of elements and derives its completeness, its
 * display text and its copies from that list. The constructors and the list setter never store a
 * null list, so Defined, Representation and Clone walk it without a null check. Accept hands the
 * whole expression to the visitor's overload for this type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
    /// <summary>
    /// An expression written as a sequence of operands and operators (infix order). A boolean
    /// expression is a condition.
    /// </summary>
    [Serializable]
    [DataContract]
    public class MathExpression : BaseStatement
    {
        private List<BaseExpressionElement> _expressionElements = new List<BaseExpressionElement>();

        public MathExpression()
        {
        }

        /// <summary>
        /// Sets only the variable name and the boolean flag; the element list starts empty.
        /// </summary>
        public MathExpression(string definedVariable, bool isBoolean = false)
        {
            DefinedVariable = definedVariable;
            IsBoolean = isBoolean;
        }

        public MathExpression(BaseExpressionElement element)
        {
            // A null element is dropped, so the list stays empty rather than holding null.
            if (element != null)
            {
                _expressionElements.Add(element);
            }
        }

        public MathExpression(IEnumerable<BaseExpressionElement> elements)
        {
            if (elements != null)
            {
                _expressionElements.AddRange(elements);
            }
        }

        [DataMember]
        [XmlArray]
        public List<BaseExpressionElement> ExpressionElements
        {
            get { return _expressionElements; }
            // Assigning null puts an empty list in place instead of storing null.
            set { _expressionElements = value ?? new List<BaseExpressionElement>(); }
        }

        [DataMember]
        [XmlAttribute]
        public bool IsBoolean { get; set; }

        /// <summary>
        /// The expression was made in the case editor and is shown there again.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public bool UseCaseUI { get; set; }

        public override EStatementType StatementType
        {
            get { return EStatementType.MathExpression; }
        }

        [XmlIgnore]
        public override bool Defined
        {
            // Operands and statements answer with their own Defined; any other element, and a null
            // entry, counts as defined. An empty list is therefore defined.
            get { return _expressionElements.All(element => element is BaseOperand operand ? operand.Defined : !(element is BaseStatement statement) || statement.Defined); }
        }

        public void Add(BaseExpressionElement element)
        {
            _expressionElements.Add(element);
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override string Representation
        {
            get
            {
                var builder = new StringBuilder();
                // Elements are joined with single spaces, e.g. [a.x, >, 1] gives "a.x > 1"; a null
                // element adds no text.
                foreach (var element in _expressionElements)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }
                    builder.Append(element == null ? string.Empty : element.Representation);
                }
                return builder.ToString();
            }
        }

        public override object Clone()
        {
            var result = (MathExpression)MemberwiseClone();
            // The clone gets its own list holding each element's Clone, so adding to or removing
            // from one expression leaves the other's list unchanged; null entries stay null.
            result._expressionElements = _expressionElements.Select(element => element == null ? null : (BaseExpressionElement)element.Clone()).ToList();
            return result;
        }

        public override string ToString()
        {
            return Representation;
        }
    }
}
