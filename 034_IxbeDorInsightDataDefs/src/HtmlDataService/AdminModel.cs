using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// The Admin application's model: the administration data and the dashboard settings.
    /// </summary>
    [DataContract]
    [Serializable]
    public class AdminModel : BaseModel
    {
        [DataMember]
        public InsightAuthenticationData Data { get; set; }

        [DataMember]
        public DashboardSettings DashboardSettings { get; set; }

        [DataMember]
        public bool CanCreateProject { get; set; }
    }
}
