using System;
using System.Runtime.Serialization;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The page parameters the html viewer sends when it asks for its model: the bookmark or report
    /// to open, whether it prints, the view type (a EViewType name) and an explicit theme id.
    /// </summary>
    [DataContract]
    [Serializable]
    public class HtmlParameter
    {
        [DataMember]
        public string BookmarkId { get; set; }

        [DataMember]
        public bool IsPrint { get; set; }

        [DataMember]
        public string ViewType { get; set; }

        [DataMember]
        public string ReportId { get; set; }

        [DataMember]
        public string ThemeId { get; set; }
    }
}
