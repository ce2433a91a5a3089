using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.Reports
{
    /// <summary>
    /// A report page header or footer: whether it is shown (and left off the first page), its
    /// HTML text and its height (or the height its text needs, with AutoHeight).
    /// </summary>
    [DataContract]
    [Serializable]
    public class CatchwordSettings
    {
        [DataMember]
        public bool Show { get; set; }

        [DataMember]
        public bool OmmitFirst { get; set; }

        [DataMember]
        public string TextHtml { get; set; }

        [DataMember]
        public bool AutoHeight { get; set; }

        [DataMember]
        public float Height { get; set; }
    }
}
