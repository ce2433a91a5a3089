/*
 * Checks two predefined KPI functions called with Operand arguments.
 */
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions;
using Xunit;

namespace Insight.Tests.DataDefs
{
    public class PredefinedFunctionsTests
    {
        [Fact]
        public void TheRemainderOfANumberIsANumber()
        {
            // 2 goes into 7.5 three times with 1.5 left over, so the remainder keeps its
            // fractional part.
            Assert.Equal(1.5, PredefinedFunctions.MOD(new Operand(7.5), new Operand(2)));
        }

        [Fact]
        public void ANegativeDigitsCountRoundsToTens()
        {
            // The function's own description: ROUND(748.58, -1)=750.00.
            Assert.Equal(750.0, PredefinedFunctions.ROUND(new Operand(748.58), new Operand(-1)));
        }
    }
}
