/*
 * Day, hour and minute units, each marked EnumMember and also Serializable.
 */
using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.KPITypeData.Statements.Operands
{
  [Serializable]
  [DataContract]
  public enum DateDiffBusinessFunctionType
  {
    [EnumMember]
    Days,
    [EnumMember]
    Hours,
    [EnumMember]
    Minutes
  }
}
