/*
 * Provides subtraction for every pairing of Double, Int64 and numeric String. Only two Int64
 * operands give an Int64 result; every other pairing yields a Double, with strings parsed by
 * ConvertToDouble.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
  class SubtractionOperation : Operation
  {

    [BinaryMathOperationAttribute(typeof(String), typeof(Double))]
    public static Object StringDouble(Object a, Object b)
    {
      return ConvertToDouble((String)a) - (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(String), typeof(Int64))]
    public static Object StringLong(Object a, Object b)
    {
      return ConvertToDouble((String)a) - (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(String))]
    public static Object DoubleString(Object a, Object b)
    {
      return (Double)a - ConvertToDouble((String)b);
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(String))]
    public static Object LongString(Object a, Object b)
    {
      return (Int64)a - ConvertToDouble((String)b);
    }


    [BinaryMathOperationAttribute(typeof(Double), typeof(Double))]
    public static Object DoubleDouble(Object a, Object b)
    {
      return (Double)a - (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Int64))]
    public static Object LongLong(Object a, Object b)
    {
      // checked makes overflow throw an OverflowException instead of wrapping around, e.g.
      // Int64.MinValue - 1.
      return checked((Int64)a - (Int64)b);
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(Int64))]
    public static Object DoubleLong(Object a, Object b)
    {
      return (Double)a - (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Double))]
    public static Object LongDouble(Object a, Object b)
    {
      // The Int64 is widened to Double, so 5L - 0.5 gives 4.5.
      return (Int64)a - (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(Object), typeof(Object))]
    public static Object Default(Object a, Object b)
    {
      // Registered under (Object, Object). It throws an ApplicationException naming "-" and both
      // types.
      LogAboutUnsupportedOperation(a, b, "-");
      return null;
    }
  }
}
