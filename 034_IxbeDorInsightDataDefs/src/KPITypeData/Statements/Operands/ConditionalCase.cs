/*
 * One WHEN/THEN branch of a conditional operand. Both parts start as expressions, and the setters
 * refuse null, so code that reads them through the properties of an object built here needs no
 * null checks.
 */
namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using IxbeDor.Insight.Common.Annotations;
    using Statements = IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;

    [Serializable]
    [DataContract]
    public class ConditionalCase
    {
        /// <summary>
        /// The condition is always a MathExpression, while the result may be any BaseStatement.
        /// </summary>
        private MathExpression _whenStatement = new MathExpression("", true);
        private Statements.BaseStatement _thenStatement = new MathExpression();

        public ConditionalCase()
        {
        }

        [DataMember]
        [NotNull]
        public MathExpression WhenStatement
        {
            get
            {
                return _whenStatement;
            }
            set
            {
                // Throwing on null keeps the NotNull contract.
                if (value == null) throw new ArgumentNullException("value");
                _whenStatement = value;
            }
        }

        [NotNull]
        [DataMember]
        public Statements.BaseStatement ThenStatement
        {
            get
            {
                return _thenStatement;
            }
            set
            {
                // Same null rule as the condition.
                if (value == null) throw new ArgumentNullException("value");
                _thenStatement = value;
            }
        }
    }
}
