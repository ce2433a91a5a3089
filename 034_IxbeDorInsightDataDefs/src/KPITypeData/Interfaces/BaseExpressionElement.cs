using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Interfaces
{
    /// <summary>
    /// One element of an expression: a statement, an operand or an operator. Every element
    /// shows itself as text (its representation) and can be deep-copied.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(BaseStatement))]
    [KnownType(typeof(BaseOperand))]
    [KnownType(typeof(Statements.Operator))]
    [XmlInclude(typeof(BaseStatement))]
    [XmlInclude(typeof(BaseOperand))]
    [XmlInclude(typeof(Statements.Operator))]
    public abstract class BaseExpressionElement : ICloneable
    {
        /// <summary>
        /// Text of the element as shown to the user.
        /// </summary>
        [XmlIgnore]
        public virtual string Representation
        {
            get { return ToString(); }
        }

        /// <summary>
        /// A shallow copy; elements holding other elements override it to copy them too.
        /// </summary>
        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }
}
