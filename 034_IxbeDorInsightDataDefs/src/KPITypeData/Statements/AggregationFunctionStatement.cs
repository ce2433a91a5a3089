/*
 * Describes an aggregation as data: the statement that is aggregated, an optional condition
 * statement, and the names stored with them. Defined and Representation read the condition only
 * when UseConditionalExpression is set. A condition left in place while the flag is off is kept
 * but ignored.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements
{
    /// <summary>
    /// An aggregation over a set (events, processes, process states...): the expression that is
    /// aggregated and, optionally, a condition that picks the members taken.
    /// </summary>
    [Serializable]
    [DataContract]
    public abstract class AggregationFunctionStatement : BaseStatement
    {
        [DataMember]
        public string SetName { get; set; }

        [DataMember]
        public string ExpressionName { get; set; }

        [DataMember]
        public BaseStatement ExpressionStatement { get; set; }

        [DataMember]
        public bool UseConditionalExpression { get; set; }

        [DataMember]
        public string ConditionalExpressionName { get; set; }

        [DataMember]
        public BaseStatement ConditionalExpressionStatement { get; set; }

        [XmlIgnore]
        public override bool Defined
        {
            get
            {
                // A defined expression is required; the condition must exist and be defined only
                // when the flag is on.
                return ExpressionStatement != null && ExpressionStatement.Defined
                       && (!UseConditionalExpression || (ConditionalExpressionStatement != null && ConditionalExpressionStatement.Defined));
            }
        }

        public override string Representation
        {
            get
            {
                // The statement type wraps the expression text, e.g. type T with expression "a.x"
                // reads "T(a.x)"; a missing expression gives empty parentheses.
                var representation = string.Format("{0}({1})", StatementType, ExpressionStatement == null ? string.Empty : ExpressionStatement.Representation);
                if (UseConditionalExpression && ConditionalExpressionStatement != null)
                {
                    representation += " WHERE " + ConditionalExpressionStatement.Representation;
                }
                return representation;
            }
        }
    }
}
