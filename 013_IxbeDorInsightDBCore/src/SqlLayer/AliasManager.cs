/*
 * Hands out SQL aliases for query items. Each item gets one alias, cached on the first request.
 * The alias is the item's AliasNamePrefix, with spaces, hyphens and apostrophes turned into
 * underscores, followed by a counter kept for each cleaned prefix. The static GetValidAlias does
 * the same cleanup on a raw string, without numbering.
 */
using System.Collections.Generic;
using System.Text;

namespace IxbeDor.Insight.DBCore.SQLLayer
{
    /// <summary>
    /// Менеджер алиасов
    /// </summary>
    public class AliasManager
    {
        /// <summary>
        /// Недопустимые символы в алиасах
        /// </summary>
        private const string InvalidAliasSymbols = " -'";

        /// <summary>
        /// Номера по префиксам для  формирования уникального алиаса
        /// </summary>
        private readonly Dictionary<string, int> _aliasIndexes = new Dictionary<string, int>();

        /// <summary>
        /// Keyed by the item itself, so repeated calls for the same item return the alias it was
        /// first given.
        /// </summary>
        private readonly Dictionary<ISQLCodeContainer, string> _aliasByQueryItem = new Dictionary<ISQLCodeContainer, string>();

        public string GetAlias(ISQLCodeContainer queryItem)
        {
            string alias;

            if (_aliasByQueryItem.TryGetValue(queryItem, out alias))
            {
                return alias;
            }

            StringBuilder sb = new StringBuilder(queryItem.AliasNamePrefix);

            foreach (var ch in InvalidAliasSymbols)
                sb.Replace(ch, '_');

            var aliasPrefix = sb.ToString();

            int index;

            // Prefixes that clean to the same text share one counter: items prefixed "a b" and
            // then "a-b" get "a_b0" and "a_b1".
            if (!_aliasIndexes.TryGetValue(aliasPrefix, out index))
            {
                index = 0;

                _aliasIndexes.Add(aliasPrefix, index);
            }

            alias = string.Format("{0}{1}", aliasPrefix, index++);

            _aliasIndexes[aliasPrefix] = index;

            if (!_aliasByQueryItem.ContainsKey(queryItem))
            {
                _aliasByQueryItem.Add(queryItem, alias);
            }

            return alias;
        }

        public static string GetValidAlias(string alias)
        {
            foreach (var ch in InvalidAliasSymbols)
                alias = alias.Replace(ch, '_');

            return alias;
        }
    }
}
