using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.QueryOptimizers;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// The queries of a data cache accelerator, one per kind: the query that fills the cache and
    /// the one that loads a single missing row.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AcceleratorQueryMap
    {
        private AcceleratorQuery _cacheQuery = new AcceleratorQuery();
        private AcceleratorQuery _oneRowLoadQuery = new AcceleratorQuery();

        [DataMember]
        public AcceleratorQuery CacheQuery
        {
            get { return _cacheQuery; }
            set { _cacheQuery = value ?? new AcceleratorQuery(); }
        }

        [DataMember]
        public AcceleratorQuery OneRowLoadQuery
        {
            get { return _oneRowLoadQuery; }
            set { _oneRowLoadQuery = value ?? new AcceleratorQuery(); }
        }

        public AcceleratorQuery GetQuery(ECacheQuery kind)
        {
            switch (kind)
            {
                case ECacheQuery.Cache:
                    return CacheQuery;
                case ECacheQuery.OneRowLoad:
                    return OneRowLoadQuery;
                default:
                    throw new ArgumentOutOfRangeException("kind", kind, null);
            }
        }
    }
}
