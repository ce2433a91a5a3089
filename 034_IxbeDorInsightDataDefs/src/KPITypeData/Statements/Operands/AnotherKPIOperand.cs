/*
 * Refers to another metric's result through a document reference, along with an id and the
 * result's value type. Cloning copies the scalar fields and gives the copy its own metric
 * reference. The operand prints as its Name.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// The value of another metric, referenced by its id.
    /// </summary>
    [Serializable]
    [DataContract]
    public class AnotherKPIOperand : BaseOperand
    {
        [DataMember]
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// The metric whose value the operand takes.
        /// </summary>
        [DataMember]
        public DocumentReference<Metric> Metric { get; set; }

        /// <summary>
        /// Type of the metric's value.
        /// </summary>
        [DataMember]
        [XmlAttribute]
        public ETypeKind KPIResultType { get; set; }

        public override EOperandType OperandType
        {
            get { return EOperandType.AnotherKPI; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            var clone = (AnotherKPIOperand)MemberwiseClone();
            // The reference is cloned rather than shared, so changing the copy's reference leaves
            // the original's alone; a null reference stays null.
            clone.Metric = Metric == null ? null : (DocumentReference<Metric>)Metric.Clone();
            return clone;
        }

        public override string ToString()
        {
            // The text comes from the base Name; the metric reference plays no part in it.
            return Name;
        }
    }
}
