/*
 * Selects whether a business-date check applies to the day or to the time.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
  [Serializable]
  [DataContract]
  public enum IsBusinessDateFunctionType
  {
      [EnumMember]Day,
      [EnumMember]Time,
  }
}
