using System;
using System.Runtime.Serialization;
using IxbeDor.Insight.DataDefs.DAL;
using IxbeDor.Insight.DataDefs.Reports;

namespace IxbeDor.Insight.DataDefs.AuthenticationCore
{
    /// <summary>
    /// Settings shared by all dashboards: the default theme and date format (by id), locale and
    /// authentication options.
    /// </summary>
    [DataContract]
    [Serializable]
    [DocumentSerialization(DocumentSerializationEngine.Xml, Category = "DashboardSettings", IsSingleton = true)]
    public class DashboardSettings : InsightObject
    {
        public DashboardSettings()
        {
            Name = "DashboardSettings";
        }

        /// <summary>
        /// Id of the default theme; empty Guid text for none.
        /// </summary>
        [DataMember]
        public string DefaultTheme { get; set; }

        /// <summary>
        /// Id of the default date and time format; empty Guid text for none.
        /// </summary>
        [DataMember]
        public string DefaultDateTimeFormat { get; set; }

        [DataMember]
        public string InsightLocale { get; set; }

        [DataMember]
        public bool AllowFullPath { get; set; }

        [DataMember]
        public bool HighAvailabilityEnabled { get; set; }

        [DataMember]
        public bool UseDefaultProjectToAuthenticate { get; set; }

        [DataMember]
        public TimeSpan UpdateDataTimeout { get; set; }

        [DataMember]
        public bool PopupCriticalAlertMessages { get; set; }

        [DataMember]
        public TimeSpan CriticalAlertMessagesTimeout { get; set; }

        [DataMember]
        public bool AutomaticLinkCreation { get; set; }

        [DataMember]
        public EPageSize ReportPageSize { get; set; }

        [DataMember]
        public EPageOrientation ReportPageOrientation { get; set; }

        /// <summary>
        /// What the audit log (INSIGHTLOG) records; set through LogSettingsInfo.
        /// </summary>
        [DataMember]
        public ELogLevel LogLevel { get; set; }
    }
}
