using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace IxbeDor.Insight.DataDefs.Components
{
    /// <summary>
    /// One entity an entity driver offers: a reference to a metric or a record document (by the
    /// driver's EntityDriverType).
    /// </summary>
    [DataContract]
    [Serializable]
    public class EntityFilterItem
    {
        [DataMember]
        public DocumentReferenceBase Entity { get; set; }
    }
}
