/*
 * Extension methods that turn a character sequence into identifier text. PrepareName keeps only
 * letters and digits. FirstLower and FirstUpper change the case of just the first character.
 * MakeString turns the lazy sequence into a string, and the filtering and case change run at that
 * point. For example, "Item Id" becomes "ItemId", and FirstLower then gives "itemId".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Ixbedor.Insight.Node.ModelBuilder
{
    internal static class NameHelper
    {
        public static IEnumerable<char> PrepareName([NotNull]this IEnumerable<char> chars)
        {
            if (chars == null)
            {
                throw new ArgumentNullException("chars");
            }
            // Where is lazy, so this returns at once and the filter runs only when the result is
            // enumerated.
            return chars.Where(@char => char.IsLetterOrDigit(@char));
        }

        internal static string MakeString([NotNull]this IEnumerable<char> chars)
        {
            if (chars == null)
            {
                throw new ArgumentNullException("chars");
            }
            return new string(chars.ToArray());
        }

        /// <summary>
        /// This is an iterator, so unlike PrepareName and MakeString the null check runs only on
        /// first enumeration, not at the call; empty input yields an empty sequence.
        /// </summary>
        internal static IEnumerable<char> FirstChangeCase([NotNull]this IEnumerable<char> chars, bool upper = false)
        {
            if (chars == null)
            {
                throw new ArgumentNullException("chars");
            }
            // The flag limits the case change to the first character; the invariant culture keeps
            // the result independent of the current culture.
            var first = true;
            foreach (var ch in chars)
            {
                if (first)
                {
                    if (!upper)
                    {
                        yield return char.ToLowerInvariant(ch);
                    }
                    else
                    {
                        yield return char.ToUpperInvariant(ch);
                    }
                    first = false;
                }
                else
                {
                    yield return ch;
                }
            }
        }

        internal static IEnumerable<char> FirstLower([NotNull]this IEnumerable<char> chars)
        {
            return chars.FirstChangeCase(false);
        }

        internal static IEnumerable<char> FirstUpper([NotNull]this IEnumerable<char> chars)
        {
            return chars.FirstChangeCase(true);
        }
    }
}
