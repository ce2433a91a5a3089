using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
  /// <summary>
  /// Represents an outline type.
  /// </summary>
  [DataContract]
  public enum EBorderType
  {
    /// <summary>
    /// Solid border.
    /// </summary>
    [EnumMember]
    Solid
  }
}
