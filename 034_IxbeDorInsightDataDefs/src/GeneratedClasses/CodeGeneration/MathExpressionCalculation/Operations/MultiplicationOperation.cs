/*
 * Multiplies two boxed operands using one static method for each operand-type pair named in its
 * BinaryMathOperation attribute. Each method unboxes by direct cast, so arguments must be exactly
 * the declared types. A string operand is passed through the inherited ConvertToDouble, so every
 * pair involving a string yields a double.
 */
using System;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation.Operations
{
    class MultiplicationOperation : Operation
    {
        [BinaryMathOperation(typeof(string), typeof(double))]
        public static object StringDouble(object a, object b)
        {
            return ConvertToDouble(((string)a)) * (Double)b;
        }

        [BinaryMathOperation(typeof(string), typeof(Int64))]
        public static object StringLong(object a, object b)
        {
            return ConvertToDouble(((string)a)) * (Int64)b;
        }

        [BinaryMathOperation(typeof(double), typeof(string))]
        public static object DoubleString(object a, object b)
        {
            return ((Double)a) * ConvertToDouble((string)b);
        }

        [BinaryMathOperation(typeof(Int64), typeof(string))]
        public static object LongString(object a, object b)
        {
            return ((Int64)a) * ConvertToDouble((string)b);
        }

        [BinaryMathOperation(typeof(Double), typeof(Double))]
        public static object DoubleDouble(object a, object b)
        {
            return (Double)a * (Double)b;
        }

        [BinaryMathOperation(typeof(Int64), typeof(Int64))]
        public static object LongLong(object a, object b)
        {
            // checked makes an out-of-range product throw OverflowException instead of wrapping
            // silently, e.g. Int64.MaxValue * 2.
            return checked((Int64)a * (Int64)b);
        }

        [BinaryMathOperation(typeof(Double), typeof(Int64))]
        public static object DoubleLong(object a, object b)
        {
            // The Int64 is widened to double, so 1.5 * 2L returns the boxed double 3.0 rather than
            // an integer.
            return ((Double)a) * (Int64)b;
        }

        [BinaryMathOperation(typeof(object), typeof(object))]
        public static object Default(object a, object b)
        {
            // The (object, object) pairing logs the operands with the "*" symbol and returns null
            // instead of a product.
            LogAboutUnsupportedOperation(a, b, "*");
            return null;
        }
    }
}
