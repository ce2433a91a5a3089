/*
 * Provides unary plus and minus for Int64, Double and numeric String, registered per argument
 * type. In both operations a string operand is parsed to a Double, so unary minus on "4" returns
 * -4.0 rather than an Int64.
 */
using System;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
  internal class UnaryPlusOperation : Operation
  {
    /// <summary>
    /// Two attributes register the same method under both Int64 and Double, and numbers are
    /// returned unchanged.
    /// </summary>
    [UnaryMathOperationAttribute(typeof(Int64))]
    [UnaryMathOperationAttribute(typeof(Double))]
    public static Object NumericUnaryPlusOperation(Object aOperand)
    {
      return aOperand;
    }

    [UnaryMathOperationAttribute(typeof(String))]
    public static Object String(Object aOperand)
    {
      return ConvertToDouble((String)aOperand);
    }

    [UnaryMathOperationAttribute(typeof(Object))]
    public static Object Default(Object a)
    {
      LogAboutUnsupportedOperation(a, @"unary plus");
      return null;
    }
  }

  internal class UnaryMinusOperation : Operation
  {
    [UnaryMathOperationAttribute(typeof(double))]
    public static Object Double(Object aOperand)
    {
        return -((Double)aOperand);
    }

    [UnaryMathOperationAttribute(typeof(long))]
    public static Object Long(Object aOperand)
    {
        // checked makes negating Int64.MinValue throw an OverflowException.
        return checked(0 - ((long)aOperand));
    }

    [UnaryMathOperationAttribute(typeof(string))]
    public static Object String(Object aOperand)
    {
        return -ConvertToDouble((String)aOperand);
    }


    [UnaryMathOperationAttribute(typeof(Object))]
    public static Object Default(Object a)
    {
      LogAboutUnsupportedOperation(a, @"unary minus");
      return null;
    }
  }
}
