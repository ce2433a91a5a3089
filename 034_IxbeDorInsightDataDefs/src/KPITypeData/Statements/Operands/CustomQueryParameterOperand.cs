/*
 * Wraps a custom query parameter as an operand whose Name is the parameter's placeholder text.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// A parameter of a custom query, filled in when the query runs.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CustomQueryParameterOperand : BaseOperand
    {
        public CustomQueryParameterOperand()
        {
        }

        public CustomQueryParameterOperand(CustomQueryParameter parameter)
        {
            Parameter = parameter;
            // Name is copied once here, and later changes to Parameter.Representation do not
            // update it; a null parameter leaves Name null.
            Name = parameter == null ? null : parameter.Representation;
        }

        [DataMember]
        public CustomQueryParameter Parameter { get; set; }

        public override EOperandType OperandType
        {
            get { return EOperandType.CustomQueryParameter; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override object Clone()
        {
            // This copy is shallow: the clone and the original share the same CustomQueryParameter
            // instance.
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
