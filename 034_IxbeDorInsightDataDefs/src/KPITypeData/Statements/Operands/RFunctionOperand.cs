/*
 * An operand that calls an RFunction document. It holds a data argument list, a value argument
 * list, a name and an Id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    [Serializable]
    [DataContract]
    public sealed class RFunctionOperand : BaseOperand
    {
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// Both argument lists start empty, but their setters accept null, so code that reads them
        /// after an assignment must allow for null.
        /// </summary>
        [DataMember]
        public List<MathExpression> DataArguments { get; set; } = new List<MathExpression>();

        [DataMember]
        public List<MathExpression> ValueArguments { get; set; } = new List<MathExpression>();

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// No null check, unlike the reference setter in InstanceFilterDefinitionOperand.
        /// </summary>
        [DataMember]
        public DocumentReference<RFunction> Function { get; set; }

        public override EOperandType OperandType
        {
            get { return EOperandType.RFunction; }
        }

        public override void Accept(IStatementVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
