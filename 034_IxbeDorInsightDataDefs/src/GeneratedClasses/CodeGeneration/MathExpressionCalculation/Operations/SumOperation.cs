/*
 * Adds two boxed operands through static methods whose BinaryMathOperation attributes name the
 * operand-type pair each one handles. As with multiplication, arguments are unboxed by direct cast
 * and must be exactly the declared types.
 */
using System;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
    class SumOperation : Operation
    {
        [BinaryMathOperation(typeof(Double), typeof(Double))]
        public static object DoubleDouble(object a, object b)
        {
            return (Double)a + (Double)b;
        }

        [BinaryMathOperation(typeof(Int64), typeof(Int64))]
        public static object LongLong(object a, object b)
        {
           // checked throws OverflowException instead of wrapping around, e.g. Int64.MaxValue + 1.
           return checked((Int64)a + (Int64)b);
        }

        [BinaryMathOperation(typeof(String), typeof(String))]
        public static object StringString(object a, object b)
        {
            // Two strings are concatenated rather than converted, so "2" + "3" gives "23". Only a
            // string paired with a number goes through ConvertToDouble.
            return (string)a + (string)b;
        }


        [BinaryMathOperation(typeof(Double), typeof(Int64))]
        public static object DoubleLong(object a, object b)
        {
             return ((Double)a) + (Int64)b;
        }

        [BinaryMathOperation(typeof(string), typeof(Int64))]
        public static object StringLong(object a, object b)
        {
            return ConvertToDouble(((string)a)) + (Int64)b;
        }

        [BinaryMathOperation(typeof(string), typeof(Double))]
        public static object StringDouble(object a, object b)
        {
            return ConvertToDouble(((string)a)) + ((Double)b);
        }

        [BinaryMathOperation(typeof(object), typeof(object))]
        public static object Default(object a, object b)
        {
            // Logs the operands with the "+" symbol and returns null in place of a sum.
            LogAboutUnsupportedOperation(a, b, "+");
            return null;
        }
    }
}
