/*
 * Tells whether a boxed value holds one of six signed-integer or floating-point numeric types.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;
using IxbeDor.Insight.InsightDataBaseManager;
using System;

namespace WcfDataService.Code.GridComponentData
{
  class ExportHelper
  {
    public static bool IsNumericType(Object rawValue)
    {
      if (rawValue == null)
        return false;

      if (rawValue is Double)
        return true;

      if (rawValue is Single)
        return true;

      if (rawValue is Decimal)
        return true;

      if (rawValue is Int32)
        return true;

      if (rawValue is Int64)
        return true;

      if (rawValue is Int16)
        return true;

      // Byte, unsigned integers and every other type fall through to false, as null did above.
      return false;
    }

  }
}
