using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Id, name and category of a document an exported object refers to, so the reference can
    /// be matched to a local document on import.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ExportDocumentIdentificator
    {
        public ExportDocumentIdentificator()
        {
        }

        public ExportDocumentIdentificator(Guid id, string name, string category)
        {
            Id = id;
            Name = name;
            Category = category;
        }

        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Category { get; set; }
    }
}
