/*
 * Marks a static operation method with the single operand type it handles. Repeating the attribute
 * registers the method for several types.
 */
using System;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  class UnaryMathOperationAttribute : Attribute
  {
    public Type ArgumentType;

    public UnaryMathOperationAttribute(Type aSingleArgumentType)
    {
      this.ArgumentType = aSingleArgumentType;
    }

  }
}
