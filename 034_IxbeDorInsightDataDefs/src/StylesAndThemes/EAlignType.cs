using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
  /// <summary>
  /// Represents a align type.
  /// </summary>
  [DataContract]
  public enum EAlignType
  {
    /// <summary>
    /// A left cell alignment.
    /// </summary>
    [EnumMember]
    Left,
    /// <summary>
    /// A center cell alignment.
    /// </summary>
    [EnumMember]
    Center,
    /// <summary>
    /// A right cell alignment.
    /// </summary>
    [EnumMember]
    Right,
    /// <summary>
    /// A justify cell alignment.
    /// </summary>
    [EnumMember]
    Justify
  }
}
