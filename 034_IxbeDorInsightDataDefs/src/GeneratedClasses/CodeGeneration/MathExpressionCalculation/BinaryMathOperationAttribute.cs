/*
 * Marks a static operation method with the pair of operand types it handles. AllowMultiple lets
 * one method be registered for several pairs.
 */
using System;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  class BinaryMathOperationAttribute : Attribute
  {
    public Type FirstArgumentType;
    public Type SecondArgumentType;

    public BinaryMathOperationAttribute(Type aFirstArgumentType, Type aSecondArgumentType)
    {
      this.FirstArgumentType = aFirstArgumentType;
      this.SecondArgumentType = aSecondArgumentType;
    }

  }
}
