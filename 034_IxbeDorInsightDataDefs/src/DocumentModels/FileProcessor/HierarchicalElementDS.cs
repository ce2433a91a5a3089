using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.DocumentModels.FileProcessor
{
    /// <summary>
    /// A file processor item document (category "FileProviderItem", as the repository updater
    /// maps the type); only its document fields are known.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FileProviderItem")]
    public class HierarchicalElementDS : DocumentBase
    {
    }
}
