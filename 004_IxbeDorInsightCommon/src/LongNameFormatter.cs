/*
 * Writes a number in base 32 using digits 0-9 then a-v, most significant first; a negative int is
 * cast to ulong and formatted as that wrapped value.
 */
using System;
using System.Linq;
using System.Text;

#pragma warning disable CA1812 // Avoid uninstantiated internal classes

namespace IxbeDor.Insight.Common
{
  public static class LongNameFormatter
  {
    private const int Base = 32;
    private static readonly string[] NameCharacters =
      "0123456789abcdefghijklmnopqrstuvwxyz".Take(Base).Select(ch => ch.ToString()).ToArray();
    public static string ToString(int number)
    {
      return ToString((ulong)number);
    }

    public static string ToString(ulong number)
    {
      if (number < Base)
        return NameCharacters[number];

      var capacity = (int)Math.Ceiling(Math.Log(number < ulong.MaxValue ? number + 1 : number) / Math.Log(Base));
      var result = new StringBuilder(capacity);
      while (number > 0)
      {
        ulong remainder = number % Base;
        number /= Base;
        // Remainders come out lowest digit first, so each goes to the front: 40 yields 8, then 1,
        // giving "18".
        result.Insert(0, NameCharacters[remainder]);
      }

      return result.ToString();
    }
  }
}
