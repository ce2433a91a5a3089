using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.Common;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    /// <summary>
    /// A named constant of the project used in formulas; Directly means its text is put into
    /// queries as it is instead of as a typed value.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "Constant")]
    public class ConstantDocument : DocumentBase, IIdentifiable, IDocumentMarker
    {
        [DataMember, XmlAttribute]
        public ETypeKind Type { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember, XmlAttribute]
        public bool Directly { get; set; }

        /// <summary>
        /// A string value is translated to the user's language.
        /// </summary>
        [DataMember, XmlAttribute]
        public bool IsLocalizable { get; set; }
    }
}
