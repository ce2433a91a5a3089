/*
 * Marks a method with one ETypeKind value that reflection can read back through TypeKind; a method
 * can carry only one, and overriding methods don't inherit it.
 */
using System;
using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.GeneratedClasses.CodeGeneration.PredefinedKPIFunctions
{
  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
  public class ExpressionTypeKindAttribute : Attribute
  {
    private readonly ETypeKind _typeKind;

    public ExpressionTypeKindAttribute(ETypeKind typeKind)
    {
      _typeKind = typeKind;
    }

    public ETypeKind TypeKind
    {
      get { return _typeKind; }
    }
  }
}
