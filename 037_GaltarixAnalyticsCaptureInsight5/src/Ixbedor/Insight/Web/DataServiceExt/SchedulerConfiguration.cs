namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels.Configu" +
        "ration")]
    public class SchedulerConfiguration : object, System.ComponentModel.INotifyPropertyChanged {
        
        private bool allowAutomaticExctactEventField;
        
        private bool allowAutomaticExctactEventFieldSpecified;

        private string hostField;

        private int portField;

        private bool portFieldSpecified;

        private int restoreNotStartedTaskIntervalField;

        private bool restoreNotStartedTaskIntervalFieldSpecified;

        private int timeShiftField;

        private bool timeShiftFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool AllowAutomaticExctactEvent {
            get {
                return this.allowAutomaticExctactEventField;
            }
            set {
                this.allowAutomaticExctactEventField = value;
                this.RaisePropertyChanged("AllowAutomaticExctactEvent");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AllowAutomaticExctactEventSpecified {
            get {
                return this.allowAutomaticExctactEventFieldSpecified;
            }
            set {
                this.allowAutomaticExctactEventFieldSpecified = value;
                this.RaisePropertyChanged("AllowAutomaticExctactEventSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
                this.RaisePropertyChanged("Host");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
                this.RaisePropertyChanged("Port");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PortSpecified {
            get {
                return this.portFieldSpecified;
            }
            set {
                this.portFieldSpecified = value;
                this.RaisePropertyChanged("PortSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int RestoreNotStartedTaskInterval {
            get {
                return this.restoreNotStartedTaskIntervalField;
            }
            set {
                this.restoreNotStartedTaskIntervalField = value;
                this.RaisePropertyChanged("RestoreNotStartedTaskInterval");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RestoreNotStartedTaskIntervalSpecified {
            get {
                return this.restoreNotStartedTaskIntervalFieldSpecified;
            }
            set {
                this.restoreNotStartedTaskIntervalFieldSpecified = value;
                this.RaisePropertyChanged("RestoreNotStartedTaskIntervalSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int TimeShift {
            get {
                return this.timeShiftField;
            }
            set {
                this.timeShiftField = value;
                this.RaisePropertyChanged("TimeShift");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeShiftSpecified {
            get {
                return this.timeShiftFieldSpecified;
            }
            set {
                this.timeShiftFieldSpecified = value;
                this.RaisePropertyChanged("TimeShiftSpecified");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
