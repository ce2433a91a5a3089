using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A program execution plans may run, by its path.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "ExternalProgram")]
    public class ExternalProgram : InsightObject
    {
        [DataMember]
        public string Path { get; set; }
    }
}
