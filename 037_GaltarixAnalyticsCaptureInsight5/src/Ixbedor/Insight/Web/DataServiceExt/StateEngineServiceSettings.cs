namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels.Configu" +
        "ration")]
    public class StateEngineServiceSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int dBItemsSavePeriodInSecondsField;
        
        private bool dBItemsSavePeriodInSecondsFieldSpecified;

        private string executedPathField;

        private int keepLogIndaysField;

        private bool keepLogIndaysFieldSpecified;

        private string logFileNamePrefixField;

        private int queryExecutionTimeLimitInSecondsField;

        private bool queryExecutionTimeLimitInSecondsFieldSpecified;

        private int rowsCountLimitField;

        private bool rowsCountLimitFieldSpecified;

        private bool separateLogFilesField;

        private bool separateLogFilesFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int DBItemsSavePeriodInSeconds {
            get {
                return this.dBItemsSavePeriodInSecondsField;
            }
            set {
                this.dBItemsSavePeriodInSecondsField = value;
                this.RaisePropertyChanged("DBItemsSavePeriodInSeconds");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DBItemsSavePeriodInSecondsSpecified {
            get {
                return this.dBItemsSavePeriodInSecondsFieldSpecified;
            }
            set {
                this.dBItemsSavePeriodInSecondsFieldSpecified = value;
                this.RaisePropertyChanged("DBItemsSavePeriodInSecondsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ExecutedPath {
            get {
                return this.executedPathField;
            }
            set {
                this.executedPathField = value;
                this.RaisePropertyChanged("ExecutedPath");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public int KeepLogIndays {
            get {
                return this.keepLogIndaysField;
            }
            set {
                this.keepLogIndaysField = value;
                this.RaisePropertyChanged("KeepLogIndays");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeepLogIndaysSpecified {
            get {
                return this.keepLogIndaysFieldSpecified;
            }
            set {
                this.keepLogIndaysFieldSpecified = value;
                this.RaisePropertyChanged("KeepLogIndaysSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string LogFileNamePrefix {
            get {
                return this.logFileNamePrefixField;
            }
            set {
                this.logFileNamePrefixField = value;
                this.RaisePropertyChanged("LogFileNamePrefix");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int QueryExecutionTimeLimitInSeconds {
            get {
                return this.queryExecutionTimeLimitInSecondsField;
            }
            set {
                this.queryExecutionTimeLimitInSecondsField = value;
                this.RaisePropertyChanged("QueryExecutionTimeLimitInSeconds");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QueryExecutionTimeLimitInSecondsSpecified {
            get {
                return this.queryExecutionTimeLimitInSecondsFieldSpecified;
            }
            set {
                this.queryExecutionTimeLimitInSecondsFieldSpecified = value;
                this.RaisePropertyChanged("QueryExecutionTimeLimitInSecondsSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int RowsCountLimit {
            get {
                return this.rowsCountLimitField;
            }
            set {
                this.rowsCountLimitField = value;
                this.RaisePropertyChanged("RowsCountLimit");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RowsCountLimitSpecified {
            get {
                return this.rowsCountLimitFieldSpecified;
            }
            set {
                this.rowsCountLimitFieldSpecified = value;
                this.RaisePropertyChanged("RowsCountLimitSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool SeparateLogFiles {
            get {
                return this.separateLogFilesField;
            }
            set {
                this.separateLogFilesField = value;
                this.RaisePropertyChanged("SeparateLogFiles");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SeparateLogFilesSpecified {
            get {
                return this.separateLogFilesFieldSpecified;
            }
            set {
                this.separateLogFilesFieldSpecified = value;
                this.RaisePropertyChanged("SeparateLogFilesSpecified");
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
