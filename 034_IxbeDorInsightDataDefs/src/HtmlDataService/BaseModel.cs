using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.AuthenticationCore;
using IxbeDor.Insight.DataDefs.LicenseManagement;

namespace IxbeDor.Insight.DataDefs.HtmlDataService
{
    /// <summary>
    /// What every html application gets at start: the user (without connections), the licence and
    /// the debug flag.
    /// </summary>
    [DataContract]
    [Serializable]
    [KnownType(typeof(AdminModel))]
    [KnownType(typeof(ThemeManagerModel))]
    [KnownType(typeof(ViewerModel))]
    [KnownType(typeof(StudioModel))]
    public class BaseModel
    {
        [DataMember]
        public bool IsDebug { get; set; }

        [DataMember]
        public User User { get; set; }

        [DataMember]
        public InsightLicense License { get; set; }
    }
}
