/*
 * Provides greater-than comparisons for type pairs, returning true when the left operand is
 * larger. In mixed pairs, string operands are parsed with ConvertToDouble. Two strings compare by
 * String.CompareTo, and Default handles other pairs of the same comparable type or throws.
 */
using System;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation;



namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
  internal class MathMoreOperation : Operation
  {
   [BinaryMathOperationAttribute(typeof(String), typeof(Double))]
    public static Boolean StringDouble(Object a, Object b)
    {
      // "10" > 9.5 is true because the string is parsed to 10.0 first.
      return ConvertToDouble((String)a) > (Double)b;
    }
  
   [BinaryMathOperationAttribute(typeof(String), typeof(Int64))]
    public static Boolean StringLong(Object a, Object b)
    {
      return ConvertToDouble((String)a) > (Int64)b;
    }
  
    [BinaryMathOperationAttribute(typeof(Double), typeof(String))]
    public static Boolean DoubleString(Object a, Object b)
    {
      return (Double)a > ConvertToDouble((string)b);
    }
  
    [BinaryMathOperationAttribute(typeof(Int64), typeof(String))]
    public static Boolean LongString(Object a, Object b)
    {
      return  (Int64)a > (Double)ConvertToDouble((string)b);
    }

    [BinaryMathOperationAttribute(typeof(Double), typeof(Double))]
    public static Boolean DoubleDouble(Object a, Object b)
    {
      return (Double)a > (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Int64))]
    public static Boolean LongLong(Object a, Object b)
    {
      return  (Int64)a > (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(String), typeof(String))]
    public static Boolean StringString(Object a, Object b)
    {
      // CompareTo orders the strings as text rather than as numbers, so "10" > "9" is false.
      return ((String)a).CompareTo(b) > 0;
    }


    [BinaryMathOperationAttribute(typeof(Double), typeof(Int64))]
    public static Boolean DoubleLong(Object a, Object b)
    {
      return (Double)a > (Int64)b;
    }

    [BinaryMathOperationAttribute(typeof(Int64), typeof(Double))]
    public static Boolean LongDouble(Object a, Object b)
    {
      return (Int64)a > (Double)b;
    }

    [BinaryMathOperationAttribute(typeof(Object), typeof(Object))]
    public static Boolean Default(Object a, Object b)
    {
      // Operands of the same runtime type that implement IComparable use their own CompareTo, e.g.
      // two DateTime values. A null operand throws at GetType.
      if (a.GetType() == b.GetType() )
      {
        IComparable cmp_a = a as IComparable;
        IComparable cmp_b = b as IComparable;
        if (cmp_a != null || cmp_b != null)
        {
          return cmp_a.CompareTo(cmp_b) > 0;
        }
      }

      // Any other pair makes LogAboutUnsupportedOperation throw an ApplicationException.
      LogAboutUnsupportedOperation(a, b, "comparison");
      throw new ApplicationException(@"Invalid arguments for comparison operation");
    }
  }
}
