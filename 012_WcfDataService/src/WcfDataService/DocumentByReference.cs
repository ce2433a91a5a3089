using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.Common.JsonConverters;
using IxbeDor.Insight.Common.RepositoryInterfaces;
using IxbeDor.Insight.DataDefs.DocumentModels;

namespace WcfDataService
{
    /// <summary>
    /// Represents document object for processing.
    /// </summary>
    [Serializable]
    [DataContract]
    [JsonIncludeType]
    public class DocumentByReference
    {
        /// <summary>
        /// The document handle (in memory only)
        /// </summary>
        [DataMember]
        public DocumentBase Document { get; set; }

        /// <summary>
        /// The reference to the document (can be in the database).
        /// </summary>
        [DataMember]
        public DocumentReferenceBase Reference { get; set; }
    }
}
