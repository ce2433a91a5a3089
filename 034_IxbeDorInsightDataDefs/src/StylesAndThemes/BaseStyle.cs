/*
 * Gives styles a common base that joins theme colorizing through ICustomColorize. The explicit
 * interface members forward to protected virtual methods, so subclasses can opt out or replace the
 * default. By default a style walks its own object graph by reflection. Collections are walked
 * item by item, and color properties have their string or List<string> values passed through the
 * colorizer. Other values that are collections, or whose type is in this namespace, are walked in
 * turn, and one shared visited set stops cycles and repeat visits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using Newtonsoft.Json;

namespace IxbeDor.Insight.DataDefs.StylesAndThemes
{
  [DataContract, KnownType(typeof(BorderStyle)), KnownType(typeof(TextStyle)), KnownType(typeof(PaletteStyle))]
  public abstract class BaseStyle : InsightObject, ICustomColorize
  {
    public BaseStyle()
    {
    }

    public BaseStyle(string name) : this()
    {
      Name = name;
    }

    bool ICustomColorize.NeedColorize()
    {
      return NeedColorize();
    }

    void ICustomColorize.Colorize(IColorizer colorizer)
    {
      Colorize(colorizer);
    }

    /// <summary>
    /// Styles take part in theme colorizing unless they opt out.
    /// </summary>
    protected virtual bool NeedColorize()
    {
      return true;
    }

    /// <summary>
    /// Replaces the colors of the style (the strings and string lists marked with
    /// JsonColorConverter, also in its fonts and backgrounds) by what the colorizer makes of them.
    /// </summary>
    protected virtual void Colorize(IColorizer colorizer)
    {
      ColorizeObject(this, colorizer, new HashSet<object>());
    }

    private static void ColorizeObject(object target, IColorizer colorizer, HashSet<object> done)
    {
      // Add returns false for an object already seen, which ends the recursion on cyclic or shared
      // references; strings and value types are never walked.
      if (target == null || target is string || target.GetType().IsValueType || !done.Add(target))
      {
        return;
      }
      // This check must follow the string exclusion above, because string is IEnumerable; a
      // collection's items are walked but its own properties are not.
      if (target is IEnumerable collection)
      {
        foreach (object item in collection)
        {
          ColorizeObject(item, colorizer, done);
        }
        return;
      }
      foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
      {
        bool isColor = property.GetCustomAttributes(typeof(JsonConverterAttribute), true).OfType<JsonConverterAttribute>()
          .Any(a => a.ConverterType == typeof(JsonColorConverter));
        object value = property.GetValue(target, null);
        // A string color is written back through its setter and a null one is left alone; a
        // read-only string color matches no branch and is skipped.
        if (isColor && property.PropertyType == typeof(string) && property.CanWrite)
        {
          if (value != null)
          {
            property.SetValue(target, colorizer.GetColor((string)value), null);
          }
        }
        else if (isColor && value is List<string> colors)
        {
          // The list is changed in place, so no setter is needed; for example, ["#fff", null]
          // becomes [GetColor("#fff"), null].
          for (int i = 0; i < colors.Count; i++)
          {
            colors[i] = colors[i] == null ? null : colorizer.GetColor(colors[i]);
          }
        }
        else if (value != null && !(value is string) && (value is IEnumerable || property.PropertyType.Namespace == typeof(BaseStyle).Namespace))
        {
          ColorizeObject(value, colorizer, done);
        }
      }
    }

  }
}
