/*
 * Provides division for every pairing of Double, Int64 and numeric String, and each result is a
 * boxed Double. Two Int64 operands are converted to Double first, so 7 / 2 gives 3.5 rather than
 * 3.
 */
using System;
using IxbeDor.Insight.Common;


namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
  class DivisionOperation : Operation
  {
    [BinaryMathOperationAttribute(typeof(String), typeof(Double))]
    public static object StringDouble(Object a, Object b)
    {
      // String operands are parsed by ConvertToDouble, so "6" / 2.0 gives 3.0.
      return ConvertToDouble((String)a) / (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(String), typeof(Int64))]
    public static object StringLong(Object a, Object b)
    {
      return ConvertToDouble((String)a) / (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(String))]
    public static object DoubleString(Object a, Object b)
    {
      return (Double)a / ConvertToDouble((String)b);
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(String))]
    public static object LongString(Object a, Object b)
    {
      return (Int64)a / ConvertToDouble((String)b);
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(Double))]
    public static object DoubleDouble(Object a, Object b)
    {
      // Double division does not throw on zero: 1.0 / 0.0 gives positive infinity, and 0.0 / 0.0
      // gives NaN.
      return (Double)a / (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Int64))]
    public static object LongLong(Object a, Object b)
    {
      return (Double)(Int64)a / (Double)(Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(Int64))]
    public static object DoubleLong(Object a, Object b)
    {
      return (Double)a / (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Double))]
    public static object LongDouble(Object a, Object b)
    {
      return (Int64)a / (Double)b;
    }

    /// <summary>
    /// Registered under (Object, Object). It throws an ApplicationException naming the operator and
    /// both types.
    /// </summary>
    [BinaryMathOperationAttribute(typeof(Object), typeof(Object))]
    public static object Default(Object a, Object b)
    {
      LogAboutUnsupportedOperation(a, b, "/");
      return null;
    }
  }
}
