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
            Assert.Equal(1.5, PredefinedFunctions.MOD(new Operand(7.5), new Operand(2)));
        }
    }
}
