using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
  /// <summary>
  /// Lists the concrete subclasses so the data contract serializer can recognise them when loading
  /// a field declared as BaseStyle.
  /// </summary>
  [DataContract, KnownType(typeof(BorderStyle)), KnownType(typeof(TextStyle)), KnownType(typeof(PaletteStyle))]
  public abstract class BaseStyle : InsightObject
  {
    public BaseStyle()
    {
    }

    public BaseStyle(string name) : this()
    {
      Name = name;
    }

  }
}
