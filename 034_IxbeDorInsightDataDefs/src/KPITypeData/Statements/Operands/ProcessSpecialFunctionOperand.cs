using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.Annotations;
using IxbeDor.Insight.DataDefs.KPITypeData.Interfaces;
using IxbeDor.Insight.DataDefs.KPITypeData.StatementVisitors;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
    /// <summary>
    /// Represents a special (non-aggregate) function that takes arguments.
    /// </summary>
    [Serializable]
    [DataContract]
    [Obsolete("No process statements any more")]
    public class ProcessSpecialFunctionOperand : SpecialFunctionOperandBase
    {
        /// <summary>
        /// Predefined functions.
        /// </summary>
        private static readonly ReadOnlyCollection<string> PredefinedItems = new ReadOnlyCollection<string>(
            new[]
            {
                SubprocessDuration,
                SubprocessDurationInSeconds
            }
            );

        /// <summary>
        /// These strings double as the operand Name, so CreatePredefinedFunction and
        /// IsAggregateCore match on them exactly and case-sensitively; renaming one changes what
        /// stored operands are recognized.
        /// </summary>
        public const string SubprocessDuration = "Subprocess Duration";
        public const string SubprocessDurationInSeconds = "Subprocess Duration in seconds";

        /// <summary>
        /// Creates an instance of a predefined function with a given name.
        /// </summary>
        /// <param name="function">The name of the predefined function to create.</param>
        /// <exception cref="ArgumentNullException"><paramref name="function"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException">Specified predefined function is unknown.</exception>
        /// <remarks>
        /// Recognized predefined functions are:
        /// <list type="bullet">
        /// <item>
        /// <term>Subprocess Duration</term>
        /// <description>Takes one argument, the interval.</description>
        /// </item>
        /// <item>
        /// <term>Subprocess Duration in seconds</term>
        /// <description>Takes no arguments.</description>
        /// </item>
        /// </list>
        /// </remarks>
        [NotNull]
        public static ProcessSpecialFunctionOperand CreatePredefinedFunction([NotNull] string function)
        {
            // Checked before the switch so a null name reports ArgumentNullException rather than
            // falling to the unknown-function branch.
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            // Each predefined function fixes its own argument list: "Subprocess Duration" gets the
            // single argument "interval", the seconds variant gets none.
            switch (function)
            {
                case SubprocessDuration:
                    return new ProcessSpecialFunctionOperand(function, new[] { "interval" });
                case SubprocessDurationInSeconds:
                    return new ProcessSpecialFunctionOperand(function, Enumerable.Empty<string>());
                default:
                    // The name given to ArgumentOutOfRangeException here is the message text, not
                    // a parameter name, because the single-string constructor takes a parameter
                    // name.
                    throw new ArgumentOutOfRangeException(string.Format("Process Function '{0}' unknown.", function));
            }
        }

        /// <summary>
        /// Predefined functions.
        /// </summary>
        public static IEnumerable<string> PredefinedFunctions
        {
            get
            {
                // Handed out as a ReadOnlyCollection so callers cannot add or remove predefined
                // names through the returned sequence.
                return PredefinedItems;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSpecialFunctionOperand"/> class.
        /// </summary>
        /// <param name="name">The variable name.</param>
        /// <param name="arguments">The names of arguments.</param>
        public ProcessSpecialFunctionOperand(string name, IEnumerable<string> arguments)
            : base(name, arguments)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSpecialFunctionOperand"/> class.
        /// </summary>
        /// <remarks>
        /// This constructor is used by the Data Contract serializer.
        /// </remarks>
        public ProcessSpecialFunctionOperand()
        {
        }


        #region ISubExpression Members

        /// <summary>
        /// Gets the operand type.
        /// </summary>
        /// <value>The operand type.</value>
        public override EOperandType OperandType
        {
            get
            {
                return EOperandType.ProcessSpecialFunction;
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
                // Only the two predefined names count as aggregates; any other Name, including
                // null, yields false.
                switch (Name)
                {
                    case SubprocessDuration:
                    case SubprocessDurationInSeconds:
                        return true;
                }

                return false;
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
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // The constructor copies Name and Arguments, but the argument statements are cleared
            // and refilled with deep clones so the copy shares no statement objects with this
            // instance.
            ProcessSpecialFunctionOperand clone = new ProcessSpecialFunctionOperand(Name, Arguments);

            clone.ArgumentsStatements.Clear();
            // Cast assumes every Clone of an argument statement returns a BaseStatement; any other
            // result throws InvalidCastException while cloning.
            clone.ArgumentsStatements.AddRange(this.ArgumentsStatements.Select(s => s.Clone()).Cast<BaseStatement>());

            return clone;
        }

        #endregion
    }
}
