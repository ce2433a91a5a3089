using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.RepositoryInterfaces;

namespace WcfDataService
{
    /// <summary>
    /// One section of the web site's guide: a document category and the project's documents of it.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GuideSection
    {
        [DataMember]
        public string Category { get; set; }

        [DataMember]
        public List<DocumentDescriptor> Documents { get; set; }
    }
}
