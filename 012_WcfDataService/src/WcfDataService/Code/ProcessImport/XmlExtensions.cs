/*
 * Returns the element when it is non-null and otherwise throws the exception that the supplied
 * factory builds.
 */
using System;
using System.Xml.Linq;

namespace WcfDataService.Code.ProcessImport {
  static class XmlExtensions
  {
    public static T CheckNull<T>(this T t, Func<Exception> f) where T : XElement
    {
      if (t == null)
      {
        throw f();
      }

      return t;
    }
  }
}
