/*
 * Declares the abstract base for style backgrounds and registers its five concrete kinds. This
 * lets the serializers write a Background-typed value and read it back as the right subclass.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
  #region StyleRepository

  /// <summary>
  /// Each subclass is listed once as KnownType and once as XmlInclude, so a new background kind
  /// needs both entries.
  /// </summary>
  [DataContract, JsonIncludeType,
   KnownType(typeof(SolidBackground)), KnownType(typeof(GradientBackground)),
   KnownType(typeof(LinearGradientBackground)), KnownType(typeof(RadialGradientBackground)),
   KnownType(typeof(ImageBackground)),
   XmlInclude(typeof(SolidBackground)), XmlInclude(typeof(GradientBackground)),
   XmlInclude(typeof(LinearGradientBackground)), XmlInclude(typeof(RadialGradientBackground)),
   XmlInclude(typeof(ImageBackground))]
  public abstract class Background
  {
    protected Background()
    {
    }
  }

  #endregion
}
