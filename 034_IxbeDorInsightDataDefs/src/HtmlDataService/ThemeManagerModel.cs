using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The ThemeManager application's model: the shared settings objects it edits.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ThemeManagerModel : BaseModel
    {
        [DataMember]
        public InsightSettings Data { get; set; }
    }
}
