/*
 * Hands out SQL aliases. Each query item keeps the alias it first received. A new alias is the
 * item's prefix, with spaces, hyphens and apostrophes turned into underscores, followed by a
 * per-prefix counter starting at zero.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxbeDor.Insight.DataBaseManager.SQLLayer
{
    public class AliasManager
    {
      
        /// <summary>
        /// Holds the next number for each cleaned prefix. Prefixes that differ only in replaced
        /// characters share one counter, so "a b" and "a-b" give "a_b0" and "a_b1".
        /// </summary>
        private readonly Dictionary<string, int> _aliasIndexes = new Dictionary<string, int>();

        private readonly Dictionary<ISQLCodeContainer, string> _aliasByQueryItem = new Dictionary<ISQLCodeContainer, string>();

        private const string InvalidAliasSymbols = " -'";

        #region Methods

        /// <summary>
        /// For example, two distinct items with the prefix "My Table" get "My_Table0" and
        /// "My_Table1", and asking again for the first returns "My_Table0". Items are looked up by
        /// their own equality.
        /// </summary>
        public string GetAlias(ISQLCodeContainer queryItem)
        {
            string alias;

            if(_aliasByQueryItem.TryGetValue(queryItem, out alias))
            {
                return alias;
            }

            StringBuilder aliasBuilder = new StringBuilder(queryItem.AliasNamePrefix);

            foreach (char invalidAliasSymbol in InvalidAliasSymbols)
            {
                aliasBuilder.Replace(invalidAliasSymbol, '_');
            }

            string stringAlias = aliasBuilder.ToString();
            int index;

            if (!_aliasIndexes.TryGetValue(stringAlias, out index))
            {
                index = 0;
                _aliasIndexes.Add(stringAlias, index);
            }

            alias = string.Format("{0}{1}", stringAlias, index++);

            _aliasIndexes[stringAlias] = index;

            if (!_aliasByQueryItem.ContainsKey(queryItem))
            {
                _aliasByQueryItem.Add(queryItem, alias);
            }

            return alias;
        }

        /// <summary>
        /// Applies the same character replacement, without numbering or caching.
        /// </summary>
        public static string GetValidAlias(string alias)
        {
            foreach (char invalidAliasSymbol in InvalidAliasSymbols)
            {
                alias = alias.Replace(invalidAliasSymbol, '_');
            }

            return alias;
        }

        #endregion
    }
}
