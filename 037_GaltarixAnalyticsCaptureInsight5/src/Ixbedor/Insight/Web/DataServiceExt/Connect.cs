using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Runtime.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore")]
    public class EMailNotificationsSettings : InsightObject {
        
        private string adminEmailField;
        
        private bool enableSslField;
        private bool enableSslFieldSpecified;
        
        private string licenseNotificationEmailField;
        
        private string mailServerAddressField;
        
        private int mailServerPortField;
        private bool mailServerPortFieldSpecified;
        
        private string passwordField;
        
        private bool sentEMailOnAlertMessageField;
        private bool sentEMailOnAlertMessageFieldSpecified;
        
        private bool useAutentificationField;
        private bool useAutentificationFieldSpecified;
        
        private string userField;
        
        private string viewerUrlField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string AdminEmail {
            get {
                return this.adminEmailField;
            }
            set {
                this.adminEmailField = value;
                RaisePropertyChanged("AdminEmail");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool EnableSsl {
            get {
                return this.enableSslField;
            }
            set {
                this.enableSslField = value;
                RaisePropertyChanged("EnableSsl");
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EnableSslSpecified {
            get {
                return this.enableSslFieldSpecified;
            }
            set {
                this.enableSslFieldSpecified = value;
                RaisePropertyChanged("EnableSslSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string LicenseNotificationEmail {
            get {
                return this.licenseNotificationEmailField;
            }
            set {
                this.licenseNotificationEmailField = value;
                RaisePropertyChanged("LicenseNotificationEmail");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string MailServerAddress {
            get {
                return this.mailServerAddressField;
            }
            set {
                this.mailServerAddressField = value;
                RaisePropertyChanged("MailServerAddress");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int MailServerPort {
            get {
                return this.mailServerPortField;
            }
            set {
                this.mailServerPortField = value;
                RaisePropertyChanged("MailServerPort");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MailServerPortSpecified {
            get {
                return this.mailServerPortFieldSpecified;
            }
            set {
                this.mailServerPortFieldSpecified = value;
                RaisePropertyChanged("MailServerPortSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
                RaisePropertyChanged("Password");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool SentEMailOnAlertMessage {
            get {
                return this.sentEMailOnAlertMessageField;
            }
            set {
                this.sentEMailOnAlertMessageField = value;
                RaisePropertyChanged("SentEMailOnAlertMessage");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SentEMailOnAlertMessageSpecified {
            get {
                return this.sentEMailOnAlertMessageFieldSpecified;
            }
            set {
                this.sentEMailOnAlertMessageFieldSpecified = value;
                RaisePropertyChanged("SentEMailOnAlertMessageSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool UseAutentification {
            get {
                return this.useAutentificationField;
            }
            set {
                this.useAutentificationField = value;
                RaisePropertyChanged("UseAutentification");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseAutentificationSpecified {
            get {
                return this.useAutentificationFieldSpecified;
            }
            set {
                this.useAutentificationFieldSpecified = value;
                RaisePropertyChanged("UseAutentificationSpecified");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string User {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
                RaisePropertyChanged("User");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string ViewerUrl {
            get {
                return this.viewerUrlField;
            }
            set {
                this.viewerUrlField = value;
                RaisePropertyChanged("ViewerUrl");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore")]
    public class InsightAuthenticationData : InsightObject {
        
        private TooltipFormat[] allTooltipFormatsField;
        
        private ConnectionInformation authenticationConnectionInformationField;
        
        private AuthenticationObject authenticationObjectField;
        
        private CalendarObject[] calendarsField;
        
        private System.DateTime concurrentTimeField;
        private bool concurrentTimeFieldSpecified;
        
        private int concurrentUsersField;
        private bool concurrentUsersFieldSpecified;
        
        private CustomFont[] customFontsField;
        
        private ArrayOfKeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1KeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1[] dataBaseOptionsField;
        
        private DateTimeFormat[] dateTimeFormatsField;
        
        private DistributionOptions distributionOptionsField;
        
        private object[] driverGroupsField;
        
        private EMailNotificationsSettings eMailSettingsField;
        
        private Filter[] filtersField;
        
        private Format[] formatsField;
        
        private bool highAvailabilityField;
        private bool highAvailabilityFieldSpecified;
        
        private InsightUser[] insightUsersField;
        
        private LogSettingsInfo logSettingsInfoField;
        
        private MapAggregation[] mapAggregationsField;
        
        private int namedUsersField;
        private bool namedUsersFieldSpecified;
        
        private NodeOptimizationPlan nodeOptimizationPlanField;
        
        private int nodeServiceDefaultPortField;
        private bool nodeServiceDefaultPortFieldSpecified;
        
        private NodeObject[] nodesField;
        
        private NodeObjectPlan[] objectPlansField;
        
        private ProjectDefinition[] projectsField;
        
        private Role[] rolesField;
        
        private SQLFunctionDocument[] sQLFunctionDocumentsField;
        
        private Connection[] sharedConnectionsField;
        
        private DashboardTheme[] themesField;
        
        private UserMappingsObject userMappingsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public TooltipFormat[] AllTooltipFormats {
            get {
                return this.allTooltipFormatsField;
            }
            set {
                this.allTooltipFormatsField = value;
                RaisePropertyChanged("AllTooltipFormats");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public ConnectionInformation AuthenticationConnectionInformation {
            get {
                return this.authenticationConnectionInformationField;
            }
            set {
                this.authenticationConnectionInformationField = value;
                RaisePropertyChanged("AuthenticationConnectionInformation");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public AuthenticationObject AuthenticationObject {
            get {
                return this.authenticationObjectField;
            }
            set {
                this.authenticationObjectField = value;
                RaisePropertyChanged("AuthenticationObject");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        public CalendarObject[] Calendars {
            get {
                return this.calendarsField;
            }
            set {
                this.calendarsField = value;
                RaisePropertyChanged("Calendars");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public System.DateTime ConcurrentTime {
            get {
                return this.concurrentTimeField;
            }
            set {
                this.concurrentTimeField = value;
                RaisePropertyChanged("ConcurrentTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConcurrentTimeSpecified {
            get {
                return this.concurrentTimeFieldSpecified;
            }
            set {
                this.concurrentTimeFieldSpecified = value;
                RaisePropertyChanged("ConcurrentTimeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int ConcurrentUsers {
            get {
                return this.concurrentUsersField;
            }
            set {
                this.concurrentUsersField = value;
                RaisePropertyChanged("ConcurrentUsers");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ConcurrentUsersSpecified {
            get {
                return this.concurrentUsersFieldSpecified;
            }
            set {
                this.concurrentUsersFieldSpecified = value;
                RaisePropertyChanged("ConcurrentUsersSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=6)]
        public CustomFont[] CustomFonts {
            get {
                return this.customFontsField;
            }
            set {
                this.customFontsField = value;
                RaisePropertyChanged("CustomFonts");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=7)]
        [System.Xml.Serialization.XmlArrayItemAttribute("KeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public ArrayOfKeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1KeyValueOfstringArrayOfKeyValueOfstringstringty7Ep6D1[] DataBaseOptions {
            get {
                return this.dataBaseOptionsField;
            }
            set {
                this.dataBaseOptionsField = value;
                RaisePropertyChanged("DataBaseOptions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
        public DateTimeFormat[] DateTimeFormats {
            get {
                return this.dateTimeFormatsField;
            }
            set {
                this.dateTimeFormatsField = value;
                RaisePropertyChanged("DateTimeFormats");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public DistributionOptions DistributionOptions {
            get {
                return this.distributionOptionsField;
            }
            set {
                this.distributionOptionsField = value;
                RaisePropertyChanged("DistributionOptions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=10)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public object[] DriverGroups {
            get {
                return this.driverGroupsField;
            }
            set {
                this.driverGroupsField = value;
                RaisePropertyChanged("DriverGroups");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public EMailNotificationsSettings EMailSettings {
            get {
                return this.eMailSettingsField;
            }
            set {
                this.eMailSettingsField = value;
                RaisePropertyChanged("EMailSettings");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=12)]
        public Filter[] Filters {
            get {
                return this.filtersField;
            }
            set {
                this.filtersField = value;
                RaisePropertyChanged("Filters");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=13)]
        public Format[] Formats {
            get {
                return this.formatsField;
            }
            set {
                this.formatsField = value;
                RaisePropertyChanged("Formats");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool HighAvailability {
            get {
                return this.highAvailabilityField;
            }
            set {
                this.highAvailabilityField = value;
                RaisePropertyChanged("HighAvailability");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HighAvailabilitySpecified {
            get {
                return this.highAvailabilityFieldSpecified;
            }
            set {
                this.highAvailabilityFieldSpecified = value;
                RaisePropertyChanged("HighAvailabilitySpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=15)]
        public InsightUser[] InsightUsers {
            get {
                return this.insightUsersField;
            }
            set {
                this.insightUsersField = value;
                RaisePropertyChanged("InsightUsers");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public LogSettingsInfo LogSettingsInfo {
            get {
                return this.logSettingsInfoField;
            }
            set {
                this.logSettingsInfoField = value;
                RaisePropertyChanged("LogSettingsInfo");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=17)]
        public MapAggregation[] MapAggregations {
            get {
                return this.mapAggregationsField;
            }
            set {
                this.mapAggregationsField = value;
                RaisePropertyChanged("MapAggregations");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public int NamedUsers {
            get {
                return this.namedUsersField;
            }
            set {
                this.namedUsersField = value;
                RaisePropertyChanged("NamedUsers");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NamedUsersSpecified {
            get {
                return this.namedUsersFieldSpecified;
            }
            set {
                this.namedUsersFieldSpecified = value;
                RaisePropertyChanged("NamedUsersSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public NodeOptimizationPlan NodeOptimizationPlan {
            get {
                return this.nodeOptimizationPlanField;
            }
            set {
                this.nodeOptimizationPlanField = value;
                RaisePropertyChanged("NodeOptimizationPlan");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public int NodeServiceDefaultPort {
            get {
                return this.nodeServiceDefaultPortField;
            }
            set {
                this.nodeServiceDefaultPortField = value;
                RaisePropertyChanged("NodeServiceDefaultPort");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NodeServiceDefaultPortSpecified {
            get {
                return this.nodeServiceDefaultPortFieldSpecified;
            }
            set {
                this.nodeServiceDefaultPortFieldSpecified = value;
                RaisePropertyChanged("NodeServiceDefaultPortSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=21)]
        public NodeObject[] Nodes {
            get {
                return this.nodesField;
            }
            set {
                this.nodesField = value;
                RaisePropertyChanged("Nodes");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=22)]
        public NodeObjectPlan[] ObjectPlans {
            get {
                return this.objectPlansField;
            }
            set {
                this.objectPlansField = value;
                RaisePropertyChanged("ObjectPlans");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=23)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="LoginServiceNS")]
        public ProjectDefinition[] Projects {
            get {
                return this.projectsField;
            }
            set {
                this.projectsField = value;
                RaisePropertyChanged("Projects");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=24)]
        public Role[] Roles {
            get {
                return this.rolesField;
            }
            set {
                this.rolesField = value;
                RaisePropertyChanged("Roles");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=25)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels" +
            "")]
        public SQLFunctionDocument[] SQLFunctionDocuments {
            get {
                return this.sQLFunctionDocumentsField;
            }
            set {
                this.sQLFunctionDocumentsField = value;
                RaisePropertyChanged("SQLFunctionDocuments");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=26)]
        public Connection[] SharedConnections {
            get {
                return this.sharedConnectionsField;
            }
            set {
                this.sharedConnectionsField = value;
                RaisePropertyChanged("SharedConnections");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=27)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.StylesAndThemes")]
        public DashboardTheme[] Themes {
            get {
                return this.themesField;
            }
            set {
                this.themesField = value;
                RaisePropertyChanged("Themes");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public UserMappingsObject UserMappings {
            get {
                return this.userMappingsField;
            }
            set {
                this.userMappingsField = value;
                RaisePropertyChanged("UserMappings");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="LoginServiceNS")]
    public class AuthenticationObject : InsightObject {
        
        private ArrayOfKeyValueOfstringEAuthenticationTypeHRbXMfDUKeyValueOfstringEAuthenticationTypeHRbXMfDU[] authenticationTypesField;

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("KeyValueOfstringEAuthenticationTypeHRbXMfDU", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public ArrayOfKeyValueOfstringEAuthenticationTypeHRbXMfDUKeyValueOfstringEAuthenticationTypeHRbXMfDU[] AuthenticationTypes {
            get {
                return this.authenticationTypesField;
            }
            set {
                this.authenticationTypesField = value;
                RaisePropertyChanged("AuthenticationTypes");
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.AuthenticationCore")]
    public class CalendarObject : InsightObject {
        
        private CalendarException[] exceptionsField;
        
        private CalendarSchedule mainScheduleField;
        
        private CalendarSchedule[] tempSchedulesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public CalendarException[] Exceptions {
            get {
                return this.exceptionsField;
            }
            set {
                this.exceptionsField = value;
                RaisePropertyChanged("Exceptions");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public CalendarSchedule MainSchedule {
            get {
                return this.mainScheduleField;
            }
            set {
                this.mainScheduleField = value;
                RaisePropertyChanged("MainSchedule");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=2)]
        public CalendarSchedule[] TempSchedules {
            get {
                return this.tempSchedulesField;
            }
            set {
                this.tempSchedulesField = value;
                RaisePropertyChanged("TempSchedules");
            }
        }
    }
}
