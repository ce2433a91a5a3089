using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.DataProcessing
{
  /// <summary>
  /// Implements Prefix Function-based (KMP) search of data set in potentially infinite stream.
  /// <code>Note: not thread safe. Make sure to lock when search for different sequences in parallel.</code>
  /// </summary>
  public static class SequenceFinder
  {
    /// <summary>
    /// Compute prefix function for the given input <paramref name="input"/>s.
    /// </summary>
    /// <typeparam name="T">
    /// The value type of the <paramref name="input"/>.
    /// </typeparam>
    /// <param name="input">
    /// The input sequence to compute prefix function for.
    /// </param>
    /// <param name="comparer">
    /// The optional equality comparer to use. If not provided <see cref="EqualityComparer{T}.Default"/> will be used.
    /// </param>
    /// <returns>
    /// The fixed <see cref="IReadOnlyList{T}"/> representing prefix function for the <paramref name="input"/>.
    /// </returns>
    private static IReadOnlyList<int> Prefix<T>(this IReadOnlyList<T> input, IEqualityComparer<T> comparer = null)
    {
      if(input == null) {
        throw new ArgumentNullException(nameof(input));
      }
      // If no comparer is provided use default.
      if(comparer == null) {
        comparer = EqualityComparer<T>.Default;
      }
      // prefix[i] is the length of the longest proper prefix of input[0..i] that is also its
      // suffix. prefix[0] stays 0 because a single item has no proper prefix, and an empty input
      // returns an empty array.
      var prefix = new int[input.Count];
      int length, offset;
      for(offset = 1, length = 0; offset < input.Count; ++offset) {
        // On a mismatch, fall back to the next shorter border instead of restarting at zero. This
        // keeps the whole pass linear in the input length.
        while(length > 0 && !comparer.Equals(input[length], input[offset])) {
          length = prefix[length - 1];
        }
        if(comparer.Equals(input[length], input[offset])) {
          ++length;
        }
        prefix[offset] = length;
      }
      return prefix;
    }

    /// <summary>
    /// Find subsequence <paramref name="pattern"/> in the sequence <paramref name="input"/> using Knuth-Morris-Pratt algorithm.
    /// If no match found returns <see langword="null"/>.
    /// </summary>
    /// <typeparam name="T">
    /// Value type of the sequences that should be searched.
    /// </typeparam>
    /// <param name="input">
    /// Sequence to search into.
    /// </param>
    /// <param name="pattern">
    /// Sequence of values to find.
    /// </param>
    /// <param name="separator">
    /// Optional separator that is guaranteed to not be present in <paramref name="input"/> and in <paramref name="pattern"/>.
    /// If not specified or <paramref name="pattern"/> is implicitly default it will be assumed that
    /// <paramref name="pattern"/> is never present in <paramref name="input"/>.
    /// </param>
    /// <param name="comparer">
    /// <see cref="IEqualityComparer{T}"/> implementation to use to compare items in the sequences. If not specified <see cref="EqualityComparer{T}.Default"/> will be used.
    /// </param>
    /// <returns>
    /// The zero-based index of the first match in <paramref name="input"/> or <see langword="null"/> if no match was found.
    /// </returns>
    public static int? Find<T>(IEnumerable<T> input, IReadOnlyCollection<T> pattern, T separator = default, IEqualityComparer<T> comparer = null)
    {
      if(input == null) {
        throw new ArgumentNullException(nameof(input));
      }
      if(pattern == null) {
        throw new ArgumentNullException(nameof(pattern));
      }

      // The capacity is only a hint. The list holds only the pattern and the separator; input is
      // read one item at a time and is never buffered.
      var collection = new List<T>(pattern.Count * 3 + 1);
      collection.AddRange(pattern);
      // The separator stops a border from spanning the pattern and the input, so no prefix value
      // can exceed pattern.Count. This holds only while the separator occurs in neither sequence.
      collection.Add(separator);

      var prefix = collection.Prefix(comparer);
      // An empty pattern matches at index 0, so Find returns 0.
      if(pattern.Count == 0) {
        return 0;
      }
      if(comparer == null) {
        comparer = EqualityComparer<T>.Default;
      }
      int length = 0, index = 0;
      foreach(var item in input) {
        while(length > 0 && !comparer.Equals(collection[length], item)) {
          length = prefix[length - 1];
        }
        if(comparer.Equals(collection[length], item)) {
          ++length;
        }
        if(length == pattern.Count) {
          // A match ends at index and starts at index - Count + 1. For example, pattern "ab"
          // with input "xab" ends at index 2, so the result is 2 - 2 + 1 = 1.
          return index - pattern.Count + 1;
        }
        ++index;
      }
      return null;
    }
  }
}
