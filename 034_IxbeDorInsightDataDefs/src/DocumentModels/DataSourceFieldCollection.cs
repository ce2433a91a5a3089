/*
 * A keyed collection of DataSourceField items, where each item is indexed by its Id.
 */
using System;
using System.Collections.Generic;

using IxbeDor.Insight.Common;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    [Serializable]
    public class DataSourceFieldCollection : KeyedItemCollection<string, DataSourceField>
    {
        #region .ctor

        public DataSourceFieldCollection()
        {

        }

        public DataSourceFieldCollection(IEnumerable<DataSourceField> items)
            : base(items)
        {
        }

        #endregion

        #region overrides

        /// <summary>
        /// The key is read from Id, so looking up a field goes by its Id string.
        /// </summary>
        protected override string GetKeyForItem(DataSourceField item)
        {
            return item.Id;
        }

        #endregion
    }
}
