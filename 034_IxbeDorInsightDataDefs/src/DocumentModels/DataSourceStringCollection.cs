/*
 * A keyed collection of string pairs, where each pair is indexed by its First value.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    public class DataSourceStringCollection : KeyedItemCollection<string, Pair<string, string>>
    {
        #region .ctor

        public DataSourceStringCollection()
        {

        }

        public DataSourceStringCollection(IEnumerable<Pair<string, string>> items)
            : base(items)
        {
        }

        #endregion

        #region overrides

        /// <summary>
        /// Only First forms the key, and Second takes no part in lookups.
        /// </summary>
        protected override string GetKeyForItem(Pair<string, string> item)
        {
            return item.First;
        }

        #endregion
    }
}
