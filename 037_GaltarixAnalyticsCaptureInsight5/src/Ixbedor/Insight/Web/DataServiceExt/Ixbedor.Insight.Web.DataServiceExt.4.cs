namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs")]
    public class BookmarkDocument : InsightObject {
        
        private System.DateTime creationDateTimeField;

        private bool creationDateTimeFieldSpecified;

        private string dashboardSnapshotIdField;

        private ViewObject viewField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.DateTime CreationDateTime {
            get {
                return this.creationDateTimeField;
            }
            set {
                this.creationDateTimeField = value;
                this.RaisePropertyChanged("CreationDateTime");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreationDateTimeSpecified {
            get {
                return this.creationDateTimeFieldSpecified;
            }
            set {
                this.creationDateTimeFieldSpecified = value;
                this.RaisePropertyChanged("CreationDateTimeSpecified");
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string DashboardSnapshotId {
            get {
                return this.dashboardSnapshotIdField;
            }
            set {
                this.dashboardSnapshotIdField = value;
                this.RaisePropertyChanged("DashboardSnapshotId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public ViewObject View {
            get {
                return this.viewField;
            }
            set {
                this.viewField = value;
                this.RaisePropertyChanged("View");
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs")]
    public class GlobalDriverGroup : InsightObject {
        
        private bool isLocalField;

        private bool isLocalFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool IsLocal {
            get {
                return this.isLocalField;
            }
            set {
                this.isLocalField = value;
                this.RaisePropertyChanged("IsLocal");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLocalSpecified {
            get {
                return this.isLocalFieldSpecified;
            }
            set {
                this.isLocalFieldSpecified = value;
                this.RaisePropertyChanged("IsLocalSpecified");
            }
        }
    }
}
