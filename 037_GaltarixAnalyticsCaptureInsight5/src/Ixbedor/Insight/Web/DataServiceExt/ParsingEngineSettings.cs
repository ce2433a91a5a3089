namespace Galtarix.Analytics.Capture.Insight54.InstallUtility54.Ixbedor.Insight.Web.DataServiceExt {
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/IxbeDor.Insight.DataDefs.ApplicationProperties" +
        ".Settings")]
    public class ParsingEngineSettings : object, System.ComponentModel.INotifyPropertyChanged {
        
        private int exportBatchSizeField;
        
        private bool exportBatchSizeFieldSpecified;

        private string exportJobIdColumnNameField;

        private string exportParentIdColumnNameField;

        private string exportPrimaryKeyNameField;

        private string exportRecordIdColumnNameField;

        private int exportStringLengthField;

        private bool exportStringLengthFieldSpecified;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int ExportBatchSize {
            get {
                return this.exportBatchSizeField;
            }
            set {
                this.exportBatchSizeField = value;
                this.RaisePropertyChanged("ExportBatchSize");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExportBatchSizeSpecified {
            get {
                return this.exportBatchSizeFieldSpecified;
            }
            set {
                this.exportBatchSizeFieldSpecified = value;
                this.RaisePropertyChanged("ExportBatchSizeSpecified");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ExportJobIdColumnName {
            get {
                return this.exportJobIdColumnNameField;
            }
            set {
                this.exportJobIdColumnNameField = value;
                this.RaisePropertyChanged("ExportJobIdColumnName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string ExportParentIdColumnName {
            get {
                return this.exportParentIdColumnNameField;
            }
            set {
                this.exportParentIdColumnNameField = value;
                this.RaisePropertyChanged("ExportParentIdColumnName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string ExportPrimaryKeyName {
            get {
                return this.exportPrimaryKeyNameField;
            }
            set {
                this.exportPrimaryKeyNameField = value;
                this.RaisePropertyChanged("ExportPrimaryKeyName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string ExportRecordIdColumnName {
            get {
                return this.exportRecordIdColumnNameField;
            }
            set {
                this.exportRecordIdColumnNameField = value;
                this.RaisePropertyChanged("ExportRecordIdColumnName");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int ExportStringLength {
            get {
                return this.exportStringLengthField;
            }
            set {
                this.exportStringLengthField = value;
                this.RaisePropertyChanged("ExportStringLength");
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ExportStringLengthSpecified {
            get {
                return this.exportStringLengthFieldSpecified;
            }
            set {
                this.exportStringLengthFieldSpecified = value;
                this.RaisePropertyChanged("ExportStringLengthSpecified");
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
