/*
 * Maps document ids to entries for one category. DocumentCache reads AllLoaded to decide whether
 * it can answer for the whole category, and raises LastModifiedTime to the newest change time it
 * sees.
 */
using System;
using System.Collections.Generic;

namespace IxbeDor.Insight.Storage.Repository
{
    class CategoryCache : Dictionary<Guid,CacheContainer>
    {
        public CategoryCache(bool allLoaded)
        {
            _allLoaded = allLoaded;
        }


        public DateTime LastModifiedTime
        {
            get { return _lastModifiedTime; }
            set { _lastModifiedTime = value; }
        }

        public bool AllLoaded
        {
            get { return _allLoaded; }
            set { _allLoaded = value; }
        }

        private bool _allLoaded;
        private DateTime _lastModifiedTime;
    }
}
