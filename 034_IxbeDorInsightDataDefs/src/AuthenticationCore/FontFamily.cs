using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using IxbeDor.Insight.DataDefs.DAL;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// A font family users can pick in themes and reports: its fonts (regular, bold, italic…)
    /// with their data.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "FontFamily")]
    public class FontFamily : InsightObject
    {
        private CustomFont[] _fonts = new CustomFont[0];

        [DataMember]
        [XmlArray]
        public CustomFont[] Fonts
        {
            get { return _fonts; }
            set { _fonts = value ?? new CustomFont[0]; }
        }
    }
}
