/*
 * Report page sizes that the data contract writes by member name. Values run from A0 at 0 to
 * Tabloid at 16. Only Size10x14 has Description text, which is "Size 10x14".
 */
using System.Runtime.Serialization;
using System.ComponentModel;

namespace IxbeDor.Insight.DataDefs.Reports
{
  /// <summary>
  /// Represents a report page size.
  /// </summary>
  [DataContract]
  public enum EPageSize
  {
    [EnumMember]
    A0,
    [EnumMember]
    A1,
    [EnumMember]
    A2,
    [EnumMember]
    A3,
    [EnumMember]
    A4,
    [EnumMember]
    A5,
    [EnumMember]
    B4,
    [EnumMember]
    B5,
    [EnumMember]
    Executive,
    [EnumMember]
    Folio,
    [EnumMember]
    Ledger,
    [EnumMember]
    Legal,
    [EnumMember]
    Letter,
    [EnumMember]
    Quarto,
    [EnumMember]
    [Description("Size 10x14")]
    Size10x14,
    [EnumMember]
    Statement,
    [EnumMember]
    Tabloid
  }
}
