/*
 * Describes a custom font document: bold and italic flags, a Unicode range and its raw bytes,
 * serialized through the Wcf engine. NeedData lets callers leave the bytes out of serialized
 * output, for example when only the font's properties are needed.
 */
using IxbeDor.Insight.DataDefs.DocumentModels;
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs
{
    [DocumentSerialization(DocumentSerializationEngine.Wcf, Category = "CustomFont")]
    [DataContract]
    public class CustomFont : AuthenticationCore.InsightObject
    {
        /// <summary>
        /// Not part of the data contract and skipped by XmlSerializer, so it keeps its default of
        /// true after deserialization.
        /// </summary>
        [XmlIgnore]
        public bool NeedData { get; set; } = true;

        public CustomFont()
        {
        }

        public CustomFont(Guid id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        [DataMember]
        [DisplayName("Bold")]
        public bool IsBold
        {
            get;
            set;
        }

        [DataMember]
        [DisplayName("Italic")]
        public bool IsItalic
        {
            get;
            set;
        }

        [DataMember]
        [DisplayName("Unicode range")]
        public string UnicodeRange
        {
            get;
            set;
        }

        [DataMember]
        public byte[] Data
        {
            get;
            set;
        }

        /// <summary>
        /// Follows the ShouldSerialize&lt;Property&gt; pattern that XmlSerializer uses to decide
        /// whether to write Data.
        /// </summary>
        public bool ShouldSerializeData() => NeedData;
    }
}
