/*
 * Provides equality tests for type pairs, each returning a Boolean. Numeric pairs compare values,
 * and a string compared with a number is matched against the number's ToString text.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
  class EqualsOperation : Operation
  {

    [BinaryMathOperationAttribute(typeof(Double), typeof(Double))]
    public static Boolean DoubleDouble(Object a, Object b)
    {
      return (Double)a == (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Int64))]
    public static Boolean LongLong(Object a, Object b)
    {
      return (Int64)a == (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(String), typeof(String))]
    public static Boolean StringString(Object a, Object b)
    {
      return (String)a == (String)b;
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(Int64))]
    public static Boolean DoubleLong(Object a, Object b)
    {
      // The Int64 is widened to Double, so 5.0 equals 5L.
      return (Double)a == (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(String), typeof(Int64))]
    public static Boolean StringLong(Object a, Object b)
    {
      // The comparison is textual, so "5" equals 5L but "05" does not.
      return (String)a == b.ToString();
    }

    [BinaryMathOperationAttribute(typeof(String), typeof(Double))]
    public static Boolean StringDouble(Object a, Object b)
    {
      return (String)a == b.ToString();
    }

    [BinaryMathOperationAttribute(typeof(Object), typeof(Object))]
    public static Boolean Default(Object a, Object b)
    {
      // Boxed values of different runtime types are not equal under Object.Equals, so an Int32 5
      // does not equal an Int64 5.
      return Object.Equals(a, b);
    }
  }
}
