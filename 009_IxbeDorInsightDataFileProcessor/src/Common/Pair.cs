/*
 * An immutable value pair that compares its two parts with their default equality comparers, so it
 * can serve as a composite dictionary key. The static Create helper infers both type arguments.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataFileProcessor.Common
{
  public struct Pair<TFirst, TSecond> : IEquatable<Pair<TFirst, TSecond>>
  {
    private static readonly IEqualityComparer<TFirst> FirstComparer = EqualityComparer<TFirst>.Default;
    private static readonly IEqualityComparer<TSecond> SecondComparer = EqualityComparer<TSecond>.Default;

    public Pair(TFirst first, TSecond second) : this()
    {
      First = first;
      Second = second;
    }

    public TFirst First { get; private set; }

    public TSecond Second { get; private set; }

    public override bool Equals(object obj)
    {
      return obj is Pair<TFirst, TSecond> && Equals((Pair<TFirst, TSecond>)obj);
    }

    public override int GetHashCode()
    {
      // XOR of the two hashes makes swapped parts of the same type hash alike; Equals still tells
      // them apart.
      return FirstComparer.GetHashCode(First) ^ SecondComparer.GetHashCode(Second);
    }

    public bool Equals(Pair<TFirst, TSecond> other)
    {
      return FirstComparer.Equals(First, other.First) && SecondComparer.Equals(Second, other.Second);
    }

    public override string ToString()
    {
      // Doubled braces are literal, so (1, 2) prints as {1}, {2}.
      return string.Format("{{{0}}}, {{{1}}}", First, Second);
    }
  }

  public static class Pair
  {
    public static Pair<TFirst, TSecond> Create<TFirst, TSecond>(TFirst first, TSecond second)
    {
      return new Pair<TFirst, TSecond>(first, second);
    }
  }
}
