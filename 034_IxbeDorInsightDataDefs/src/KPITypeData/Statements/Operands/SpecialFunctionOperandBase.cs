using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// Base of the built-in special functions (business date functions, special aggregations,
    /// process functions); each one says whether it aggregates.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(SpecialAggregationFunctionOperand))]
    [XmlInclude(typeof(SpecialAggregationFunctionOperand))]
    public abstract class SpecialFunctionOperandBase : FunctionOperand
    {
        protected SpecialFunctionOperandBase()
        {
        }

        protected SpecialFunctionOperandBase(string name, IEnumerable<string> arguments)
            : base(name, arguments)
        {
        }

        /// <summary>
        /// True when the function reduces many rows to one value.
        /// </summary>
        [XmlIgnore]
        public bool IsAggregate
        {
            get { return IsAggregateCore; }
        }

        protected abstract bool IsAggregateCore { get; }

        public override object Clone()
        {
            var clone = (SpecialFunctionOperandBase)MemberwiseClone();
            clone.Arguments = new List<string>(Arguments);
            clone.ArgumentsStatements = ArgumentsStatements.ConvertAll(statement => (Interfaces.BaseStatement)statement?.Clone());
            return clone;
        }
    }
}
