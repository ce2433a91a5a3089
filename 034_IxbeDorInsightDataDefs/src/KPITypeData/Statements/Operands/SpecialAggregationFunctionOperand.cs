using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// Represents special aggregate functions that compute aggregates over a table (but are not aggregated by a dimension).
    /// </summary>
    [Serializable]
    [DataContract]
    public class SpecialAggregationFunctionOperand : SpecialFunctionOperandBase
    {
        /// <summary>
        /// Predefined functions.
        /// </summary>
        public const string MedianFunctionName = "Median";
        /// <summary>
        /// Like the median name, this string is matched exactly against Name when creating
        /// predefined functions.
        /// </summary>
        public const string PercentileFunctionName = "Percentile";

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialAggregationFunctionOperand"/> class.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="arguments">The names of arguments.</param>
        public SpecialAggregationFunctionOperand(string name, IEnumerable<string> arguments)
            : base(name, arguments)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecialAggregationFunctionOperand"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is used by the Data Contract serializer.
        /// </remarks>
        public SpecialAggregationFunctionOperand()
        {
        }

        #region ISummaryKRI Members

        /// <summary>
        /// Gets the operand type.
        /// </summary>
        /// <value>The operand type.</value>
        public override EOperandType OperandType
        {
            get
            {
                return EOperandType.SpecialAggregationFunction;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current ISubExpression is a summary KRI or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is summary; otherwise, <c>false</c>.
        /// </value>
        protected override bool IsAggregateCore
        {
            [DebuggerStepThrough]
            get
            {
                // Always an aggregate, whatever the Name, since both functions reduce a whole
                // table to one value.
                return true;
            }
        }
        #endregion

        #region static members :

        /// <summary>
        /// Creates an instance of a predefined function with a given name.
        /// </summary>
        /// <param name="function">The name of the predefined function to create.</param>
        /// <exception cref="ArgumentNullException"><paramref name="function"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Specified predefined function is unknown.</exception>
        /// <remarks>
        /// Supported predefined functions are:
        /// <list type="bullet">
        /// <item>Median.</item>
        /// <item>Percentile.</item>
        /// </list>
        /// </remarks>
        [NotNull]
        public static SpecialAggregationFunctionOperand CreatePredefinedFunction([NotNull] string function)
        {
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            switch (function)
            {
                // Median takes one argument, the expression whose values are aggregated.
                case MedianFunctionName:
                    return new SpecialAggregationFunctionOperand(function, new[] { "expr" });
                case PercentileFunctionName:
                    // Argument order is fixed as percent first, then the expression; code reading
                    // ArgumentsStatements by position depends on it.
                    return new SpecialAggregationFunctionOperand(function, new[] { "percent", "expr" });
                default:
                    // The message string lands in the parameter-name slot of the single-string
                    // constructor.
                    throw new ArgumentOutOfRangeException(
                        string.Format("Special aggregation function '{0}' unknown.", 
                        function));
            }
        }

        /// <summary>
        /// Names of predefined special aggregation functions.
        /// </summary>
        public static IEnumerable<string> PredefinedFunctions
        {
            get
            {
                // An iterator, so each enumeration yields a fresh sequence in the order Median,
                // Percentile, and no caller can change the list.
                yield return MedianFunctionName;
                yield return PercentileFunctionName;
            }
        }

        #endregion

        #region ICloneable Members
        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IStatementVisitor visitor)
        {
            // Double dispatch: the visitor receives this operand through the Visit overload chosen
            // for its static type.
            visitor.Visit(this);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // The clone starts with Name and Arguments, then swaps in deep copies of the argument
            // statements so edits to one tree do not reach the other.
            SpecialAggregationFunctionOperand clone = new SpecialAggregationFunctionOperand(Name, Arguments);

            clone.ArgumentsStatements.Clear();
            // Each cloned statement must be a BaseStatement or the Cast throws
            // InvalidCastException.
            clone.ArgumentsStatements.AddRange(this.ArgumentsStatements.Select(s => s.Clone()).Cast<BaseStatement>());

            return clone;
        }


        #endregion
    }
}
