/*
 * Serves as the base class and registry for the typed arithmetic and comparison operations. The
 * static constructor scans the static methods of each Operations subclass by reflection. It builds
 * one dictionary per operation, keyed by the operand type or type pair named in each method's
 * attribute and holding a delegate bound to that method. The subclasses inherit ConvertToDouble
 * for string operands and the helpers that throw for unsupported types.
 */
#region using ôßíææ®†¥
using System;

using System.Collections.Generic;
using IxbeDor.Insight.Common;
using log4net;
using System.Reflection;
#endregion

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.MathExpressionCalculation
{
  public class Operation
  {
    #region Fields

    protected static readonly ILog _logger;

    /// <summary>
    /// Each dictionary is filled once by the static constructor. The (Object, Object) pair, or
    /// Object for unary operations, is the key under which each class registers its Default method.
    /// </summary>
    public static Dictionary<Pair<Type, Type>, BinaryOperationDelegate> SumOperations; 
    public static Dictionary<Pair<Type, Type>, BinaryOperationDelegate> SubtractionOperations;
    public static Dictionary<Pair<Type, Type>, BinaryOperationDelegate> MultiplicationOperations;
    public static Dictionary<Pair<Type, Type>, BinaryOperationDelegate> DivisionOperations;
    public static Dictionary<Pair<Type, Type>, BinaryBooleanOperationDelegate> EqualsOperations;
    public static Dictionary<Pair<Type, Type>, BinaryBooleanOperationDelegate> MathMoreOperations;

    public static Dictionary<Type, UnaryOperationDelegate> UnaryMinusOperations;
    public static Dictionary<Type, UnaryOperationDelegate> UnaryPlusOperations;

    /// <summary>
    /// Throws an ApplicationException naming the operation and the runtime types of both operands,
    /// so it never returns normally.
    /// </summary>
    public static void LogAboutUnsupportedOperation(Object a, Object b, String aOperationName)
    {
      throw new ApplicationException(String.Format(@"Operation '{0}' between type '{1}' and '{2}' is not supported by engine", 
        aOperationName, a.GetType(), b.GetType()));
    }

    public static void LogAboutUnsupportedOperation(Object aOperand, String aOperationName)
    {
      throw new ApplicationException(String.Format(@"Operation '{0}' for type '{1}' is not supported by engine", 
        aOperationName, aOperand.GetType()));
    }

    #region Constructors and Destructors

    /// <summary>
    /// A duplicate type pair within one class makes Dictionary.Add throw during type
    /// initialization. A method whose signature does not match the delegate type makes
    /// Delegate.CreateDelegate throw, so every attributed method must fit its delegate.
    /// </summary>
    static Operation()
    {
      _logger = LogManager.GetLogger(typeof(Operation));
      SumOperations = GetBinaryOperationsDictionary<BinaryOperationDelegate>(typeof(Operations.SumOperation));
      SubtractionOperations = GetBinaryOperationsDictionary<BinaryOperationDelegate>(typeof(Operations.SubtractionOperation));
      MultiplicationOperations = GetBinaryOperationsDictionary<BinaryOperationDelegate>(typeof(Operations.MultiplicationOperation));
      DivisionOperations = GetBinaryOperationsDictionary<BinaryOperationDelegate>(typeof(Operations.DivisionOperation));

      UnaryPlusOperations = GetUnaryOperationsDictionary(typeof(Operations.UnaryPlusOperation));
      UnaryMinusOperations = GetUnaryOperationsDictionary(typeof(Operations.UnaryMinusOperation));

      EqualsOperations = GetBinaryOperationsDictionary<BinaryBooleanOperationDelegate>(typeof(Operations.EqualsOperation));
      MathMoreOperations = GetBinaryOperationsDictionary<BinaryBooleanOperationDelegate>(typeof(Operations.MathMoreOperation));
    }

    #endregion

    #endregion

    public static Double ConvertToDouble(String aString)
    {
      return Convert.ToDouble(aString.Replace(',', '.'), Constants.DefaultCulture);
    }

    private static Dictionary<Pair<Type, Type>, DelegateType> GetBinaryOperationsDictionary<DelegateType>(Type aTypeWithOperations)
    {
      Dictionary<Pair<Type, Type>, DelegateType> ret = new Dictionary<Pair<Type, Type>, DelegateType>();

      // Static methods are read from the given subclass, and a method with several attributes is
      // added once per attribute, under each type pair.
      MethodInfo[] methods = aTypeWithOperations.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

      System.Console.WriteLine(methods.Length);

      foreach (MethodInfo method in methods)
      {
        foreach (BinaryMathOperationAttribute attribute in method.GetCustomAttributes(typeof(BinaryMathOperationAttribute), false))
        {
          // The double cast through Object lets the generic DelegateType be cast without a
          // constraint.
          DelegateType methodDeleg = (DelegateType)(Object)Delegate.CreateDelegate(typeof(DelegateType), method);
          ret.Add(new Pair<Type, Type>(attribute.FirstArgumentType, attribute.SecondArgumentType), methodDeleg);
        }
      }

      return ret;
    }

    private static Dictionary<Type, UnaryOperationDelegate> GetUnaryOperationsDictionary(Type aTypeWithOperations)
    {
      Dictionary<Type, UnaryOperationDelegate> ret = new Dictionary<Type, UnaryOperationDelegate>();

      MethodInfo[] methods = aTypeWithOperations.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

      System.Console.WriteLine(methods.Length);

      foreach (MethodInfo method in methods)
      {
        foreach (UnaryMathOperationAttribute attribute in method.GetCustomAttributes(typeof(UnaryMathOperationAttribute), false))
        {
          UnaryOperationDelegate methodDeleg = (UnaryOperationDelegate)(Object)Delegate.CreateDelegate(typeof(UnaryOperationDelegate), method);
          // Add throws if two methods claim the same argument type.
          ret.Add(attribute.ArgumentType, methodDeleg);
        }
      }

      return ret;
    }

    public delegate Boolean BinaryBooleanOperationDelegate(Object aLeftOperand, Object aRightOperand);

    public delegate Object BinaryOperationDelegate(Object aLeftOperand, Object aRightOperand);

    public delegate Object UnaryOperationDelegate(Object aLeftOperand);

  }
}
