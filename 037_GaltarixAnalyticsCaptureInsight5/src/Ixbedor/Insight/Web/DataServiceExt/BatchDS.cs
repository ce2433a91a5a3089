namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.DocumentModels.FileProc" +
        "essor")]
    public class BatchDS : DocumentBase {
        
        private BatchFileDS[] batchFileListField;
        
        private FilesExist filesExistStatusField;
        
        private bool filesExistStatusFieldSpecified;
        
        private bool hasPostprocessingField;
        
        private bool hasPostprocessingFieldSpecified;
        
        private System.DateTime lastEditDateField;
        
        private bool lastEditDateFieldSpecified;
        
        private string postprocessingDirectoryField;
        
        private SchedulePeriod schedulePeriodField;
        
        private bool schedulePeriodFieldSpecified;

        private int schedulePeriodSizeField;

        private bool schedulePeriodSizeFieldSpecified;

        private System.DateTime scheduleStartDateTimeField;
        
        private bool scheduleStartDateTimeFieldSpecified;
        
        private bool stopParsingOnErrorField;
        
        private bool stopParsingOnErrorFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=0)]
        public BatchFileDS[] BatchFileList {
            get {
                return this.batchFileListField;
            }
            set {
                this.batchFileListField = value;
                this.RaisePropertyChanged("BatchFileList");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public FilesExist FilesExistStatus {
            get {
                return this.filesExistStatusField;
            }
            set {
                this.filesExistStatusField = value;
                this.RaisePropertyChanged("FilesExistStatus");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FilesExistStatusSpecified {
            get {
                return this.filesExistStatusFieldSpecified;
            }
            set {
                this.filesExistStatusFieldSpecified = value;
                this.RaisePropertyChanged("FilesExistStatusSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool HasPostprocessing {
            get {
                return this.hasPostprocessingField;
            }
            set {
                this.hasPostprocessingField = value;
                this.RaisePropertyChanged("HasPostprocessing");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool HasPostprocessingSpecified {
            get {
                return this.hasPostprocessingFieldSpecified;
            }
            set {
                this.hasPostprocessingFieldSpecified = value;
                this.RaisePropertyChanged("HasPostprocessingSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime LastEditDate {
            get {
                return this.lastEditDateField;
            }
            set {
                this.lastEditDateField = value;
                this.RaisePropertyChanged("LastEditDate");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LastEditDateSpecified {
            get {
                return this.lastEditDateFieldSpecified;
            }
            set {
                this.lastEditDateFieldSpecified = value;
                this.RaisePropertyChanged("LastEditDateSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string PostprocessingDirectory {
            get {
                return this.postprocessingDirectoryField;
            }
            set {
                this.postprocessingDirectoryField = value;
                this.RaisePropertyChanged("PostprocessingDirectory");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public SchedulePeriod SchedulePeriod {
            get {
                return this.schedulePeriodField;
            }
            set {
                this.schedulePeriodField = value;
                this.RaisePropertyChanged("SchedulePeriod");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SchedulePeriodSpecified {
            get {
                return this.schedulePeriodFieldSpecified;
            }
            set {
                this.schedulePeriodFieldSpecified = value;
                this.RaisePropertyChanged("SchedulePeriodSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int SchedulePeriodSize {
            get {
                return this.schedulePeriodSizeField;
            }
            set {
                this.schedulePeriodSizeField = value;
                this.RaisePropertyChanged("SchedulePeriodSize");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SchedulePeriodSizeSpecified {
            get {
                return this.schedulePeriodSizeFieldSpecified;
            }
            set {
                this.schedulePeriodSizeFieldSpecified = value;
                this.RaisePropertyChanged("SchedulePeriodSizeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public System.DateTime ScheduleStartDateTime {
            get {
                return this.scheduleStartDateTimeField;
            }
            set {
                this.scheduleStartDateTimeField = value;
                this.RaisePropertyChanged("ScheduleStartDateTime");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ScheduleStartDateTimeSpecified {
            get {
                return this.scheduleStartDateTimeFieldSpecified;
            }
            set {
                this.scheduleStartDateTimeFieldSpecified = value;
                this.RaisePropertyChanged("ScheduleStartDateTimeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool StopParsingOnError {
            get {
                return this.stopParsingOnErrorField;
            }
            set {
                this.stopParsingOnErrorField = value;
                this.RaisePropertyChanged("StopParsingOnError");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StopParsingOnErrorSpecified {
            get {
                return this.stopParsingOnErrorFieldSpecified;
            }
            set {
                this.stopParsingOnErrorFieldSpecified = value;
                this.RaisePropertyChanged("StopParsingOnErrorSpecified");
            }
        }
    }
}
