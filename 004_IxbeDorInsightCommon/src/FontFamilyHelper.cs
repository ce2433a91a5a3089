/*
 * Maps font family names to resource font paths and back through two dictionaries, the reverse one
 * built by inverting the first; an unmatched name or path comes back unchanged.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxbeDor.Insight.Common
{
  public static class FontFamilyHelper
  {
    public static readonly Dictionary<string, string> FontFamilyPaths = new Dictionary<string, string>
    {
      { "Century Gothic", "/IxbeDor.Insight.SLResources;component/fonts/GOTHIC.TTF#Century Gothic" },
    };
    /// <summary>
    /// ToDictionary throws on duplicate keys, so every path in FontFamilyPaths must be unique.
    /// </summary>
    private static readonly Dictionary<string, string> InvertedFontFamilyPaths = FontFamilyPaths.ToDictionary(el => el.Value, el => el.Key);


    public static string FontFamilyToPath(string fontFamily)
    {
      return GetValue(fontFamily, FontFamilyPaths);
    }

    public static string PathToFontFamily(this string path)
    {
      return GetValue(path, InvertedFontFamilyPaths);
    }

    private static string GetValue(string key, Dictionary<string, string> dict)
    {
      return dict.TryGetValue(key, out string value) ? value : key;
    }
  }
}
