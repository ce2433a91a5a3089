/*
 * Data contract pairing a main document descriptor with its child descriptors and the definitions
 * that changed, serialized through both data contracts and JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.Components.ServiceInterface;

namespace WcfDataService
{
    [Serializable]
    [DataContract]
    [JsonIncludeType]
    public class DocumentWithChilds
    {
        [DataMember]
        public DocumentDescriptor MainDocument { get; set; }

        [DataMember]
        public DocumentDescriptor[] ChildDocuments { get; set; }

        /// <summary>
        /// Holds base definitions, so derived definition types can be carried.
        /// </summary>
        [DataMember]
        public List<BaseDefinition> ChangedDocuments { get; set; }
    }
}
