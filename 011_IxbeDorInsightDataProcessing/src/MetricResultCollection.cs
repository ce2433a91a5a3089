    namespace IxbeDor.Insight.DataProcessing
    {
        #region Usings

        using System;
        using System.Collections.Generic;
        using System.Collections.ObjectModel;

        #endregion

        /// <summary>
        /// Readable collection of <see cref="MetricResult"/>
        /// </summary>
        [Serializable()]
        internal sealed class MetricResultCollection : KeyedCollection<MetricResultKey, MetricResult>
    {
        #region Methods

        /// <summary>
        /// Get item key
        /// </summary>
        /// <param name="item"><see cref="MetricResult"/></param>
        /// <returns><see cref="MetricResultKey"/></returns>
        protected override MetricResultKey GetKeyForItem(MetricResult item)
        {
            // A null item or key cannot be stored in the keyed collection.
            if (ReferenceEquals(item, null)) { throw new ArgumentNullException(nameof(item)); }
            if (ReferenceEquals(item.Key, null)) { throw new InvalidOperationException("item.Key == null"); }
            return item.Key;
        }

        /// <summary>
        /// Try get item by key
        /// </summary>
        /// <param name="key"><see cref="MetricResultKey"/></param>
        /// <param name="item"><see cref="MetricResult"/></param>
        /// <returns>True - success, false - failure</returns>
        public bool TryGetItem(MetricResultKey key, out MetricResult item)
        {
            // Dictionary is null until the base class creates its lookup table, so that case falls
            // back to a linear scan with the same comparer.
            if (this.Dictionary != null)
            { return this.Dictionary.TryGetValue(key, out item); }
            foreach (var i in this.Items)
            {
                var k = GetKeyForItem(i);
                if (this.Comparer.Equals(key, k))
                {
                    item = i;
                    return true;
                }
            }
            item = null;
            return false;
        }
        #endregion

    }
 }
